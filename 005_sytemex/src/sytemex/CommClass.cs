/*
 * Reads task settings from INI files and shows them in a DataGridView. The system.ini file in the
 * startup folder holds task IDs separated by "[*1sp1*]", and each ID has its own Task_<ID>.ini
 * file under TaskconfigFilePath. getTaskList filters those IDs by task type, getTaskStruct reads
 * one task's fields, and loadTaskDgList combines the two, passing each result to adddg, which adds
 * a row unless the name is already in the grid. GetTaskId then collects the IDs that adddg stored
 * in the Tag of each ticked row. The INI readers catch every exception and return whatever they
 * had built by then.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 功能描述：公共类库的构建
    /// </summary>
    public class CommClass
    {
        #region 调用函数类
        private Public_Function buff_process = new Public_Function();
        /// <summary>
        /// This path is static, so every instance shares it. Per-task file names are built as this
        /// path + "Task_" + ID + ".ini", so the value must end with a backslash.
        /// </summary>
        public static string TaskconfigFilePath = "C:\\Program Files\\sytemex\\";
        private Tran_Client TranClient = new Tran_Client();
        public static System.Collections.Hashtable logTcpcHt = new System.Collections.Hashtable();

        /// <summary>
        /// 公共类库的构建：任务列表获取
        /// </summary>
        /// <param name="tasktype">任务类型</param>
        /// <returns>任务列表</returns>
        public System.Collections.ArrayList getTaskList(string tasktype)
        {
            System.Collections.ArrayList listAl = new System.Collections.ArrayList();
            try
            { 

                IniFile iniFile = new IniFile(System.Windows.Forms.Application.StartupPath + "\\system.ini");
                string paths = iniFile.IniReadValue("system", "task");
                // RemoveEmptyEntries means an empty "task" value, or two separators in a row, adds
                // no IDs. For example, "A[*1sp1*]B" gives "A" and "B", and each ID is trimmed
                // before it is used in a path.
                string[] paths1 = paths.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < paths1.Length; i++)
                {
                    iniFile = new IniFile(TaskconfigFilePath + "Task_" + paths1[i].Trim() + ".ini");
                     string tasktypes = iniFile.IniReadValue("task", "Tasktype");
                     iniFile.IniReadValue("task", "Datatype");
                    // Both sides are trimmed before they are compared. An exception on any task
                    // stops the loop, and the list then holds only the IDs matched before it.
                    if (tasktypes.Trim() == tasktype.Trim())
                    {
                        listAl.Add(paths1[i].Trim());
                    }
                }
            }
            catch
            {

            }
            return listAl;
        }

        public System.Collections.ArrayList getTaskList()
        {
            System.Collections.ArrayList listAl = new System.Collections.ArrayList();
            try
            {
                IniFile iniFile = new IniFile(System.Windows.Forms.Application.StartupPath + "\\system.ini");
                string paths = iniFile.IniReadValue("system", "task");
                string[] paths1 = paths.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < paths1.Length; i++)
                {

                    iniFile.IniReadValue("task", "Tasktype");
                     
                }
            }
            catch
            {

            }
             
            return listAl;
        }
        /// <summary>
        /// 公共类库的构建：获取任务名称
        /// </summary>
        /// <param name="TaskId">任务ID</param>
        /// <returns>任务名称</returns>
        public string  getTaskName(string  TaskId)
        {
            string taskname = "";
            try
            {
                // TaskId is used as given, without trimming. If the read throws, "" is returned.
                IniFile iniFile = new IniFile(TaskconfigFilePath + "Task_" + TaskId + ".ini");
                string taskname1 = iniFile.IniReadValue("task", "TaskName");
                taskname = taskname1;
            }
            catch
            {

            }
            return taskname;
        }

        /// <summary>
        /// 公共类库的构建：获取所有任务IP地址列表
        /// </summary>
        /// <returns>IP地址列表</returns>
        public System.Collections.ArrayList getAllTaskIpList()
        {
            System.Collections.ArrayList ips = new System.Collections.ArrayList();
            try
            {
                IniFile iniFile = new IniFile(System.Windows.Forms.Application.StartupPath + "\\system.ini");
                string paths = iniFile.IniReadValue("system", "task");
                string[] paths1 = paths.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < paths1.Length; i++)
                {
                    iniFile = new IniFile(TaskconfigFilePath + "Task_" + paths1[i].Trim() + ".ini");
                    string master = iniFile.IniReadValue("Master", "MasterIP");
                    string remote = iniFile.IniReadValue("Remote", "BackUpIP");
                    // The master IP is added before the backup IP. Blank values are skipped, and
                    // an IP already in the list is not added again, so an address shared by
                    // several tasks appears once, at its first position.
                    if (master.Trim() != "" && ips.IndexOf(master.Trim()) < 0)
                    {
                        ips.Add(master.Trim());
                    }
                    if (remote.Trim() != "" && ips.IndexOf(remote.Trim()) < 0)
                    {
                        ips.Add(remote.Trim());
                    }
                }
            }
            catch
            {

            }
            return ips;
        }


        /// <summary>
        /// 公共类库的构建：检测任务状态
        /// </summary>
        public void CheckTaskState()
        {
        }
        /// <summary>
        /// 公共类库的构建：获取任务结构
        /// </summary>
        /// <param name="taskname">任务名称</param>
        /// <returns>任务结构</returns>
        public taskstruct getTaskStruct(string taskname)
        {
            taskstruct ts = new taskstruct();
            try
            {
                IniFile iniFile = new IniFile(TaskconfigFilePath + "Task_" + taskname.Trim() + ".ini");
                ts.taskname = iniFile.IniReadValue("task", "TaskName");
                ts.data = iniFile.IniReadValue("task", "Datatype");
                ts.tasktype = iniFile.IniReadValue("task", "Tasktype");
                ts._tasktype = iniFile.IniReadValue("task", "_Tasktype");
                // The state and start time do not come from the file: the state is always "无", and
                // the start time is the moment of this call. ID keeps the argument as passed, even
                // though the path above uses the trimmed value.
                ts.taskstate = "无";
                ts.starttime = DateTime.Now.ToString();
                ts.ID = taskname;
            }
            catch
            {

            }
            return ts;
        }

        public void adddg(DataGridView dg1, string taskname, string data, string type, string state, string starttime, string ID)
        {
            // Rows are matched by task name, not ID, so a second task with the same TaskName is
            // not shown.
            int find = tasknameCheck(dg1, taskname);
            if (find == -1)
            {
                if (data.Trim() == "")
                {
                    data = "无";
                }
                int rowindex = dg1.Rows.Add();
                // The checkbox column holds the string "false"; GetTaskId reads it back through a
                // case-insensitive text compare with "true".
                dg1.Rows[rowindex].Cells[0].Value = "false";
                dg1.Rows[rowindex].Cells[1].Value = taskname;
                dg1.Rows[rowindex].Cells[2].Value = data;
                dg1.Rows[rowindex].Cells[3].Value = type;
                dg1.Rows[rowindex].Cells[4].Value = state;
                dg1.Rows[rowindex].Cells[5].Value = starttime;
                //任务ID(system.ini 的 task 列表项，配置文件 Task_<ID>.ini)记在行上，列表只显示任务名称
                dg1.Rows[rowindex].Tag = ID;
            }
        }

        /// <summary>
        /// 公共类库的构建：获取任务列表
        /// </summary>
        /// <param name="dg1"></param>
        /// <param name="tasktype"></param>
        /// <param name="DataType"></param>
        public void loadTaskDgList(DataGridView dg1, string tasktype,string DataType)
        {
            System.Collections.ArrayList al = getTaskList(tasktype);
            for (int i = 0; i < al.Count; i++)
            {
                taskstruct desTs = getTaskStruct(al[i].ToString());
                //只列出本窗口数据类型的任务(SQL Server 与 MySQL 的同步任务类型都是 "1")
                if (desTs.data.Trim() != DataType.Trim())
                {
                    continue;
                }
                // Each digit is replaced separately, so a _Tasktype of "12" shows as "双机同步数据备份".
                // None of the replacement texts contains a digit, so the order of the Replace
                // calls does not change the result.
                adddg(dg1, desTs.taskname, desTs.data, desTs._tasktype.Replace("1", "双机同步").Replace("2", "数据备份")
                    .Replace("4", "双机切换").Replace("3", "数据恢复"), desTs.taskstate, desTs.starttime, desTs.ID);
            }
        }

        private int tasknameCheck(DataGridView dg1, string taskname)
        {
            int find = -1;
            for (int i = 0; i < dg1.Rows.Count; i++)
            {
                // Returns the index of the first row whose trimmed name equals taskname, or -1.
                // taskname itself is not trimmed. Every row must have a non-null value in column
                // 1, or ToString throws.
                if (dg1.Rows[i].Cells[1].Value.ToString().Trim() == taskname)
                {
                    find = i;
                    break;
                }
            }
            return find;
        }
        public string  GetTaskId(DataGridView dg1)
        {
            string taskid="" ;
            // EndEdit commits a checkbox edit that is still in progress, so a box the user has
            // just ticked is counted.
            dg1.EndEdit();
            for (int i = 0; i < dg1.RowCount; i++)
            {
                // Rows whose checkbox cell was never set are treated as not ticked.
                if (dg1.Rows[i].Cells[0].Value != null)
                {
                    if (dg1.Rows[i].Cells[0].Value.ToString().ToLower() == "true")
                    {
                        // Ticked rows with ids "A" and "B" give "Task_A[1*sp*1]Task_B[1*sp*1]", with a
                        // trailing separator. If nothing is ticked, the result is "".
                        taskid = taskid + "Task_" + dg1.Rows[i].Tag + "[1*sp*1]";
                    }
                }
            }
            return taskid;
        }
        #endregion
    }
}
