/*
 * Drains the owning TaskExecuteBase's send queue, passing each item to
 * SendFileOpWraper.SendAnyData and retrying until it succeeds or the sender is stopped. Start runs
 * StartProcess either on a background thread or on the caller's thread, depending on AsyncMode.
 * The loop keeps going while this sender and its owner are both started and the owner has not
 * flagged an exception. For SQL Server it sends in batches of up to 30 and may request a
 * checkpoint for backup tasks. Completion and abort commands are turned into events on the owner.
 * Sent files are deleted only in Backup mode.
 */
using System;
using System.Threading;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskClass;
using System.Windows.Forms;
using DatabaseBackup.Utilities;
using DatabaseBackup.Utilities.DB;
namespace DatabaseBackup.TaskExecute.Receiver
{
    /// <summary>
    /// Class NetSendData.
    /// </summary>
    public class NetSendData : OperComm
    {
        /// <summary>
        /// This constructor selects Restore, not the field's Backup default, so files sent through
        /// it are never deleted after sending.
        /// </summary>
        public NetSendData(TaskExecuteBase taskExecuteBase)
            : this(taskExecuteBase, DataOperateOption.Restore)
        {

        }
        /// <summary>
        /// 发送命令选项
        /// </summary>
        private DataOperateOption sendOption = DataOperateOption.Backup;
        /// <summary>
        /// 初始化一个<see cref="NetSendData"/>类.
        /// </summary>
        /// <param name="taskExecuteBase">TaskExecuteBase类.</param>
        public NetSendData(TaskExecuteBase taskExecuteBase,
            DataOperateOption dataOperateOption)
            : base(taskExecuteBase)
        {
            // sendOption affects only whether Ql and Files items are deleted after a successful
            // send.
            sendOption = dataOperateOption;
        }
        /// <summary>
        /// 停止
        /// </summary>
        public override void Stop()
        {
            //停止线程并且释放资源
            Status = TaskStatus.StopStatus;
            // Status is set first because every send and retry loop checks for StopStatus to
            // leave.
            Dispose();
        }
        /// <summary>
        /// 挂起
        /// </summary>
        public override void Suspend()
        {
        }
        /// <summary>
        /// 恢复
        /// </summary>
        public override void Resume()
        {
        }
        /// <summary>
        /// 传输数据方法
        /// </summary>
        public override void Start()
        {
            // A second Start while already started returns here, so it does not launch another
            // loop.
            if (Status == TaskStatus.StartStatus)
                return;
            //工作状态
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                // A background thread does not keep the process alive once the foreground threads
                // end.
                new Thread(new ThreadStart(StartProcess)) { IsBackground = true }.Start();
            }
            else
            {
                StartProcess();
            }
        }
        /// <summary>
        /// 线程开始
        /// </summary>
        private void StartProcess()
        {
            // An exception that escapes the loop ends this sender and is reported to the owner as
            // a fatal error (true).
            try
            {
                //是否正在执行中
                while (Status == TaskStatus.StartStatus &&
                     TaskExecuteBase.Status == TaskStatus.StartStatus &&
                     !TaskExecuteBase.IsOccurException)
                {
                    //如果发送队列不为空，就持续发送
                    if (TaskExecuteBase.GetQueueCount() > 0)
                    {
                        if (TaskExecuteBase.TaskInstance.Task.Datatype == DataType.SqlServer)
                        {

                            while (TaskExecuteBase.GetQueueCount() > 0 && Status != TaskStatus.StopStatus)
                            {
                                var i = TaskExecuteBase.GetQueueCount();
                                // When fewer than 30 items are queued for a backup, a checkpoint
                                // is requested first. j goes 0 to 3, so CheckPoint is tried at
                                // most four times, and the loop ends early on the first true.
                                // Exceptions are logged and count as failed tries.
                                if (i < 30 && TaskExecuteBase.TaskInstance.Task.Tasktype == TaskType.Backup)
                                {
                                    var bCheckPoint = false;
                                    int j = 0;
                                    while (!bCheckPoint)
                                    {
                                        try
                                        {
                                            bCheckPoint = (TaskExecuteBase.DatabaseOperation as SqlDbOperate).CheckPoint();
                                        }
                                        catch (Exception ex)
                                        {
                                            LogWrite(ex.ToString());
                                        }

                                        if (j >= 3)
                                        {

                                            break;
                                        }
                                        j++;
                                    }

                                    // The count is read again so this batch also covers items
                                    // queued while the checkpoint ran.
                                    i = TaskExecuteBase.GetQueueCount();
                                }
                                // With more than 30 queued, exactly 30 are sent and the loop
                                // re-checks. For example, 45 queued gives 30 now and 15 on the
                                // next pass. With exactly 30, i is not below 30, so there is no
                                // checkpoint and i (30) items are sent.
                                if (TaskExecuteBase.GetQueueCount() > 30)
                                {
                                    for (int j = 0; j < 30; j++)
                                    {
                                        OnceSendOneData();
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < i; j++)
                                    {
                                        OnceSendOneData();
                                    }
                                }


                            }

                           
                        }
                        else
                        {
                            // Other database types send one item at a time until the queue is
                            // empty or the sender is stopped.
                            while (TaskExecuteBase.GetQueueCount() > 0 && Status != TaskStatus.StopStatus)
                            {

                                OnceSendOneData();
                            }
                        }

                    }
                    //休息1s防止循环太频繁
                    else
                        Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                LogWrite(ex.ToString());
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
            }
        }

        private void OnceSendOneData()
        {
            //取出数据发送
            if (Status == TaskStatus.StopStatus)
                return;
            // DeQueue can return null; nothing is sent then.
            SendData sendData = TaskExecuteBase.DeQueue();
            if (sendData != null)
            {
                //发送文件直到成功退出为止
                while (!SendingData(sendData))
                {
                    //如果线程执行状态是停止状态，那么退出
                    if (Status == TaskStatus.StopStatus)
                    {
                        return;
                    }
                    // Each failed send waits 3 seconds before retrying the same item.
                    Thread.Sleep(3000);
                }
                //如果file为命令，判断是否是完成命令。如果是完成命令，那么release releasereceiverTaskCompleted
                if (sendData.Commands == Cmd.Complete || sendData.Commands == Cmd.OneFullBackupComplete)
                {
                    // Both Complete and OneFullBackupComplete report the task as completed.
                    TaskExecuteBase.OnTaskCompleted(new TaskExecuteArgs(@"数据发送", GetType()));
                    LogWrite(@"数据发送完毕");
                }
                else if (sendData.Commands == Cmd.Abort)
                {
                    // For an Abort command, Source holds the message, and it is raised as a fatal
                    // error.
                    TaskExecuteBase.OnOccurError(new
                        TaskExceptionArgs(true, new Exception(sendData.Source)));
                }
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="sendData">SendData类.</param>
        /// <returns><c>true</c> if 发送成功, <c>false</c> otherwise.</returns>
        private bool SendingData(SendData sendData)
        {
            //发送数据,发送成功返回true
            bool success = false;
            try
            {
                if (TaskExecuteBase.ShowInfo)
                    TaskExecuteBase
                        .OnDoSomething(new FilesArgs(sendData.Source, sendData.Desc, "准备发送数据", sendData.TotalNum, sendData.RemainNum));


                //发送文件前检查文件是否被使用中，被使用则返回失败稍后重试

                //文件发送之前需要判断文件是否存在
                if ((sendData.Types != SendDataType.Cmd))
                {
                    long lFileSize;
                    // A file still in use counts as a failed send, so OnceSendOneData retries it
                    // after the delay. Cmd items skip this check.
                    if (FileUtilities.CheckFileUsing(sendData.Source, out lFileSize))
                        return false;
                }

                // SendAnyData's result decides whether OnceSendOneData retries this item.
                success = TaskExecuteBase.SendFileOpWraper.SendAnyData(sendData);
                //发送成功
                if (success)
                {
                    //文件类型   错误的文件发送分类
                    if ((sendData.Types == SendDataType.Ql ||
                        sendData.Types == SendDataType.Files) && sendOption == DataOperateOption.Backup)
                        FileUtilities.DeleteFile(sendData.Source, false);
                    //如果转发成功直接删除，命令除外

                }
            }
            catch (Exception ex)
            {
                //错误信息
                LogWrite(((sendData.Types == SendDataType.Cmd) ? "命令" :
                    "文件:" + sendData.Source) + "发送失败，失败原因：" + ex.ToString());
                // Send failures are always logged. They are reported as non-fatal errors only when
                // ShowInfo is set, and the false result leads to a retry.
                if (TaskExecuteBase.ShowInfo)
                    TaskExecuteBase.OnOccurError(new TaskExceptionArgs(false, new Exception(ex.ToString())));
            }
            return success;
        }

    }
}
