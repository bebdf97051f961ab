namespace DatabaseBackup.TaskExecute.Receiver.Restore
{
    /// <summary>
    /// 寻找备份集的选项
    /// </summary>
    public enum FindBackupSetOption
    {
        /// <summary>
        /// 使用最近的一个备份集
        /// </summary>
        FindNearest=0,
        /// <summary>
        /// 使用前一个备份集
        /// </summary>
        FindPre=1,
    }
}
