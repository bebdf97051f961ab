namespace DatabaseBackup.TaskExecute
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named status.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// 开始状态 ;值为1
        /// </summary>
        StartStatus=1,
        /// <summary>
        /// 停止状态 ;值为2
        /// </summary>
        StopStatus,
        /// <summary>
        /// 暂停状态 ;值为3
        /// </summary>
        SuspendStatus,
        /// <summary>
        /// 继续状态 ;值为4
        /// </summary>
        ResumeStatus,
    }
    /// <summary>
    /// 用于数据表的表示
    /// </summary>
    public enum SendDataType :byte
    {
        /// <summary>
        /// Stored as one byte marking the kind of data being sent.
        /// </summary>
        Ql = 1,
        Files = 2,
        Cmd=3,
    }
}
