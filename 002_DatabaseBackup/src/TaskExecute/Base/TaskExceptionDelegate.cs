namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 任务中异常的事件处理声明
    /// </summary>
    public delegate void TaskExceptionEventHandler(object sender,TaskExceptionArgs e);
}
