namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// Sync is 0, so an unset value defaults to synchronous.
    /// </summary>
    public enum OperCommOption
    {
        /// <summary>
        /// 同步
        /// </summary>
        Sync=0,
        /// <summary>
        /// 异步
        /// </summary>
        Async=1
    }
}
