namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 任务执行事件
    /// </summary>
    /// <param name="sender">发送者</param>
    /// <param name="e">事件参数</param>
    public delegate void TaskExecuteEventHandler(object sender,TaskExecuteArgs e);

}
