/*
 * Writes index entries for incremental backups through one shared instance, created on first use
 * with LogManager's log. AddIndex enqueues under a lock and starts AddProcess asynchronously with
 * the delegate's BeginInvoke. AddProcess drains the queue while _status makes overlapping
 * invocations return at once. ChangeIndex creates the entry's directory and appends its content,
 * and skips an entry whose directory already exists and whose content equals the one written last.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using DatabaseBackup.LogClass;
using DatabaseBackup.Utilities;

namespace DatabaseBackup.TaskExecute.Receiver
{
    /// <summary>
    /// 备份索引维护类（主线程调用）
    /// </summary>
    public class IncIndexOperator
    {
        #region 成员字段
        private Queue<IndexData> _queue;
        private string lastOne;//增量备份生成的上一个目录 注:程序是单例运行的
        private static IncIndexOperator incIndexOperator;
        WriteIndexHandler _delegateWriteIndex;
        private object locker = new object();
        private int _failRetry = 30;
        private bool _status = false;
        private ILog log;
        #endregion

        #region 属性
        /// <summary>
        /// 失败重试次数
        /// </summary>
        public int FailRetry
        {
            get { return _failRetry; }
            set { _failRetry = value; }
        }
        #endregion

        private IncIndexOperator(ILog log)
        {
            this.log = log;

            Init();
        }

        public static IncIndexOperator GetInstance()
        {
            if (incIndexOperator == null)
            {
                incIndexOperator = new IncIndexOperator(LogManager.GetInstance());
            }
            return incIndexOperator;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            _queue = new Queue<IndexData>();
            _delegateWriteIndex = new WriteIndexHandler(AddProcess);
        }

        public void AddIndex(IndexData indexData, AsyncCallback callBack, object state)
        {
            lock (locker)
            {
                _queue.Enqueue(indexData);

                _delegateWriteIndex.BeginInvoke(null, null);
            }
        }

        public delegate void WriteIndexHandler();

        private void AddProcess()
        {
            // A second invocation that starts during a drain returns at once. Its entry is already
            // queued, and the running loop picks it up.
            if (_status)
                return;

            _status = true;
            while (_status && _queue.Count > 0)
            {
                IndexData data = null;
                lock (locker)
                {
                    if (_queue.Count > 0)
                        data = _queue.Dequeue();
                }
                
                if (data != null)
                {
                    int retry = 0;
                    // ChangeIndex runs up to FailRetry + 1 times. With 30, that is 31 attempts and
                    // 30 one-second sleeps, each followed by a log line; after that the entry is
                    // dropped.
                    while (!ChangeIndex(data) && retry++ < _failRetry)
                    {
                        Thread.Sleep(1000);
                        if (log != null) log.LogWrite(data.CurrentId, "更改索引失败：" + data.FileName + data.Content);
                    }
                }
            }

            _status = false;
        }


        private bool ChangeIndex(IndexData indexData)
        {
            bool status = false;
            try
            {
                // A repeated entry is written only if its directory has disappeared. Any new
                // content is always written.
                if (!Directory.Exists(indexData.FullPath) || !indexData.Content.Equals(lastOne))
                {
                    Directory.CreateDirectory(indexData.FullPath);
                    string fileName = indexData.FileName;
                    string content = indexData.Content;
                    File.AppendAllText(fileName, content);
                    // Remembering the last content is what lets an immediate duplicate be
                    // recognized on the next call.
                    lastOne = indexData.Content;
                }
                

                status = true;
            }
            catch (Exception ex)
            {
                if (log != null) log.LogWrite(indexData.CurrentId, ex.ToString() + "\r\n" + indexData.FileName);
            }

            return status;
        }
    }
}
