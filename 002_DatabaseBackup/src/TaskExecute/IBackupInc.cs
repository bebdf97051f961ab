using System;
namespace DatabaseBackup.TaskExecute
{
    /// <summary>
    /// Start and Stop report success as a bool, unlike ITaskExecute, whose lifecycle methods return
    /// nothing.
    /// </summary>
    public interface IBackupInc : IDisposable
    {
        /// <summary>
        /// 开始
        /// </summary>
        /// <returns></returns>
        bool Start();
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        bool Stop();
        /// <summary>
        /// 主数据库的数据备份
        /// </summary>
        /// <returns></returns>
        bool MainDataBackup();
        /// <summary>
        /// Every backup stage likewise returns a bool to signal success.
        /// </summary>
        bool ContinuousDataBak();
        bool DataSendUp();
        bool DataMon();
        bool CheckData();
    }
}
