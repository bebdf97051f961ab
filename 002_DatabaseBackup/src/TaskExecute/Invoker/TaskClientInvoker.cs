/*
 * Drives the receiving end of one task over a TCP connection. Start sets the base status and then
 * loops: ReceiveToSendData pulls one SendData message from SendFileOpWraper and ProcessingSendData
 * dispatches it, until the status leaves StartStatus. Command messages create or trim index files,
 * resize a restored file, start a restore merger, or pass Abort and Complete on through EnQueue.
 * File messages are received into backup or restore targets. Any exception ends the loop and goes
 * to OnOccurError, and the finally block stops and disposes the invoker.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using DatabaseBackup.Transmission;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskClass;
using Oracle.DataAccess.Client;
using DatabaseBackup.Utilities;
using DatabaseBackup.CoreClass;
using System.Data.SqlClient;
using System.Data.OleDb;
using Oracle.DataAccess.Types;
using DatabaseBackup.TaskExecute.Receiver;
using DatabaseBackup.TaskExecute.Receiver.Restore;
using DatabaseBackup.TaskExecute.Receiver.Clear;
using DatabaseBackup.LogClass;

namespace DatabaseBackup.TaskExecute.Invoker
{
    /// <summary>
    /// 一个任务有且只会存在一个实例
    /// </summary>
    public class TaskClientInvoker : TaskExecuteBase
    {
        /// <summary>
        /// 缓冲区大小
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        /// <summary>
        /// Number of bytes requested per message, passed to ReceiveToSendData on each pass of the
        /// receive loop.
        /// </summary>
        private int _bufferSize = 10000;

        private BinaryFormatter bf = new BinaryFormatter();

        /// <summary>
        /// One operator handles both index creation (CreateIndex) and index trimming
        /// (ClearBackupSet) for the whole session.
        /// </summary>
        private readonly IndexOperator _mainIndexOperator = new IndexOperator(LogManager.GetInstance());

        /// <summary>
        /// Passes the task ID to the base; the other constructor leaves the base's own defaults.
        /// </summary>
        public TaskClientInvoker(TcpClient tcpClient, string taskID)
            : base(taskID, null, null)
        {
            SendFileOpWraper = new SendFileOpWraper(tcpClient, LogManager.GetInstance());
        }

        public TaskClientInvoker(TcpClient tcpClient)
        {
            SendFileOpWraper = new SendFileOpWraper(tcpClient, LogManager.GetInstance());
        }

        public override void Start()
        {
            base.Start();
            StartProcess();
        }

        /// <summary>
        /// Runs on the caller's thread until the status changes or a message handler throws.
        /// </summary>
        private void StartProcess()
        {
            try
            {
                // Status is checked again before each receive, so a stop requested elsewhere ends
                // the loop after the current message has been handled.
                while (Status == TaskStatus.StartStatus)
                {
                    SendData sendData = SendFileOpWraper.ReceiveToSendData(_bufferSize);

                    ProcessingSendData(sendData);
                }
            }
            catch (Exception ex)
            {
                // The error is reported before the finally block runs Stop.
                base.OnOccurError(new TaskExceptionArgs(false, ex));
            }
            finally
            {
                // Runs on normal exit and after an exception alike, so Stop, and with it Dispose,
                // follows every run of the loop.
                Stop();
            }
        }

        public override void Stop()
        {
            base.Stop();
            Dispose();
        }


        /// <summary>
        /// Completions from NetSendData or RestoreDataMerger go to OnCompleted, which in this class
        /// also disposes; completions from any other type take the base task-completed path.
        /// </summary>
        public override void OnTaskCompleted(TaskExecuteArgs e)
        {
            if (e.OperatorCommType == typeof(NetSendData) || e.OperatorCommType == typeof(RestoreDataMerger))
            {
                base.OnCompleted(e);
            }
            else
            {
                base.OnTaskCompleted(e);
            }
        }

        /// <summary>
        /// Commands (Types Cmd) are told apart by Commands; Ql and Files messages carry file data
        /// to write locally.
        /// </summary>
        public void ProcessingSendData(SendData sendData)
        {
            // The first message that carries an ID fixes CurrentId for the session; IDs in later
            // messages are ignored.
            if (string.IsNullOrEmpty(CurrentId) && !string.IsNullOrEmpty(sendData.CurrentID)) CurrentId = sendData.CurrentID;
            if (sendData.Types == SendDataType.Cmd)
            {
                Cmd cmd = sendData.Commands;
                switch (cmd)
                {
                    case Cmd.Abort:
                        // Abort is not acted on here; it is queued like Complete for the base
                        // class to process in order.
                        EnQueue(sendData);
                        break;
                    case Cmd.Error:
                        break;
                    case Cmd.Complete:

                        EnQueue(sendData);
                        break;
                    case Cmd.CreateIndex://创建索引文件
                        // Desc gets a trailing CRLF so that each entry ends as its own line, which
                        // FileIndexUtil needs when it scans lines by CR and LF.
                        IndexData indexData = new IndexData(CurrentId, sendData.Source, sendData.Desc + "\r\n");
                        _mainIndexOperator.AddOrRemoveIndex(indexData, null, null);//创建新的索引

                        break;
                    case Cmd.CheckTask:
                        break;
                    case Cmd.ClearBackupSet:
                        ClearBackupSet(sendData);
                        break;
                    case Cmd.ClearBackupSetExp:
                        break;
                    case Cmd.RestoreMergeFile:
                        // Replaces any current receivers with a fresh merger, so only one merger
                        // runs per request.
                        ProcessClientResotre();
                        break;
                    case Cmd.RestoreFromClient:
                        break;
                    case Cmd.BackupFileGrow:
                        SendFileOpWraper.BackupFileGrow(sendData.Source, sendData.Desc,
                            TaskInstance.Master.SourceData, TaskInstance.Remote.TargetPath);
                        break;
                    case Cmd.RestoreFileGrow:
                        // Desc carries the new length as decimal text; long.Parse throws on
                        // anything else, which ends the receive loop through its catch.
                        string fileName = sendData.Source;
                        // When a new restore path is set, only the file name from Source is kept
                        // and placed under that path.
                        if (!string.IsNullOrEmpty(TaskInstance.Master.RestoreNewPath))
                        {
                            string fileNameOnly = StringUtilities.ExtractFilename(sendData.Source);
                            fileName = Path.Combine(TaskInstance.Master.RestoreNewPath, fileNameOnly);
                        }
                        // FileMode.Open requires the file to exist already; SetLength then
                        // truncates or extends it to the given length.
                        using (var file = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                        {
                            file.SetLength(long.Parse(sendData.Desc));
                        }
                        break;
                    case Cmd.NoneRestoreData:
                        break;
                    case Cmd.OneFullBackupComplete:
                        break;
                    default:
                        break;
                }
            }
            else if (sendData.Types == SendDataType.Ql || sendData.Types == SendDataType.Files)
            {
                switch (sendData.Commands)
                {
                    case Cmd.Restore:
                        // With NotCover, an existing target is kept by renaming it with a
                        // yyyyMMddHHmmss suffix before the new data is received.
                        if (TaskInstance.Task.DesReplace == DesReplace.NotCover)
                        {
                            if (File.Exists(sendData.Desc))
                                File.Move(sendData.Desc,
                                    sendData.Desc + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        }
                        // Only Ql payloads that were received successfully are queued again, with
                        // Source set to the received path; plain files stop here.
                        if (SendFileOpWraper.ReceiveFileToRestore(sendData.Desc, sendData.Types == SendDataType.Ql, TaskInstance.Master.RestoreNewPath) && sendData.Types == SendDataType.Ql)
                        {
                            sendData.Source = sendData.Desc;
                            EnQueue(sendData);
                        }
                        break;
                    case Cmd.Backup:
                        DataType dataType = TaskInstance.Task.Datatype;
                        // A failed receive throws with the wrapper's error text, which ends the
                        // loop and reports the error.
                        bool receiveFileResult = SendFileOpWraper.ReceiveFileToBackup(sendData.Desc, sendData.Types == SendDataType.Ql, sendData.SID, dataType);
                        if (!receiveFileResult)
                            throw new Exception(SendFileOpWraper.Error);

                        break;
                    case Cmd.BackupFileGrow:
                        break;
                }
            }
        }

        /// <summary>
        /// An empty RestoreNewPath becomes a null MergeToPath.
        /// </summary>
        private void ProcessClientResotre()
        {
            ReceiverList.Clear();
            RestoreDataMerger restoreDataMerger = new RestoreDataMerger(this, true);
            restoreDataMerger.MergeToPath = string.IsNullOrEmpty(TaskInstance.Master.RestoreNewPath) ? null : TaskInstance.Master.RestoreNewPath;
            ReceiverList.Add(restoreDataMerger);
            restoreDataMerger.Start();
        }

        public override void OnCompleted(TaskExecuteArgs e)
        {
            base.OnCompleted(e);
            Dispose();
        }

        public override void OnOccurError(TaskExceptionArgs e)
        {
            base.OnOccurError(e);
            Dispose();
        }

        /// <summary>
        /// Does nothing when there is no task instance, or when set management is missing or off.
        /// Otherwise it sends one request with the keep count for each SID's index file. Errors are
        /// only logged, so a failure here does not end the receive loop.
        /// </summary>
        private void ClearBackupSet(SendData sendData)
        {
            try
            {
                if (TaskInstance != null)
                {
                    BackupSetManagePattern bsmp = TaskInstance.Task.BackupSetManagePattern;
                    if (bsmp == null || !bsmp.SetManagerUsed)
                        return;
                    SetManageType smtype = bsmp.SetManageType;
                    int keepnum = smtype.KeepNumOf;
                    var idxPath = TaskInstance.Remote.TargetPath;
                    foreach (string sid in TaskInstance.Master.SidDictionary.Keys)
                    {
                        // The path matches the index file that BackupMainData targets:
                        // TargetPath/{sid}_index.index.
                        IndexData indexData = new IndexData(CurrentId, Path.Combine(idxPath, sid + "_index.index"), keepnum);
                        _mainIndexOperator.AddOrRemoveIndex(indexData, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log != null) Log.LogWrite(CurrentId, ex.ToString());
            }
        }
    }
}
