/*
 * Keeps a backup machine's copy of a task's source folders up to date over TCP. The constructor
 * reads the backup address, port, source roots and target root from the task's ini file. SyncWork
 * then connects and starts the watchers. It walks each source root with DirSearch, which creates
 * each directory on the backup and sends each file. After that it polls every 100 ms and replays
 * queued watcher events through _SendIncrFilesData. Each watcher handler turns an event into a
 * tagged string and passes it to checkEvt. The loops check the global stop signal and the task
 * state through InterrupProcess, and they reopen a dropped connection in place.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using PublicCoreDriver;

/// <summary>
/// Mirrors a task's source folders to the backup machine. The whole tree is sent first, and then
/// queued watcher events are replayed. EvtList is filled by watcher threads under lock in checkEvt
/// and drained by the SyncWork loop under the same lock.
/// </summary>
public class FileSyncClass
{
    /// <summary>
    /// Task name: it picks the ini file, is the key for GetYqState and labels every log line.
    /// </summary>
    private string yqname;
    private string masterip, remoteip, port, remoteDbSavePath;
    /// <summary>
    /// Source root folders. They are walked in full by DirSearch and are the watcher roots.
    /// </summary>
    private string[] dbpath;
    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = null;

    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    /// <summary>
    /// Each entry is an 11-character tag such as "[*create*]f" followed by the path or rename
    /// payload. _SendIncrFilesData reads the tag back with Substring(0, 11).
    /// </summary>
    System.Collections.ArrayList EvtList = new System.Collections.ArrayList();
    /// <summary>
    /// Holds events whose file could not be opened for reading during a pass. Only the SyncWork
    /// thread touches it, so it is not locked.
    /// </summary>
    System.Collections.ArrayList EvtList_Tmp = new System.Collections.ArrayList();
    /// <summary>
    /// The last event accepted into EvtList. checkEvt compares against it to drop back-to-back
    /// duplicates. It is cleared once the queue drains, and when the pass takes it to send, so that
    /// a change made while it is sent is queued again.
    /// </summary>
    string EvtListLast = "";

    public FileSyncClass(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData holds several roots joined by "[*1sp1*]". Empty pieces are removed, so
        // "A[*1sp1*][*1sp1*]B" gives two roots. Whitespace-only pieces survive here and are
        // skipped by the later Trim checks.
        dbpath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }
    public void SyncWork()
    {
        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient;
        NetworkStream Nstream;
        //传输连接
        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        //连接失败时没有网络流，先判断连接再取流
        Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected == true)
        {
            {
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
                

                // Watchers start before the full walk, so changes made while the tree is being
                // sent are queued and replayed afterwards. With no roots there are no watchers and
                // the loop below just idles.
                if (dbpath.Length > 0)
                {
                    File_Watcher(true, dbpath);
                    LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
                }

                for (int index = 0; index < dbpath.Length; index++)
                {
                    //遍历备份信息源文件目录中的所有的,备份信息源文件目录，移动整个目录到备份连接上的源文件目录，包括目录
                    if (dbpath[index].Trim() == "")
                        continue;
                    if (cnn.allbreak_Sig == 1)
                        break;
                    if (InterrupProcess() == false)
                        break;
                    // Passed by ref, so a reconnect inside the walk replaces this method's client
                    // and stream for the rest of the loop.
                    DirSearch(dbpath[index].Trim(), ref TcClient, ref Nstream);
                }
                while (true)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    
                    try
                    {
                        if (InterrupProcess() == false)
                            break;
                        // The client and stream are passed by value, so a connection lost during
                        // the pass is repaired here by the check below. Any unsent event stays at
                        // the head of EvtList for the next cycle.
                        _SendIncrFilesData(TcClient, Nstream, remoteDbSavePath);
                        if (TcClient.Client.Connected == false)
                        {
                            cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                            TcClient.Close();
                            TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());

                            if (TcClient.Client.Connected == true)
                            {
                                Nstream = TcClient.GetStream();
                                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                            }
                            else
                            {
                                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + err.Message + "..");
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // Stops and disposes the watchers on any exit from the loop, either the global
                // stop signal or a task state that makes InterrupProcess return false.
                File_Watcher(false, dbpath);
                LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
            }
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }

        // Closes whichever client is current, including one whose reconnect failed.
        TcClient.Close();
        
    }

    /// <summary>
    /// Blocks while the task state is "suspend", polling once a second. It returns true for "start"
    /// or any unrecognised state and false for "stop". It also returns false when the global stop
    /// signal is set, or when GetYqState throws. Callers treat false as the order to leave their
    /// loop.
    /// </summary>
    private bool InterrupProcess()
    {
        // Starting at false makes the stop-signal and exception paths return false.
        bool BC_status = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;

                string _status = _PublicServerClass.GetYqState(yqname.Trim());
                if (_status == "stop")
                {
                    BC_status = false;
                    break;
                }
                else if (_status == "start")
                {
                    BC_status = true;
                    break;
                }
                else if (_status == "suspend")
                {
                    BC_status = false;
                }
                else
                {
                    BC_status = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
        }
        catch (Exception err)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + err.Message + ")...");
        }
        return BC_status;
    }



    /******************************增量数据同步移动文件*********************************************/
   
    //遍历文件夹及文件夹下的内容
    private void DirSearch(string p, ref TcpClient TcClient, ref NetworkStream Nstream)
    {
        // Any exception, such as access denied on GetFiles, ends this folder's walk silently and
        // leaves its later subfolders unsent. The caller goes on with the next folder or root.
        try
        {
            string _done = "";
            DirectoryInfo d = new DirectoryInfo(p);
            FileInfo[] files = d.GetFiles();
            DirectoryInfo[] directs = d.GetDirectories();
            foreach (FileInfo f in files)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                if (InterrupProcess() == false)
                    break;
                LogProcess.LogProcessWork(yqname, " 正在传输文件" + f.FullName.Trim());
                // Opening for read and closing at once is only a probe. A file that cannot be
                // opened is skipped in the full pass and is sent later only if a watcher event
                // names it.
                if (File.Exists(f.FullName.Trim()))
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(f.FullName.Trim(), FileMode.Open, FileAccess.Read);
                        fs.Close();
                    }
                    catch
                    {
                        try
                        {
                            fs.Close();
                        }
                        catch
                        {
                        }
                        continue;
                    }
                }

                // Up to 10 send attempts per file, reconnecting after a drop. After 10 failures
                // the file is left unsent. Each attempt sends the receive request again, because a
                // new connection waits for it before the file.
                for (int _retry = 0; _retry < 10; _retry++)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    if (InterrupProcess() == false)
                        break;
                    try
                    {
                        // A failure to send the request is ignored. SendFile still runs, and its
                        // result alone decides whether the attempt counts.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch
                    {

                    }
                    // Only the exact string "true" counts as success. Any other result is logged
                    // as it stands, and the attempt is repeated.
                    _done = TranClient.SendFile(TcClient, Nstream, f.FullName.Trim(), cnn.replace_str_lt(f.FullName, dbpath, remoteDbSavePath.Trim()));
                    LogProcess.LogProcessWork(yqname, " 传输文件:" + f.FullName.Trim() + "(" + _done.Replace("true", "成功") + ")...");
                    if (TcClient.Client.Connected == false)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        TcClient.Close();
                        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());

                        if (TcClient.Client.Connected == true)
                        {
                            Nstream = TcClient.GetStream();
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                    if (_done == "true")
                        break;
                }
            }
            foreach (DirectoryInfo d1 in directs)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                if (InterrupProcess() == false)
                    break;
                for (int _retry = 0; _retry < 10; _retry++)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    if (InterrupProcess() == false)
                        break;
                    try
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + d1.FullName + "...");
                        // The body is "t[*create*]d" plus the remote path. This is the same form
                        // the incremental pass sends for a new directory, so the receiver handles
                        // both the same way.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + cnn.replace_str_lt(d1.FullName, dbpath, remoteDbSavePath.Trim())));
                        // Reads one reply before going on, so the remote directory exists before
                        // its contents are sent.
                        buff_process.get_NS_str(Nstream, 1);//等待返回确认完成
                        _done = "true";
                    }
                    catch
                    {
                    }
                    if (TcClient.Client.Connected == false)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        TcClient.Close();
                        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());

                        if (TcClient.Client.Connected == true)
                        {
                            Nstream = TcClient.GetStream();
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                    if (_done == "true")
                        break;
                }
                // Recursion happens after the directory is created remotely, which makes the walk
                // depth-first with parents created before children.
                DirSearch(d1.FullName, ref TcClient, ref Nstream);
            }
        }
        catch (Exception)
        { }
    }


    /***************************增量数据*********************************/
    /// <summary>
    /// 增量资源
    /// </summary>
    /// <param name="TcClient"></param>
    /// <param name="Nstream"></param>
    /// <param name="SavePath"></param>
    private void _SendIncrFilesData(TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        string _done = "";
        try
        {
            // Works strictly from the head of the queue, so events replay in the order the
            // watchers raised them.
            while (EvtList.Count > 0)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                if (InterrupProcess() == false)
                    break;
                lock (EvtList) if (EvtList.Count == 1)
                    this.EvtListLast = "";

                // For example, "[*change*]fD:\db\a.mdf" gives _tmp "[*change*]f" and _filename
                // "D:\db\a.mdf".
                string _tmp = EvtList[0].ToString().Substring(0, 11);
                string _filename = EvtList[0].ToString().Substring(11);
                //对于事后删除文件时，就不再准备传输
                if (_tmp == "[*create*]f" || _tmp == "[*create*]d" || _tmp == "[*change*]f")
                {
                    // The last character of the tag picks the check: "f" checks for a file and "d"
                    // for a directory. A create or change whose target is already gone is dropped
                    // without sending.
                    if (_tmp.Substring(_tmp.Length - 1) == "f")
                    {
                        if (!File.Exists(_filename))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(_filename))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                }
                //对单一文件根据文件每改变一次进行增量值复
                if (_tmp == "[*create*]f" || _tmp == "[*change*]f")
                {
                    if (File.Exists(_filename))
                    {
                        FileStream fs = null;
                        try
                        {
                            // This is the same read probe as the full walk. A file still held open
                            // elsewhere is parked in EvtList_Tmp rather than blocking the queue.
                            fs = new FileStream(_filename, FileMode.Open, FileAccess.Read);
                            fs.Close();
                        }
                        catch
                        {
                            try
                            {
                                fs.Close();
                            }
                            catch
                            {
                            }

                            // It is removed from EvtList but not lost. The block after the loop
                            // puts it back at the tail.
                            EvtList_Tmp.Add(EvtList[0].ToString());
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }

                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                        _done = TranClient.SendFile(TcClient, Nstream, _filename.Trim(), cnn.replace_str_lt(_filename, dbpath, SavePath.Trim()));
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到增量文件:" + _filename.Trim() + "正在同步中(" + _done.Replace("true", "成功") + ")...");
                    }
                    else
                        _done = "true";
                }
                else if (_tmp == "[*create*]d")
                {
                    LogProcess.LogProcessWork(yqname, " 传输目录:" + cnn.replace_str_lt(_filename, dbpath, SavePath.Trim()) + "...");
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + _tmp + cnn.replace_str_lt(_filename, dbpath, SavePath.Trim())));
                    // An empty reply stops the pass and leaves the event at the head, so the next
                    // cycle sends it again.
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等待返回确认完成
                    _done = "true";
                }
                else if (_tmp == "[*delete*]d" || _tmp == "[*delete*]f")
                {
                    LogProcess.LogProcessWork(yqname, " 删除:" + cnn.replace_str_lt(_filename, dbpath, SavePath.Trim()) + "...");
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + _tmp + cnn.replace_str_lt(_filename, dbpath, SavePath.Trim())));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等待返回确认完成
                    _done = "true";
                }
                else if (_tmp == "[*rename*]f")
                {
                    // With "[*Old*]D:\a.txt[*New*]D:\b.txt", "[*Old*]" is at 0 and "[*New*]" at
                    // 15. The old path starts at 7 with length 15-0-7=8, giving "D:\a.txt", and
                    // the new path starts at 22.
                    string _old = _filename.Substring(_filename.IndexOf("[*Old*]") + 7, _filename.IndexOf("[*New*]") - _filename.IndexOf("[*Old*]") - 7).Trim();
                    string _new = _filename.Substring(_filename.IndexOf("[*New*]") + 7).Trim();
                    LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(_old, dbpath, SavePath.Trim()) + "...");
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + _tmp + "[*Old*]" + cnn.replace_str_lt(_old, dbpath, SavePath.Trim()) + "[*New*]") + cnn.replace_str_lt(_new, dbpath, SavePath.Trim()));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等待返回确认完成
                    _done = "true";
                }
                else if (_tmp == "[*rename*]d")
                {
                    string _old = _filename.Substring(_filename.IndexOf("[*Old*]") + 7, _filename.IndexOf("[*New*]") - _filename.IndexOf("[*Old*]") - 7).Trim();
                    string _new = _filename.Substring(_filename.IndexOf("[*New*]") + 7).Trim();
                    LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(_old, dbpath, SavePath.Trim()) + "...");
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + _tmp + "[*Old*]" + cnn.replace_str_lt(_old, dbpath, SavePath.Trim()) + "[*New*]") + cnn.replace_str_lt(_new, dbpath, SavePath.Trim()));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等待返回确认完成
                    _done = "true";
                }
                // A result other than "true" stops the pass with the event still at the head, so
                // later events never overtake it.
                if (_done == "true")
                {
                    lock (EvtList) EvtList.RemoveAt(0);
                }
                else
                    break;
            }
        }
        catch (Exception err)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + err.Message + ")...");
        }
        // Clearing EvtListLast once the queue is empty lets a repeat of the last event be queued
        // again.
        lock (EvtList) if (EvtList.Count == 0)
            this.EvtListLast = "";
        // Parked events go back at the tail. EvtListLast is set to the one just added, so an
        // identical event from a watcher is not queued twice.
        if (EvtList_Tmp.Count > 0)
        {
            while (true)
            {
                lock (EvtList)
                {
                    EvtList.Add(EvtList_Tmp[0].ToString());
                    this.EvtListLast = EvtList_Tmp[0].ToString();
                }
                EvtList_Tmp.RemoveAt(0);
                if (EvtList_Tmp.Count == 0)
                    break;
            }
        }
    }

    /// <summary>
    /// 启动监测目录，开启对文件资源改动进行备份
    /// </summary>
    /// <param name="true_false">监听开关</param>
    /// <param name="_files_list">监听目录</param>
    /// <returns></returns>
    System.Collections.Generic.List<FileSystemWatcher> watchers = new System.Collections.Generic.List<FileSystemWatcher>();
    private void File_Watcher(bool true_false, string[] _files_list)
    {
        //关闭：停止并释放开启时建立的监听
        if (!true_false)
        {
            // Turning events off before Dispose stops further handler calls. Clearing the list
            // lets a later start build a fresh set.
            foreach (FileSystemWatcher w in watchers) { w.EnableRaisingEvents = false; w.Dispose(); }
            watchers.Clear();
            return;
        }
        // Creates one watcher per non-blank root. Each one also covers every subfolder, so a
        // change anywhere in the tree is reported.
        for (int i = 0; i < _files_list.Length; i++)
        {
            if (_files_list[i].Trim() == "")
                continue;
            FileSystemWatcher fileWatcher1 = new FileSystemWatcher();
            fileWatcher1.Path = _files_list[i].ToString().Trim();  //监听的路径
            fileWatcher1.IncludeSubdirectories = true;  //包含监听子文件夹
            fileWatcher1.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;//监听的改变
            fileWatcher1.Filter = "*.*";  //监听的文件名
            // Buffer size in bytes for pending change notifications. A large buffer helps bursts
            // of events from big copies fit before the watcher overflows.
            fileWatcher1.InternalBufferSize = 1000000;
            //监听的事件
            fileWatcher1.Created += new FileSystemEventHandler(fileWatcher1_Created);//创建
            fileWatcher1.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted); //删除
            fileWatcher1.Changed += new FileSystemEventHandler(fileWatcher1_Changed); //修改
            fileWatcher1.Renamed += new RenamedEventHandler(fileWatcher1_Renamed); //重命名
            fileWatcher1.EnableRaisingEvents = true_false;
            watchers.Add(fileWatcher1);
        }
    }
    /// <summary>
    /// The watcher raises these handlers on thread-pool threads, which is why they only call
    /// checkEvt and never touch EvtList directly.
    /// </summary>
    private void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        // Whether a directory exists at that path when the handler runs decides the "d" or "f"
        // tag.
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
    private void fileWatcher1_Changed(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            // Directory change events are ignored. Directories are synced only through create,
            // delete and rename events.
            return;
        }
        else
        {
            checkEvt("[*change*]f" + e.FullPath.Trim());
        }
    }
    private void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            // The payload is "[*Old*]" + old path + "[*New*]" + new path, which is the layout
            // _SendIncrFilesData splits apart.
            checkEvt("[*rename*]d[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*rename*]f[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
    }
    /// <summary>
    /// An event is dropped if it equals EvtListLast. It is also dropped if EvtListLast without
    /// "[*create*]" equals it without "[*change*]". For example, "[*change*]fC:\a.txt" arriving
    /// right after "[*create*]fC:\a.txt" reduces to "fC:\a.txt" on both sides and is dropped,
    /// because the create already sends the whole file.
    /// </summary>
    private void checkEvt(string evt_s)
    {
        lock (EvtList)
        {
            if (EvtListLast != evt_s && EvtListLast.Replace("[*create*]", "") != evt_s.Replace("[*change*]", ""))
            {
                EvtList.Add(evt_s);
                EvtListLast = evt_s;
            }
        }
    }



}


/// <summary>
/// 文件等级
/// </summary>
public enum FileOrder
{
    /// <summary>
    /// The values 0 to 5 are set explicitly, so a stored or transmitted number keeps its meaning
    /// even if the members are reordered.
    /// </summary>
    Name = 0,
    Length = 1,
    Extension = 2,
    CreationTime = 3,
    LastAccessTime = 4,
    LastWriteTime = 5
}

/// <summary>
/// 升序与降序
/// </summary>
public enum FileAsc
{
    /// <summary>
    /// Asc is 0 and Desc is 1, fixed explicitly for the same reason.
    /// </summary>
    Asc = 0,
    Desc = 1
}
