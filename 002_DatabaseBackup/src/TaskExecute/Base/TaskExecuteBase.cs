using System;
using System.Collections.Generic;
using System.IO;
using DatabaseBackup.ExecuteIni;
using DatabaseBackup.LogClass;
using DatabaseBackup.Transmission;
using DatabaseBackup.Utilities;
using DatabaseBackup.Utilities.DB;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 任务执行器的基类：任务配置、发送队列和所属的监控器、处理器
    /// </summary>
    public class TaskExecuteBase : ITaskExecute, IDisposable
    {
        private string currentId;
        private ReadIni taskInstance;
        private volatile TaskStatus status;
        private volatile bool isOccurException;
        private readonly List<OperComm> receiverList = new List<OperComm>();
        private readonly ExtQueue<SendData> queue = new ExtQueue<SendData>();
        private readonly TaskStateClass taskState = new TaskStateClass();
        private SendFileOpWraper sendFileOpWraper;
        private IDatabaseOperation databaseOperation;
        private string dataBackupTime = DateTime.Now.ToString("yyyyMMddHHmmss");
        private bool alreadySetBackupTime;

        /// <summary>
        /// 单个处理器完成
        /// </summary>
        public event TaskExecuteEventHandler TaskCompleted;
        /// <summary>
        /// 整个任务完成
        /// </summary>
        public event TaskExecuteEventHandler Completed;
        /// <summary>
        /// 任务中发生异常
        /// </summary>
        public event TaskExceptionEventHandler OccurError;
        /// <summary>
        /// 处理过程的信息
        /// </summary>
        public event DoSomethingEventHandler DoSomething;

        public TaskExecuteBase()
        {
        }

        /// <param name="currentId">任务ID，任务配置读自 TaskStateClass.TaskconfigFilePath 下的 任务ID.ini</param>
        /// <param name="completed">整个任务完成的处理</param>
        /// <param name="occurError">任务异常的处理</param>
        public TaskExecuteBase(string currentId, TaskExecuteEventHandler completed, TaskExceptionEventHandler occurError)
        {
            CurrentId = currentId;
            if (completed != null) Completed += completed;
            if (occurError != null) OccurError += occurError;
        }

        #region 属性

        /// <summary>
        /// 任务ID，改变后任务配置重新读取
        /// </summary>
        public string CurrentId
        {
            get { return currentId; }
            set
            {
                currentId = value;
                taskInstance = null;
            }
        }

        /// <summary>
        /// 任务配置（[Task]、[Master]、[Remote]）
        /// </summary>
        public ReadIni TaskInstance
        {
            get
            {
                if (taskInstance == null)
                    taskInstance = string.IsNullOrEmpty(currentId)
                        ? new ReadIni()
                        : new ReadIni(Path.Combine(TaskStateClass.TaskconfigFilePath, currentId + ".ini"));
                return taskInstance;
            }
        }

        public TaskStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public List<OperComm> ReceiverList
        {
            get { return receiverList; }
        }

        public SendFileOpWraper SendFileOpWraper
        {
            get { return sendFileOpWraper; }
            set { sendFileOpWraper = value; }
        }

        public IDatabaseOperation DatabaseOperation
        {
            get { return databaseOperation; }
            set { databaseOperation = value; }
        }

        public ILog Log
        {
            get { return LogManager.GetInstance(); }
        }

        public TaskStateClass TaskState
        {
            get { return taskState; }
        }

        /// <summary>
        /// 本地增量（ql）文件目录，每个库一个子目录
        /// </summary>
        public string QlTempPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QlTemp_" + currentId); }
        }

        /// <summary>
        /// 本地主体文件的临时复制目录
        /// </summary>
        public string TempPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp_" + currentId); }
        }

        /// <summary>
        /// 本次备份集的时间（yyyyMMddHHmmss）
        /// </summary>
        public string DataBackupTime
        {
            get { return dataBackupTime; }
            set { dataBackupTime = value; }
        }

        public bool AlreadySetBackupTime
        {
            get { return alreadySetBackupTime; }
            set { alreadySetBackupTime = value; }
        }

        /// <summary>
        /// 有处理信息的接收者时才产生处理信息
        /// </summary>
        public bool ShowInfo
        {
            get { return DoSomething != null; }
        }

        /// <summary>
        /// 发生了需要退出全局任务的异常
        /// </summary>
        public bool IsOccurException
        {
            get { return isOccurException; }
        }

        #endregion

        #region 发送队列

        public void EnQueue(SendData sendData)
        {
            queue.Enqueue(sendData);
        }

        /// <summary>
        /// 队列为空时返回 null
        /// </summary>
        public SendData DeQueue()
        {
            lock (queue)
            {
                if (queue.Count == 0) return null;
                return queue.Dequeue();
            }
        }

        public int GetQueueCount()
        {
            return queue.Count;
        }

        #endregion

        #region ITaskExecute 成员

        public virtual void Start()
        {
            Status = TaskStatus.StartStatus;
            if (!string.IsNullOrEmpty(currentId)) TaskExecuteManager.PutInvoker(currentId, this);
            foreach (OperComm operComm in receiverList.ToArray())
            {
                operComm.Start();
            }
        }

        public virtual void Stop()
        {
            Status = TaskStatus.StopStatus;
            foreach (OperComm operComm in receiverList.ToArray())
            {
                operComm.Stop();
            }
            RemoveInvoker();
        }

        public virtual void Suspend()
        {
            foreach (OperComm operComm in receiverList.ToArray())
            {
                operComm.Suspend();
            }
        }

        public virtual void Resume()
        {
            foreach (OperComm operComm in receiverList.ToArray())
            {
                operComm.Resume();
            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 一个处理器完成
        /// </summary>
        public virtual void OnTaskCompleted(TaskExecuteArgs e)
        {
            TaskExecuteEventHandler handler = TaskCompleted;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// 整个任务完成
        /// </summary>
        public virtual void OnCompleted(TaskExecuteArgs e)
        {
            TaskExecuteEventHandler handler = Completed;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// 任务异常，ToAbort 时任务中的处理器不再继续
        /// </summary>
        public virtual void OnOccurError(TaskExceptionArgs e)
        {
            if (e.ToAbort) isOccurException = true;
            TaskExceptionEventHandler handler = OccurError;
            if (handler != null) handler(this, e);
        }

        public void OnDoSomething(FilesArgs e)
        {
            DoSomethingEventHandler handler = DoSomething;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region IDisposable 成员

        public virtual void Dispose()
        {
            Status = TaskStatus.StopStatus;
            foreach (OperComm operComm in receiverList.ToArray())
            {
                operComm.Stop();
                operComm.Dispose();
            }
            if (sendFileOpWraper != null) sendFileOpWraper.Dispose();
            RemoveInvoker();
        }

        /// <summary>
        /// 不再运行的任务从 TaskExecuteManager 中去掉
        /// </summary>
        private void RemoveInvoker()
        {
            if (!string.IsNullOrEmpty(currentId) && TaskExecuteManager.GetInvoker(currentId) == this)
                TaskExecuteManager.RemoveInvoker(currentId);
        }

        #endregion
    }
}
