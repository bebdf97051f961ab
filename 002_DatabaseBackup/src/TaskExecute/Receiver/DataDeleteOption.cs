namespace DatabaseBackup.TaskExecute.Receiver
{
    /// <summary>
    /// 服务器端的数据删除选项
    /// </summary>
    public enum DataDeleteOption
    {
        /// <summary>
        /// 	真实删除文件
        /// </summary>
        RealDelete=0,
        /// <summary>
        /// 回收文件
        /// </summary>
        Recycle=1,
    }
}
