/*
 * Drives backup and sync tasks from the client UI and keeps related local records. For each
 * selected task id, the task methods read that task's ini file for the master and backup addresses
 * and connect to both on the shared port. They query both hosts for the task state and only then
 * send start, stop or delete commands, every message framed by ProcessSendTitle. Status strings
 * from the server reach the grids gathered by InitDgwList through sync_log, so InitDgwList has to
 * run first. Log records go to a database through local, while the static helpers append to and
 * rewrite plain text files.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Data.OleDb;

/// <summary>
/// Instance members keep their own helper objects, while every static field is shared across the
/// process; the edit_work_* fields and TaskDgwList hold state between calls rather than per call.
/// </summary>
public class SyncController
{
    /// <summary>
    /// Used for GetTaskId; each task method that reads the grid selection splits the result on
    /// "[1*sp*1]", so it yields the selected task ids joined by that marker.
    /// </summary>
    sytemex.CommClass comm = new sytemex.CommClass();
    /// <summary>
    /// Sends one-way commands through Send_tcpc_Client with a 10000 argument; its return value is
    /// never inspected in this class.
    /// </summary>
    Public_Function buff_process = new Public_Function();
    /// <summary>
    /// Opens the TCP connections through ConnectNet and runs request/reply exchanges through
    /// Get_Ret_Info, whose reply string drives each state check.
    /// </summary>
    Tran_Client TranClient = new Tran_Client();

    //系統登陸後激活窗口的標題
    public static string _FormName1 = "";
    //系統登陸後激活窗口的標題
    public static string _FormName2 = "";
    public static string _username = "";
    public static string closeFormName = "";
    /// <summary>
    /// 實時備份任務字段
    /// </summary>
    public static ArrayList sync_datalist = new ArrayList();
    public static string edit_serverip = "";
    /// <summary>
    /// 記錄服務端運行中的實時同步任務(得到更新信息使用到這個變量)
    /// </summary>
    public static ArrayList run_sync_data_list = new ArrayList();
    /// <summary>
    /// 記錄服務端運行中的定時備份任務(得到更新信息使用到這個變量)
    /// </summary>
    public static ArrayList run_backup_data_list = new ArrayList();
    /// <summary>
    /// 要編輯的備份實時同步任務
    /// </summary>
    public static ArrayList edit_work_source_path = new ArrayList();
    /// <summary>
    /// Cleared together with edit_work_source_path and edit_work_name by clear_edit_filework, so
    /// the three edit fields are reset as one set.
    /// </summary>
    public static string edit_work_remote_path = "";
    public static string edit_work_name = "";
    /// <summary>
    /// 備份服務端自帶數據庫
    /// </summary>
    public static string _backup_sytemex_sys_db_flag = "";

    /// <summary>
    /// The single port used for both the master and backup connection of every task and shown in
    /// each row of the trusted-link grid; it is passed as text to ConnectNet.
    /// </summary>
    public static string port = "9008";
    public static string appTitle = "提示";
    /// <summary>
    /// 任務集合
    /// </summary>
    public static ArrayList TaskDgwList=new ArrayList();
    /// <summary>
    /// Upper bound checked by checkipcount: up to 9 stored client IPs pass, and a tenth is refused.
    /// </summary>
    public static int iplistcount=9;	//授權客戶端連接IP數


    /// <summary>
    /// 檢測授權IP數
    /// </summary>
    /// <returns></returns>
    public static bool checkipcount()
    {
        // Reads the authorised client list from system.ini in the startup folder on every call, so
        // an edit written just before is seen.
        sytemex.IniFile inif = new sytemex.IniFile(Application.StartupPath + "\\system.ini");
        string iplistvalue = inif.IniReadValue("system", "iplist");

        // RemoveEmptyEntries drops the empty pieces left between adjacent markers, so
        // "[*1sp1*]a[*1sp1*][*1sp1*]b[*1sp1*]" counts as 2 entries; an empty or missing value
        // counts as 0 and passes.
        string[] ipobj = iplistvalue.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        // Strictly greater: with iplistcount at 9, nine entries return true, while ten show the
        // warning and return false.
        if (ipobj.Length>iplistcount)
        {
            MessageBox.Show("对不起,请在合法授权内,添加客户端IP!", "信息提示");
            return false;
        }
        return true;
    
    }

    /// <summary>
    /// 清空編輯實時任務中保存的臨時變量
    /// </summary>
    public static void clear_edit_filework()
    {
        edit_work_remote_path = "";
        edit_work_source_path.Clear();
        edit_work_name = "";
    }
    //啓動任務
    public void StartTask(DataGridView dataGridView1)
    {

        // Nothing is connected or sent unless the user answers OK to the confirmation.
        DialogResult dr = MessageBox.Show("确定要执行任务吗?", "信息提示", MessageBoxButtons.OKCancel);
        if (dr != DialogResult.OK)
            return;

        string taskid = comm.GetTaskId(dataGridView1);
        // An empty or separator-only selection yields no ids, so the loop does nothing and no
        // message appears.
        string[] taskIDa = taskid.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < taskIDa.Length; i++)
        {
            // The id itself is the file stem: the config path is TaskconfigFilePath + id + ".ini",
            // with no prefix added here.
            sytemex.IniFile TaskConfigInif = new sytemex.IniFile(sytemex.CommClass.TaskconfigFilePath + taskIDa[i].Trim() + ".ini");	//针对每项任务一个ini配置文件,便于往后的灵活配置
            string MasterIP = TaskConfigInif.IniReadValue("Master", "MasterIP");
            string RemoteIP = TaskConfigInif.IniReadValue("Remote", "BackUpIP");
            string _Tasktype = TaskConfigInif.IniReadValue("task", "Tasktype");

            // A failed connection to either host returns from the whole method, so tasks later in
            // the selection are not attempted; tasks earlier in it have already been handled.
            TcpClient Client_1 = TranClient.ConnectNet(MasterIP, SyncController.port);	//请求状态时，不是请求自己的客户端(会进死循环)
            if (!Client_1.Connected)
            {
                MessageBox.Show("对不起,无法与主机服务通信!", "信息提示");
                return;
            }
            TcpClient Client_2 = TranClient.ConnectNet(RemoteIP, SyncController.port);
            if (!Client_2.Connected)
            {
                MessageBox.Show("对不起,无法与备机服务通信!", "信息提示");
                return;
            }

            string RecString = "";
            // Both state queries share the same RecString, which is left holding the error text of
            // the last query that failed.
            string Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            // State queries carry "t" before the id, while the commands sent afterwards carry "f";
            // both are framed to the 40-character header by ProcessSendTitle.
            string Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            // Starting is allowed only when both hosts agree on "stop" or both on "-2". Only the
            // master's reply is trimmed, so the backup's reply must match exactly; a mixed pair
            // such as "stop" and "-2" falls to the final branch.
            if ((Result_Master.Trim() == "stop" && Result_Remote == "stop") || (Result_Master.Trim() == "-2" && Result_Remote == "-2"))			//任务是未运行的
            {
                // Types "1", "2" and any unlisted value send the same pair: RequestSQLServerSync
                // to the master and RequestJgServerStart to the backup. Type "4" sends [autojg] to
                // both, with "m" or "r" after "[1*sp*1]" to mark each side, so for id 12 the
                // master gets "f12[1*sp*1]m".
                switch (_Tasktype)
                {
                    case "1":
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));

                        break;
                    case "2":
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));


                        break;
                    case "4":	//差分定時备份
                        //这个函数发送2次是因为是双向的
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[autojg]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "m"));////main
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[autojg]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "r"));//remote
                        break;
                    default:
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));
                        break;
                }
            }
            else if ((Result_Master.Trim() == "suspend" && Result_Remote == "suspend"))		//如果开始状态是暂停则继续启动
            {
                // A task suspended on both hosts is resumed with exactly the same per-type
                // commands as a fresh start; no separate resume message exists here.
                switch (_Tasktype)
                {
                    case "1":
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));
                        break;
                    case "2":
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));

                        break;
                    case "4":	//差分定时备份
                        //这个函数发送2次是因为是双向的
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[autojg]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "m"));////main
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[autojg]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "r"));//remote
                        break;
                    default:
                        buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestSQLServerSync]", "f" + taskIDa[i].Trim()));
                        buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestJgServerStart]", "f" + taskIDa[i].Trim()));
                        break;
                }

            }
            else			//其他的情况都是运行中的不是可以启动的
            {
                
                // Only a message: the loop goes on to the next selected task rather than
                // returning.
                MessageBox.Show("当前任务运行中...停止任务才能重新启动!", "信息提示");
            }
        }
    }

    //停止任务
    public void TaskStop(DataGridView dataGridView1)
    {

        // Cancel leaves every task untouched.
        DialogResult dr = MessageBox.Show("确定要停止任务吗?", "信息提示", MessageBoxButtons.OKCancel);
        if (dr != DialogResult.OK)
            return;

        string taskid = comm.GetTaskId(dataGridView1);
        string[] taskIDa = taskid.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < taskIDa.Length; i++)
        {
            sytemex.IniFile TaskConfigInif = new sytemex.IniFile(sytemex.CommClass.TaskconfigFilePath + taskIDa[i].Trim() + ".ini");	//针对每项任务一个ini配置文件,便于往后的灵活配置
            string MasterIP = TaskConfigInif.IniReadValue("Master", "MasterIP");
            string RemoteIP = TaskConfigInif.IniReadValue("Remote", "BackUpIP");

            // Unlike StartTask, a failed connection here only shows a message, and execution
            // continues into the state queries for that task.
            TcpClient Client_1 = TranClient.ConnectNet(MasterIP, SyncController.port);
            if (!Client_1.Connected)
            {
                MessageBox.Show("对不起,无法与主机服务通信!", "信息提示");
            }
            TcpClient Client_2 = TranClient.ConnectNet(RemoteIP, SyncController.port);
            if (!Client_2.Connected)
            {
                MessageBox.Show("对不起,无法与备机服务通信!", "信息提示");
            }

            string RecString = "";
            string Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            string Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            // Stop is sent when neither host reports "stop" or "-2", for example "start" on both
            // or "suspend" on both.
            if (Result_Master.Trim() != "stop" && Result_Remote.Trim() != "stop" && Result_Master.Trim() != "-2" && Result_Remote.Trim() != "-2")			//任务是运行状态
            {
                // The stop command goes through Get_Ret_Info like the state queries; its replies
                // overwrite the Result_ variables but are not examined afterwards.
                Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestYqStateServer]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "stop"), ref RecString);
                Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestYqStateServer]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "stop"), ref RecString);
            }
            else if ((Result_Master.Trim() == "stop" && Result_Remote.Trim() == "stop") || (Result_Master.Trim() == "-2" && Result_Remote.Trim() == "-2"))		//任务是未运行的
            {
                // Reached only when both hosts agree on "stop" or both on "-2"; no command is
                // sent.
                MessageBox.Show("任务已经停止!", "信息提示");
            }
            else			//其他的情况都是运行中的不是可以启动的
            {
                // Mixed states, such as "stop" on the master and "start" on the backup, also have
                // the stop command sent to both hosts.
                Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestYqStateServer]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "stop"), ref RecString);
                Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestYqStateServer]", "f" + taskIDa[i].Trim() + "[1*sp*1]" + "stop"), ref RecString);
            }
        }
    }

    //编辑检测
    public bool TaskEditCheck(DataGridView dataGridView1)
    {

        // Returns true to mean the edit must not go ahead (a host could not be reached or a task
        // is not idle) and false when every selected task was idle.
        string taskid = comm.GetTaskId(dataGridView1);
        string[] taskIDa = taskid.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < taskIDa.Length; i++)
        {
            sytemex.IniFile TaskConfigInif = new sytemex.IniFile(sytemex.CommClass.TaskconfigFilePath + taskIDa[i].Trim() + ".ini");	//针对每项任务一个ini配置文件,便于往后的灵活配置
            string MasterIP = TaskConfigInif.IniReadValue("Master", "MasterIP");
            string RemoteIP = TaskConfigInif.IniReadValue("Remote", "BackUpIP");

            TcpClient Client_1 = TranClient.ConnectNet(MasterIP, SyncController.port);
            if (!Client_1.Connected)
            {
                MessageBox.Show("对不起,无法与主机服务通信!", "信息提示");
                return true;
            }
            TcpClient Client_2 = TranClient.ConnectNet(RemoteIP, SyncController.port);
            if (!Client_2.Connected)
            {
                MessageBox.Show("对不起,无法与备机服务通信!", "信息提示");
                return true;
            }

            string RecString = "";
            string Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            string Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            // An idle task is deleted on both hosts right here, so by the time false is returned
            // each selected task has had RequestDeleteYq sent to both hosts.
            if ((Result_Master.Trim() == "stop" && Result_Remote == "stop") || (Result_Master.Trim() == "-2" && Result_Remote == "-2"))			//任务是未运行的
            {
                buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));	
                buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));	
            }
            else			//其他的情况都是运行中的不是可以启动的
            {
                // Tasks earlier in the selection have already been sent the delete command when
                // this true is returned.
                MessageBox.Show("当前任务运行中...停止任务才能编辑!", "信息提示");
                return true;
            }
        }
        // Also returned when no ids were selected.
        return false;
    }

    //删除任务
    public void TaskDel(DataGridView dataGridView1)
    {

        // Cancel leaves servers, settings and grid unchanged.
        DialogResult dr = MessageBox.Show("确定要删除任务吗?", "信息提示", MessageBoxButtons.OKCancel);
        if (dr != DialogResult.OK)
            return;

        string taskid = comm.GetTaskId(dataGridView1);
        string[] taskIDa = taskid.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < taskIDa.Length; i++)
        {
            sytemex.IniFile TaskConfigInif = new sytemex.IniFile(sytemex.CommClass.TaskconfigFilePath + taskIDa[i].Trim() + ".ini");	//针对每项任务一个ini配置文件,便于往后的灵活配置
            string MasterIP = TaskConfigInif.IniReadValue("Master", "MasterIP");
            string RemoteIP = TaskConfigInif.IniReadValue("Remote", "BackUpIP");

            TcpClient Client_1 = TranClient.ConnectNet(MasterIP, SyncController.port);
            if (!Client_1.Connected)
            {
                MessageBox.Show("对不起,无法与主机服务通信!", "信息提示");
                return;
            }
            TcpClient Client_2 = TranClient.ConnectNet(RemoteIP, SyncController.port);
            if (!Client_2.Connected)
            {
                MessageBox.Show("对不起,无法与备机服务通信!", "信息提示");
                return;
            }

            string RecString = "";
            string Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            string Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            if ((Result_Master.Trim() == "stop" && Result_Remote == "stop") || (Result_Master.Trim() == "-2" && Result_Remote == "-2"))			//任务是未运行的
            {
                buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));		//直接发送删除命令
                buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));
            }
            else			//其他的情况都是运行中的不是可以启动的
            {
                MessageBox.Show("当前任务运行中...停止任务才能删除!", "信息提示");
                // Returning here also skips the grid and settings cleanup below, even for tasks
                // already deleted on the hosts earlier in the loop.
                return;
            }
        }

        // The cleanup works from the checked rows, not from taskIDa; taskIDa only has to be
        // non-empty.
        if (taskIDa.Length > 0)
        {
            int RowNum = dataGridView1.RowCount;
            // Walking from the last row upward means RemoveAt never shifts a row that has yet to
            // be visited.
            for (int j = RowNum - 1; j >= 0; j--)	//列表从下往上删除
            {
                // The checkbox value is compared through its text in lower case, so a Boolean true
                // and the string "True" both count as checked.
                if (dataGridView1.Rows[j].Cells[0].Value.ToString().ToLower() == "true")	//填入复选框
                {
                    //任务ID记在行上(CommClass.adddg)，任务列表和配置文件都按ID
                    string TaskName = Convert.ToString(dataGridView1.Rows[j].Tag).Trim();
                    // The task list is re-read for every checked row, so each removal builds on
                    // the value the previous one wrote.
                    sytemex.IniFile system = new sytemex.IniFile(Application.StartupPath + "\\system.ini");
                    string tasklist = system.IniReadValue("system", "task");
                    // The task list stores each id wrapped in "[*1sp1*]" on both sides. Only an
                    // id whose delimiters on both sides survive in the stored string is removed;
                    // removing it also removes the delimiters around it.
                    system.IniWriteValue("system", "task", tasklist.Replace("[*1sp1*]" + TaskName + "[*1sp1*]", ""));	//因为是全局变量，所以实际上修改的全局变量

                    // The ini file is named "Task_" plus the task id. File.Delete does not throw
                    // when the file is already gone.
                    File.Delete(sytemex.CommClass.TaskconfigFilePath + "Task_" + TaskName + ".ini");	//删除ini配置文件
                    dataGridView1.Rows.RemoveAt(j);
                }
            }
        }
    }
    //卸载接口
    public void TaskDel(DataGridView dataGridView1,String DelTaskName)
    {

        // Deletes one named task regardless of which rows are checked; the confirmation still
        // comes first.
        DialogResult dr = MessageBox.Show("确定要删除任务吗?", "信息提示", MessageBoxButtons.OKCancel);
        if (dr != DialogResult.OK)
            return;

        
        String[] taskIDa = new String [1];
        // The id is the name prefixed with "Task_", matching the config file name that the grid
        // cleanup below deletes.
        taskIDa[0] = "Task_" + DelTaskName;
        // A single-element array keeps the loop body the same as in the other TaskDel; it runs
        // once.
        for (int i = 0; i < taskIDa.Length; i++)
        {
            sytemex.IniFile TaskConfigInif = new sytemex.IniFile(sytemex.CommClass.TaskconfigFilePath + taskIDa[i].Trim() + ".ini");	//针对每项任务一个ini配置文件,便于往后的灵活配置
            string MasterIP = TaskConfigInif.IniReadValue("Master", "MasterIP");
            string RemoteIP = TaskConfigInif.IniReadValue("Remote", "BackUpIP");

            TcpClient Client_1 = TranClient.ConnectNet(MasterIP, SyncController.port);
            if (!Client_1.Connected)
            {
                MessageBox.Show("对不起,无法与主机服务通信!", "信息提示");
                return;
            }
            TcpClient Client_2 = TranClient.ConnectNet(RemoteIP, SyncController.port);
            if (!Client_2.Connected)
            {
                MessageBox.Show("对不起,无法与备机服务通信!", "信息提示");
                return;
            }

            string RecString = "";
            string Result_Master = TranClient.Get_Ret_Info(Client_1, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            string Result_Remote = TranClient.Get_Ret_Info(Client_2, SyncController.ProcessSendTitle("[RequestGetYqState]", "t" + taskIDa[i].Trim()), ref RecString);
            if ((Result_Master.Trim() == "stop" && Result_Remote == "stop") || (Result_Master.Trim() == "-2" && Result_Remote == "-2"))			//任务是未运行的
            {
                buff_process.Send_tcpc_Client(Client_1, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));		//直接发送删除命令
                buff_process.Send_tcpc_Client(Client_2, 10000, SyncController.ProcessSendTitle("[RequestDeleteYq]", "f" + taskIDa[i].Trim()));
            }
            else			//其他的情况都是运行中的不是可以启动的
            {
                MessageBox.Show("当前任务运行中...停止任务才能删除!", "信息提示");
                return;
            }
        }

        if (taskIDa.Length > 0)
        {
            int RowNum = dataGridView1.RowCount;
            for (int j = RowNum - 1; j >= 0; j--)	//列表从下往上删除
            {
                // Rows are matched by the name text in column 1 rather than by checkbox or Tag,
                // and every row with that name is removed.
                String TaskName = dataGridView1.Rows[j].Cells[1].Value.ToString().Trim();
                if (DelTaskName.Trim() == TaskName.Trim())
                {
                    sytemex.IniFile system = new sytemex.IniFile(Application.StartupPath + "\\system.ini");
                    string tasklist = system.IniReadValue("system", "task");
                    // Here the name itself, without "Task_", is the value removed from the stored
                    // task list.
                    system.IniWriteValue("system", "task", tasklist.Replace("[*1sp1*]" + TaskName + "[*1sp1*]", ""));	//因为是全局变量，所以实际上修改的全局变量

                    File.Delete(sytemex.CommClass.TaskconfigFilePath + "Task_" + TaskName + ".ini");	//删除ini配置文件
                    dataGridView1.Rows.RemoveAt(j);
                }
            }
        }
    }

    /// <summary>
    /// 初始化列表集合
    /// </summary>
    public void InitDgwList()
    {
        //获取可显示的窗口
        DataGridView _dg1 = (DataGridView)Application.OpenForms["JG_Work_Form"].Controls["dataGridView1"];
        // All four forms must already be open: OpenForms yields null for a name that isn't open,
        // the Controls access then throws, and nothing is added to TaskDgwList.
        DataGridView _dg2 = (DataGridView)Application.OpenForms["File_Sync_Work_Form"].Controls["dataGridView1"];
        DataGridView _dg3 = (DataGridView)Application.OpenForms["File_Backup_Work_Form"].Controls["dataGridView1"];
        DataGridView _dg4 = (DataGridView)Application.OpenForms["File_Hf_Work_Form"].Controls["dataGridView1"];


        //任务集合
        TaskDgwList.Add(_dg1);
        // Grids are appended and never cleared, so a second call lists each grid twice and
        // sync_log then updates each matching row twice.
        TaskDgwList.Add(_dg2);
        TaskDgwList.Add(_dg3);
        TaskDgwList.Add(_dg4);
    }
	

	//更新数据状态
    public void sync_log(string s)
    {
        try
        {
            // Expects fields joined by "[1*sp*1]": the task name prefixed "任务名称:", the state
            // prefixed "任务状态:", and in the fourth field a detail prefixed "详细信息:". A message with
            // fewer than three fields is ignored.
            string[] split_data = s.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
            if (split_data.Length > 2)
            {
                // The labels are stripped, so "任务名称:Task_5" yields "Task_5".
                string _server_taskname = split_data[0].Trim().Replace("任务名称:", "").Trim();
                string _server_taskstate = split_data[1].Trim().Replace("任务状态:", "").Trim();

                //将符合工作的列表地行数和状态显示在主窗口上，否则是不更新状态的，直接exit；
                for (int jj = 0; jj < TaskDgwList.Count; jj++)
                {
                    // With TaskDgwList empty nothing is updated, which is why InitDgwList has to
                    // have run first.
                    DataGridView _temp_dgw = (DataGridView)TaskDgwList[jj];
                    //遍历每个dgw
                    for (int y = 0; y < _temp_dgw.RowCount; y++)
                    {
                        // A row matches when column 1 equals the server's name or the name with
                        // "Task_" removed, so a row showing "5" matches "Task_5".
                        if (_temp_dgw[1, y].Value.ToString().Trim() == _server_taskname.Trim()
                            ||
                              _temp_dgw[1, y].Value.ToString().Trim() == _server_taskname.Trim().Replace("Task_", "")
                            )
                        {
                            // The sibling grid named "dataGridView2" on the same parent holds
                            // details for one task: its column 1 of row 0 is compared to the name,
                            // and only on a match does row 9 receive the detail text.
                            DataGridView _temp_dgw2 = (DataGridView)_temp_dgw.Parent.Controls["dataGridView2"];//获取运行时耗费的系统资源
                            if (_temp_dgw2[1, 0].Value.ToString().Trim() == _server_taskname.Trim())
                            {
                                _temp_dgw2[1, 9].Value = split_data[3].Trim().Replace("详细信息:", "").Trim();
                            }
                            // Codes are mapped by substring replacement, so "start" becomes
                            // "任务正在运行..." and an unknown code is shown as received.
                            _temp_dgw[4, y].Value =
                                            _server_taskstate.Replace("start", "任务正在运行...")
                                            .Replace("stop", "任务停止.")
                                            .Replace("-2", "未运行")
                                            .Replace("suspend", "任务暂停中.");
                            // Column 5 records the local time of the last update.
                            _temp_dgw[5, y].Value = DateTime.Now.ToString();
                        }
                    }
                     
                }
            }
        }
        catch (Exception exc)
        {
            // Any failure ends the update silently; rows updated before it keep their new values
            // and the message is not logged.
            string _exc = exc.Message;
        }
    }

    //格式化发送到客户端的串，因为服务端有大量的连接，需要知道它是操作信息/进度通知等，因为前面40个字节都代表了信息类型，所以要对要发送的串进行格式化
    static public string ProcessSendTitle(string _Title, string _TitleContent)	//对_Title对象加上字符	
    {
        // Returned unchanged when the title is over 40 characters, and the content is then
        // dropped.
        string _NewTitle = "-1";
        if (_Title.Length <= 40)
        {
            _NewTitle = _Title;
            int _TitleNum = _NewTitle.Length;
            // Pads the title with spaces to exactly 40 characters before the content is appended,
            // so "[RequestGetYqState]", which has 19 characters, gets 21 spaces before "t12".
            for (int i = _TitleNum; i < 40; i++)
            {
                _NewTitle = _NewTitle + " ";
            }
            _NewTitle = _NewTitle + _TitleContent;
        }
        return _NewTitle;
    }

    //转义SQL字符串中的单引号
    private static string SqlText(string value)
    {
        // Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
        // becomes it''s; null becomes an empty string.
        return value == null ? "" : value.Replace("'", "''");
    }

    /// <summary>
    /// 加载信任鏈接列表
    /// </summary>
    public void Load_dg_tv1(DataGridView dg, System.Windows.Forms.TreeView tv1)
    {
        // Any failure, such as a tree with no root node, is written to the log file instead of
        // being shown.
        try
        {
            //---------------------------加载树菜单--------------------------------//
            tv1.Nodes[0].Nodes.Clear();
            //---------------------------加载鏈接列表--------------------------------//
            dg.Rows.Clear();
            // Both the grid and the first root's child nodes were cleared above before refilling,
            // so repeated calls don't duplicate entries.
            sytemex.IniFile inif = new sytemex.IniFile(Application.StartupPath + "\\system.ini");
            string iplist = inif.IniReadValue("system", "iplist");
            string[] iplistarry = iplist.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < iplistarry.Length; i++)
            {
                dg.Rows.Add();
                // Column 0 is a 1-based row number; the remaining columns are fixed labels plus
                // the shared port.
                dg.Rows[i].Cells[0].Value = Convert.ToString(i + 1);
                dg.Rows[i].Cells[1].Value = iplistarry[i].Trim();
                dg.Rows[i].Cells[2].Value = "客户端";
                dg.Rows[i].Cells[3].Value = "TCP/IP";
                dg.Rows[i].Cells[4].Value = port;

                //-------------------------加载菜单树--------------------------------
                tv1.Nodes[0].Nodes.Add(iplistarry[i].ToString());

            }
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }

    }
    
    /// <summary>
    /// 刪除服務器授權
    /// </summary>
    /// <param name="tv1"></param>
    public void ServerForm_del_server_info(TreeView tv1)
    {
        try
        {
            new local();
            // The selected tree node's text is taken as the IP; with no selection the access
            // throws and the error is only logged.
            string ipaddress = tv1.SelectedNode.Text.Trim();

            sytemex.IniFile inif = new sytemex.IniFile(Application.StartupPath + "\\system.ini");
            string iplist = inif.IniReadValue("system", "iplist");
            // Removes the entry together with both of its markers, the same markers checkipcount
            // and Load_dg_tv1 split on; nothing changes if the IP isn't stored in that wrapped
            // form.
            iplist = iplist.Replace("[*1sp1*]" + ipaddress.Trim() + "[*1sp1*]", "");
            inif.IniWriteValue("system", "iplist", iplist);
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }

    //将数据库列表处理
    public ArrayList get_dbs(string dbs_str)
    {
        // Returns a list of names; an input with no "[***]" comes back as a one-item list holding
        // the whole input, even when it is empty.
        ArrayList _dbs_al = new ArrayList();
        if (dbs_str.IndexOf("[***]") >= 0)
        {
            // Markers are folded to "*" and the string scanned a character at a time, adding a
            // piece only when a "*" follows it: "a[***]b[***]" gives a and b, while in "a[***]b"
            // the trailing b has no marker after it and is not added. A literal "*" in the input
            // also splits.
            dbs_str = dbs_str.Replace("[***]", "*");
            string _temp_dbs = "";
            for (int j = 0; j < dbs_str.Length; j++)
            {
                if (dbs_str.Substring(j, 1) == "*")
                {
                    _dbs_al.Add(_temp_dbs);
                    _temp_dbs = "";
                }
                else
                {
                    _temp_dbs = _temp_dbs + dbs_str.Substring(j, 1);
                }
            }
        }
        else
        {
            _dbs_al.Add(dbs_str);
        }
        return _dbs_al;
    }
    //日志搜索
    public void log_search(string time1, string time2, ListBox lb1,string log_class)
    {
        // Failures are written to the log file; the list box may then be left cleared or partly
        // filled.
        try
        {
            local lo = new local();
            // The two dates and the class are quote-escaped into a BETWEEN filter; only the id
            // column of each match is kept.
            ArrayList log_all_id = lo.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + SqlText(time1) + "' AND '" + SqlText(time2) + "')  and log_class='"+SqlText(log_class.Trim())+"'", "id");
            lb1.Items.Clear();
            for (int i = 0; i < log_all_id.Count; i++)
            {
                // Content and date are fetched by id in two further queries per record.
                string logtect = lo.GetFieldValue("select logcontent from log_table where id=" + log_all_id[i].ToString(), "logcontent");
                string m_date = lo.GetFieldValue("select m_date from log_table where id=" + log_all_id[i].ToString(), "m_date");
                // Each list entry is the content, a run of spaces, then the date.
                lb1.Items.Add(logtect + "             " + m_date);
            }
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    //導出日誌
    public void export_log(Form jd, string time1, string time2, string log_class)
    {
        try
        {
            // The progress form is looked up as "jd" among the open forms after being shown, so
            // the passed form has to carry that name and a "progressBar1" control.
            jd.Show();
            ProgressBar msgpgb = (ProgressBar)Application.OpenForms["jd"].Controls["progressBar1"];

            local lo = new local();
            ArrayList log_all_id = lo.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + SqlText(time1) + "' AND '" + SqlText(time2) + "') and  log_class='" + SqlText(log_class.Trim()) + "'", "id");
            // Jet OLE DB writes to the workbook 日志导出.xls by a relative path, so the file is
            // resolved against the process's current directory.
            string strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=日志导出.xls;Extended Properties=\"Excel 8.0;HDR=YES;\"";
            OleDbConnection conn = new OleDbConnection(strCon);
            // Maximum is the record count plus one because the bar steps once before the loop and
            // once per record; starting from 0, three records end at 4 of 4.
            msgpgb.Maximum = log_all_id.Count + 1;
            msgpgb.Value = msgpgb.Value + 1;
            for (int i = 0; i < log_all_id.Count; i++)
            {
                string logtect = lo.GetFieldValue("select logcontent from log_table where id=" + log_all_id[i].ToString(), "logcontent");
                string m_date = lo.GetFieldValue("select m_date from log_table where id=" + log_all_id[i].ToString(), "m_date");

                // OleDb binds "?" placeholders by position, so the three parameters must be added
                // in column order; their names are not used for matching.
                OleDbCommand cmd = new OleDbCommand("insert into [Sheet1$](id,日志,日期)values(?,?,?)", conn);
                cmd.Parameters.AddWithValue("@id", log_all_id[i].ToString());
                cmd.Parameters.AddWithValue("@logcontent", (object)logtect ?? "");
                cmd.Parameters.AddWithValue("@m_date", (object)m_date ?? "");
                // The connection is closed and reopened around every insert.
                conn.Close();
                conn.Open();
                cmd.ExecuteNonQuery();
                msgpgb.Value = msgpgb.Value + 1;
            }
            conn.Close();
            jd.Close();
            // With no matching records nothing is written, and this message appears after the
            // progress form has closed.
            if (log_all_id.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("没有日志!", "提示");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("导出成功!");
            }
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    //删除日志
    public void del_log(Form jd, string time1, string time2, string log_class)
    {
        try
        {
            jd.Show();
            ProgressBar msgpgb = (ProgressBar)Application.OpenForms["jd"].Controls["progressBar1"];

            local lo = new local();
            ArrayList log_all_id = lo.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + SqlText(time1) + "' AND '" + SqlText(time2) + "')  and log_class='" + SqlText(log_class.Trim()) + "'", "id");
            msgpgb.Maximum = log_all_id.Count + 1;
            msgpgb.Value = msgpgb.Value + 1;
            for (int i = 0; i < log_all_id.Count; i++)
            {
               // Rows are deleted one id at a time, each in its own statement, stepping the bar
               // after each.
               lo.ExecuteSysDbNonQuery("delete from log_table where id="+log_all_id[i].ToString());
                msgpgb.Value = msgpgb.Value + 1;
            }
            jd.Close();
            if (log_all_id.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("没有日志!", "提示");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("删除成功!");
            }
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    //增加日志
    public static void add_log(string log_class,string log_content)
    {
        try
        {
            local lo = new local();
            // Only content and class are written, both trimmed and quote-escaped. A failure goes
            // to the log file, so callers never see an exception from here.
            lo.ExecuteSysDbNonQuery("insert into  log_table(logcontent,log_class)values('" + SqlText(log_content.Trim()) + "','"+SqlText(log_class.Trim())+"')");
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    //加载用戶
    public void load_user(System.Windows.Forms.DataGridView dg)
    {
        try
        {
            local lo = new local();
            // Ids are read in ascending order; username and reg_date then come from two queries
            // per id, and the checkbox column starts unchecked.
            ArrayList userid = lo.GetFieldValueList("select id from usertable order by id", "id");
            dg.Rows.Clear();
            for (int i = 0; i < userid.Count; i++)
            {
                string username = lo.GetFieldValue("select username from usertable where id='" + userid[i].ToString().Trim() + "'", "username");
                string reg_date = lo.GetFieldValue("select reg_date from usertable where id='" + userid[i].ToString().Trim() + "'", "reg_date");
                dg.Rows.Add();
                dg.Rows[i].Cells[0].Value = false;
                dg.Rows[i].Cells[1].Value = username;
                dg.Rows[i].Cells[2].Value = reg_date;
            }            
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    //加载工作列表（实时备份中的所有工作）
    public static void load_all_work_list()
    {
        try
        {
            ArrayList dgw_list = new ArrayList();

            // The null checks guard the control lookup only; if one of these forms isn't open, the
            // Controls access throws and the whole refresh ends in the catch.
            DataGridView _temp_file_dgw = (DataGridView)Application.OpenForms["File_Sync_Work_Form"].Controls["dataGridView1"];
            if (_temp_file_dgw != null)
            {
                dgw_list.Add(_temp_file_dgw);
            }
            _temp_file_dgw = (DataGridView)Application.OpenForms["File_Backup_Work_Form"].Controls["dataGridView1"];
            if (_temp_file_dgw != null)
            {
                dgw_list.Add(_temp_file_dgw);
            }
            _temp_file_dgw = (DataGridView)Application.OpenForms["Db_Sync_Work_Form"].Controls["dataGridView1"];
            if (_temp_file_dgw != null)
            {
                dgw_list.Add(_temp_file_dgw);
            }
            _temp_file_dgw = (DataGridView)Application.OpenForms["Db_Backup_Work_Form"].Controls["dataGridView1"];
            if (_temp_file_dgw != null)
            {
                dgw_list.Add(_temp_file_dgw);
            }
            // The run-info grid is cleared and refilled, not merged.
            DataGridView _dgw1 = (DataGridView)Application.OpenForms["SystemRunInfo_Form"].Controls["dataGridView1"];
            if (_temp_file_dgw != null)
            {
                _dgw1.Rows.Clear();
            }
            for (int j = 0; j < dgw_list.Count; j++)
            {
                DataGridView _temp_dgw = (DataGridView)dgw_list[j];

                for (int k = 0; k < _temp_dgw.Rows.Count; k++)
                {
                    // Columns 1 to 5 of each source row become columns 0 to 4, appended in the
                    // form order above.
                    _dgw1.Rows.Add();
                    _dgw1.Rows[_dgw1.Rows.Count - 1].Cells[0].Value = _temp_dgw.Rows[k].Cells[1].Value;
                    _dgw1.Rows[_dgw1.Rows.Count - 1].Cells[1].Value = _temp_dgw.Rows[k].Cells[2].Value;
                    _dgw1.Rows[_dgw1.Rows.Count - 1].Cells[2].Value = _temp_dgw.Rows[k].Cells[3].Value;
                    _dgw1.Rows[_dgw1.Rows.Count - 1].Cells[3].Value = _temp_dgw.Rows[k].Cells[4].Value;
                    _dgw1.Rows[_dgw1.Rows.Count - 1].Cells[4].Value = _temp_dgw.Rows[k].Cells[5].Value;
                }

            }
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }
    //将数据库加载到数组中
    public ArrayList dbs_list(string dbs_str)
    {
        // Splits on commas, keeping empty pieces between them but dropping an empty last piece:
        // "a,,b" gives a, "", b and "a,b," gives a, b; an empty input gives an empty list.
        string _temp_dbs = "";
        ArrayList _dbs_al = new ArrayList();
        for (int j = 0; j < dbs_str.Length; j++)
        {
            if (dbs_str.Substring(j, 1) == ",")
            {
                _dbs_al.Add(_temp_dbs);
                _temp_dbs = "";
            }
            else
            {
                _temp_dbs = _temp_dbs + dbs_str.Substring(j, 1);
            }
        }
        if (_temp_dbs.Length > 0)
        {
            _dbs_al.Add(_temp_dbs);
        }
        return _dbs_al;
    }
    //将数字转换成相应的单位
    public string FormatSize(string s)
    {
        double size = Convert.ToDouble(s);
        double size_temp = 0;
        size_temp = (size ) / 1024;
        // Each larger unit overwrites the result when the value in that unit falls in [1, 1024):
        // 1536 gives 1.5K and 5,000,000 gives 4.8M. Below 1024 bytes the kilobyte fraction is kept
        // with a "B" suffix, so 512 gives 0.5B.
        string result = size_temp.ToString("0.0") + "B";
        if (size_temp >= 1 && size_temp < 1024)
        {
            result = size_temp.ToString("0.0")+ "K";
        }

        size_temp = (size ) / 1024 / 1024;
        if (size_temp >= 1 && size_temp < 1024)
        {
            result = size_temp.ToString("0.0") + "M";
        }

        size_temp = (size) / 1024 / 1024 / 1024;
        if (size_temp >= 1 && size_temp < 1024)
        {
            result = size_temp.ToString("0.0") + "G";
        }
        size_temp = (size ) / 1024 / 1024 / 1024 / 1024;
        if (size_temp >= 1 && size_temp < 1024)
        {
            // Terabytes are shown without a decimal place.
            result = size_temp.ToString("0") + "T";
        }
        // Every "0.0" in the text becomes "0.1", so a zero size shows as 0.1B.
        result = result.Replace("0.0", "0.1");
        return result;
    }
    //实时备份的serverip,port
    public void get_serverip_port(string workname, out string _serverip, out string _port)
    {
        // Two chained lookups: the work's remote IP from sql_backup_sync_t, then that IP's port
        // from ServerT, with the IP found used as the key.
        local lo = new local();
        _serverip = lo.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + SqlText(workname) + "'", "remoteip");
        _port = lo.GetFieldValue("select port from ServerT where serverip='" + SqlText(_serverip) + "'", "port");
    }
    //db2定时备份系统自身数据库
    public void backup_work()
    {
        // Never returns unless an exception escapes the inner handlers, so it blocks the calling
        // thread indefinitely, sleeping between cycles.
        try
        {
            local lo = new local();
            Tran_Client tran_c = new Tran_Client();
            // Starts at one minute; later cycles keep whatever interval the most recent backup
            // chose.
            int _backup_interval = 60000;
            while (true)
            {
                // A blank flag skips the work and only sleeps.
                if (_backup_sytemex_sys_db_flag.Trim() != "")
                {
                    ArrayList dgw_list = new ArrayList();

                    Form _backup_form = Application.OpenForms["File_Backup_Work_Form"];
                    // Here a closed form yields null and is skipped instead of throwing.
                    DataGridView _temp_file_dgw = _backup_form == null ? null : (DataGridView)_backup_form.Controls["dataGridView1"];
                    if (_temp_file_dgw != null)
                    {
                        dgw_list.Add(_temp_file_dgw);
                    }
                    _backup_form = Application.OpenForms["Db_Backup_Work_Form"];
                    _temp_file_dgw = _backup_form == null ? null : (DataGridView)_backup_form.Controls["dataGridView1"];
                    if (_temp_file_dgw != null)
                    {
                        dgw_list.Add(_temp_file_dgw);
                    }

                    bool _while_flag = false;
                    for (int j = 0; j < dgw_list.Count; j++)
                    {
                        //workname（数据库备份/文件备份）/状态（数据库备份/文件备份）
                        DataGridView _temp_dgw = (DataGridView)dgw_list[j];
                        for (int k = 0; k < _temp_dgw.Rows.Count; k++)
                        {
                            //备份
                            string _workname = _temp_dgw.Rows[k].Cells[1].Value.ToString();
                            string _type = _temp_dgw.Rows[k].Cells[4].Value.ToString();
                            // Only the first row whose column 4 mentions 数据库 or 文件 is used; its
                            // work name picks the destination server, port and remote temp folder,
                            // and one backup is sent per cycle.
                            if (_type.IndexOf("数据库") >= 0 || _type.IndexOf("文件") >= 0)
                            {
                                string _serverip = lo.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + SqlText(_workname) + "'", "remoteip").Trim();
                                string _port = lo.GetFieldValue("select port from ServerT where serverip='" + SqlText(_serverip.Trim()) + "'", "port").Trim();
                                string _remote_tmp = lo.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + SqlText(_workname) + "'", "remote_tmp").Trim();
                                try
                                {
                                    // The previous backup file is removed first, ignoring any
                                    // error, so the BACKUP statement does not append to an older
                                    // backup set in the same file.
                                    File.Delete(Application.StartupPath + "\\sytemex_sys_db.sytemex");
                                }
                                catch
                                {
                                }
                                // Backup history for sytemex_sys_db is cleared in msdb, then a
                                // full backup is written to the startup folder.
                                lo.ExecuteMasterNonQuery("use msdb exec sp_delete_database_backuphistory  'sytemex_sys_db'");
                                lo.ExecuteMasterNonQuery("backup database sytemex_sys_db to disk='" + Application.StartupPath + "\\sytemex_sys_db.sytemex'");
                                //判断文件大小，决定每次检测等待时间
                                try
                                {
                                    FileInfo _ddd = new FileInfo(Application.StartupPath + "\\sytemex_sys_db.sytemex");
                                    // The interval follows the backup size in whole megabytes by
                                    // integer division: under 30 gives 1 minute, under 100 gives
                                    // 10 minutes, under 600 gives 30 minutes, under 100000 gives 2
                                    // hours. A 250 MB file gives 1,800,000 ms; anything larger
                                    // leaves the previous value.
                                    if (_ddd.Length / 1024 / 1024 < 30)
                                    {
                                        _backup_interval = 60000;
                                    }
                                    else if (_ddd.Length / 1024 / 1024 < 100)
                                    {
                                        _backup_interval = 600000;
                                    }
                                    else if (_ddd.Length / 1024 / 1024 < 600)
                                    {
                                        _backup_interval = 1800000;
                                    }
                                    else if (_ddd.Length / 1024 / 1024 < 100000)
                                    {
                                        _backup_interval = 7200000;
                                    }
                                }
                                catch
                                {
                                }
                                //传数据库/传文件
                                tran_c.Send_dbs_file(Application.StartupPath + "\\sytemex_sys_db.sytemex", _remote_tmp + "\\sytemex_sys_db.sytemex", _serverip, _port, "[get_full_mssql_backup_db]");
                                _while_flag = true;
                                // The flag lets the outer grid loop stop as well once one backup
                                // has been sent.
                                break;
                            }
                        }
                        if (_while_flag)
                        {
                            break;
                        }
                    }
                }
                // The sleep uses the interval from the latest backup, even on cycles where the
                // flag is blank.
                Thread.Sleep(_backup_interval);
            }
        }
        catch (Exception exc)
        {
            write_log(exc.Message.ToString());
        }
    }
    /// <summary>
    /// Converts an interval such as "5分钟" to milliseconds as text, here 300000. Units 秒, 分钟, 小时 and
    /// 天 multiply by 1000, 60000, 3,600,000 and 86,400,000, and the unit must follow at least one
    /// character since IndexOf has to be above 0. Text with no unit, or whose number fails to
    /// parse, normally yields "60000".
    /// </summary>
    public string time_result(string get_txt_time)
    {
        string result = "60000";
        try
        {
            string _temptimes_flag = get_txt_time.Trim();
            if (get_txt_time.Trim().IndexOf("秒") > 0)
            {
                result = Convert.ToString(Convert.ToInt64(_temptimes_flag.Trim().Replace("秒", "").Trim()) * 1000);
            }
            if (get_txt_time.Trim().IndexOf("分钟") > 0)
            {
                result = Convert.ToString(Convert.ToInt64(_temptimes_flag.Replace("分钟", "").Trim()) * 60000);
            }
            if (get_txt_time.Trim().IndexOf("小时") > 0)
            {
                result = Convert.ToString(Convert.ToInt64(_temptimes_flag.Replace("小时", "").Trim()) * 60000 * 60);
            }
            if (get_txt_time.Trim().IndexOf("天") > 0)
            {
                result = Convert.ToString(Convert.ToInt64(_temptimes_flag.Replace("天", "").Trim()) * 60000 * 60 * 24);
            }
        }
        catch
        {
        }
        return result;
    }
    #region 系统日志文件记录
    /// <summary>
    /// Appends the text and a timestamp to sytemex_log.log in the startup folder and swallows every
    /// error, so it never throws into the many catch blocks that call it.
    /// </summary>
    public static void write_log(string s)
    {
        try
        {
            StreamWriter sr = File.AppendText(Application.StartupPath + "\\sytemex_log.log");
            sr.WriteLine(s.Trim() + " " + DateTime.Now.ToString().Trim());
            sr.Flush();
            sr.Close();
            // The file is reopened only to read its length; once it exceeds 20 MB in whole
            // megabytes (21 MB or more), it is deleted outright rather than trimmed, and the next
            // write starts a new file.
            FileStream _fs = new FileStream(Application.StartupPath + "\\sytemex_log.log", FileMode.Open, FileAccess.Read);

            long s1 = _fs.Length;
            _fs.Close();
            if ((s1 / 1024) / 1024 > 20)
            {
                try
                {
                    File.Delete(Application.StartupPath + "\\sytemex_log.log");
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Appends one trimmed line, creating the file if it is absent; errors are ignored.
    /// </summary>
    public static void write_addoredit_f(string filename, string data)
    {
        try
        {
            StreamWriter sr = File.AppendText(filename);
            sr.WriteLine(data.Trim());
            sr.Flush();
            sr.Close();
        }
        catch
        {
        }
    }
    /// <summary>
    /// 读出文件内容
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static ArrayList read_all(string filename)
    {
        // Returns every line; a missing file gives an empty list, and a read error returns the
        // lines gathered before it.
        ArrayList _all = new ArrayList();
        try
        {
            if (File.Exists(filename.Trim()))
            {
                StreamReader sr = File.OpenText(filename.Trim());
                string s = null;
                while ((s = sr.ReadLine()) != null)
                {
                    _all.Add(s);
                }
                sr.Close();
            }
        }
        catch (Exception)
        {
        }
        return _all;
    }
    /// <summary>
    /// 插入数据
    /// </summary>
    /// <param name="data"></param>
    /// <param name="filename"></param>
    public static void insert_m(string data, string filename)
    {
        // Same append as write_addoredit_f with the arguments in the other order, and errors are
        // shown in a message box instead of ignored.
        try
        {
            StreamWriter sr = File.AppendText(filename.Trim());
            sr.WriteLine(data.Trim());
            sr.Flush();
            sr.Close();
        }
        catch (Exception exc)
        {
            MessageBox.Show(exc.Message.ToString());
        }
    }
    /// <summary>
    /// 删除数据
    /// </summary>
    /// <param name="data"></param>
    /// <param name="filename"></param>
    public static void RemoveLinesContaining(string data, string filename)
    {
        try
        {
            // A blank data string is skipped: IndexOf with an empty string matches every line,
            // which would empty the file.
            if (data.Trim().Length > 0)
            {
                // Kept lines go to log_tmp.log in the startup folder, which afterwards overwrites
                // the target file and is deleted.
                StreamWriter sr = File.AppendText(Application.StartupPath + "\\log_tmp.log");
                try
                {
                    StreamReader sr1 = File.OpenText(filename.Trim());
                    string s = null;

                    while ((s = sr1.ReadLine()) != null)
                    {
                        // Any line containing data anywhere is dropped; the rest keep their order.
                        if (s.IndexOf(data) < 0)
                        {
                            sr.WriteLine(s);
                        }
                    }
                    sr1.Close();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message.ToString());
                }
                sr.Flush();
                sr.Close();
                File.Copy(Application.StartupPath + "\\log_tmp.log", filename.Trim(), true);
                File.Delete(Application.StartupPath + "\\log_tmp.log");
            }

        }
        catch
        {

        }
    }
    /// <summary>
    /// 读出log文件内容
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static ArrayList read_log_all(string filename)
    {
        // Same behaviour as read_all: missing file gives an empty list, and a read error returns
        // the lines read so far.
        ArrayList _all = new ArrayList();
        try
        {
            if (File.Exists(filename.Trim()))
            {
                StreamReader sr = File.OpenText(filename.Trim());
                string s = null;
                while ((s = sr.ReadLine()) != null)
                {
                    _all.Add(s);
                }
                sr.Close();
            }
        }
        catch (Exception)
        {
        }
        return _all;
    }
    #endregion

    #region  增量数据封包解包功能
    /// <summary>
    /// 取文件的MD5值
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string Get_FileMD5(string path)
    {
        try
        {
            // FileShare.Read lets other readers keep the file open while it is hashed. The digest
            // becomes 32 uppercase hex characters once the dashes from BitConverter are removed;
            // any failure, such as a missing file, returns an empty string.
            FileStream _MDhash = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(_MDhash);
            string _FileMd5 = BitConverter.ToString(retVal);
            _FileMd5 = _FileMd5.Replace("-", "");
            _MDhash.Close();
            return _FileMd5;
        }
        catch (Exception)
        {
            return "";
        }
    }

    /// <summary>
    /// Appends one trimmed line like write_addoredit_f with the arguments in the other order;
    /// errors are ignored.
    /// </summary>
    public static void write_del_f(string s, string filename)
    {
        try
        {
            StreamWriter sr = File.AppendText(filename.Trim());
            sr.WriteLine(s.Trim());
            sr.Flush();
            sr.Close();
        }
        catch
        {
        }
    }
    #endregion
}
