/*
 * Collects the files needed to restore a database to a point in time and queues them as SendData
 * items on the owning TaskExecuteBase. Start runs StartProcess either on a background thread or
 * inline, depending on AsyncMode. StartProcess reads the sid's index under backupPath through
 * FileIndexUtil to pick the backup set for restoreDt, and aborts unless the time lies within
 * allowDeviation seconds of available data. It then queues every file of that set and walks the
 * set's ql index up to the restore time, queuing each entry's files in numeric order through
 * Compare, and ends with Complete. Status is shared state: Stop changes it and the ql walk checks
 * it on every pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Collections;
using DatabaseBackup.Utilities;
using DatabaseBackup.Utilities.Remote;
using DatabaseBackup.TaskExecute.Base;

namespace DatabaseBackup.TaskExecute.Receiver.Restore
{
    /// <summary>
    /// 恢复文件收集类
    /// </summary>
    public class RestoreDataCollect : OperComm,IComparer<string>
    {
        /// <summary>
        /// 备份路径
        /// </summary>
        private string backupPath;

        /// <summary>
        /// 原库ID
        /// </summary>
        private string sid;

        private FindBackupSetOption findPartten = FindBackupSetOption.FindNearest;

        /// <summary>
        /// 恢复时间
        /// </summary>
        private DateTime restoreDt;
        public DateTime RestoreDt
        {
            get { return restoreDt; }
            set { restoreDt = value; }
        }

        /// <summary>
        /// 允许偏差
        /// </summary>
        private double allowDeviation = 5;
        /// <summary>
        /// 允许偏差
        /// </summary>
        public double AllowDeviation
        {
            // Measured in seconds: StartProcess compares it with TotalSeconds of the gap between
            // the restore time and an index time; the default is 5.
            get { return allowDeviation; }
            set { allowDeviation = value; }
        }

        /// <summary>
        /// When true, the ql walk in StartProcess leaves out the final entry if the time search ran
        /// to the end of the ql index; see the seek adjustment there.
        /// </summary>
        private bool loseLastQl=false;
        public bool LoseLastQl
        {
            get
            {
                return loseLastQl;
            }
            set
            {
                loseLastQl = value;
            }
        }

        /// <summary>
        /// 构造恢复文件收集（一般的备份集都是按照目录格式存放的）
        /// </summary>
        /// <param name="taskExecuteBase"></param>
        /// <param name="restoreDt"></param>
        /// <param name="backupPath"></param>
        /// <param name="sid"></param>
        public RestoreDataCollect(TaskExecuteBase taskExecuteBase, DateTime restoreDt, string backupPath, string sid, FindBackupSetOption findBackupSetOption)
            : base(taskExecuteBase)
        {
            this.backupPath = backupPath;
            this.sid = sid;
            this.restoreDt = restoreDt;
            findPartten = findBackupSetOption;
        }

        /// <summary>
        /// Returns at once if a run is already in StartStatus, so repeated calls do not start a
        /// second collection. In async mode the background thread does not keep the process alive.
        /// </summary>
        public override void Start()
        {
            if (Status == TaskStatus.StartStatus)
                return;
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                new Thread(new ThreadStart(StartProcess)) { IsBackground = true }.Start();
            }
            else
            {
                StartProcess();
            }

        }

        /// <summary>
        /// Every return and exception still passes through the finally block, so OnTaskCompleted is
        /// raised once per run whatever the outcome; only the normal path queues Cmd.Complete.
        /// </summary>
        private void StartProcess()
        {
            try
            {
                if (TaskExecuteBase.ShowInfo)
                    TaskExecuteBase.OnDoSomething(new FilesArgs("正在准备恢复文件"));

                //模拟发放恢复数据库的文件
                string path = backupPath;
                string fileIndex = sid + "_index.index";
                string dirPath = string.Empty;

                // 首先搜索最近邻的文件
                path = backupPath;
                fileIndex = sid + "_index.index";
                // The top-level index is named after the source database id, e.g. sid db1 gives
                // db1_index.index directly under backupPath.
                string indexPath = Path.Combine(path, fileIndex);
                string[] result;
                string qlPath;
                if (File.Exists(indexPath))
                {
                    using (var fileReader = File.OpenRead(indexPath))
                    {
                        FileIndexUtil util = new FileIndexUtil(fileReader);
                        long seek = 0;
                        DateTime comparingTime;
                        // The returned fields are used as follows: [0] is the set's time, [1] its
                        // directory under backupPath, and [2] the encoded directory map for
                        // EncodPath. seek is moved by the search.
                        result = util.FindTimeDir(restoreDt, ref seek);
                        comparingTime = Convert.ToDateTime(result[0]);
                        // A matched time later than the restore time means no set at or before
                        // restoreDt was matched. The code then either accepts it within the
                        // tolerance or falls back to the previous line.
                        if (restoreDt < comparingTime)  // 最近邻的神马都木有找到，要么最前面的没目录，要么最后面的没目录，
                        {
                            if (util.PreLinePosition == 0)  // 如果前面木有目录...暂时认定前面没有有效的备份集，
                            {
                                // With no previous line the first set is accepted only when it is
                                // close enough. With allowDeviation 5, a set at 10:00:00 serves a
                                // request for 09:59:57 (3 s) but not one for 09:59:50 (10 s).
                                TimeSpan deviation = restoreDt - comparingTime;
                                double dev = Math.Abs(deviation.TotalSeconds);
                                if (dev > allowDeviation)
                                {
                                    TaskExecuteBase.EnQueue(new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "欲恢复的数据不存在", null, Cmd.Abort));
                                    return;
                                }
                            }
                            else
                            {
                                var preLine = util.ReadPreLine();
                                // result now holds the previous line's fields, so that earlier set
                                // is the one restored below.
                                result = preLine.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                                var preTime = Convert.ToDateTime(result[0]);
                                if (restoreDt < preTime)  // 这里要确保前后都没有有效的备份集
                                {
                                    TaskExecuteBase.EnQueue(new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "欲恢复的数据不存在", null, Cmd.Abort));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // 如果他上面还有现场日志的话....其实差不多
                            if (seek >= fileReader.Length) // 最近邻的是最后一个备份集，要确保
                            {
                                var qlIndexPath = Path.Combine(path, result[1]);
                                var qlPath0 = Path.Combine(qlIndexPath, "ql_index");
                                var qlIndex = Path.Combine(qlPath0, "ql_index.index");
                                if (File.Exists(qlIndex))
                                {
                                    using (var qlFileReader = File.OpenRead(qlIndex))
                                    {
                                        FileIndexUtil q_util = new FileIndexUtil(qlFileReader);
                                        string[] qlresult;
                                        // seek is reused here and overwritten by the search in the
                                        // set's ql index; the outer value is not read after this
                                        // point.
                                        qlresult = q_util.FindTimeDir(restoreDt, ref seek);
                                        if (seek >= qlFileReader.Length)
                                        {
                                            var qlCompareTime = Convert.ToDateTime(qlresult[0]);
                                            // Not an absolute value: only a request lying more
                                            // than allowDeviation seconds after the last ql entry
                                            // aborts, while a request before it gives a negative
                                            // difference and passes.
                                            if ((restoreDt - qlCompareTime).TotalSeconds > allowDeviation)
                                            {
                                                TaskExecuteBase.EnQueue(new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "欲恢复的数据不存在", null, Cmd.Abort));
                                                return;
                                            }
                                        }
                                    }
                                }
                                else  // 改时间索引
                                {
                                    // Without a ql index, the set's own time must be within
                                    // allowDeviation seconds in either direction.
                                    TimeSpan deviation = restoreDt - comparingTime;
                                    double dev = Math.Abs(deviation.TotalSeconds);
                                    if (dev > allowDeviation)
                                    {
                                        TaskExecuteBase.EnQueue(new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "欲恢复的数据不存在", null, Cmd.Abort));
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // 如果都正常的话， 把这个备份集打包，FIFO发过去
                    var dic = StringUtilities.EncodPath(result[2]);
                    string restoreNewPath = TaskExecuteBase.TaskInstance.Master.RestoreNewPath;
                    foreach (var item in dic)
                    {
                        string key = item.Key;
                        string value = item.Value;

                        // dirPath gets the same value on every pass; it is declared outside the
                        // loop because the ql step below reads ql_index under it.
                        dirPath = Path.Combine(path, result[1]);
                        string sendPath = Path.Combine(dirPath, key);
                        string[] files = Directory.GetFiles(sendPath);
                        foreach (var file in files)
                        {
                            // A non-empty RestoreNewPath sends every file, whatever its
                            // subdirectory, to that one directory under its own file name;
                            // otherwise the map's value is the target directory.
                            SendData sda = new SendData(TaskExecuteBase.CurrentId, SendDataType.Files, file, !string.IsNullOrEmpty(restoreNewPath) ? Path.Combine(restoreNewPath, StringUtilities.ExtractFilename(file)) : Path.Combine(value, StringUtilities.ExtractFilename(file)), Cmd.Restore);
                            // RemainNum records the queue length just before this item is added.
                            sda.RemainNum = TaskExecuteBase.GetQueueCount();
                            TaskExecuteBase.EnQueue(sda);
                        }
                    }
                }
                else  //就木有找到，那跑什么.....
                {
                    SendData sd = new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "任务不存在，没办法进行恢复", null, Cmd.Abort);
                    TaskExecuteBase.EnQueue(sd);
                    Status = TaskStatus.StopStatus;
                    return;
                }

                //接受转储的数据文件并解析打包写到磁盘中
                qlPath = Path.Combine(dirPath, "ql_index");
                string qlIndex0 = Path.Combine(qlPath, "ql_index.index");
                if (File.Exists(qlIndex0))
                {                    
                    using (FileIndexUtil ql_util = new FileIndexUtil(File.OpenRead(qlIndex0)))
                    {
                        long seek = 0;
                        result = ql_util.FindTimeDir(restoreDt, ref seek);
                        // The walk starts from the first line of the ql index, not from the line
                        // the search found; seek only bounds how far it goes.
                        string lines = ql_util.ReadAnyLine(0);
                        string[] infos = lines.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                        string fileName = string.Empty;
                        // A line is processed while its NextLinePosition is at or before seek.
                        // Moving seek back by one from the stream end makes a line ending exactly
                        // there fail that test, which is how LoseLastQl leaves the last entry out.
                        if (loseLastQl && seek == ql_util.GetStreamLength())
                            seek--;
                        // Stop changes Status, and this test sees the change on its next pass; the
                        // earlier set-file loop has no such check.
                        while (TaskStatus.StartStatus == Status && ql_util.NextLinePosition <= seek)
                        {
                            // Fields from index 2 on are extra pairs separated by [*2sp2*]. Each
                            // pair is queued as a RestoreFileGrow command before the files of the
                            // entry's directory.
                            if (infos.Length > 2)  // 有退路文件丢失 
                            {
                                for (int i = 2; i < infos.Length; i++)
                                {
                                    var lostInfos = infos[i].Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                                    SendData lost = new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, lostInfos[0], lostInfos[1], Cmd.RestoreFileGrow);
                                    TaskExecuteBase.EnQueue(lost);
                                }
                            }

                            AddFile(qlPath, infos[1]); // 加入一个退路文件、退路文件的路径
                            
                            lines = ql_util.ReadNextLine();
                            if (string.IsNullOrEmpty(lines)) // 由IndexUtil处设置了参数，防止流读取文件到代表修改后文件长度EOF处
                            {
                                break;
                            }
                            infos = lines.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                }

                SendData sda0 = new SendData(TaskExecuteBase.CurrentId, Cmd.Complete);
                TaskExecuteBase.EnQueue(sda0);
                Status = TaskStatus.StopStatus;
            }
            catch (Exception ex)
            {
                // Any failure queues an Abort carrying the exception message, raises OnOccurError
                // and logs the full exception text; no Complete is sent in that case.
                SendData sda0 = new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, "任务处理异常：" + ex.Message, null, Cmd.Abort);
                TaskExecuteBase.EnQueue(sda0);                
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
                LogWrite(ex.ToString());
            }
            finally
            {
                Status = TaskStatus.StopStatus;
                TaskExecuteBase.OnTaskCompleted(new TaskExecuteArgs("恢复数据的整理", GetType()));
            }
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="qlIndexPath">数据文件所属目录</param>
        /// <param name="qlFilePath">命名退路文件的文本文件名</param>
        public void AddFile(string qlIndexPath, string qlFilePath)
        {
            if (string.IsNullOrEmpty(qlIndexPath))
                throw new ArgumentNullException("qlIndexPath");
            if (string.IsNullOrEmpty(qlFilePath))
                throw new ArgumentNullException("qlFilePath");
            // Lists only the files directly in qlIndexPath combined with qlFilePath;
            // subdirectories are not searched, and a missing directory throws.
            string[] fileArry = Directory.GetFiles(Path.Combine(qlIndexPath, qlFilePath));

            //根据退路文件最小字节开始处对退路文件进行排序
            List<string> list = new List<string>();
            foreach (string file in fileArry)
            {
                string q = file;                
                list.Add(q);
            }
            // Sorting uses Compare below, so files are ordered by the number at the start of each
            // file name rather than as text.
            list.Sort(this);

            //加入队列
            foreach (string file in list)
            {
                string q = file;
                // Each file is sent to QlTempPath with "re" prefixed to its name, e.g. 4096.ql
                // becomes re4096.ql.
                SendData sda = new SendData(TaskExecuteBase.CurrentId, SendDataType.Ql, q, Path.Combine(TaskExecuteBase.QlTempPath, "re" + StringUtilities.ExtractFilename(q)), Cmd.Restore);
                sda.RemainNum = TaskExecuteBase.GetQueueCount();
                TaskExecuteBase.EnQueue(sda);
            }
        }

        /// <summary>
        /// Only changes Status; StartProcess notices it at the ql loop's next check.
        /// </summary>
        public override void Stop()
        {
            Status = TaskStatus.StopStatus;
        }

        public override void Suspend()
        {
        }

        public override void Resume()
        {
        }
        
        #region IComparer<string> 成员
        //实现比较，为了正确排序退路文件（退路文件名称是按照原始文件字节下标来命名的），这个是没有办法的方法
        public int Compare(string compareA, string compareB)
        {
            if (compareA == null || compareB == null)
                throw new ArgumentNullException();
            int indexA = compareA.LastIndexOfAny(new char[] { '\\', '/' }) + 1;    //+1 表示去除掉'\\'符号
            int indexB = compareB.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
            string tempA = compareA.Substring(indexA);
            string tempB = compareB.Substring(indexB);
            // Compares by the digits before the first dot of the name after the last '\' or '/'.
            // For example .../512.ql sorts before .../1024.ql because 512 < 1024, though as text
            // "1024" would come first. A leading part that is not a number throws from
            // Convert.ToUInt64.
            ulong A = Convert.ToUInt64(tempA.Split('.')[0]);
            ulong B = Convert.ToUInt64(tempB.Split('.')[0]);
            if (A > B)
            {
                return 1;
            }
            else if (A < B)
            {
                return -1;
            }
            else
                return 0;
        }
        #endregion
    }

}
