using System;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 任务中各个监控器、处理器的基类，由所属的任务执行器启动
    /// </summary>
    public abstract class OperComm : ITaskExecute, IDisposable
    {
        private readonly TaskExecuteBase taskExecuteBase;
        private volatile TaskStatus status;
        /// <summary>
        /// 默认异步执行，任务启动时不被某一个处理器阻塞
        /// </summary>
        private OperCommOption asyncMode = OperCommOption.Async;

        protected OperComm(TaskExecuteBase taskExecuteBase)
        {
            this.taskExecuteBase = taskExecuteBase;
        }

        /// <summary>
        /// 所属的任务执行器
        /// </summary>
        public TaskExecuteBase TaskExecuteBase
        {
            get { return taskExecuteBase; }
        }

        /// <summary>
        /// 运行状态
        /// </summary>
        public TaskStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// 同步或异步执行
        /// </summary>
        public OperCommOption AsyncMode
        {
            get { return asyncMode; }
            set { asyncMode = value; }
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Suspend();
        public abstract void Resume();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 写任务日志
        /// </summary>
        protected void LogWrite(string msg)
        {
            taskExecuteBase.Log.LogWrite(taskExecuteBase.CurrentId, msg);
        }
    }
}
