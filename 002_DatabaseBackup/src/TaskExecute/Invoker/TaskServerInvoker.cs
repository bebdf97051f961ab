/*
 * Sets up and runs a task in one of three shapes, chosen in the constructor from the task type and
 * the IP addresses. The first is a backup that monitors data and streams it to the backup host.
 * The second is a recovery on this backup machine that merges restored data into a local folder.
 * The third is a recovery to another machine that collects backup sets and sends them over the
 * network. Start runs the base start; for backups it also starts network sending and the timer. It
 * then blocks on mre until Stop or a recovery error sets it. OnTaskCompleted and OnOccurError
 * route receiver events by receiver type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DatabaseBackup.TaskExecute.Receiver;
using DatabaseBackup.Utilities.DB;
using System.Net.Sockets;
using DatabaseBackup.TaskClass;
using DatabaseBackup.TaskExecute.Receiver.Backup;
using System.Threading;
using DatabaseBackup.TaskExecute.Base;
using System.IO;
using DatabaseBackup.TaskExecute.Receiver.Restore;
using DatabaseBackup.Utilities;
using DatabaseBackup.Transmission;
using DatabaseBackup.LogClass;

namespace DatabaseBackup.TaskExecute.Invoker
{
    /// <summary>
    /// 这个对象服务于备份服务器自动备份任务
    /// 和现场服务器的恢复任务
    /// </summary>
    public class TaskServerInvoker : TaskExecuteBase
    {
        /// <summary>
        /// Assigned only in the backup and remote-recovery shapes; in the local-recovery shape it
        /// stays null. It is also kept out of ReceiverList, so Start and Stop drive it directly.
        /// </summary>
        private NetSendData netSendData;

        public TaskServerInvoker(String taskID) : base(taskID,null,null)
        {
            if (TaskInstance.Task.Tasktype == TaskType.Backup)
            {
                // A backup cannot run without a backup host, so a missing IP or port aborts
                // construction.
                if (string.IsNullOrEmpty(TaskInstance.Remote.BackUpIP) ||
                    string.IsNullOrEmpty(TaskInstance.Remote.BackUpPort))
                    throw new Exception("没有设置备份机的IP或端口!");

                if (TaskInstance.Task.Datatype == DataType.SqlServer)
                {
                    string user = TaskInstance.Master.User;
                    string pwd = TaskInstance.Master.Pwd;
                    // For SQL Server, only the first key that SidDictionary's enumerator yields
                    // becomes the database name for SqlDbOperate.
                    Dictionary<string, Dictionary<string, string>>.KeyCollection sids =
                    TaskInstance.Master.SidDictionary.Keys;
                    IEnumerator<string> et = sids.GetEnumerator();
                    et.MoveNext();
                    string sid = et.Current;
                    DatabaseOperation = new SqlDbOperate(TaskInstance.Master.MasterIP, sid, user, pwd);
                }
                //创建与备份服务器的连接
                TcpClient client = CreateConnection(taskID);
                // The connection uses the same handshake as the other tasks and is wrapped
                // together with the shared logger.
                SendFileOpWraper =
                    new SendFileOpWraper(client, LogManager.GetInstance());

                #region 添加本类数据监控器
                // 添加完整数据监控器
                FileSystemDataMon fileSystemDataMonor = new FileSystemDataMon(this, DataDeleteOption.RealDelete);
                fileSystemDataMonor.AsyncMode = OperCommOption.Sync;
                ReceiverList.Add(fileSystemDataMonor);

                // 添加增量数据监控器
                PublicCoreDataMon publicCoreDataMonor = new PublicCoreDataMon(this);
                publicCoreDataMonor.AsyncMode = OperCommOption.Sync;
                ReceiverList.Add(publicCoreDataMonor);

                //数据库日志监控器
                if (TaskInstance.Task.Datatype == DataType.SqlServer)
                {
                    FileSystemLengthMon fileSystemLengthMonor = new FileSystemLengthMon(this);
                    ReceiverList.Add(fileSystemLengthMonor);
                }

                // 添加数据接收处理器
                BackupMainData backupMainDataer = new BackupMainData(this);
                ReceiverList.Add(backupMainDataer);

                #endregion

                //网络传送线程
                netSendData = new NetSendData(this, DataOperateOption.Backup);
                //添加数据文件处理队列路径信息
                Dictionary<string, Dictionary<string, string>> keyValues = TaskInstance.Master.SidDictionary;
                // Creates one subfolder per database key under QlTempPath. For example, a key
                // "orcl" gives QlTempPath\orcl.
                foreach (KeyValuePair<string, Dictionary<string, string>> kv in keyValues)
                {
                    string key = kv.Key;
                    string filePath = Path.Combine(QlTempPath, key);
                    if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);
                }
            }
            else if (TaskInstance.Task.Tasktype == TaskType.Recovery &&
                     (TaskInstance.Remote.BackUpIP == "127.0.0.1" || TaskInstance.Master.MasterIP == TaskInstance.Remote.BackUpIP))
            {
                #region 恢复模式为先恢复至备份机,再拷贝至现场机
                // 得到备份路径
                if (String.IsNullOrEmpty(TaskInstance.Master.SourceData)) throw new Exception("恢复任务错误：配置不正确，备份集不存在。");
                string srcPath = TaskInstance.Master.SourceData;
                string[] paths =
                    srcPath.Split(new string[] { PublicResource.SplitLevel0 }, StringSplitOptions.RemoveEmptyEntries);
                string[] srcPaths =
                    paths[0].Split(new string[] { PublicResource.SplitLevel1 }, StringSplitOptions.RemoveEmptyEntries);
                if (srcPaths.Length != 2) throw new Exception("恢复任务错误：配置不正确，请检查sourcePath。");
                // srcPaths[1] becomes the merge destination below, so it is created up front.
                if (!Directory.Exists(srcPaths[1])) Directory.CreateDirectory(srcPaths[1]);

                string sid = srcPaths[0].ToLower();
                // In this shape TargetPath is where the collector looks for backup sets, while
                // merged data goes to srcPaths[1].
                string targetPath = TaskInstance.Remote.TargetPath;
                if (!StringUtilities.MatchPath(targetPath))
                {
                    throw new ArgumentException("给定参数备份集路径格式错误");
                }

                // The restore point comes from the interval strategy's SpecialRunTime.
                DateTime dt = TaskInstance.Task.IntervalPattern.IntervalStrategy.SpecialRunTime;
                RestoreDataCollect restoreDataCollect = new RestoreDataCollect(this, dt,
                                                         targetPath, sid, FindBackupSetOption.FindPre);
                // With deleteQl false, the merger keeps the incremental files after merging.
                // Setting MergeToPath sends every written file into srcPaths[1] by file name.
                RestoreDataMerger restoreDataMerger = new RestoreDataMerger(this, false);
                restoreDataMerger.MergeToPath = srcPaths[1];
                ReceiverList.Add(restoreDataCollect);
                ReceiverList.Add(restoreDataMerger);
                #endregion
            }
            else if (TaskInstance.Task.Tasktype == TaskType.Recovery &&
                     TaskInstance.Remote.BackUpIP != TaskInstance.Master.MasterIP)
            {
                

                // 得到备份路径
                if (String.IsNullOrEmpty(TaskInstance.Master.SourceData)) throw new Exception("恢复任务错误：配置不正确，备份集不存在。");
                string srcPath = TaskInstance.Master.SourceData;
                string[] paths =
                    srcPath.Split(new string[] { PublicResource.SplitLevel0 }, StringSplitOptions.RemoveEmptyEntries);
                string[] srcPaths =
                    paths[0].Split(new string[] { PublicResource.SplitLevel1 }, StringSplitOptions.RemoveEmptyEntries);
                if (srcPaths.Length != 2) throw new Exception("恢复任务错误：配置不正确，请检查sourcePath。");

                //检查客户端要恢复到的路径
                string sid = srcPaths[0].ToLower();
                string targetPath = TaskInstance.Remote.TargetPath;
                // RestoreNewPath is optional. When it is given, it must match the path format and
                // is created if missing; this constructor does nothing further with it.
                if (!String.IsNullOrEmpty(TaskInstance.Master.RestoreNewPath))
                {
                    if (!StringUtilities.MatchPath(TaskInstance.Master.RestoreNewPath))
                        throw new Exception("恢复至新路径格式非法");

                    if (!Directory.Exists(TaskInstance.Master.RestoreNewPath))
                        Directory.CreateDirectory(TaskInstance.Master.RestoreNewPath);
                }
                if (!StringUtilities.MatchPath(targetPath))
                {
                    throw new ArgumentException("给定参数备份集路径格式错误");
                }


                // The connection is opened only when both the IP and the port are set.
                if (!String.IsNullOrEmpty(TaskInstance.Remote.BackUpIP) &&
                !String.IsNullOrEmpty(TaskInstance.Remote.BackUpPort))
                {
                    TcpClient client = CreateConnection(taskID);
                    SendFileOpWraper = new SendFileOpWraper(client, LogManager.GetInstance());

                }

                DateTime spTime = TaskInstance.Task.IntervalPattern.IntervalStrategy.SpecialRunTime;
                RestoreDataCollect restoreDataCollect = new RestoreDataCollect(this, spTime,
                                                                               targetPath, sid,
                                                                               FindBackupSetOption.FindPre);
                // The sender runs in restore mode and is added after the collector, matching
                // TaskRestoreFromClient.
                netSendData = new NetSendData(this, DataOperateOption.Restore);
                ReceiverList.Add(restoreDataCollect);
                ReceiverList.Add(netSendData);
            }
            else
                throw new Exception("任务类型设置错误，或不受支持的任务类型");
        }

        /// <summary>
        /// 创建备份机连接
        /// </summary>
        /// <param name="taskID">备份任务ID</param>
        /// <returns></returns>
        private TcpClient CreateConnection(string taskID)
        {
            // Handshake: a 10000-byte buffer holds the 40-character padded command in UTF-32 (160
            // bytes) at offset 0 and "f" plus the task id from offset 160. For example, "f12"
            // occupies bytes 160 to 171. The rest stays zero and the whole buffer is written.
            TcpClient client = new TcpClient(TaskInstance.Remote.BackUpIP, Convert.ToInt32(TaskInstance.Remote.BackUpPort));

            byte[] cmd = new byte[10000];
            byte[] cmdControl = Encoding.UTF32.GetBytes("oraclebackupconnect".PadRight(40, ' '));
            Array.Copy(cmdControl, cmd, cmdControl.Length);
            byte[] cmdID = Encoding.UTF32.GetBytes("f" + taskID);
            Array.Copy(cmdID, 0, cmd, cmdControl.Length, cmdID.Length);

            client.GetStream().Write(cmd, 0, cmd.Length);

            return client;
        }



        #region 执行备份相关功能
        /// <summary>
        /// Start blocks on this event. Stop sets it, and so does every error in a recovery task.
        /// </summary>
        internal ManualResetEvent mre = new ManualResetEvent(false);
        public override void Start()
        {
            // Receivers start through the base first; the backup-only extras follow.
            base.Start();
            // 是备份任务
            if (TaskInstance.Task.Tasktype == TaskType.Backup)
            {
                // netSendData is not in ReceiverList, so base.Start does not start it, and it has
                // to be started here.
                netSendData.Start();//启动网络传送线程

                //为当前时间任务设定最后一次执行的时间
                if (TaskInstance.Task.IntervalPattern != null) TaskInstance.Task.IntervalPattern.LastTime = DateTime.Now;
                StartTimer(mre);//启动计时器
            }

            // The calling thread waits here until mre is set, and only then stops the timer.
            mre.WaitOne();
            StopTimer();
        }

        #region 计时器相关

        private TimerTask timerTask;
        /// <summary>
        /// 启动定时器
        /// </summary>
        /// <param name="mre">线程事件</param>
        private void StartTimer(ManualResetEvent mre)
        {
            //定时器对象不为空，则开始定时器功能实现
            if (TaskInstance.Task.IntervalPattern != null)
            {
                // The TimerTask is created once and reused on later starts.
                if (timerTask == null) timerTask = new TimerTask(this);
                timerTask.Start();
            }
        }

        private void StopTimer()
        {
            if (timerTask != null) timerTask.Stop();
        }

        #endregion

        #endregion


        #region 覆盖函数

        public override void Stop()
        {
            // Order matters: receivers and status stop first, then the sender or the stop request,
            // then logging and Dispose. mre is set last, so Start resumes only after cleanup.
            base.Stop();
            Status = TaskStatus.StopStatus;


            if (TaskInstance.Task.Tasktype == TaskType.Backup)
            {
                netSendData.Stop();
            }


            if (TaskInstance.Task.Tasktype == TaskType.Recovery)
            {
                // Recovery tasks record a "stop" request state under the current task id.
                TaskState.SetTaskRequestState(CurrentId, "stop");
            }

            Log.LogWrite(CurrentId, "任务运行已经停止!");
            Dispose();
            if (mre != null) mre.Set();
        }

        //总任务完成事件
        public override void OnTaskCompleted(TaskExecuteArgs e)
        {
            // Null events are ignored.
            if (e == null) return;
            // 当执行一次完全备份任务时进行额外的处理
            if (TaskInstance.Task.Tasktype == TaskType.Backup)
            {
                if (TaskInstance.Task.BackUpPattern == BackUpPattern.OnceFullBackup)
                {
                    // In once-full-backup mode, the end of BackupMainData completes the task. The
                    // OneFullBackupComplete command travels through the same queue as data, so it
                    // is handled after entries already queued.
                    if (typeof(BackupMainData) == e.OperatorCommType)
                    {
                        OnCompleted(e);
                        //结束消息投递到队列中来关闭线程池

                        SendData sd = new SendData(CurrentId,
                                                   Cmd.
                                                       OneFullBackupComplete);
                        EnQueue(sd);
                    }
                }
            }
            if (typeof(RestoreDataMerger) == e.OperatorCommType)
            {
                OnCompleted(e);
            }
            // NetSendData completion ends a recovery task, but for a backup it only stops the
            // sender. Every other receiver type, including BackupMainData and RestoreDataMerger
            // after the handling above, also reaches base.OnTaskCompleted.
            if (typeof(NetSendData) == e.OperatorCommType)
            {
                if (TaskInstance.Task.Tasktype == TaskType.Recovery)
                {
                    OnCompleted(e);
                }
                else
                    netSendData.Stop();
            }
            else
                base.OnTaskCompleted(e);
        }

        public override void OnOccurError(TaskExceptionArgs e)
        {
            // For a backup, the base handles the error first, and only an abort also stops the
            // sender.
            if (TaskInstance.Task.Tasktype == TaskType.Backup)
            {
                base.OnOccurError(e);
                if (e.ToAbort)
                {
                    netSendData.Stop();
                }
            }
            else if (TaskInstance.Task.Tasktype == TaskType.Recovery)
            {
                // For a recovery, an abort records the "stop" request before the base handles the
                // error. mre is then set for any recovery error, aborting or not, which releases
                // Start. Errors from other task types are ignored.
                if (e.ToAbort)
                {
                    TaskState.SetTaskRequestState(CurrentId, "stop");
                    
                }
                base.OnOccurError(e);
                if (mre != null) mre.Set();
            }
        }

        #endregion
    }
}
