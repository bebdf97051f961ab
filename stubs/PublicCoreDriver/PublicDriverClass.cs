// Stand-in for the managed wrapper of the product's file-system filter driver, which can't be had here.
// The driver records every write to a monitored path as a .ql change record in the matching save path.
// This stand-in does the same from FileSystemWatcher events: for each file created or changed under
// MonitorPath[i] it writes into SavePath[i] one record in the layout the readers parse:
//   fileName:<full source path>length:<N>offset:<O>content:<N bytes>
// (header in GB2312). The watcher does not see which bytes a write touched, so each record carries the
// whole file at offset 0. Each record is written whole: first under a temporary name (~<N>.tmp, which no
// reader takes for a record), then renamed to <N>.ql, so a reader never sees a record half written.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace PublicCoreDriver
{
    public class PublicDriverClass
    {
        /// <summary>被监控的路径（目录或文件），与 SavePath 按序号一一对应</summary>
        public static ArrayList MonitorPath = new ArrayList();

        /// <summary>ql 文件的保存目录</summary>
        public static ArrayList SavePath = new ArrayList();

        public static int PathCount = 0;

        // 每对 "监控路径|保存路径" 一个监控；Update 只替换变了的对，其余的照常记录，不漏事件
        private static readonly Hashtable watchers = new Hashtable();
        // 记录文件名是整数（读取方按 Int32 排序）：从 2020 年起的秒数开始，逐个加一
        private static int qlNumber = (int)(DateTime.Now - new DateTime(2020, 1, 1)).TotalSeconds;

        /// <summary>
        /// 把 MonitorPath / SavePath 的当前内容交给驱动：按对更新监控
        /// </summary>
        public static void Update()
        {
            lock (watchers)
            {
                Hashtable old = (Hashtable)watchers.Clone();
                watchers.Clear();
                int count = Math.Min(MonitorPath.Count, SavePath.Count);
                for (int i = 0; i < count; i++)
                {
                    string monitor = (string)MonitorPath[i];
                    string save = (string)SavePath[i];
                    string key = monitor + "|" + save;
                    if (watchers.ContainsKey(key)) continue;
                    if (old.ContainsKey(key))
                    {
                        watchers[key] = old[key];
                        old.Remove(key);
                        continue;
                    }
                    string local = LocalPath(monitor);
                    string dir = Directory.Exists(local) ? local : Path.GetDirectoryName(local);
                    if (dir == null || !Directory.Exists(dir)) continue;
                    FileSystemWatcher w = new FileSystemWatcher(dir);
                    w.IncludeSubdirectories = Directory.Exists(local);
                    if (!Directory.Exists(local)) w.Filter = Path.GetFileName(local);
                    w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
                    FileSystemEventHandler h = delegate(object sender, FileSystemEventArgs e) { Record(monitor, local, save, e.FullPath); };
                    w.Created += h;
                    w.Changed += h;
                    w.EnableRaisingEvents = true;
                    watchers[key] = w;
                }
                foreach (FileSystemWatcher w in old.Values)
                {
                    w.EnableRaisingEvents = false;
                    w.Dispose();
                }
            }
        }

        private static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static void Record(string monitor, string local, string save, string changed)
        {
            try
            {
                string saveDir = LocalPath(save);
                if (!saveDir.EndsWith("/") && !saveDir.EndsWith("\\") && !Directory.Exists(saveDir)) saveDir = Path.GetDirectoryName(saveDir);
                if (!File.Exists(changed) || Path.GetFullPath(changed).StartsWith(Path.GetFullPath(saveDir))) return;
                byte[] content = null;
                for (int retry = 0; content == null && retry < 20; retry++)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(changed, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            content = new byte[fs.Length];
                            int read = 0, n;
                            while (read < content.Length && (n = fs.Read(content, read, content.Length - read)) > 0) read += n;
                        }
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(50);
                    }
                }
                if (content == null) return;
                // 记录中的源路径沿用监控路径的写法，目录分隔符也与之相同
                string rest = changed.Substring(Math.Min(local.Length, changed.Length));
                if (monitor.IndexOf('\\') >= 0) rest = rest.Replace('/', '\\');
                string fileName = Directory.Exists(local) ? monitor.TrimEnd('\\', '/') + rest : monitor;
                byte[] header = Encoding.GetEncoding("GB2312").GetBytes("fileName:" + fileName + "length:" + content.Length + "offset:0content:");
                byte[] record = new byte[header.Length + content.Length];
                Array.Copy(header, record, header.Length);
                Array.Copy(content, 0, record, header.Length, content.Length);
                Directory.CreateDirectory(saveDir);
                // 记录整条出现：先写到读取方不认的临时名（不是 N.ql），写完再改成 N.ql
                int number = Interlocked.Increment(ref qlNumber);
                string tmp = Path.Combine(saveDir, "~" + number + ".tmp");
                using (FileStream fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    fs.Write(record, 0, record.Length);
                }
                File.Move(tmp, Path.Combine(saveDir, number + ".ql"));
            }
            catch (Exception)
            {
            }
        }
    }
}
