namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 对接收数据的一点处理
	/// </summary>
    public delegate void DoSomethingEventHandler(object sender,FilesArgs e);

}
