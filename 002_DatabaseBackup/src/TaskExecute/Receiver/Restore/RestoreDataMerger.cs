/*
 * Reads the owning task's queue and writes restored data to disk. Incremental (Ql) entries are
 * patched into target files at their recorded offset, Files entries are copied whole, and command
 * entries report completion, raise an abort or resize a file. Start runs the loop on a background
 * thread in Async mode and on the caller's thread otherwise. Targets go into MergeToPath by file
 * name when it is set and valid, and otherwise to the path carried by the entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using DatabaseBackup.TaskClass;
using DatabaseBackup.TaskExecute.Receiver;
using DatabaseBackup.Utilities;
using DatabaseBackup.TaskExecute.Base;

namespace DatabaseBackup.TaskExecute.Receiver.Restore
{
    public class RestoreDataMerger : OperComm
    {
        /// <summary>
        /// When this is null or fails MatchPath, entries keep their own target paths.
        /// </summary>
        private string _mergeToPath;
        public string MergeToPath
        {
            get { return _mergeToPath; }
            set { _mergeToPath = value; }
        }

        /// <summary>
        /// When true, each incremental file is deleted after it has been merged successfully.
        /// </summary>
        private readonly bool _deleteQl = false;
        public RestoreDataMerger(TaskExecuteBase taskExecuteBase, string mergeToPath)
            : base(taskExecuteBase)
        {
            _mergeToPath = mergeToPath;
        }

        public RestoreDataMerger(TaskExecuteBase taskExecuteBase, bool deleteQl)
            : base(taskExecuteBase)
        {
            _deleteQl = deleteQl;
        }

        public override void Start()
        {
            // A second Start while the loop is running is ignored.
            if (Status == TaskStatus.StartStatus) return;
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                Thread t = new Thread(StartProcess) { IsBackground = true };
                t.Start();
            }
            else
            {
                StartProcess();
            }
        }

        private void StartProcess()
        {
            try
            {
                if (!string.IsNullOrEmpty(_mergeToPath))
                {
                    // An invalid path is cleared to null, so every entry falls back to its own
                    // path.
                    if (!StringUtilities.MatchPath(_mergeToPath)) _mergeToPath = null;
                }
                // The loop keeps draining after a stop. If Status is StopStatus but three entries
                // remain, it runs until the queue is empty. A task exception breaks out at once.
                while ( (Status  == TaskStatus.StartStatus && TaskExecuteBase.Status== TaskStatus.StartStatus) || TaskExecuteBase.GetQueueCount() > 0 )
                {
                    if (TaskExecuteBase.IsOccurException)
                    {
                        break;
                    }
                    SendData sd = TaskExecuteBase.DeQueue();
                    if (sd != null)
                    {
                        if (sd.Types == SendDataType.Ql)
                        {
                            // Retries every 500 ms until the merge succeeds or the receiver or
                            // task stops or fails. MergeFiles returns false only after an
                            // IOException.
                            while (!MergeFiles(sd.Source))
                            {
                                if (Status != TaskStatus.StartStatus || TaskExecuteBase.Status != TaskStatus.StartStatus || TaskExecuteBase.IsOccurException)
                                    break;
                                Thread.Sleep(500);
                                LogWrite(string.Format("重试处理文件:{0}", sd.Source));
                            }
                        }
                        else if (sd.Types == SendDataType.Files)
                        {
                            //检查恢复目的文件是否存在
                            string targetFile =
                                    string.IsNullOrEmpty(_mergeToPath) ? sd.Desc : Path.Combine(_mergeToPath, StringUtilities.ExtractFilename(sd.Source));
                            //创建文件相应目录
                            string targetDir = StringUtilities.ExtractPath(targetFile);
                            if (!Directory.Exists(targetDir)) FileUtilities.CreateTree(targetDir);

                            //恢复直接全备集文件
                            FileInfo file = new FileInfo(sd.Source);
                            // FileInfo.CopyTo without overwrite throws if the target exists, so an
                            // existing file is first renamed with a 14-digit timestamp suffix.
                            if (File.Exists(targetFile))
                            {
                                string backName = targetFile + "." + DateTime.Now.ToString("yyyyMMddHHmmss");
                                if (TaskExecuteBase.ShowInfo)
                                    TaskExecuteBase.OnDoSomething(new FilesArgs(targetFile,backName, "目标文件已存重命名原文件："));
                                File.Move(targetFile, backName);
                            }

                            if (TaskExecuteBase.ShowInfo)
                                TaskExecuteBase.OnDoSomething(new FilesArgs(targetFile, null, "恢复文件："));

                            file.CopyTo(targetFile);

                        }
                        else
                        {
                            // Complete reports completion tagged with this type, which
                            // TaskServerInvoker routes. Abort raises an aborting error whose
                            // message is sd.Source.
                            if (sd.Commands == Cmd.Complete)
                                TaskExecuteBase.OnTaskCompleted(new TaskExecuteArgs("数据合并完成", this.GetType()));
                            else if (sd.Commands == Cmd.Abort)
                                TaskExecuteBase.OnOccurError(
                                    new TaskExceptionArgs(true, new Exception(sd.Source)));
                            else if (sd.Commands == Cmd.RestoreFileGrow)
                            {
                                // RestoreFileGrow takes its target from Source rather than Desc,
                                // and Desc holds the new length as a number. For example,
                                // "1048576" sets the file to 1,048,576 bytes, truncating or
                                // extending it. The file must already exist because it is opened
                                // with FileMode.Open.
                                string targetFile =
                                    string.IsNullOrEmpty(_mergeToPath) ? sd.Source : Path.Combine(_mergeToPath, StringUtilities.ExtractFilename(sd.Source));
                                using (FileStream fsData = new FileStream(targetFile, FileMode.Open, FileAccess.ReadWrite))
                                {
                                    fsData.SetLength(Convert.ToInt64(sd.Desc));

                                }

                            }
                        }
                    }
                    else
                    {
                        // When DeQueue returns nothing, the loop waits one second before polling
                        // again.
                        Thread.Sleep(1000);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any other failure stops this receiver and reports an aborting error to the task.
                Status = TaskStatus.StopStatus;
                LogWrite(ex.ToString());
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
            }
        }

        public override void Stop()
        {
            // Only the status changes here. The loop notices it at its next check and still drains
            // any entries left in the queue.
            if (Status == TaskStatus.StartStatus)
            {
                Status = TaskStatus.StopStatus;
            }
        }

        public override void Suspend()
        {
        }

        public override void Resume()
        {
        }

        /// <summary>
        /// 合并增量文件
        /// </summary>
        /// <param name="qlFile"></param>
        /// <returns></returns>
        private bool MergeFiles(string qlFile)
        {
            // Reads the target file name, offset and content from the Ql file and writes the
            // content at that offset. OpenOrCreate does not truncate, so bytes outside the patch
            // are kept. With offset 4096 and 512 content bytes, bytes 4096 to 4607 are
            // overwritten, and a shorter file is extended.
            if (string.IsNullOrEmpty(qlFile)) throw new ArgumentNullException("qlFile");

            bool res = false;
            try
            {
                using (QlFile ql = new QlFile(File.OpenRead(qlFile)))
                {
                    string fileName = ql.GetfileName();
                    fileName =
                        string.IsNullOrEmpty(_mergeToPath) ? fileName : Path.Combine(_mergeToPath, StringUtilities.ExtractFilename(fileName));
                    long offset = ql.Getoffset();
                    int length = ql.Getlength();
                    byte[] content = ql.Getcontent();
                    using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        fs.Position = offset;
                        fs.Write(content, 0, content.Length);
                    }

                    if (TaskExecuteBase.ShowInfo)
                        TaskExecuteBase.OnDoSomething(new FilesArgs(fileName, qlFile, "合并主体文件与增量文件"));
                }
                if (_deleteQl) FileUtilities.DeleteFile(qlFile, false);
                res = true;
            }
            catch (IOException ex)
            {
                LogWrite(ex.ToString());
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(false, new Exception(ex.Message)));
            }
            catch
            {
                throw;
            }
            return res;

        }
    }
}
