/*
 * Gathers the source files of each SID into a temporary folder and queues them for sending,
 * together with the index command for that SID. Start runs StartProcess on a background thread or
 * inline, depending on AsyncMode. StartProcess fixes the backup timestamp and rebuilds TempPath.
 * For every SID it then queues a CreateIndex command, an optional ClearBackupSet command, and one
 * Backup message per file it copies. Its own stop flag and the owning task's status are checked
 * between files; returning on either skips the completion report, which is otherwise sent even
 * after an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskExecute.Receiver.Backup;
using DatabaseBackup.TaskExecute.Receiver.Clear;
using DatabaseBackup.ExecuteIni;
using DatabaseBackup.Transmission;
using DatabaseBackup.Utilities;

//收集与检查主体文件 DatabaseBackup.TaskExecute.Receiver.Backup.BackupMainData
namespace DatabaseBackup.TaskExecute.Receiver.Backup
{
    public class BackupMainData : OperComm
    {
        public BackupMainData(TaskExecuteBase taskExecuteBase)
            : base(taskExecuteBase)
        {

        }

        public override void Start()
        {
            // A second Start while already running is ignored.
            if (Status == TaskStatus.StartStatus)
                return;

            Status = TaskStatus.StartStatus;

            if (AsyncMode == OperCommOption.Async)
            {
                Thread receieveFileThread = new Thread(StartProcess);
                receieveFileThread.IsBackground = true;
                receieveFileThread.Start();
            }
            else
                StartProcess();
        }

        private void StartProcess()
        {
            // A task that is already stopped ends here, before any timestamp is set or any folder
            // is touched.
            if (TaskExecuteBase.Status == TaskStatus.StopStatus)
            {
                LogWrite("用户已经停止了任务，复制文件终止。");
                Status = TaskStatus.StopStatus;
                return;
            }
            try
            {
                // A timestamp preset by the caller is used for this run only; clearing the flag
                // makes the next run generate its own.
                if (TaskExecuteBase.AlreadySetBackupTime)
                {
                    TaskExecuteBase.AlreadySetBackupTime = false;
                }
                else
                    TaskExecuteBase.DataBackupTime = DateTime.Now.ToString("yyyyMMddHHmmss");

                // TempPath is removed and recreated so that copies from an earlier run cannot be
                // queued again.
                if (Directory.Exists(TaskExecuteBase.TempPath))
                {
                    FileUtilities.Deltree(TaskExecuteBase.TempPath);
                }
                FileUtilities.CreateTree(TaskExecuteBase.TempPath);

                foreach (KeyValuePair<string, Dictionary<string, string>> sidL in TaskExecuteBase.TaskInstance.Master.SidDictionary)
                {
                    //format:{SID}_{YYYYMMDDHHmmss}
                    #region 索引数据
                    string sid = sidL.Key;
                    Dictionary<string, string> fileLine = sidL.Value;
                    string path = sid + "_" + TaskExecuteBase.DataBackupTime;
                    // The same timestamp is reformatted as yyyy-MM-dd HH:mm:ss. It becomes the
                    // first field of the index line, which FileIndexUtil.FindTimeDir parses with
                    // Convert.ToDateTime.
                    string setexp = DateTime.ParseExact(TaskExecuteBase.DataBackupTime, "yyyyMMddHHmmss",
                        System.Globalization.CultureInfo.CreateSpecificCulture("zh-CN")).ToString("yyyy-MM-dd HH:mm:ss");
                    // The index line holds three fields joined by the [*1sp1*] separator: time,
                    // backup folder name and the encoded file list.
                    string source = setexp + "[*1sp1*]" + path + "[*1sp1*]"
                        + StringUtilities.DecodPath(fileLine);

                    var desIndex = Path.Combine(TaskExecuteBase.TaskInstance.Remote.TargetPath, sid + "_index.index");
                    // The index command is queued before any of this SID's file messages.
                    SendData idx = new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, desIndex, source, Cmd.CreateIndex);
                    TaskExecuteBase.EnQueue(idx);
                    #endregion
                    //主体文件
                    #region 发送收集集合命令
                    BackupSetManagePattern bsmp = TaskExecuteBase.TaskInstance.Task.BackupSetManagePattern;
                    // Queued once per SID when set management is on; the invoker answers it by
                    // trimming that SID's index.
                    if (bsmp != null && bsmp.SetManagerUsed)
                    {
                        SendData cmd = new SendData(TaskExecuteBase.CurrentId, Cmd.ClearBackupSet);
                        TaskExecuteBase.EnQueue(cmd);
                    }
                    #endregion

                    foreach (KeyValuePair<string, string> filePair in fileLine)
                    {
                        string type = filePair.Key;
                        string fileOrDir = filePair.Value;
                        // A path that is neither a file nor a directory contributes nothing, and a
                        // directory contributes only its top-level files.
                        var filesToBackup = new string[0];
                        if (File.Exists(fileOrDir))
                            filesToBackup = new[] { fileOrDir };
                        else if (Directory.Exists(fileOrDir))
                            filesToBackup = Directory.GetFiles(fileOrDir);

                        for (int i = 0; i < filesToBackup.Length; i++)
                        {
                            // Stopping through this object's own Stop returns without logging and
                            // without a completion report.
                            if (Status == TaskStatus.StopStatus)
                            {
                                return;
                            }
                            var fileName = StringUtilities.ExtractFilename(filesToBackup[i]);

                            //源路径中的文件复制到临时目录
                            string aFileCopy = Path.Combine(TaskExecuteBase.TempPath, fileName);
                            if (TaskExecuteBase.ShowInfo) TaskExecuteBase.OnDoSomething(new FilesArgs(filesToBackup[i], aFileCopy, "备份主体文件"));
                            // A second source file with the same name would collide in TempPath,
                            // so its copy gets a GUID appended; the destination keeps the plain
                            // file name.
                            if (File.Exists(aFileCopy)) aFileCopy = aFileCopy + Guid.NewGuid();
                            // A file that fails to copy is skipped, and no message is queued for
                            // it.
                            bool copyResult = FileUtilities.CopyFileShare(filesToBackup[i], aFileCopy);
                            if (copyResult)
                            {
                                // Destination layout: TargetPath/{sid}_{time}/{type}/{fileName}.
                                string descTempPath = Path.Combine(TaskExecuteBase.TaskInstance.Remote.TargetPath, path);
                                string aDesPath = Path.Combine(Path.Combine(descTempPath, type), fileName);

                                SendData cFile = new SendData(TaskExecuteBase.CurrentId, SendDataType.Files, aFileCopy, aDesPath, Cmd.Backup);

                                TaskExecuteBase.EnQueue(cFile);
                            }
                            #region 判断是否停止了用户操作
                            if (TaskExecuteBase.Status == TaskStatus.StopStatus)
                            {
                                LogWrite("用户已经停止了任务，复制文件终止。");
                                Status = TaskStatus.StopStatus;
                                return;
                            }
                            #endregion
                        }
                    }
                }
                LogWrite("文件复制完成 " + this.GetType().ToString());
            }
            catch (Exception ex)
            {
                LogWrite(ex.ToString());
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
            }

            // Reached both after success and after a caught exception, so completion is reported
            // in both cases.
            Status = TaskStatus.StopStatus;

            TaskExecuteBase.OnTaskCompleted(
                new TaskExecuteArgs("主体文件备份单个任务完成", this.GetType()));
        }

        public override void Stop()
        {
            // Only sets the flag; the worker thread sees it before the next file.
            Status = TaskStatus.StopStatus;
        }

        public override void Suspend()
        {
        }

        public override void Resume()
        {
        }
    }
}
