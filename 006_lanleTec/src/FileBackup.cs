/*
 * Mirrors a set of local source folders to a remote backup machine over TCP and then keeps the
 * remote copy up to date. DoWork connects, clears the remote target, sends an index of the source
 * folders, starts file watchers, copies every existing file and folder through DirSearch, and then
 * loops on incremental changes until stopped. Watcher callbacks on other threads add tagged event
 * strings to EvtList under a lock on EvtList. _ProcessIncrFilesData turns each event into a
 * numbered .ql record and queues it on EvtSendList, and _SendIncrFilesData sends that queue in
 * order. InterrupProcess is polled between steps, so a "stop" state or the global break flag ends
 * the work and "suspend" holds it.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using PublicCoreDriver;
using System.Management;
using System.IO.Compression;
using System.ServiceProcess;
using sytemex;
using LogProcessCenterClass;
using wrtof;

/// <summary>
/// One instance serves one task name. All settings are read once in the constructor, and DoWork
/// then runs the whole task on the calling thread.
/// </summary>
public class FileBackup
{
    /// <summary>
    /// Task name. It names the cache folders, names the task's ini file, and is the key for state
    /// queries and log entries.
    /// </summary>
    private string yqname;
    private string masterip;
    private string remoteip;
    private string port;
    private string remoteDbSavePath;
    /// <summary>
    /// Source folders, read from one ini value split on "[*1sp1*]" with empty pieces removed, so
    /// "C:\a[*1sp1*]C:\b" gives two roots and a value with no separator gives one.
    /// </summary>
    private string[] dbpath;
    /// <summary>
    /// The last event string checkEvt added, used to drop an immediate repeat. It is reset to ""
    /// once EvtList is drained.
    /// </summary>
    private string EvtListLast = "";
    /// <summary>
    /// "1" stops the configured remote services first and copies every root straight into
    /// remoteDbSavePath. "2" gives each root its own remote subfolder named by the MD5 of the root
    /// path.
    /// </summary>
    private string Tasktype = "";
    /// <summary>
    /// Split on "[*1sp1*]": a first element of "1" turns service stopping on, and each later
    /// element is a service name sent to the remote side.
    /// </summary>
    private string SwitchService = "";
    Tran_Client TranClient = new Tran_Client();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = null;
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    TaskStateClass taskclass = new TaskStateClass();
    /// <summary>
    /// Cache folder log\&lt;yqname&gt;\ with a trailing backslash. It holds bakindex and copies of
    /// locked files, and it is watched for new *.ql files.
    /// </summary>
    string qltmpFilePath = "";
    /// <summary>
    /// Built as log\&lt;yqname&gt;incrql with no separator before "incrql", so it is a sibling of
    /// qltmpFilePath, not inside it, and WriteQl's records here are not seen by the *.ql watcher.
    /// </summary>
    string proqltmpFilePath = "";
    /// <summary>
    /// Holds either "tag+path" strings from checkEvt or "cachefile[*1sp1*]N.ql" strings from
    /// QlFile_Created. Every access holds the EvtList lock, because watcher threads write to it.
    /// </summary>
    ArrayList EvtList = new ArrayList();//监控文件变动列表
    /// <summary>
    /// Events whose file was locked while being read. They are appended back to EvtList at the end
    /// of each processing pass, so they are retried on the next loop.
    /// </summary>
    ArrayList EvtList_Tmp = new ArrayList();//监控文件变动列表
    /// <summary>
    /// Record counter shared by QlFile_Created and WriteQl, both of which increment it while
    /// holding the EvtList lock. It is incremented before use, so the first record is 1.ql.
    /// </summary>
    Int64 EvtNum = 0;
    /// <summary>
    /// Ordered send queue, used only on the DoWork thread. Entries are a plain .ql path or a
    /// "sourcefile[*1sp1*]remotename" pair.
    /// </summary>
    ArrayList EvtSendList = new ArrayList();
    /// <summary>
    /// Extension patterns from system.ini. It stays empty when reading the key throws, and then
    /// Changed events are ignored.
    /// </summary>
    string[] WatcherFileTypes = new string[] { };
    /// <summary>
    /// Creates the two cache folders and reads the task settings from
    /// &lt;TaskconfigFilePath&gt;&lt;yqname&gt;.ini. For example, yqname "db1" gives the folders
    /// log\db1\ and log\db1incrql.
    /// </summary>
    public FileBackup(string _yqname)//构造函数
    {
        EvtNum = 0;
        yqname = _yqname;
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            // 创建该目录
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";

        //--
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname + "incrql"))
        {
            // 创建该目录
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname + "incrql");
        }
        proqltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "incrql";

        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");//得到ini文件中间机IP
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");//得到ini文件中备机IP
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);//得到ini文件中间机备份的目录
        Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");//得到ini文件中备份任务类型
        SwitchService = IniFile.LyIniReadValue("Task", "SwitchService", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        //--
        try
        {
            // WatcherFileTypes is the only setting read from the shared system.ini, and a failed
            // read leaves the empty default in place.
            WatcherFileTypes = IniFile.LyIniReadValue("system", "WatcherFileTypes", Application.StartupPath + "\\system.ini").Trim().Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch { }
        EvtList.Clear();
        EvtList_Tmp.Clear();
        EvtListLast = "";
    }
    /// <summary>
    /// Runs the full copy followed by endless incremental syncing, and returns only after a stop
    /// state, the global break flag, or a failed first connection. It always closes the connection
    /// and reports state "f" on the way out.
    /// </summary>
    public void DoWork()
    {
        string WriteLogText = "";
        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient ConTcpClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        //连接失败时没有网络流，先判断连接再取流
        NetworkStream TranNetworkStream = ConTcpClient.Client.Connected ? ConTcpClient.GetStream() : null;
        if (ConTcpClient.Client.Connected)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");

            // Services are stopped only on a type "1" task whose config starts with "1" and names
            // at least one service; the remote reply for each service is logged.
            if (Tasktype.Trim() == "1")//第一次全备
            {
                string[] SwitchServiceConfig = SwitchService.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                if (SwitchServiceConfig.Length >= 2)
                {
                    if (SwitchServiceConfig[0].Trim() == "1")
                    {
                        for (int j = 1; j < SwitchServiceConfig.Length; j++)
                        {
                            LogProcess.LogProcessWork(yqname, " 备机正关闭服务" + SwitchServiceConfig[j].Trim() + "服务...");
                            WriteLogText = TranClient.Get_Info(ConTcpClient, PublicCnn.FormatTitleInfo("[ServiceStop]", yqname + "#" + SwitchServiceConfig[j].Trim()));
                            LogProcess.LogProcessWork(yqname, " " + WriteLogText);
                        }
                    }
                }
            }

            //清空备机的备份集存储目录s
            string tmpbakindex = "";
            // For type "2", one clear request goes to each root's MD5 subfolder; for other types
            // the same request for remoteDbSavePath is repeated once per root. The loop also
            // builds the index, e.g. "C:\a[*1sp1*]C:\b[*1sp1*]".
            for (int j = 0; j < dbpath.Length; j++)
            {
                tmpbakindex += dbpath[j].Trim() + "[*1sp1*]";
                if (Tasktype.Trim() == "2")
                {
                    WriteLogText = TranClient.Get_Info(ConTcpClient, PublicCnn.FormatTitleInfo("[RequestDelDirFiles]", "t" + Path.Combine(remoteDbSavePath, SWCheck.GetMd5(dbpath[j].Trim())) + "[*1sp1*]*.*"));
                    LogProcess.LogProcessWork(yqname, " 清理备份集..." + Path.Combine(remoteDbSavePath, SWCheck.GetMd5(dbpath[j].Trim())) + WriteLogText);
                }
                else
                {
                    WriteLogText = TranClient.Get_Info(ConTcpClient, PublicCnn.FormatTitleInfo("[RequestDelDirFiles]", "t" + remoteDbSavePath + "[*1sp1*]*.*"));
                    LogProcess.LogProcessWork(yqname, " 清理备份集..." + remoteDbSavePath + WriteLogText);
                }
            }
            // The index goes to the remote root, not to an MD5 subfolder, and lists every root
            // each followed by the separator.
            File.WriteAllText(Path.Combine(qltmpFilePath, "bakindex"), tmpbakindex);
            try
            {
                // Each file transfer is preceded by a receive request. A throw here is ignored, so
                // the transfer is still tried.
                buff_process.Send_tcpc_Client(ConTcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
            }
            catch { }
            WriteLogText = TranClient.SendFile(ConTcpClient, TranNetworkStream, Path.Combine(qltmpFilePath, "bakindex"), Path.Combine(remoteDbSavePath, "bakindex"));
            LogProcess.LogProcessWork(yqname, " 传输数据库文件" + Path.Combine(qltmpFilePath, "bakindex").Trim() + "(" + WriteLogText.Replace("true", "成功") + ")!");
            LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
            // Only top-level files of the cache are removed, bakindex included, and a file that
            // cannot be deleted is logged and skipped.
            string[] tmpfilelist = Directory.GetFiles(qltmpFilePath, "*.*");
            for (int i = 0; i < tmpfilelist.Length; i++)
            {
                try
                {
                    FileInfo tmpf = new FileInfo(tmpfilelist[i]);
                    tmpf.Delete();
                }
                catch (Exception er)
                {
                    LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + er.Message + ").");
                }
            }
            LogProcess.LogProcessWork(yqname, " 清理缓存完成.");

            // The roots are registered with PublicDriverClass, and the watchers are started before
            // the full copy, so changes made while copying are queued. qltmpFilePath is added once
            // per root.
            if (dbpath.Length > 0)
            {
                for (int i = 0; i < dbpath.Length; i++)
                {
                    PublicDriverClass.PathCount++;
                    PublicDriverClass.MonitorPath.Add(dbpath[i].Trim());
                    PublicDriverClass.SavePath.Add(qltmpFilePath);
                }
                File_Watcher(true, dbpath);
                Ql_File_Watcher(true, qltmpFilePath);
                PublicDriverClass.Update();
                LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
            }

            // Blank roots are skipped. For type "2", the remote side is first asked to create the
            // root's MD5 folder, and one reply is read before the copy starts.
            for (int i = 0; i < dbpath.Length; i++)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                string ChlidDir = dbpath[i].Trim();
                if (ChlidDir.Trim() != "")
                {
                    if (Tasktype.Trim() == "2")
                    {
                        buff_process.Send_tcpc_Client(ConTcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + Path.Combine(remoteDbSavePath, SWCheck.GetMd5(ChlidDir))));
                        buff_process.get_NS_str(TranNetworkStream, 1);
                    }
                    string RemoteBackupPath = "";
                    if (Tasktype.Trim() == "1")
                        RemoteBackupPath = remoteDbSavePath;
                    else
                        RemoteBackupPath = Path.Combine(remoteDbSavePath, SWCheck.GetMd5(ChlidDir));
                    // ConTcpClient and TranNetworkStream are passed by ref, so a reconnect inside
                    // DirSearch replaces the connection this method keeps using.
                    DirSearch(ChlidDir, ref ConTcpClient, ref TranNetworkStream, RemoteBackupPath, ref WriteLogText);
                }
            }
            // Each pass checks the state, converts events under the lock, sends outside it,
            // reconnects if the link has dropped, and sleeps 20 ms. An exception is logged and the
            // loop goes on.
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                try
                {
                    bool IsBreak = InterrupProcess();
                    if (!IsBreak)
                    {
                        break;
                    }
                    //监听线程同时在往 EvtList 加事件、取记录序号，处理时锁住
                    lock (EvtList)
                    {
                        _ProcessIncrFilesData();
                    }
                    // Sending runs after the lock is released, so watcher callbacks can keep
                    // adding events while a transfer is on the wire.
                    _SendIncrFilesData(ConTcpClient, TranNetworkStream, remoteDbSavePath);
                    // A failed reconnect leaves Connected false, so the next pass tries to connect
                    // again.
                    if (!ConTcpClient.Client.Connected)
                    {
                        cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        ConTcpClient.Close();
                        ConTcpClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
                        if (ConTcpClient.Client.Connected)
                        {
                            TranNetworkStream = ConTcpClient.GetStream();
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                }
                catch (Exception er)
                {
                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + er.Message + "..");
                }
                Thread.Sleep(20);
            }

            // Teardown undoes the registration made before the copy, one entry per root, and
            // File_Watcher(false, ...) disposes every watcher in the watchers list.
            if (dbpath.Length > 0)
            {
                for (int i = 0; i < dbpath.Length; i++)
                {
                    PublicDriverClass.PathCount--;
                    PublicDriverClass.MonitorPath.Remove(dbpath[i].Trim());
                    PublicDriverClass.SavePath.Remove(qltmpFilePath);
                }
                File_Watcher(false, dbpath);
                Ql_File_Watcher(false, qltmpFilePath);
                PublicDriverClass.Update();
                LogProcess.LogProcessWork(yqname, " 已关闭缓存检测增量数据...");
            }
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
        ConTcpClient.Close();
        // State "f" is reported whether or not the first connection succeeded.
        _PublicServerClass.YqState(yqname, "f");

    }
    /// <summary>
    /// Every watcher created by File_Watcher and Ql_File_Watcher, kept here so they can be stopped
    /// together.
    /// </summary>
    ArrayList watchers = new ArrayList();
    /// <summary>
    /// Creates one recursive watcher per non-blank root, covering every file. Create, delete,
    /// change and rename events all go through checkEvt into EvtList. Passing false stops and
    /// disposes every watcher in the list.
    /// </summary>
    private void File_Watcher(bool true_false, string[] _path_list)
    {
        //关闭：停止并释放开启时建立的监听
        if (!true_false)
        {
            foreach (FileSystemWatcher w in watchers) { w.EnableRaisingEvents = false; w.Dispose(); }
            watchers.Clear();
            return;
        }
        for (int i = 0; i < _path_list.Length; i++)
        {
            if (_path_list[i].Trim() == "")
            {
                continue;
            }
            FileSystemWatcher fileWatcher1 = new FileSystemWatcher();
            //监听目录
            fileWatcher1.Path = _path_list[i].ToString().Trim();
            // 根据需要监听其子目录
            fileWatcher1.IncludeSubdirectories = true;
            // 监听 Changed，Created 事件
            fileWatcher1.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
            //监听的文件类型
            fileWatcher1.Filter = "*.*";
            // A larger internal buffer lets more changes pile up before the watcher overflows and
            // drops events.
            fileWatcher1.InternalBufferSize = 1000000;
            //事件
            fileWatcher1.Created += new FileSystemEventHandler(fileWatcher1_Created);
            fileWatcher1.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted);
            fileWatcher1.Changed += new FileSystemEventHandler(fileWatcher1_Changed);
            fileWatcher1.Renamed += new RenamedEventHandler(fileWatcher1_Renamed);
            // 启用监听
            fileWatcher1.EnableRaisingEvents = true_false;
            watchers.Add(fileWatcher1);
        }
    }
    /// <summary>
    /// Watches the cache folder for newly created *.ql files and queues them to be sent as they
    /// are, with no new record built.
    /// </summary>
    private void Ql_File_Watcher(bool true_false, string path)
    {
        //关闭：开启时建立的监听已在 watchers 中，由 File_Watcher(false, ...) 一并释放
        if (!true_false)
        {
            return;
        }
        FileSystemWatcher tmpwatch = new FileSystemWatcher();
        //监听目录（缓存目录由反斜杠拼成，Mono 的监听只认本机分隔符）
        tmpwatch.Path = path.Trim().Replace('\\', Path.DirectorySeparatorChar);
        // 根据需要监听其子目录
        tmpwatch.IncludeSubdirectories = true;
        // 监听 Changed，Created 事件
        tmpwatch.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
        //监听的文件类型
        tmpwatch.Filter = "*.ql";
        tmpwatch.InternalBufferSize = 1000000;
        //事件
        tmpwatch.Created += new FileSystemEventHandler(QlFile_Created);
        // 启用监听
        tmpwatch.EnableRaisingEvents = true_false;
        watchers.Add(tmpwatch);
    }
    /// <summary>
    /// Queues "fullpath[*1sp1*]N.ql", where the separator marks a ready-made file. For example,
    /// x.ql created while EvtNum is 4 becomes "...\x.ql[*1sp1*]5.ql" and is sent to the remote side
    /// as 5.ql.
    /// </summary>
    private void QlFile_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            return;
        }
        lock (EvtList)
        {
            EvtNum++;
            EvtList.Add(e.FullPath.ToString().Trim() + "[*1sp1*]" + EvtNum.ToString() + ".ql");
        }
    }
    /// <summary>
    /// Whether the path is a directory is checked when the event is handled. The tag prefix is
    /// always 11 characters, which _ProcessIncrFilesData relies on.
    /// </summary>
    private void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*create*]d" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*create*]f" + e.FullPath.Trim());
        }
    }
    private void fileWatcher1_Deleted(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*delete*]d" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*delete*]f" + e.FullPath.Trim());
        }
    }
    /// <summary>
    /// Only files whose name contains a configured extension after its first character count; "*"
    /// is stripped from each pattern. For example, "*.mdf" becomes ".mdf", which is found at index
    /// 4 in "data.mdf". A match is queued as a create, so the whole file is sent again.
    /// </summary>
    private void fileWatcher1_Changed(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            return;
        }
        bool IsWatcherType = false;
        for (int i = 0; i < WatcherFileTypes.Length; i++)
        {
            if (e.Name.ToLower().IndexOf(WatcherFileTypes[i].ToLower().Replace("*", "")) > 0)
            {
                IsWatcherType = true;
                break;
            }
        }
        if (IsWatcherType)
        {
            checkEvt("[*create*]f" + e.FullPath.Trim());
        }
    }
    /// <summary>
    /// The old and new paths are packed into one string as "[*rename*]f[*Old*]old[*New*]new", which
    /// _ProcessIncrFilesData splits on the markers.
    /// </summary>
    private void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*rename*]d[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*rename*]f[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
    }
    /// <summary>
    /// An event identical to the one added just before it is dropped, so a burst of events for one
    /// file is queued once. Identical events with another event between them are both kept.
    /// </summary>
    private void checkEvt(string evt_s)
    {
        lock (EvtList)
        {
            if (EvtListLast == evt_s || EvtListLast.Replace("[*create*]", "") == evt_s.Replace("[*change*]", ""))
            {

            }
            else
            {
                EvtList.Add(evt_s);
                EvtListLast = evt_s;
            }
        }
    }
    /// <summary>
    /// Copies one folder recursively: files first, then each subfolder is created remotely before
    /// it is descended into. Any exception ends the copy of this folder and is logged.
    /// </summary>
    private void DirSearch(string p, ref TcpClient TcClient, ref NetworkStream Nstream, string RemoteBkPath, ref string _return)
    {
        try
        {
            DirectoryInfo DInf = new DirectoryInfo(p);
            FileInfo[] files = DInf.GetFiles();
            DirectoryInfo[] dir = DInf.GetDirectories();
            foreach (FileInfo f in files)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                bool IsBreak = InterrupProcess();
                if (!IsBreak)
                {
                    break;
                }
                LogProcess.LogProcessWork(yqname, " 正在传输文件" + f.FullName.Trim());
                string SourceFilePath = f.FullName.Trim();

                // A file that cannot be opened for reading is copied into the cache first, and the
                // copy is sent in its place under the original file's remote path.
                if (File.Exists(f.FullName.Trim()))
                {
                    //加入锁文件判断
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(f.FullName.Trim(), FileMode.Open, FileAccess.Read);
                        fs.Close();
                    }
                    catch
                    {
                        LogProcess.LogProcessWork(yqname, " 正在缓冲文件" + SourceFilePath.Trim());
                        try
                        {
                            File.Copy(SourceFilePath, Path.Combine(qltmpFilePath, f.Name), true);
                            SourceFilePath = Path.Combine(qltmpFilePath, f.Name);
                        }
                        catch
                        {
                            // If File.Copy throws, an external copy routine writes the cache copy,
                            // and the transfer then uses that path.
                            TelveNor.QYMLIDLL_USE.copyf(SourceFilePath, Path.Combine(qltmpFilePath, f.Name), "COPY_PASSWORD_PLACEHOLDER");
                            LogProcess.LogProcessWork(yqname, " 缓冲文件" + SourceFilePath.Trim() + "完成!");
                            SourceFilePath = Path.Combine(qltmpFilePath, f.Name);
                        }
                    }
                }
                else
                    continue;

                // Each file is tried up to 10 times, reconnecting after a dropped connection; the
                // cached copy is deleted after a "true" reply. Every attempt sends the receive
                // request again, because a new connection waits for it before the file.
                for (int i = 0; i < 10; i++)
                {
                    if (cnn.allbreak_Sig == 1)
                    {
                        break;
                    }
                    bool IsBreak1 = InterrupProcess();
                    if (!IsBreak1)
                    {
                        break;
                    }
                    try
                    {
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch { }
                    // The remote path comes from cnn.replace_str_lt, applied to the file's full
                    // path with the source roots and RemoteBkPath.
                    _return = TranClient.SendFile(TcClient, Nstream, SourceFilePath.Trim(), cnn.replace_str_lt(f.FullName, dbpath, RemoteBkPath.Trim()));
                    LogProcess.LogProcessWork(yqname, " 传输文件:" + f.FullName.Trim() + "(" + _return.Replace("true", "成功") + ")...");
                    if (!TcClient.Client.Connected)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        // A new connection made here goes back through the ref parameters, so
                        // DoWork and the rest of the copy send on it.
                        TcClient.Close();
                        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
                        if (TcClient.Client.Connected)
                        {
                            Nstream = TcClient.GetStream();
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                    //传输成功，删除临时文件
                    if (_return == "true")
                    {
                        try
                        {
                            // The cache copy is named by the file name alone. File.Delete does
                            // nothing when the file is absent, so files that were never buffered
                            // cause no error here.
                            File.Delete(Path.Combine(qltmpFilePath, f.Name));
                        }
                        catch { }
                        break;
                    }
                }
            }

            foreach (DirectoryInfo d in dir)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                bool IsBreak = InterrupProcess();
                if (!IsBreak)
                {
                    break;
                }

                //重建目录
                for (int i = 0; i < 10; i++)
                {
                    if (cnn.allbreak_Sig == 1)
                    {
                        break;
                    }
                    bool IsBreak2 = InterrupProcess();
                    if (!IsBreak2)
                    {
                        break;
                    }
                    try
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + d.FullName + "...");
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + cnn.replace_str_lt(d.FullName, dbpath, RemoteBkPath.Trim())));
                        buff_process.get_NS_str(Nstream, 1);
                        _return = "true";
                    }
                    catch
                    {
                    }
                    if (!TcClient.Client.Connected)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        TcClient.Close();
                        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
                        if (TcClient.Client.Connected)
                        {
                            Nstream = TcClient.GetStream();
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                    if (_return == "true")
                        break;
                }

                // The same RemoteBkPath is passed down at every level, because the remote path is
                // always mapped from the full local path.
                DirSearch(d.FullName, ref TcClient, ref Nstream, RemoteBkPath, ref _return);
            }
        }
        catch (Exception er) { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + er.Message + ".."); }
    }
    /// <summary>
    /// Returns true for "start" and for any unknown state, and false for "stop", for the global
    /// break flag, or when reading the state throws. While the state is "suspend", it keeps polling
    /// with no pause until the state changes, which holds the caller there.
    /// </summary>
    private bool InterrupProcess()
    {
        bool returnvalue = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                string StateName = _PublicServerClass.GetYqState(yqname.Trim());
                if (StateName == "stop")
                {
                    returnvalue = false;
                    break;
                }
                if (StateName == "start")
                {
                    returnvalue = true;
                    break;
                }
                if (StateName == "suspend")
                {
                    returnvalue = false;
                    continue;
                }
                else
                {
                    returnvalue = true;
                    break;
                }
            }
        }
        catch (Exception er)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + er.Message + ")...");
        }
        return returnvalue;
    }
    /// <summary>
    /// Sends the queue head first. On the first failed transfer it stops with that item still at
    /// the head, so the next pass resends it and order is kept. After a transfer reports "true",
    /// the item is dequeued and its local file deleted.
    /// </summary>
    private void _SendIncrFilesData(TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        String WriteLogText = "";
        try
        {
            while (EvtSendList.Count > 0)
            {
                bool IsBreak = InterrupProcess();
                if (!IsBreak)
                {
                    break;
                }
                string Evttype = "";
                string EVTqlFile = "";
                // A pair "src[*1sp1*]5.ql" sends src as SavePath\5.ql. A plain path such as
                // "...\db1incrql\7.ql" has one piece, so it is both the source and, by its file
                // name, the remote name SavePath\7.ql.
                string[] tmpjs = EvtSendList[0].ToString().Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                if (tmpjs.Length > 1)
                {
                    Evttype = tmpjs[0].Trim();
                    EVTqlFile = tmpjs[1].Trim();
                }
                else
                {
                    Evttype = EvtSendList[0].ToString();
                    EVTqlFile = (Path.GetFileName(EvtSendList[0].ToString()));
                }
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                WriteLogText = TranClient.SendFile(TcClient, Nstream, Evttype.Trim(), SavePath + "\\" + EVTqlFile.Trim());
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "同步增量数据(" + WriteLogText.Replace("true", "成功") + ")...");
                if (WriteLogText != "true")
                {
                    break;
                }
                EvtSendList.RemoveAt(0);
                try
                {
                    File.Delete(Evttype);
                }
                catch { }
            }
        }
        catch (Exception er)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + er.Message + ")...");
        }
    }
    /// <summary>
    /// Runs under the EvtList lock. Ready-made .ql entries move straight to EvtSendList. Other
    /// events are split into an 11-character tag and a path, and each one becomes a single .ql
    /// record through WriteQl. Create and change events whose path is gone are dropped, and locked
    /// files wait in EvtList_Tmp.
    /// </summary>
    private void _ProcessIncrFilesData()
    {
        String rsno = "";
        String WriteLogText = "";
        String[] tmp;
        try
        {
            while (EvtList.Count > 0)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                bool IsBreak = InterrupProcess();
                if (!IsBreak)
                {
                    break;
                }
                tmp = EvtList[0].ToString().ToString().Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                if (tmp.Length > 1)
                {
                    EvtSendList.Add(EvtList[0].ToString().Trim());
                    EvtList.RemoveAt(0);
                    continue;
                }
                // The tags "[*create*]", "[*delete*]", "[*rename*]" and "[*change*]" are each 10
                // characters, and one more character, f or d, gives 11.
                string evttype = EvtList[0].ToString().Substring(0, 11);
                string fileordir = EvtList[0].ToString().Substring(11);
                if (evttype == "[*create*]f" || evttype == "[*create*]d" || evttype == "[*change*]f")
                {
                    if (evttype.Substring(evttype.Length - 1) == "f")
                    {
                        if (!File.Exists(fileordir))//文件不存在，略过，删除列表，继续下一个
                        {
                            EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(fileordir))//目录不存在，略过，删除列表，继续下一个
                        {
                            EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                }
                if (evttype == "[*create*]f" || evttype == "[*change*]f")
                {
                    //文件发送
                    if (File.Exists(fileordir))
                    {
                        //加入锁文件判断，且此文件写入队尾
                        FileStream fs = null;
                        // Opening and closing a read stream is only a lock check; the bytes are
                        // read later by AppendWrite.
                        try
                        {
                            fs = new FileStream(fileordir, FileMode.Open, FileAccess.Read);
                            fs.Close();
                        }
                        catch
                        {
                            try
                            {
                                fs.Close();
                            }
                            catch { }
                            EvtList_Tmp.Add(EvtList[0].ToString());
                            EvtList.RemoveAt(0);
                            continue;
                        }

                        // The record is a text header followed by the raw file bytes. For a type
                        // "1" task, C:\a\x.txt with root C:\a and target D:\bak gives
                        // "[*create*]fD:\bak\x.txt" + "filecontent:" + contents.
                        rsno = WriteQl(evttype + replace_str_lt(fileordir, dbpath, remoteDbSavePath.Trim()) + "filecontent:");
                        AppendWrite(fileordir, rsno);
                        WriteLogText = "true";
                    }
                    else
                        WriteLogText = "true";
                }
                else if (evttype == "[*create*]d")
                {
                    rsno = WriteQl(evttype + replace_str_lt(fileordir, dbpath, remoteDbSavePath.Trim()));
                    WriteLogText = "true";
                }
                else if (evttype == "[*delete*]d" || evttype == "[*delete*]f")
                {
                    rsno = WriteQl(evttype + replace_str_lt(fileordir, dbpath, remoteDbSavePath.Trim()));
                    WriteLogText = "true";
                }
                else if (evttype == "[*rename*]f")
                {
                    // "[*Old*]" is 7 characters long, so the old path is the text between the end
                    // of that marker and the start of "[*New*]".
                    string OldPath = fileordir.Substring(fileordir.IndexOf("[*Old*]") + 7, (fileordir.IndexOf("[*New*]") - fileordir.IndexOf("[*Old*]") - 7)).Trim();
                    string NewPath = fileordir.Substring(fileordir.IndexOf("[*New*]") + 7).Trim();
                    rsno = WriteQl(evttype + "[*Old*]" + replace_str_lt(OldPath, dbpath, remoteDbSavePath.Trim()) + "[*New*]" + replace_str_lt(NewPath, dbpath, remoteDbSavePath.Trim()));
                    WriteLogText = "true";
                }
                else if (evttype == "[*rename*]d")
                {
                    string OldPath = fileordir.Substring(fileordir.IndexOf("[*Old*]") + 7, (fileordir.IndexOf("[*New*]") - fileordir.IndexOf("[*Old*]") - 7)).Trim();
                    string NewPath = fileordir.Substring(fileordir.IndexOf("[*New*]") + 7).Trim();
                    rsno = WriteQl(evttype + "[*Old*]" + replace_str_lt(OldPath, dbpath, remoteDbSavePath.Trim()) + "[*New*]" + replace_str_lt(NewPath, dbpath, remoteDbSavePath.Trim()));
                    WriteLogText = "true";
                }
                // Each recognised tag sets WriteLogText to "true". An unrecognised tag at the head
                // of a pass, before anything has set it, ends the pass with the entry still
                // queued.
                if (WriteLogText == "true")
                {
                    EvtList.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }
        catch (Exception er)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + er.Message + ")...");
        }

        // Clearing the last-event memory once the list is drained means the next watcher event is
        // never dropped as a repeat of an old one.
        if (EvtList.Count == 0)
            EvtListLast = "";
        // Locked-file events go back to the end of the list, and EvtListLast becomes the last of
        // them, so checkEvt drops an identical event that arrives right after.
        if (EvtList_Tmp.Count > 0)
        {
            while (EvtList_Tmp.Count > 0)
            {
                EvtList.Add(EvtList_Tmp[0].ToString());
                EvtListLast = EvtList_Tmp[0].ToString();
                EvtList_Tmp.RemoveAt(0);
            }
        }
    }
    /// <summary>
    /// Replaces a source root in the path with the remote target; for type "2", the target is
    /// newstr\MD5(root). For example, "C:\a\x.txt" with root C:\a and newstr D:\bak gives
    /// "D:\bak\&lt;md5&gt;\x.txt". The loop stops at the first replacement that changes the length,
    /// and a path matching no root comes back unchanged.
    /// </summary>
    public string replace_str_lt(string source, string[] oldstr_lt, string newstr)
    {
        string returnvalue = "";
        source = source;
        string tmpsource = source;
        for (int i = 0; i < oldstr_lt.Length; i++)
        {
            if (oldstr_lt[i].Trim() == "")
            {
                continue;
            }
            if (Tasktype.Trim() == "2")
                source = source.Replace(oldstr_lt[i].ToString().Trim(), Path.Combine(newstr, SWCheck.GetMd5(oldstr_lt[i].ToString().Trim())));
            else
                source = source.Replace(oldstr_lt[i].ToString().Trim(), newstr);
            if (tmpsource.Length != source.Length)
                break;
        }
        returnvalue = source;
        return returnvalue;
    }
    /// <summary>
    /// Writes content to the next numbered file in the incrql folder, queues it for sending, and
    /// returns its path so AppendWrite can add file bytes to it. The counter is shared with
    /// QlFile_Created, so the two never hand out the same number.
    /// </summary>
    private string WriteQl(string content)
    {
        string rsno = "";
        EvtNum++;
        File.WriteAllText(Path.Combine(proqltmpFilePath, EvtNum.ToString() + ".ql"), content);
        EvtSendList.Add(Path.Combine(proqltmpFilePath, EvtNum.ToString() + ".ql"));
        rsno = Path.Combine(proqltmpFilePath, EvtNum.ToString() + ".ql");
        return rsno;
    }
    /// <summary>
    /// Appends the source file's bytes to the end of the destination in 1024-byte chunks, stopping
    /// after the first read that returns fewer than 1024. For example, 2500 bytes are read as 1024,
    /// 1024 and 452, and a 2048-byte file ends with a read of 0.
    /// </summary>
    private void AppendWrite(string SourceFile, string DesFile)
    {
        FileStream fs = new FileStream(SourceFile, FileMode.Open, FileAccess.Read);
        BinaryReader br = new BinaryReader(fs);
        br.BaseStream.Seek(0, SeekOrigin.Begin);


        FileStream fs2 = new FileStream(DesFile, FileMode.OpenOrCreate, FileAccess.Write);
        BinaryWriter bw = new BinaryWriter(fs2);
        // Seeking to the current length places the bytes after the header text that WriteQl
        // already wrote.
        bw.BaseStream.Seek(fs2.Length, SeekOrigin.Begin);

        int i = 1024;
        byte[] buffer = new byte[1024];

        while (i >= 1024)
        {
            i = br.Read(buffer, 0, buffer.Length);
            byte[] tmpbuff = new byte[i];
            Array.Copy(buffer, 0, tmpbuff, 0, i);
            bw.Write(tmpbuff, 0, i);
            bw.Flush();
        }
        fs.Close();
        fs2.Close();
    }
}
