/*
 * Builds and runs a recovery task that gathers backup-set data for a requested restore time and
 * sends it over the network. The constructor checks the task type and SourceData and can open a
 * TCP connection to the backup host. It then registers a RestoreDataCollect and, after it, a
 * NetSendData receiver. Start runs the base start on a background thread. The task reports
 * completion and disposes itself only when NetSendData signals that it is done.
 */
using System;
using System.Text;
using DatabaseBackup.TaskClass;
using DatabaseBackup.TaskExecute.Receiver;
using DatabaseBackup.TaskExecute.Receiver.Restore;
using System.Threading;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.Utilities;
using DatabaseBackup.Transmission;
using DatabaseBackup.LogClass;
using System.Net.Sockets;

namespace DatabaseBackup.TaskExecute.Invoker
{
    public class TaskRestoreFromClient : TaskExecuteBase
    {
        private DateTime restoreDt;
        private string backupPath;
        private string sid;
        private RestoreDataCollect restoreDataCollect;
        private NetSendData netSendData;

        public TaskRestoreFromClient(string taskID, DateTime restoreDt) : base(taskID,null,null)
        {
            // Only recovery tasks are accepted. Any other type fails here before a connection is
            // opened.
            if (TaskInstance.Task.Tasktype != TaskType.Recovery) throw new Exception("任务类型不是恢复任务");

            // 得到备份路径
            if (String.IsNullOrEmpty(TaskInstance.Master.SourceData)) throw new Exception("恢复任务错误：配置不正确，备份集不存在。");
            string srcPath = TaskInstance.Master.SourceData;
            // Only the first level-0 segment of SourceData is read, and it must split into exactly
            // two level-1 parts: the database id, which is lower-cased, and the backup-set path.
            // For example, "ORCL[*1sp1*]D:\bak" gives sid "orcl" and backupPath "D:\bak".
            string[] paths =
                srcPath.Split(new string[] {PublicResource.SplitLevel0}, StringSplitOptions.RemoveEmptyEntries);
            string[] srcPaths =
                paths[0].Split(new string[] {PublicResource.SplitLevel1}, StringSplitOptions.RemoveEmptyEntries);
            if (srcPaths.Length != 2) throw new Exception("恢复任务错误：配置不正确，请检查sourcePath。");

            sid = srcPaths[0].ToLower();
            backupPath = srcPaths[1];

            if (!StringUtilities.MatchPath(backupPath))
            {
                throw new ArgumentException("给定参数备份集路径格式错误");
            }

            // The connection is made only when both the backup IP and the port are set; otherwise
            // no SendFileOpWraper is assigned here. A port that is not numeric makes
            // Convert.ToInt32 throw.
            if (!String.IsNullOrEmpty(TaskInstance.Remote.BackUpIP) &&
                !String.IsNullOrEmpty(TaskInstance.Remote.BackUpPort))
            {
                TcpClient client = new TcpClient(TaskInstance.Remote.BackUpIP, Convert.ToInt32(TaskInstance.Remote.BackUpPort));

                // Handshake layout in a 10000-byte zeroed buffer. The command text is padded to 40
                // characters, which is 160 bytes in UTF-32, and is placed at offset 0. "f" plus
                // the task id follows at offset 160. For task id "7", "f7" takes bytes 160 to 167,
                // and the whole buffer is sent.
                byte[] cmd = new byte[10000];
                byte[] cmdControl = Encoding.UTF32.GetBytes("oraclebackupconnect".PadRight(40, ' '));
                byte[] cmdID = Encoding.UTF32.GetBytes("f" + taskID);
                // The id is copied before the command text. The order does not matter because the
                // two byte ranges never overlap.
                Array.Copy(cmdID, 0, cmd, cmdControl.Length, cmdID.Length);
                Array.Copy(cmdControl, cmd, cmdControl.Length);

                client.GetStream().Write(cmd, 0, cmd.Length);
                SendFileOpWraper =
                    new SendFileOpWraper(client, LogManager.GetInstance());
            }

            this.restoreDt = restoreDt;
            // The collector is added to ReceiverList ahead of NetSendData, so it sits first in the
            // receiver order.
            restoreDataCollect = new RestoreDataCollect(this, restoreDt,
                                                        backupPath, sid,
                                                        FindBackupSetOption.
                                                            FindPre);
            netSendData = new NetSendData(this, DataOperateOption.Restore);
            ReceiverList.Add(restoreDataCollect);
            ReceiverList.Add(netSendData);
            netSendData.AsyncMode = OperCommOption.Sync;
            TaskCompleted += TaskRestoreFromClientTaskCompleted;
        }

        public override void Start()
        {
            // Start returns immediately. base.Start runs on a background thread, which does not
            // keep the process alive.
            new Thread(ProcessStart) {IsBackground = true}.Start();
        }

        private void ProcessStart()
        {
            base.Start();
        }

        void TaskRestoreFromClientTaskCompleted(object sender, TaskExecuteArgs e)
        {
            // Only completion from NetSendData ends the task, and completion from the collector is
            // ignored. Listeners are notified before Dispose releases the task.
            if (e.OperatorCommType == typeof(NetSendData))
            {
                OnCompleted(e);
                this.Dispose();
            }
        }
    }
}
