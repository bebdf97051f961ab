/*
 * Sets up a local restore task. The constructor checks the backup-set path, stores the restore
 * parameters, then adds two receivers to ReceiverList in order: a RestoreDataCollect built from
 * the restore time, backup-set path, sid and FindBackupSetOption.FindPre, then a
 * RestoreDataMerger. It also subscribes to its own TaskCompleted event, so that the task as a
 * whole completes only when the merger reports.
 */
using System;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskExecute.Receiver;
using DatabaseBackup.TaskExecute.Receiver.Backup;
using DatabaseBackup.TaskExecute.Receiver.Restore;
using DatabaseBackup.Utilities;
using DatabaseBackup.TaskExecute.Config;
using DatabaseBackup.BackupRecord;

namespace DatabaseBackup.TaskExecute.Invoker
{
    /// <summary>
    /// 任务：执行恢复
    /// </summary>
    public class TaskRestoreLocalInvoker : TaskExecuteBase
    {
        //恢复时间点
        private DateTime dtRestore;
        //备份集目录
        private string backupSetPath;
        private string sid;

        /// <summary>
        /// 用于恢复的目录
        /// </summary>
        public string RestoreTargetPath
        {
            get
            {
                return restoreTargetPath;
            }
            set
            {
                this.restoreTargetPath = value;
            }
        }
        //要恢复的目录
        private string restoreTargetPath = string.Empty;
        /// <summary>
        /// 恢复任务执行器
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="backupSetPath"></param>
        /// <param name="dtRestore"></param>
        /// <param name="localTargetPath"></param>
        public TaskRestoreLocalInvoker(string sid, string backupSetPath, DateTime dtRestore, string localTargetPath)
        {
            // Rejects the path before any field is assigned or any receiver is built.
            if (StringUtilities.MatchPath(backupSetPath) == false)
                throw new ArgumentException("backupSetPath");
            this.sid = sid;
            this.backupSetPath = backupSetPath;
            this.dtRestore = dtRestore;
            this.restoreTargetPath = localTargetPath;
    
            RestoreDataCollect collect = new RestoreDataCollect(this, dtRestore, backupSetPath, sid, FindBackupSetOption.FindPre);
            RestoreDataMerger merger = new RestoreDataMerger(this, false);
            // A null target becomes an empty string. Setting RestoreTargetPath after construction
            // does not change this value.
            merger.MergeToPath = (restoreTargetPath == null) ? string.Empty : restoreTargetPath;
            ReceiverList.Add(collect);
            ReceiverList.Add(merger);
            this.TaskCompleted += new TaskExecuteEventHandler(this.TaskRestoreLocallInvokerTaskCompleted);
        }

        void TaskRestoreLocallInvokerTaskCompleted(object sender, TaskExecuteArgs e)
        {      
                // Completion events from other receivers, such as the collector, are ignored here.
                if (e.OperatorCommType == typeof(RestoreDataMerger))
                {
                    base.OnCompleted(e);
                }
        }

    }
}
