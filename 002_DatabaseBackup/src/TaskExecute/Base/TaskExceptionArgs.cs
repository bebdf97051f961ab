using System;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// Event data for a task error: the exception and whether the whole task should be aborted.
    /// PublicCoreDataMon passes true when its monitor fails to start.
    /// </summary>
    public class TaskExceptionArgs : EventArgs
    {
        #region 变量定义

        private bool toAbort;
        private Exception exception;

        #endregion

        

        #region 属性

        /// <summary>
        /// 获取或设置导致异常的时候是否需要退出全局任务
        /// </summary>
        public bool ToAbort
        {
            get { return toAbort; }
            set { toAbort = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// Instantiates a new instance of TaskExceptionArgs.
        /// </summary>
        /// <param name="toAbort">Whether the whole task must be aborted</param>
        /// <param name="exception">The exception itself</param>
        public TaskExceptionArgs(bool toAbort,Exception exception)
        {
            this.toAbort = toAbort;
            this.exception = exception;
        }

        #endregion

    }
}
