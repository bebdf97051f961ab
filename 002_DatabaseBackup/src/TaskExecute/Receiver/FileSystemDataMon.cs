/*
 * Watches a temporary directory for newly created ".ql" files and queues each one as a backup item
 * on the owning TaskExecuteBase. Start runs StartProcess inline or on a background thread,
 * depending on AsyncMode. StartProcess empties and recreates the directory, then attaches a
 * FileSystemWatcher whose Created handler, FswCreated, builds a target path under the remote
 * target path and enqueues a SendData. Stop turns events off, while Suspend and Resume do nothing.
 * Clearing honors RealDelete: files are either deleted permanently or sent to the recycle bin.
 */
using System;
using System.IO;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskExecute.Sender;
using System.Threading;
using DatabaseBackup.Utilities;
using DatabaseBackup.TaskExecute.Timer;
using DatabaseBackup.Addins;
namespace DatabaseBackup.TaskExecute.Receiver
{
    public class FileSystemDataMon : OperComm
    {
        /// <summary>
        /// 通过FileSystemWatcher来监视目录中的相关操作
        /// </summary>
        private FileSystemWatcher fsw = null;
        /// <summary>
        /// 记录还原时间截止点，
        /// 状态设为2的记录还原时间点后提交的数据集，不做处理
        /// </summary>
        private String _qlCheckPoint = DateTime.Now.ToString("yyyyMMddHHmmss");

        private DataDeleteOption realDelete = DataDeleteOption.Recycle;
        /// <summary>
        /// 删除选项
        /// </summary>
        public DataDeleteOption RealDelete
        {
            get { return realDelete; }
            set { realDelete = value; }
        }

        private int interval = 5000;
        /// <summary>
        /// 删除任务中单个文件进程的间隔时间以毫秒计
        /// </summary>
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public FileSystemDataMon(TaskExecuteBase taskExecuteBase, DataDeleteOption dataDeleteOption)
            : base(taskExecuteBase)
        {
            realDelete = dataDeleteOption;
        }
        ~FileSystemDataMon()
        {
        }
        public override void Start()
        {
            // A second Start while already started returns at once, so no second thread or watcher
            // is created.
            if (Status == TaskStatus.StartStatus) return;
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                // A background thread does not keep the process alive if the application exits
                // while the directory is being prepared.
                new Thread(this.StartProcess) { IsBackground = true }.Start();
            }
            else
            {
                this.StartProcess();
            }
        }

        private void StartProcess()
        {
            // If the owning task was stopped before this ran, the directory is left alone and this
            // monitor also marks itself stopped.
            if (TaskExecuteBase.Status == TaskStatus.StopStatus)
            {
                LogWrite("用户已经停止了任务，文件监控没有启动。");
                Status = TaskStatus.StopStatus;
                return;
            }
            if (TaskExecuteBase.ShowInfo) TaskExecuteBase.OnDoSomething(new FilesArgs("启动文件系统监控"));
            try
            {
                bool flag = false;
                if (Directory.Exists(TaskExecuteBase.QlTempPath))
                {
                    
                    // Deltree reports success as a bool, while DeleteToRecycle returns an error
                    // number where 0 means success; both are folded into flag.
                    if (realDelete==DataDeleteOption.RealDelete)
                        flag = FileUtilities.Deltree(TaskExecuteBase.QlTempPath);
                    else
                    {
                        int errno = FileUtilities.DeleteToRecycle(TaskExecuteBase.QlTempPath);
                        flag = errno == 0;
                    }
                    LogWrite(String.Format("删除增量临时目录{0}{1}", TaskExecuteBase.QlTempPath, flag ? "成功！" : "失败"));
                    // When whole-tree removal fails, the fallback walks the tree and removes its
                    // files one by one.
                    if (!flag)
                    {
                        DeleteAllFiles(TaskExecuteBase.QlTempPath);
                    }
                }
                flag = FileUtilities.CreateTree(TaskExecuteBase.QlTempPath);
                LogWrite(String.Format("建立增量临时目录{0}{1}", TaskExecuteBase.QlTempPath, flag ? "成功！" : "失败"));
                fsw = new FileSystemWatcher(TaskExecuteBase.QlTempPath);
                fsw.IncludeSubdirectories = true;
                fsw.Created += new FileSystemEventHandler(this.FswCreated);
                // 1048576 bytes is 1 MiB. A larger internal buffer makes the watcher less likely
                // to overflow and lose events when many files arrive at once.
                fsw.InternalBufferSize = 1048576;
                // Combined with IncludeSubdirectories, every "*.ql" file created anywhere under
                // the directory raises Created.
                fsw.Filter = "*.ql";//过滤所有redo文件
                FileUtilities.CreateTree(TaskExecuteBase.QlTempPath);
                // Events are enabled only after the handler, buffer and filter are set, so no file
                // is reported under a partial setup.
                fsw.EnableRaisingEvents = true;
                LogWrite("文件监控启动成功");

                // Completion is reported once the watcher is running; monitoring itself continues
                // until Stop.
                TaskExecuteBase.OnTaskCompleted(new TaskExecuteArgs("文件系统监控", this.GetType()));
            }
            catch (Exception ex)
            {
                LogWrite(ex.ToString());
                // Any failure during setup is logged, reported to the owner and leaves this
                // monitor stopped.
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
                Status = TaskStatus.StopStatus;
            }         

        }

        /// <summary>
        /// Resets the checkpoint to the current time in the same 14-digit yyyyMMddHHmmss form as
        /// the field initializer.
        /// </summary>
        private void ChangeRestorePoint(object obj)
        {
            this._qlCheckPoint = DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        public override void Stop()
        {
            // The watcher is null if Stop comes before StartProcess created it or after setup
            // failed.
            if (fsw != null)
                fsw.EnableRaisingEvents = false;
            Status = TaskStatus.StopStatus;
        }

        public  override void Suspend()
        {
        }

        public override void Resume()
        {

        }


        /// <summary>
        /// 递规删除所有文件，包括目录
        /// </summary>
        /// <param name="path"></param>
        public void DeleteAllFiles(String path)
        {
            
            // A path that is a single file is always deleted permanently, whatever realDelete
            // says; only files inside a directory follow the recycle option.
            if (File.Exists(path))//是文件
            {
                File.Delete(path);
            }
            else if (Directory.Exists(path))//是目录
            {
                String[] files = Directory.GetFiles(path);
                //删除所有文件
                foreach (String fileName in files)
                {
                    if (realDelete == DataDeleteOption.RealDelete)
                    {
                        File.Delete(fileName); 
                        if (TaskExecuteBase.ShowInfo) TaskExecuteBase.OnDoSomething(new FilesArgs(fileName,string.Empty, "删除单个文件"));
                    }
                    else
                    {
                        FileUtilities.DeleteToRecycle(fileName);
                        if (TaskExecuteBase.ShowInfo) TaskExecuteBase.OnDoSomething(new FilesArgs(fileName,"回收站", "删除单个文件"));
                    }
                }
                //删除其子目录文件
                files = Directory.GetDirectories(path);
                // Recurses into each subdirectory so files at every depth are handled.
                foreach (String fileName in files)
                {
                    DeleteAllFiles(fileName);
                }
            }
        }

        /// <summary>
        /// Runs on the watcher's thread. It copies nothing itself; it only describes the copy and
        /// queues it for the sender.
        /// </summary>
        private void FswCreated(object sender, FileSystemEventArgs e)
        {
            String backPath = e.FullPath;

            String BkupPath = String.Empty;

            //目标目录
            String lastDir = StringUtilities.GetLastDir(backPath);
            BkupPath = Path.Combine(TaskExecuteBase.TaskInstance.Remote.TargetPath,
                lastDir + "_" + TaskExecuteBase.DataBackupTime);

            String qlIndexDir = Path.Combine(BkupPath, "ql_index");

            // The stamp has one-second resolution, so files created in the same second land in the
            // same ql_ folder.
            String timestring = "ql_" + DateTime.Now.ToString("yyyyMMddHHmmss");

            String targetName =  StringUtilities.ExtractFilename(backPath);

            SendData sendData = new SendData(TaskExecuteBase.CurrentId, SendDataType.Ql, backPath,
                Path.Combine(Path.Combine(qlIndexDir, timestring), targetName), lastDir);

            // TotalNum records the queue length as it stood before this item is added.
            sendData.TotalNum = TaskExecuteBase.GetQueueCount();
            sendData.Commands = Cmd.Backup;
            TaskExecuteBase.EnQueue(sendData);
        }
    }
}
