/*
 * Maintains backup index files from a queue. AddOrRemoveIndex enqueues under a lock and starts
 * AddOrRemove asynchronously, and that method drains the queue one entry at a time while _status
 * makes overlapping invocations return early. Operate 0 appends an entry's content to its index
 * file. Operate 1 prunes the index to its newest KeepNum lines and deletes the backup folders
 * named by the removed lines. Pruning first finishes any earlier leftover index copies, then
 * splits the main index with a timestamped temporary file and renames the two parts.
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
    public class IndexOperator
    {
        #region 成员字段
        private Queue<IndexData> _queue;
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

        public IndexOperator(ILog log)
        {
            this.log = log;

            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            _queue = new Queue<IndexData>();
            _delegateWriteIndex = new WriteIndexHandler(AddOrRemove);
        }

        public void AddOrRemoveIndex(IndexData indexData, AsyncCallback callBack, object state)
        {
            lock (locker)
            {
                _queue.Enqueue(indexData);

                _delegateWriteIndex.BeginInvoke(null, null);
            }
        }

        public delegate void WriteIndexHandler();

        private void AddOrRemove()
        {
            // An invocation that overlaps a running drain returns here. The entry it queued is
            // handled by the running loop.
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
                    // Retries up to FailRetry times at one-second intervals, logging each failure.
                    int retry = 0;
                    while (!ChangeIndex(data) && retry++ < _failRetry)
                    {
                        Thread.Sleep(1000);
                        if (log != null) log.LogWrite(data.CurrentId, "更改索引失败：" + data.FileName + data.Content);
                    }
                }
            }

            _status = false;
        }

        /// <summary>
        /// 有增/删操作者添加索引
        /// </summary>
        /// <param name="indexData"></param>
        private bool ChangeIndex(IndexData indexData)
        {
            bool status = false;
            try
            {
                // An Operate value other than 0 or 1 leaves status false. The entry is then
                // retried FailRetry times and dropped.
                if (indexData.Operate == 0)
                {
                    string fileName = indexData.FileName;
                    string content = indexData.Content;
                    File.AppendAllText(fileName, content);
                    status = true;
                }
                else if (indexData.Operate == 1)
                {
                    string fileName = indexData.FileName;
                    // The index file's directory is the backup set folder, and folder paths in
                    // index lines are resolved against it.
                    string mainIndexName = StringUtilities.ExtractFilename(fileName);
                    string backupSetPath = StringUtilities.ExtractPath(fileName);
                    int keepNum = indexData.KeepNum;
                    RemoveIndex(backupSetPath, mainIndexName, keepNum);
                    status = true;
                }
            }
            catch (Exception ex)
            {
                if (log != null) log.LogWrite(indexData.CurrentId, ex.ToString() + "\r\n" + indexData.FileName);
            }

            return status;
        }

        private void RemoveIndex(string backupSetPath, string mainIndexName, int keepNum)
        {
            // The timestamp has one-second resolution. It names both the temporary tail file and
            // the renamed head of the main index.
            string datetime = DateTime.Now.ToString("yyyyMMddHHmmss");

            if (string.IsNullOrEmpty(backupSetPath))
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(backupSetPath))
                throw new ArgumentNullException();

            if (string.IsNullOrEmpty(backupSetPath))
                throw new ArgumentNullException();

            string mainIndexFullPath = Path.Combine(backupSetPath, mainIndexName);

            string tmpIndexFullPath = Path.Combine(backupSetPath, datetime);
            // The pattern also matches the main index itself. The length test below keeps only
            // names with a suffix, which are head files left by an earlier pruning that did not
            // finish.
            string[] filenames = Directory.GetFiles(backupSetPath, mainIndexName + "*");
            if (filenames.Length > 1)
            {
                foreach (string filename in filenames)
                {
                    if (filename.Length > mainIndexFullPath.Length)
                    {
                        bool status = true;
                        using(FileStream tmpwrite = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite))
                        {
                            using(StreamReader reader = new StreamReader(tmpwrite))
                            {
                                string indexData = string.Empty;
                                // Reading stops at the end of the file or at the first empty line.
                                // The second "[*1sp1*]" field of each line is a folder path
                                // relative to the backup set.
                                while (!reader.EndOfStream && (indexData = reader.ReadLine()).Length > 0)
                                {
                                    string[] data = indexData.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                                    string path = data[1];
                                    string fullPath = Path.Combine(backupSetPath, path);
                                    if (Directory.Exists(fullPath))
                                    {
                                        bool isSuccess = FileUtilities.Deltree(fullPath);
                                        if (!isSuccess)
                                            status = false;
                                    }
                                }
                            } // end reader
                        }// end tmpwrite

                        // The leftover file is deleted only if every folder it lists is gone.
                        // Otherwise it stays and is processed again on the next pruning.
                        if (status)
                            File.Delete(filename);
                    }
                }
            }

            if (!File.Exists(mainIndexFullPath))
                return;

            using (FileStream tmpwrite = new FileStream(mainIndexFullPath, FileMode.Open, FileAccess.ReadWrite))
            {
                FileIndexUtil fileIndexUtil = new FileIndexUtil(tmpwrite);
                string line = fileIndexUtil.ReadAnyLine(tmpwrite.Length);

                // The loop calls ReadPreLine keepNum - 1 times and returns without changes if a
                // read is empty or PreLinePosition reaches 0. Example: keepNum 3 steps back two
                // more lines; a keepNum of 1 or less skips the loop.
                for (int i = 0; i < keepNum - 1; i++)
                {
                    string preline = fileIndexUtil.ReadPreLine();
                    if (string.IsNullOrEmpty(preline) || fileIndexUtil.PreLinePosition == 0)
                        return;
                }

                // Bytes from this position to the end are the lines that are kept; everything
                // before it is to be removed.
                long writePosition = fileIndexUtil.PreLinePosition;
                bool isSuccess;
                // CreateNew throws if a file with the same timestamp name already exists, so an
                // existing file is never overwritten.
                using (FileStream fileStream = new FileStream(Path.Combine(backupSetPath, datetime), FileMode.CreateNew, FileAccess.Write))
                {
                    isSuccess = fileIndexUtil.PartCopy(fileStream, (int)writePosition, (int)(tmpwrite.Length - writePosition));
                }

                // The main index is truncated only after the kept tail has been copied. On failure
                // the partial copy is deleted and the IOException reaches ChangeIndex, which logs
                // it so the entry is retried.
                if (isSuccess)
                    tmpwrite.SetLength(writePosition);
                else
                {
                    File.Delete(Path.Combine(backupSetPath, datetime));
                    throw new IOException("复制索引失败：" + mainIndexFullPath);
                }
            }// end tmpwrite

            // After both renames, the kept tail has the main index name and the removed head is
            // named main index plus timestamp, which the leftover scan above recognizes.
            File.Move(mainIndexFullPath, mainIndexFullPath + datetime);
            File.Move(Path.Combine(backupSetPath, datetime), mainIndexFullPath);
            using (FileIndexUtil fileIndexUtil = new FileIndexUtil(new FileStream(mainIndexFullPath + datetime, FileMode.Open, FileAccess.ReadWrite)))
            {
                string firstLine = fileIndexUtil.ReadAnyLine(0);
                string[] firstLineData = firstLine.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                string firstLinePath = firstLineData[1];

                // DeleteFolder does not check that the folder exists. A folder that is already
                // gone throws here, and the head file is left for the next call's leftover scan.
                DeleteFolder(Path.Combine(backupSetPath, firstLinePath));
                while (fileIndexUtil.NextLinePosition < fileIndexUtil.GetStreamLength())
                {
                    string line = fileIndexUtil.ReadNextLine();
                    string[] datas = line.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                    string path = datas[1];
                    string fullPath = Path.Combine(backupSetPath, path);
                    DeleteFolder(fullPath);
                }
            }

            string fullPathOldIndex = Path.Combine(backupSetPath, mainIndexName + datetime);
            File.Delete(fullPathOldIndex);
        }

        /// <summary>
        /// Files are deleted first and subfolders recursively, because Directory.Delete without the
        /// recursive flag only removes an empty directory.
        /// </summary>
        public void DeleteFolder(string path)
        {
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                File.Delete(file);
            }
            files = Directory.GetDirectories(path);
            foreach (string file in files)
            {
                    DeleteFolder(file);
            }
            Directory.Delete(path);
        }
    }
}
