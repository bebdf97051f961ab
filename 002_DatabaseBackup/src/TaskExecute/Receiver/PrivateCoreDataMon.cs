/*
 * Starts and stops a file-monitoring driver that watches every data file of each database sid and
 * maps each one to a target path under the task's temporary directory. Start marks the component
 * as started, then runs StartProcess either on a background thread or inline, depending on
 * AsyncMode. StartProcess records the backup timestamp, restarts the driver, builds the
 * watched-path and target-path lists, and reports success or failure through the owning
 * TaskExecuteBase events. Stop, which Dispose also calls, halts the driver and sets the status
 * back to stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using DatabaseBackup.CoreClass;
using DatabaseBackup.Utilities;
using DatabaseBackup.TaskExecute.Base;
namespace DatabaseBackup.TaskExecute.Receiver
{
        public class PrivateCoreDataMon : OperComm
        {
            public PrivateCoreDataMon (TaskExecuteBase taskExecuteBase)
                : base (taskExecuteBase)
            {
            }

            ~PrivateCoreDataMon ()
            {
            }

            public override void Resume ()
            {
            }

            public override void Dispose ()
            {
                Stop ();
            }

            public override void Start ()
            {
                // The status is set before any thread starts, so a second Start call made while
                // StartProcess is still running returns here and does not launch the driver twice.
                if (Status == TaskStatus.StartStatus)
                    return;
                this.Status = TaskStatus.StartStatus;
                if (AsyncMode == OperCommOption.Async)
                {
                    // In async mode Start returns before the monitor is running, so callers learn
                    // the outcome only through OnTaskCompleted or OnOccurError; the thread is a
                    // background thread and does not keep the process alive.
                    Thread thread = new Thread (new ThreadStart (this.StartProcess));
                    thread.IsBackground = true;
                    thread.Start ();
                }
                else
                {
                    this.StartProcess ();
                }
            }

            private void StartProcess ()
            {
                // If the owning task was stopped before this point, nothing is started and this
                // component is marked stopped as well.
                if (TaskExecuteBase.Status == TaskStatus.StopStatus)
                {
                    LogWrite ("用户已经停止了任务，核心监控没有启动。");
                    this.Status = TaskStatus.StopStatus;
                    return;
                }
                try
                {
                    // The timestamp has fourteen digits, year through second, and
                    // AlreadySetBackupTime is set with it.
                    TaskExecuteBase.DataBackupTime = DateTime.Now.ToString ("yyyyMMddHHmmss");
                    TaskExecuteBase.AlreadySetBackupTime = true;
                    if (!System.IO.Directory.Exists (TaskExecuteBase.QlTempPath))
                    {
                        bool createResult = FileUtilities.CreateTree (TaskExecuteBase.QlTempPath);
                    }
                    if (TaskExecuteBase.ShowInfo)
                        TaskExecuteBase.OnDoSomething (new FilesArgs ("启动增量文件监控"));
                    string drvFname;
                    string drvPath;
                    drvFname = "sflt.sys";
                    drvPath = "sflt.sys";
                    string UserPname = Process.GetCurrentProcess ().ProcessName + ".exe";
                    // Stopping first resets any driver state left from an earlier start before it
                    // is started again with the current process's executable name.
                    PrivateDriverClassWraper.Stop ();
                    bool result = PrivateDriverClassWraper.Start (drvFname, drvPath, UserPname);
                    if (!result)
                    {
                        LogWrite ("核心监控启动失败");
                        TaskExecuteBase.OnOccurError (new TaskExceptionArgs (true, new Exception ("核心监控启动失败")));
                        this.Status = TaskStatus.StopStatus;
                        return;
                    }
                    ArrayList paths = new ArrayList ();
                    ArrayList targetPaths = new ArrayList ();
                    // paths and targetPaths are filled in step, so targetPaths[i] is always the
                    // destination for paths[i] across all sids.
                    foreach (KeyValuePair<string, Dictionary<string, string>> sidDic in TaskExecuteBase.TaskInstance.Master.SidDictionary)
                    {
                        string sid = sidDic.Key;
                        Dictionary<string, string> dataPathDic = sidDic.Value;
                        foreach (KeyValuePair<string,string> kv in dataPathDic)
                        {
                            // 对应数据文件路径
                            string dataPath = kv.Value;
                            // 要监控的文件地址
                            paths.Add (dataPath);
                            // 对应生成的目录地址
                            string targetPath = null;
                            // An existing file maps to QlTempPath\sid\filename. Otherwise the
                            // target is the sid directory with a trailing backslash, created here
                            // if it does not exist.
                            if (System.IO.File.Exists (dataPath))
                            {
                                targetPath = Path.Combine (Path.Combine (TaskExecuteBase.QlTempPath, sid) , StringUtilities.ExtractFilename (dataPath));
                            }
                            else
                            {
                                targetPath = Path.Combine (TaskExecuteBase.QlTempPath, sid) + @"\";
                                if (!Directory.Exists (targetPath))
                                    Directory.CreateDirectory (targetPath);
                            }
                            targetPaths.Add (targetPath);
                        }
                    }
                    // The path pairs are passed only after the driver has started successfully.
                    PrivateDriverClassWraper.SetMonitorPath (paths, targetPaths);
                    LogWrite ("核心监控启动成功！");
                    TaskExecuteBase.OnTaskCompleted (new TaskExecuteArgs ("核心监控", this.GetType()));
                }
                catch (Exception ex)
                {
                    LogWrite (ex.ToString());
                    TaskExecuteBase.OnOccurError (new TaskExceptionArgs (true, ex));
                    this.Status = TaskStatus.StopStatus;
                }
            }

            public override void Stop ()
            {
                try
                {
                    // If stopping the driver throws, the exception is logged and Status keeps its
                    // previous value.
                    PrivateDriverClassWraper.Stop ();
                    this.Status = TaskStatus.StopStatus;
                }
                catch (Exception ex)
                {
                    LogWrite (ex.ToString());
                }
            }

            public override void Suspend ()
            {
            }
        }
}
