/*
 * Watches backup directories and queues a command carrying the current length of each file whose
 * size changes. The constructor collects every value of every inner dictionary in the master's
 * SidDictionary as a directory path. Start runs ProcessStart inline or on a background thread,
 * depending on AsyncMode, and ProcessStart attaches one size-only FileSystemWatcher per path. Each
 * Changed event builds a SendData with Cmd.BackupFileGrow and passes it to
 * TaskExecuteBase.EnQueue. Stop and Dispose turn off event raising on every watcher that was
 * created.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.Utilities;

namespace DatabaseBackup.TaskExecute.Receiver
{
    public class FileSystemLengthMon : OperComm
    {
        private FileSystemWatcher[] fileSystemLengthWatchers;
        private List<string> fullPaths = new List<string>();
        

        #region 构造函数
        /// <summary>
        /// Each path is checked when the object is built. One missing directory throws
        /// DirectoryNotFoundException, and no monitor is constructed.
        /// </summary>
        public FileSystemLengthMon(TaskExecuteBase taskExecuteBase)
            : base(taskExecuteBase)
        {
            //获取 databaseid = sid 的数据库的备份路径
            Dictionary<string, Dictionary<string, string>> dictionary = TaskExecuteBase.TaskInstance.Master.SidDictionary;
            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dictionary)
            {
                Dictionary<string, string> mountPoints = kvp.Value;
                foreach (KeyValuePair<string, string> pair in mountPoints)
                {
                    string fullPath = pair.Value;
                    if (!Directory.Exists(fullPath))
                        throw new DirectoryNotFoundException(fullPath);
                    fullPaths.Add(fullPath);
                }
            }
        }

        #endregion

        #region 方法

        #region Start方法
        public override void Start()
        {
            // Status is set before the worker starts, so a second Start call returns here instead
            // of creating a second set of watchers.
            if (Status == TaskStatus.StartStatus)
                return;
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                // A background thread does not keep the process alive after the foreground threads
                // end.
                Thread backupThread = new Thread(new ThreadStart(ProcessStart));
                backupThread.IsBackground = true;
                backupThread.Start();
            }
            else
                ProcessStart();
        }
        #endregion

        private void ProcessStart()
        {
            // With no paths there is nothing to watch, and Status keeps the StartStatus that Start
            // already set.
            if (fullPaths.Count == 0)
                return;
            fileSystemLengthWatchers = new FileSystemWatcher[fullPaths.Count];
            string[] paths = fullPaths.ToArray();
            try
            {
                for (int i = 0; i < paths.Length; i++)
                {

                    // IncludeSubdirectories is left at its default of false, so only files
                    // directly inside each path raise events.
                    FileSystemWatcher fileWatcher = new FileSystemWatcher();
                    //添加文件属性改变监控，如果出错要作为一个单独的线程运行
                    fileWatcher.NotifyFilter = (NotifyFilters.Size);
                    string path = paths[i];

                    fileWatcher.Path = path;
                    fileWatcher.Changed += new FileSystemEventHandler(Changed);
                    fileWatcher.EnableRaisingEvents = true;
                    fileSystemLengthWatchers[i] = fileWatcher;
                }
                Status = TaskStatus.StartStatus;
            }
            catch (Exception ex)
            {
                // Watchers created before the failure stay enabled and stored, so Dispose can
                // still turn them off.
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
            }
        }

        private void Changed(object sender, FileSystemEventArgs e)
        {
            //添加到队列
            string path = e.FullPath;
            string mainPath = path.ExtractPath().RTrimText("\\").ToLower(); //获取底层路径去掉右边 \

            try
            {
                // Length is read when the event is handled, not when the change happened. A file
                // that was deleted in between throws here, and the error is logged.
                FileInfo fileInfo = new FileInfo(path);

                SendData data = new SendData(TaskExecuteBase.CurrentId, SendDataType.Cmd, path, fileInfo.Length.ToString(), Cmd.BackupFileGrow);

                TaskExecuteBase.EnQueue(data);
            }
            catch (Exception ex)
            {
                LogWrite(ex.ToString());
            }
        }

        #region Stop方法
        public override void Stop()
        {
            Status = TaskStatus.StopStatus;
            Dispose();
        }
        #endregion

        #region Suspend
        public override void Suspend()
        {

        }
        #endregion

        #region Resume
        public override void Resume()
        {

        }
        #endregion

        /// <summary>
        /// The null checks cover a Dispose that runs before ProcessStart, and an array that was
        /// only partly filled because creation failed.
        /// </summary>
        public override void Dispose()
        {
            if (fileSystemLengthWatchers != null)
            {
                foreach (FileSystemWatcher fileWatcher in fileSystemLengthWatchers)
                {
                    if (fileWatcher == null)
                        continue;
                    try
                    {
                        fileWatcher.EnableRaisingEvents = false; //停止监控
                    }
                    catch (Exception ex)
                    {
                        LogWrite(ex.ToString());
                    }
                }
            }
            base.Dispose();
        }

        #endregion
    }
}
