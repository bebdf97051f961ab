/*
 * Registers the task master's SID paths with the PublicDriverClass file monitor and removes them
 * again on Stop. Start marks the component started and runs StartProcess either on a background
 * thread or inline, depending on AsyncMode. StartProcess maps each source path to a save location
 * under QlTempPath\sid, appends the pairs to MonitorPath and SavePath, raises PathCount and calls
 * Update. Any failure is logged and reported through OnOccurError with toAbort set to true.
 */
using DatabaseBackup.TaskExecute.Base;
using PublicCoreDriver;
using DatabaseBackup.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DatabaseBackup.TaskExecute.Receiver
{
    /// <summary>
    /// 数据恢复监控
    /// </summary>
    public class PublicCoreDataMon : OperComm
    {
        /// <summary>
        /// sourcePath and destPath are filled in step, so the same index pairs a monitored path
        /// with its save path. Stop relies on this pairing.
        /// </summary>
        private ArrayList sourcePath;
        private ArrayList destPath;

        public PublicCoreDataMon(TaskExecuteBase taskExecuteBase)
            : base(taskExecuteBase)
        {
        }

        public override void Start()
        {
            // A repeated Start while already started returns without registering paths twice.
            if (Status == TaskStatus.StartStatus) return;
            Status = TaskStatus.StartStatus;
            if (AsyncMode == OperCommOption.Async)
            {
                // A background thread does not keep the process alive after the foreground threads
                // end.
                Thread thread = new Thread(StartProcess) { IsBackground = true };
                thread.Start();
            }
            else
            {
                StartProcess();
            }
        }

        private void StartProcess()
        {
            // If the owning task has already been stopped, nothing is registered and this
            // component is marked stopped too.
            if (TaskExecuteBase.Status == TaskStatus.StopStatus)
            {
                LogWrite("用户已经停止了任务，核心监控没有启动。");
                Status = TaskStatus.StopStatus;
                return;
            }

            try
            {
                // A 14-digit local timestamp, from year down to second, with no separators.
                TaskExecuteBase.DataBackupTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                TaskExecuteBase.AlreadySetBackupTime = true;
                if (!Directory.Exists(TaskExecuteBase.QlTempPath))
                {
                    FileUtilities.CreateTree(TaskExecuteBase.QlTempPath);
                }

                if (TaskExecuteBase.ShowInfo)
                {
                    TaskExecuteBase.OnDoSomething(new FilesArgs(@"启动增量文件监控"));
                }
                sourcePath=new ArrayList();
                destPath = new ArrayList();
                // A null Master or SidDictionary throws inside the try and ends in the catch
                // below.
                foreach (KeyValuePair<string,Dictionary<string,string>> item in TaskExecuteBase.TaskInstance.Master.SidDictionary)
                {
                    string sid = item.Key;
                    Dictionary<string, string> dic=item.Value;
                    foreach (KeyValuePair<string, string> val in dic)
                    {
                        string s = val.Value;
                        sourcePath.Add(s);
                        string dest;
                        // An existing file maps to its own name inside QlTempPath\sid. Anything
                        // else maps to the folder QlTempPath\sid\, so sid "db" and "d:\logs" give
                        // QlTempPath\db\, and that folder is created.
                        if (File.Exists(s))//如果是文件
                        {
                            dest = Path.Combine(Path.Combine(TaskExecuteBase.QlTempPath, sid), StringUtilities.ExtractFilename(s));
                            
                        }
                        else
                        {
                            dest = Path.Combine(TaskExecuteBase.QlTempPath, sid) + "\\";
                            if (!Directory.Exists(dest))Directory.CreateDirectory(dest);
                        }
                        destPath.Add(dest);
                    }
                }
              
                for (int i=0;i<sourcePath.Count;i++)
                {
                    string s =(string)sourcePath[i];
                    // The path is passed through RTrimText with a backslash, and Stop trims the
                    // same way so its Contains check finds the same entry.
                    PublicDriverClass.MonitorPath.Add(StringUtilities.RTrimText(s, @"\"));
                    string d= (string)destPath[i];
                    PublicDriverClass.SavePath.Add(d);
                }
                // PathCount grows by exactly the number of paths added, and Update is called after
                // both lists and the count have changed.
                PublicDriverClass.PathCount += sourcePath.Count;
                PublicDriverClass.Update();
                TaskExecuteBase.OnTaskCompleted(new TaskExecuteArgs(@"核心监控", GetType()));
            }
            catch(Exception ex)
            {
                LogWrite(ex.ToString());
                TaskExecuteBase.OnOccurError(new TaskExceptionArgs(true, ex));
                Status = TaskStatus.StopStatus;
                return;
            }
        }

        public override void Stop()
        {
            int i = 0;
            try
            {
                // Clearing sourcePath at the end makes a second Stop subtract nothing and only
                // call Update again.
                if (sourcePath != null && sourcePath.Count > 0)
                {
                    // Only paths still present are removed, each with its save path, and counted,
                    // so PathCount drops by the entries actually removed.
                    for (int m = 0; m < sourcePath.Count; m++)
                    {
                        string monitorPath = StringUtilities.RTrimText((string)sourcePath[m], @"\");
                        if (PublicDriverClass.MonitorPath.Contains(monitorPath))
                        {
                            PublicDriverClass.MonitorPath.Remove(monitorPath);
                            PublicDriverClass.SavePath.Remove(destPath[m]);//移除保存路径
                            i++;
                        }
                    }
                    sourcePath = null;
                }
                PublicDriverClass.PathCount -= i;
                PublicDriverClass.Update();
            }
            catch (Exception ex)
            {
                LogWrite(ex.ToString());
            }
        }

        /// <summary>
        /// Suspend and Resume always throw, so callers must not use them on this monitor.
        /// </summary>
        public override void Suspend()
        {
            throw new NotSupportedException();
        }

        public override void Resume()
        {
            throw new NotSupportedException();
        }
    }
}
