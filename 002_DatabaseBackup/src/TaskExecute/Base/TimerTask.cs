using System;
using System.Threading;
using DatabaseBackup.TaskExecute.Receiver.Backup;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 定时任务：到了时间周期过滤器计算出的下次执行时间，重新执行主体文件备份
    /// </summary>
    public class TimerTask
    {
        private readonly TaskExecuteBase taskExecuteBase;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread thread;

        public TimerTask(TaskExecuteBase taskExecuteBase)
        {
            this.taskExecuteBase = taskExecuteBase;
        }

        public void Start()
        {
            if (thread != null && thread.IsAlive) return;
            stopEvent.Reset();
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            stopEvent.Set();
        }

        private void Run()
        {
            IntervalPattern intervalPattern = taskExecuteBase.TaskInstance.Task.IntervalPattern;
            try
            {
                // 每秒检查一次；下次执行时间不晚于上次执行时间（如周期为0）时不执行
                DateTime nextTime = intervalPattern.NextTime;
                while (!stopEvent.WaitOne(1000))
                {
                    if (DateTime.Now < nextTime) continue;
                    if (nextTime > intervalPattern.LastTime)
                    {
                        intervalPattern.LastTime = DateTime.Now;
                        taskExecuteBase.Log.LogWrite(taskExecuteBase.CurrentId, "定时执行主体文件备份");
                        foreach (OperComm operComm in taskExecuteBase.ReceiverList.ToArray())
                        {
                            if (operComm is BackupMainData) operComm.Start();
                        }
                    }
                    nextTime = intervalPattern.NextTime;
                }
            }
            catch (Exception ex)
            {
                taskExecuteBase.Log.LogWrite(taskExecuteBase.CurrentId, ex.ToString());
            }
        }
    }
}
