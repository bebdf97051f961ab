/*
 * Queues log messages from any thread and writes them out in the background by handing each one to
 * a LogProcessCenterClass. LogWrite adds an entry to the queue under _locker and then starts Work
 * asynchronously. Work returns at once if another run is already draining the queue. Otherwise it
 * takes entries one at a time and picks the LogProcessWork overload with or without an ID.
 * GetInstance creates the single instance on first use and runs Init, which builds the queue, the
 * process center and the worker delegate that LogWrite depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DatabaseBackup.LogClass;
using System.Threading;

namespace DatabaseBackup.LogClass
{
    /// <summary>
    /// 日志管理器类，外部通过单例模式来使用此类
    /// </summary>
    public class LogManager:ILog , IDisposable  
    {
        private LogProcessCenterClass.LogProcessCenterClass _logProcess;
        private WorkHandler _workHandler;
        private static LogManager logManager = null;

        /// <summary>
        /// Pending entries. Every Enqueue and Dequeue goes through _locker because LogWrite callers
        /// and Work run on different threads.
        /// </summary>
        private Queue<Clog> logQueue = null;
        private string logPath = string.Empty;
        /// <summary>
        /// Set while Work drains the queue, so a second asynchronous Work call returns at once
        /// instead of draining alongside it.
        /// </summary>
        private bool isRunning = false;
        private FileStream fileStream = null;
        private StreamWriter streamWriter = null;
        private object _locker = new object(); 
        
 
        private LogManager()
        {
        }

       
        /// <summary>
        /// 单例方式获取对象实例
        /// </summary>
        /// <returns> <see cref="LogManager"/></returns>
        public static LogManager GetInstance()
        {
            //如果logManager对象未实例化则创建LogManager实例
            if (logManager == null)
            {
                logManager = new LogManager();
                //初始化实例对象
                logManager.Init();   
            }
            return logManager;
        }

        private void Init()
        {
            _logProcess = new LogProcessCenterClass.LogProcessCenterClass();
            if (logQueue == null)
            {
                logQueue = new Queue<Clog>();
            }

            // The log folder sits under the application base directory. A base of C:\App\ gives
            // C:\App\log, since BaseDirectory ends with a separator.
            logPath = AppDomain.CurrentDomain.BaseDirectory + "log";

            // Wrapping Work in a delegate lets LogWrite start it with BeginInvoke, which runs it
            // on a thread-pool thread and returns immediately.
            _workHandler = new WorkHandler(Work); 
            
        }

        public void LogWrite(string currentID,string msg)
        {
            // Any failure while enqueueing or scheduling is swallowed, so a call to LogWrite never
            // throws to its caller.
            try
            {
                Clog clg = new Clog(currentID,msg);
                lock (_locker)
                {
                    logQueue.Enqueue(clg);
                }
                // Each write schedules a Work call. A call that arrives while a drain is in
                // progress exits through the isRunning check, and the running loop picks up the
                // new entry.
                _workHandler.BeginInvoke(null, null);
            }
            catch
            {
            }
        }

        //日志写入工作者
        private  void Work()
        {
            if (isRunning) return;
            // Takes one entry per pass until the queue is empty. Entries that LogWrite adds during
            // the drain are handled by this same loop.
            while (logQueue.Count > 0)
            {
                isRunning = true;
                Clog clog=null;
                int i = 0;
                try
                {
                    //判断日志目录不存在则创建
                    if (!Directory.Exists(logPath))
                    {
                        Directory.CreateDirectory(logPath);
                    }

                    lock (_locker)
                    {
                        clog = logQueue.Dequeue();
                    }

                    if (clog != null)
                    {
                        // Entries without an ID use the single-argument LogProcessWork overload.
                        // All others also pass their ID.
                        if (String.IsNullOrEmpty(clog.CurrentID))
                        {
                            _logProcess.LogProcessWork(clog.Errors);
                        }
                        else
                        {
                            _logProcess.LogProcessWork(clog.CurrentID, clog.Errors);
                        }
                    }
                }
                catch(ObjectDisposedException)
                {
                }
                catch (IOException)
                {
                    i++;
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                }
            }
            isRunning = false;
        }

        #region IDispose成员
        /// <summary>
        /// 对象清理函数 
        /// </summary>
        public void Dispose()
        {
            if (streamWriter != null)
            {
                streamWriter.Flush();//一次写入数据到文件
                streamWriter.Close();
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }

        #endregion
    }
}
