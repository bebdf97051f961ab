namespace DatabaseBackup.TaskExecute
{
    /// <summary>
    /// Suspend pairs with Resume, and Stop ends the task.
    /// </summary>
    public interface ITaskExecute
    {
        /// <summary>
        /// 开始
        /// </summary>
        void Start();
        /// <summary>
        /// 结束
        /// </summary>
        void Stop();
        /// <summary>
        /// 暂停
        /// </summary>
        void Suspend();
        /// <summary>
        /// 继续
        /// </summary>
        void Resume();
    }
}
