/*
 * A first-in, first-out queue guarded by one lock that keeps at most cacheSize items in memory
 * before spilling batches to numbered files in a folder of its own. Enqueue appends to queuePut
 * until it is full, then switches to cache mode and writes batches to disk. Dequeue serves from
 * queueGet, refills it from the disk batches in the order they were written, and then swaps in
 * queuePut. An empty queue throws InvalidOperationException, and the finalizer tries to delete the
 * cache folder.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace DatabaseBackup.Utilities
{
    /// <summary>
    /// 线程安全的队列
    /// </summary> 
	class ExtQueue<T>
	{
        /// <summary>
        /// File names are this prefix plus a negative index, so the first batch file is
        /// "DiskCache-1".
        /// </summary>
        private const string DiskCache = "DiskCache";
        /// <summary>
        /// Count is enqueues minus dequeues, and its public setter overwrites it without touching
        /// the queues.
        /// </summary>
        public Int32 Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// Guards all queues, indices and the mode flag. Enqueue's recursive call re-enters this
        /// lock, which Monitor allows.
        /// </summary>
        private Object locker = new Object();

        #region 队列

        /// <summary>
        /// 已经出队的缓存队列
        /// </summary>
        private System.Collections.Generic.Queue<T> queueGet = new System.Collections.Generic.Queue<T>();
        /// <summary>
        /// 已经入队的缓存队列
        /// </summary>
        private System.Collections.Generic.Queue<T> queuePut = new System.Collections.Generic.Queue<T>();
        /// <summary>
        /// 数据队列
        /// </summary>
        private System.Collections.Generic.Queue<T> enQueue = new System.Collections.Generic.Queue<T>();

        #endregion

        #region 缓存相关

        /// <summary>
        /// A new Guid makes each instance's cache location distinct.
        /// </summary>
        string cachePath = System.AppDomain.CurrentDomain.BaseDirectory + Guid.NewGuid();

        /// <summary>
        /// Both indices count down from 0. The n-th batch written gets -n, and reading follows
        /// behind until cacheDeIndex drops below cacheEnIndex.
        /// </summary>
        int cacheEnIndex = 0;
        int cacheDeIndex = 0;
        bool isUsingCache = false;
        /// <summary>
        /// Limit on queuePut's size before items spill to disk.
        /// </summary>
        int cacheSize = 99999;

        #endregion

        /// <summary>
        /// 队列元素大小，执行出入队可以增加队元素大小
        /// </summary>
        private Int32 count = 0;

        public ExtQueue(Int32 cacheSize)
        {
            this.cacheSize = cacheSize;
        }

        public ExtQueue()
        {
        }


        #region 出队

        /// <summary>
        /// 从队列头移除一个项，通常方式
        /// </summary>
        /// <returns>T 对象</returns>
        public T Dequeue()
        {
            lock (locker)
            {
                T t = default(T);

                // For example, with cacheSize 2 and a, b, c, d enqueued, files -1 [a,b] and -2 [c]
                // exist and queuePut holds [d]. Dequeues read -1 and then -2. At -3, the else
                // branch resets the mode and d comes from queuePut.
                if (queueGet.Count == 0 && isUsingCache)
                {
                    cacheDeIndex--;
                    if (cacheEnIndex < 0 && cacheDeIndex >= cacheEnIndex)
                    {
                        var filepath = Path.Combine(cachePath, DiskCache + cacheDeIndex);
                        if (File.Exists(filepath))
                        {
                            FileStream fs = null;
                            try
                            {
                                fs = File.Open(filepath, FileMode.Open, FileAccess.Read);
                                DataContractSerializer serializer = new DataContractSerializer(typeof(T[]));
                                queueGet = new System.Collections.Generic.Queue<T>((T[])serializer.ReadObject(fs));
                            }
                            catch
                            {
                                // Restoring the index makes the next Dequeue retry the same file.
                                cacheDeIndex++;
                                queueGet.Clear();
                                throw;
                            }
                            finally
                            {
                                if (fs != null)
                                {
                                    fs.Close();
                                }
                            }
                            // A failed delete is ignored because the batch is already in memory.
                            try
                            {
                                File.Delete(filepath);
                            }
                            catch { }
                        }
                    }
                    else if (cacheDeIndex < cacheEnIndex)
                    {
                        cacheDeIndex = 0;
                        cacheEnIndex = 0;
                        isUsingCache = false;
                    }
                }

                // Without a disk batch to read, the items enqueued in memory come next.
                if (queueGet.Count == 0 && !isUsingCache)
                {
                    // The whole put queue is handed over rather than copied.
                    queueGet = queuePut;
                    queuePut = new System.Collections.Generic.Queue<T>();
                }

                if (queueGet.Count > 0)
                {
                    t = queueGet.Dequeue();
                    count--;
                }
                else
                {
                    // Matches Queue<T>, which throws InvalidOperationException when empty.
                    throw new InvalidOperationException();
                }
                return t;
            }

        }

        #endregion

        #region 入队

        /// <summary>
        /// 入队，此时正常，写入内存队列了
        /// </summary>
        /// <param name="t"></param>
        public void Enqueue(T t)
        {
            lock (locker)
            {
                // In cache mode every call writes the current queuePut as a new file and keeps
                // only t in memory. After the first spill, each such file therefore holds one
                // item.
                if (isUsingCache)
                {
                    if (!Directory.Exists(cachePath))
                    {
                        Directory.CreateDirectory(cachePath);
                    }
                    FileStream fs = null;
                    try
                    {
                        cacheEnIndex--;
                        //文件生成
                        fs = new FileStream(Path.Combine(cachePath, DiskCache + cacheEnIndex), FileMode.Create, FileAccess.Write);
                        DataContractSerializer serializer = new DataContractSerializer(typeof(T[]));
                        // Batches are written as T[] so Dequeue can read them back with the same
                        // serializer type.
                        serializer.WriteObject(fs, queuePut.ToArray());
                        fs.Flush();
                        queuePut.Clear();
                        queuePut.Enqueue(t);
                        count++;
                    }
                    catch
                    {
                        // Undoing the decrement lets the next attempt reuse the same file number.
                        cacheEnIndex++;
                        throw;
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                }
                else
                {
                    if (queuePut.Count < cacheSize)
                    {
                        queuePut.Enqueue(t);
                        count++;
                    }
                    else
                    {
                        // The recursive call writes the full queuePut as batch -1 before t is
                        // stored.
                        isUsingCache = true;
                        Enqueue(t);
                    }

                }

            }

        }

        #endregion

        /// <summary>
        /// Errors are swallowed, including when no cache folder was ever created.
        /// </summary>
        ~ExtQueue()
        {
            try
            {
                var di = new DirectoryInfo(cachePath);
                di.Delete(true);
            }
            catch { };
        }
	}
}
