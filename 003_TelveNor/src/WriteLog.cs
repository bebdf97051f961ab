/*
 * Buffers (message, id) pairs in a queue and drains them on a foreground worker thread, passing
 * each to LogProcessWork with the id first. updateState enqueues under a lock on the queue and
 * starts a worker whenever isAlive is false. The worker sets isAlive while draining and clears it
 * when the queue empties or a call throws. writeTxt separately appends timestamped lines to
 * log/LogErr.txt under the base directory, serialized by obj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LogProcessCenterClass;
using System.Threading;

namespace TelveNor
{
    /// <summary>
    /// 此类用于在客户端的屏幕上向运行状态文本框中输出日志
    /// </summary>
    public class WriteLog
    {
        /// <summary>
        /// 存放日志的集合
        /// </summary>
        private Queue<string[]> logList = new Queue<string[]>();
        /// <summary>
        /// 处理日志的线程是否结束
        /// </summary>
        private bool isAlive = false;
        /// <summary>
        /// 此类用于向数据库中写日志
        /// </summary>
        private LogProcessCenterClass.LogProcessCenterClass logProcessCenter = new LogProcessCenterClass.LogProcessCenterClass();
        /// <summary>
        /// Serializes appends to the error text file in writeTxt.
        /// </summary>
        private object obj = new object();

        /// <summary>
        /// Index 0 holds the message and index 1 the id.
        /// </summary>
        public void updateState(string msg, string currentid)
        {
            string[] str = new string[2];
            str[0] = msg;
            str[1] = currentid;
            lock (logList)
            {
                logList.Enqueue(str);
            }
            // A running worker loops until the queue is empty, so it also picks up this entry.
            if (!isAlive)
            {
                Thread t = new Thread(startWriteLogTask);
                // Foreground, so the process waits for draining to finish before exiting.
                t.IsBackground = false;
                t.Start();
            }
        }

        private void startWriteLogTask()
        {
            if (isAlive)
            {
                return;
            }
            isAlive = true;
            while (logList.Count > 0)
            {
                try
                {
                    string[] str;
                    lock (logList)
                    {
                        str = logList.Dequeue();
                    }
                    logProcessCenter.LogProcessWork(str[1], str[0]);
                }
                catch (Exception)
                {
                    // Remaining entries stay queued until a later updateState starts a new worker.
                    break;
                }
            }
            isAlive = false;
        }

        /// <summary>
        /// 记录异常错误日志
        /// </summary>
        /// <param name="str"></param>
        private void writeTxt(string str)
        {
            // The message is followed by four spaces and the local time.
            str = string.Format("{0}    {1}", str, DateTime.Now);
            lock (obj)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                string txtPath = Path.Combine(path, "LogErr.txt");
                FileStream fs = null;
                StreamWriter sw = null;

                try
                {
                    // Append mode creates the file if it is missing.
                    fs = new FileStream(txtPath, FileMode.Append, FileAccess.Write);
                    sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    sw.Close();
                    fs.Close();
                }
            }
        }
    }
}
