/*
 * Mirrors one local folder, named in a per-task ini file, to a backup host over a TCP link.
 * SyncWork connects, empties the local cache folder, asks the backup to stop the listed services,
 * starts FileSystemWatchers and then sends the whole folder tree through DirSearch. After that it
 * polls every 100 ms: _SendIncrFilesData sends one queued watcher event, _SendQlIncrFilesData
 * sends any .ql files in the cache folder, and a dropped link is reopened. Watcher callbacks
 * append event strings to EvtList under a lock through checkEvt, and only _SendIncrFilesData
 * removes them. The long loops check the static cnn.allbreak_Sig flag and InterrupProcess, which
 * blocks while the task is suspended.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Threading;
using LogProcessCenterClass;
using PublicCoreDriver;

/// <summary>
///基础数据库双机系统类
/// </summary>
public class Db2SyncClass
{
    Tran_Client TranClient = new Tran_Client();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = null;

    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    /// <summary>
    /// Queue of pending watcher events. Each entry is an 11-character kind prefix such as
    /// "[*create*]f" or "[*rename*]d" followed by a path, and only the head is worked on by
    /// _SendIncrFilesData.
    /// </summary>
    ArrayList EvtList = new ArrayList();
    /// <summary>
    /// Holds events for files that could not be opened for reading during one _SendIncrFilesData
    /// call; at the end of that call they are appended back to the tail of EvtList.
    /// </summary>
    ArrayList EvtList_Tmp = new ArrayList();
    /// <summary>
    /// Last event string added to EvtList, which checkEvt compares against to drop repeats. It is
    /// cleared when the queue drains to one entry or none, so the same event can be queued again.
    /// </summary>
    String EvtListLast = "";
    string yqname = "";
    //主机IP
    string masterip = "";
    //从机IP
    string remoteip = "";
    //端口
    string port = "";
    //备机待备份文件
    string[] dbpath;
    //备机存储地址
    string remoteDbSavePath = "";
    //用于缓存待同步到备机文件的目录
    string qltmpFilePath = "";
    /// <summary>
    /// Service names split from the ini value; entries from index 1 on are stopped on the backup,
    /// and entry 0 is skipped.
    /// </summary>
    string[] servicelist = new string[] { };
    //已开启的文件监控
    List<FileSystemWatcher> watcherList = new List<FileSystemWatcher>();
    /// <summary>
    /// 构造方法
    /// </summary>
    /// <param name="_yqname">任务名称</param>
    public Db2SyncClass(string _yqname)
    {
        yqname = _yqname;
        // Every setting comes from the ini file at TaskconfigFilePath plus the trimmed task name
        // plus ".ini".
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // The source value is split on the "[*1sp1*]" separator with empty pieces removed.
        dbpath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
         servicelist = IniFile.LyIniReadValue("Task", "SwitchService", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
         // Only the second piece is kept as the folder to mirror, so SourceData needs at least two
         // non-empty pieces or this line throws IndexOutOfRangeException. dbpath stays a
         // one-element array, which is later passed to cnn.replace_str_lt together with the remote
         // target path.
         dbpath = new string[] { dbpath[1].Trim() };
        
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        { Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname); }
        // The per-task log folder doubles as the cache folder: copies of locked files and the .ql
        // files sent by _SendQlIncrFilesData live here.
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
    }

    /// <summary>
    /// 开启同步
    /// </summary>
    //主函数
    public void SyncWork()
    {
        //连接到备机
        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        // Nothing else runs unless this first connection succeeds; otherwise the method only logs
        // the failure and closes the client.
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected == true)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            String onestr = "";
            //首先清理旧的缓存路径
            string[] ql_filelist = Directory.GetFiles(qltmpFilePath);
            // Files left in the cache folder from an earlier run are deleted one by one; a file
            // that cannot be deleted is logged and the rest are still processed.
            for (int i = 0; i < ql_filelist.Length; i++)
            {
                try
                {
                    FileInfo fs_ = new FileInfo(ql_filelist[i]);
                    fs_.Delete();
                }
                catch (Exception ee)
                {
                    LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + ee.Message + ").");
                }
            }
            LogProcess.LogProcessWork(yqname, " 清理缓存完成.");

            //关闭备机上的服务
            for (int i = 1; i < servicelist.Length; i++)
            {
                LogProcess.LogProcessWork(yqname, " 备机正关闭" + servicelist[i].Trim() + "服务...");
                // Each stop request waits for the backup's reply through Get_Info, and the reply
                // text is logged as it is.
                onestr = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[ServiceStop]", yqname + "#" + servicelist[i].Trim()));
                LogProcess.LogProcessWork(yqname, " " + onestr);
            }

            //对目录进行监视..
            //读出需要进行同步的文件..
            //存储到同步队列..
            //同步数据库文件到远程服务器..
            if (dbpath.Length > 0)
            {
                // Watchers start before the full copy, so changes made while the tree is being
                // sent are already queued in EvtList.
                File_Watcher(true, dbpath);
                LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
            }
            // dbpath holds one entry after the constructor, so this loop runs at most once.
            for (int i = 0; i < dbpath.Length; i++)
            {
                if (dbpath[i].Trim() == "")
                { continue; }
                // allbreak_Sig is a static stop flag; when it is 1 this loop and the other loops
                // in the class exit.
                if (cnn.allbreak_Sig == 1)
                    break;
                // InterrupProcess returns false for a stopped task or the stop flag, and holds the
                // thread here while the task is suspended.
                bool InterrupProcess_state = InterrupProcess();
                if (!InterrupProcess_state)
                    break;

                //将此目录放到需要监视的文件下

                PublicDriverClass.PathCount = PublicDriverClass.PathCount + 1;
                // The folder and the cache folder are added to PublicDriverClass's static lists
                // and PathCount is raised before Update is called; the same entries are taken out
                // after the polling loop ends.
                PublicDriverClass.MonitorPath.Add(dbpath[i]);
                PublicDriverClass.SavePath.Add(qltmpFilePath);
                PublicDriverClass.Update();

                // Full copy of the folder tree. TcClient and Nstream are passed by reference, so a
                // reconnect inside DirSearch also replaces the client and stream used here.
                DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream);
            }
            // Polling loop: runs until the stop flag is set or the task state becomes stop, one
            // pass about every 100 ms.
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                bool InterrupProcess_state = InterrupProcess();
                if (!InterrupProcess_state)
                    break;
                try
                {
                    // Sends at most one queued watcher event per pass; a reconnect made inside it
                    // is visible here through the ref arguments.
                    _SendIncrFilesData(ref TcClient, ref Nstream, remoteDbSavePath);
                    // This reconnect covers a link that dropped during the event send, so when it
                    // succeeds the .ql transfer below uses the new client and stream.
                    if (TcClient.Client.Connected != true)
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
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                    }
                    // An exception from the event send, the reconnect or this call is caught below
                    // and logged, and the loop goes on to the next pass.
                    _SendQlIncrFilesData(qltmpFilePath, TcClient, Nstream, remoteDbSavePath);
                }
                catch (Exception e)
                {
                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + e.Message + "..");
                }
                Thread.Sleep(100);
            }
            // Watchers are disposed before the folder is taken out of PublicDriverClass's lists.
            File_Watcher(false, dbpath);

            //关闭对应的目录监控
            for (int i = 0; i < dbpath.Length; i++)
            {
                if (dbpath[i].Trim() == "")
                { continue; }
                //停止对此目录的监视(任务已停止，不再检测任务状态)
                PublicDriverClass.PathCount = PublicDriverClass.PathCount - 1;
                // Removes the folder and cache folder entries for each non-empty path and lowers
                // PathCount by one each time.
                PublicDriverClass.MonitorPath.Remove(dbpath[i]);
                PublicDriverClass.SavePath.Remove(qltmpFilePath);
                PublicDriverClass.Update();
            }
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
        // Closes whichever client is current at this point, including one opened by a reconnect.
        TcClient.Close();

    }
    /// <summary>
    /// 检测是否中断进程
    /// </summary>
    /// <returns></returns>
    private bool InterrupProcess()
    {
        // The result starts as false and stays false when the stop flag is set or GetYqState
        // throws, so either case ends the caller's work.
        Boolean Process_StartOrStop_State = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                //判断进程是否开启或者属于暂停状态
                String Taskstate = _PublicServerClass.GetYqState(yqname.Trim());
                if (Taskstate == "stop")
                {
                    Process_StartOrStop_State = false;
                    break;
                }
                if (Taskstate == "start")
                {
                    Process_StartOrStop_State = true;
                    break;
                }
                // "suspend" keeps the loop polling once a second, so the caller waits here until
                // the state changes; any state other than stop or suspend counts as running.
                if (Taskstate == "suspend")
                {
                    Process_StartOrStop_State = false;
                }
                else
                {
                    Process_StartOrStop_State = true;
                    break;
                }
                Thread.Sleep(1000);
            }
        }
        catch (Exception e)
        { LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + e.Message + ")..."); }
        // Example: states "suspend", "suspend", "start" keep the caller waiting about two seconds
        // and then return true.
        return Process_StartOrStop_State;
    }
    /// <summary>
    /// 传送增量文件
    /// </summary>
    /// <param name="LocalPath">本地存储待同步的文件缓存目录</param>
    /// <param name="TcClient">网络类</param>
    /// <param name="Nstream">网络会话</param>
    private void _SendQlIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        String CheckReqOrder_str = "";
        try
        {
            // Sends the .ql files of the cache folder to the backup one by one, each announced
            // with a receive request, and deletes each one once its send is confirmed.
            DirectoryInfo TheFolder = new DirectoryInfo(LocalPath);
            FileInfo[] ql_filelist = TheFolder.GetFiles("*.ql");
            System.Collections.ArrayList ql_filelist_tmp = new System.Collections.ArrayList();
            foreach (FileInfo nextFile in ql_filelist)
            {
                // Each name without ".ql" must parse as an Int32; a name that does not throws
                // FormatException, the outer catch logs it, and no file is sent on that call.
                ql_filelist_tmp.Add(Convert.ToInt32(nextFile.Name.Replace(".ql", "").Trim()));
            }
            // Sorting the numbers gives numeric order: 2.ql, 10.ql and 7.ql are sent as 2, 7, 10,
            // where a text sort would put 10 before 2.
            ql_filelist_tmp.Sort();
            for (int m = 0; m < ql_filelist_tmp.Count; m++)
            {
                string FullName = LocalPath.Trim() + "\\" + ql_filelist_tmp[m].ToString() + ".ql";
                String TmpFullName = ql_filelist_tmp[m].ToString() + ".ql";
                if (cnn.allbreak_Sig == 1)
                    break;
                // The receive request goes out before SendFile; the remote name is the number plus
                // ".ql" under SavePath.
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                CheckReqOrder_str = TranClient.SendFile(TcClient, Nstream, FullName, SavePath + "\\" + TmpFullName);
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到新数据正在同步中(" + CheckReqOrder_str.Replace("true", "成功") + ")...");
                // The first send that does not return "true" ends the pass, leaving that file and
                // the later ones in the folder for the next call.
                if (CheckReqOrder_str != "true")
                    break;
                // A failed delete is ignored, so that file is sent again on the next call.
                try { System.IO.File.Delete(FullName); }
                catch { }
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + e.Message + ")...");
        }
    }
    /// <summary>
    /// 搜索所有目录下文件和目录
    /// </summary>
    /// <param name="p">目录名</param>
    /// <param name="TcClient">网络类</param>
    /// <param name="Nstream">网络会话</param>
    //搜索所有目录下文件和目录
    private void DirSearch(String p, ref TcpClient TcClient, ref NetworkStream Nstream)
    {
        // Recursively sends folder p: its files first, each with up to ten attempts, then for each
        // subfolder a create request followed by a recursive call, so a folder exists on the
        // backup before its contents arrive. An exception that escapes, such as one from GetFiles,
        // is logged and ends only this folder's traversal; the caller goes on with its next
        // sibling.
        try
        {
            String CheckReqOrder_str = "";
            DirectoryInfo ThefxcFolder = new DirectoryInfo(p);

            //获取当前文件
            FileInfo[] FilesucArray = ThefxcFolder.GetFiles();
            DirectoryInfo[] FolderfxcArray = ThefxcFolder.GetDirectories();
            foreach (FileInfo nextFile in FilesucArray)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                bool InterrupProcess_state = InterrupProcess();
                if (!InterrupProcess_state)
                    break;
                LogProcess.LogProcessWork(yqname, " 正在传输文件" + nextFile.FullName.Trim());

                if (System.IO.File.Exists(nextFile.FullName.Trim()))
                {
                    System.IO.FileStream fs_ = null;
                    try
                    {
                        fs_ = new System.IO.FileStream(nextFile.FullName.Trim(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        fs_.Close();
                    }
                    catch
                    {
                        try
                        { fs_.Close(); }
                        catch { }
                    }
                }

                // Each file gets up to 10 attempts, each announced by its own receive request. It
                // ends early on a confirmed send, a stop or a break.
                for (int n = 0; n < 10; n++)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    bool InterrupProcess_state1 = InterrupProcess();
                    if (!InterrupProcess_state1)
                        break;


                    string tmp_file = nextFile.FullName.Trim();

                    if (System.IO.File.Exists(tmp_file.Trim()))
                    {
                        // The receive request is sent on every attempt, and a failure to send it
                        // is ignored.
                        try { buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while")); }
                        catch { }
                        System.IO.FileStream fs_ = null;
                        try
                        {
                            long i;


                            // Opening the file for reading first makes a locked file throw here,
                            // which sends control to the copy path below instead of SendFile.
                            fs_ = new System.IO.FileStream(tmp_file.Trim(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            i = fs_.Length;
                            fs_.Close();

                            // The remote target is what cnn.replace_str_lt returns for the local
                            // full name, the source folder list and the trimmed remote target
                            // path.
                            CheckReqOrder_str = TranClient.SendFile(TcClient, Nstream, tmp_file, cnn.replace_str_lt(nextFile.FullName, dbpath, remoteDbSavePath.Trim()));
                            LogProcess.LogProcessWork(yqname, " 传输文件:" + nextFile.FullName.Trim() + "(" + CheckReqOrder_str.Replace("true", "成功") + ")...");
                        }
                        catch (Exception)
                        {
                            try
                            { fs_.Close(); }
                            catch { }

                            //如果遇到遇到文件被使用,则执行其它
                            try
                            {
                                LogProcess.LogProcessWork(yqname, " 准备普通缓冲数据库文件" + tmp_file + "!");
                                // If the file cannot be read in place, it is copied into the cache
                                // folder. If File.Copy also throws, TelveNor.QYMLIDLL_USE.copyf is
                                // tried instead. The copy is then sent and deleted.
                                System.IO.File.Copy(tmp_file, qltmpFilePath + nextFile.Name.Trim(), true);
                                LogProcess.LogProcessWork(yqname, " 普通缓冲数据库文件" + tmp_file + "完成!");
                            }
                            catch
                            {
                                LogProcess.LogProcessWork(yqname, " 准备独占缓冲数据库文件" + tmp_file + "!");
                                TelveNor.QYMLIDLL_USE.copyf(tmp_file, qltmpFilePath + nextFile.Name.Trim(), "YOUR_COPY_KEY");
                                LogProcess.LogProcessWork(yqname, " 独占缓冲数据库文件" + tmp_file + "完成!");
                            }
                            // From here the cached copy is sent, but the remote target is still
                            // derived from the original full name.
                            tmp_file = qltmpFilePath + nextFile.Name.Trim();
                            CheckReqOrder_str = TranClient.SendFile(TcClient, Nstream, tmp_file, cnn.replace_str_lt(nextFile.FullName, dbpath, remoteDbSavePath.Trim()));
                            LogProcess.LogProcessWork(yqname, " 传输文件:" + nextFile.FullName.Trim() + "(" + CheckReqOrder_str.Replace("true", "成功") + ")...");

                            // The cached copy is deleted after its send whether or not the send
                            // succeeded.
                            try
                            { System.IO.File.Delete(tmp_file); }
                            catch { }
                        }
                    }

                    // A dropped link is reopened after each attempt; the new client and stream
                    // reach the caller through the ref parameters.
                    if (TcClient.Client.Connected != true)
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
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                    }

                    // Only a "true" result ends the attempts for this file early.
                    if (CheckReqOrder_str == "true")
                        break;
                }
            }
            for (int d = 0; d < FolderfxcArray.Length; d++)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                bool InterrupProcess_state = InterrupProcess();
                if (!InterrupProcess_state)
                    break;
                //创建对应的目录
                for (int n = 0; n < 10; n++)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    bool InterrupProcess_state1 = InterrupProcess();
                    if (!InterrupProcess_state1)
                        break;
                    try
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + FolderfxcArray[d].FullName + "...");
                        // The create request carries "t[*create*]d" followed by the mapped remote
                        // folder path.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + cnn.replace_str_lt(FolderfxcArray[d].FullName, dbpath, remoteDbSavePath.Trim())));
                        // The reply is read but not inspected; the attempt counts as done as soon
                        // as sending and reading throw no exception.
                        buff_process.get_NS_str(Nstream, 1);
                        CheckReqOrder_str = "true";
                    }
                    catch { }
                    if (TcClient.Client.Connected != true)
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
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                    }
                    if (CheckReqOrder_str == "true")
                        break;
                }
                //递归搜索子目录
                DirSearch(FolderfxcArray[d].FullName, ref TcClient, ref Nstream);
            }
        }
        catch (Exception e)
        { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + e.Message + ")..."); }
    }


    /// <summary>
    /// 传送增量文件
    /// </summary>
    /// <param name="TcClient">网络类</param>
    /// <param name="Nstream">网络会话</param>
    private void _SendIncrFilesData(ref TcpClient TcClient, ref NetworkStream Nstream, string SavePath)
    {
        // Works on the head of EvtList. Events whose file or folder no longer exists are dropped
        // and the next one is examined, while the first event that needs the network ends the call
        // whether or not it was confirmed. At the end, events for locked files are put back at the
        // tail.
        String CheckReqOrder_str = "";
        try
        {
            while (EvtList.Count > 0)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                bool InterrupProcess_state = InterrupProcess();
                if (!InterrupProcess_state)
                    break;
                // When only this event is left, EvtListLast is cleared so an event equal to it can
                // be queued again while it is being sent.
                lock (EvtList) if (EvtList.Count == 1)
                    EvtListLast = "";
                //移除不存在的文件
                String order_s = EvtList[0].ToString().Substring(0, 11);
                // Example: "[*change*]fD:\data\a.mdf" splits into order_s "[*change*]f" and
                // FullName "D:\data\a.mdf".
                String FullName = EvtList[0].ToString().Substring(11);
                // Create and change events whose path is gone are dropped without sending; the
                // last character of the prefix picks a file or a folder check.
                if ((order_s == "[*create*]f") || (order_s == "[*create*]d") || (order_s == "[*change*]f"))
                {
                    if ((order_s.Substring(order_s.Length - 1) == "f"))
                    {
                        if (!System.IO.File.Exists(FullName))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                    else
                    {
                        if (!System.IO.Directory.Exists(FullName))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                }

               
                if ((order_s == "[*create*]f") || (order_s == "[*change*]f"))
                {
                  
                    if (System.IO.File.Exists(FullName))
                    {
                        System.IO.FileStream fs_ = null;
                        try
                        {
                            // The read-open probe detects a file still held open elsewhere; its
                            // event moves to EvtList_Tmp and so ends up behind the events queued
                            // after it.
                            fs_ = new System.IO.FileStream(FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            fs_.Close();
                        }
                        catch
                        {
                            try
                            { fs_.Close(); }
                            catch { }

                            EvtList_Tmp.Add(EvtList[0].ToString());
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                        // Same announce-then-SendFile sequence as for .ql files, with the target
                        // from cnn.replace_str_lt and the trimmed SavePath.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                        CheckReqOrder_str = TranClient.SendFile(TcClient, Nstream, FullName.Trim(), cnn.replace_str_lt(FullName, dbpath, SavePath.Trim()));
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到增量文件:" + FullName.Trim() + "正在同步中(" + CheckReqOrder_str.Replace("true", "成功") + ")...");
                    }
                    else
                        CheckReqOrder_str = "true";

                }
                else
                {
                    if (order_s == "[*create*]d")
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + cnn.replace_str_lt(FullName, dbpath, SavePath.Trim()) + "...");
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + order_s + cnn.replace_str_lt(FullName, dbpath, SavePath.Trim())));
                        // An empty reply leaves the loop without removing the event, so the same
                        // request is sent again on the next call.
                        if (buff_process.get_NS_str(Nstream, 1) == "") break;
                        CheckReqOrder_str = "true";
                    }
                    else
                    {
                        if ((order_s == "[*delete*]d") || (order_s == "[*delete*]f"))
                        {
                            LogProcess.LogProcessWork(yqname, " 删除:" + cnn.replace_str_lt(FullName, dbpath, SavePath.Trim()) + "...");
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + order_s + cnn.replace_str_lt(FullName, dbpath, SavePath.Trim())));
                            if (buff_process.get_NS_str(Nstream, 1) == "") break;
                            CheckReqOrder_str = "true";
                        }
                        else
                        {
                            if (order_s == "[*rename*]f")
                            {
                                // Example: FullName "[*Old*]C:\d\a.txt[*New*]C:\d\b.txt" gives
                                // OldFullName "C:\d\a.txt", the text after the 7-character
                                // "[*Old*]" marker up to "[*New*]", and NewFullName "C:\d\b.txt".
                                string OldFullName = FullName.Substring(FullName.IndexOf("[*Old*]") + 7, FullName.IndexOf("[*New*]") - FullName.IndexOf("[*Old*]") - 7).Trim();
                                string NewFullName = FullName.Substring(FullName.IndexOf("[*New*]") + 7).Trim();
                                LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(OldFullName, dbpath, SavePath.Trim()) + "...");
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + order_s + "[*Old*]" + cnn.replace_str_lt(OldFullName, dbpath, SavePath.Trim()) + "[*New*]") + cnn.replace_str_lt(NewFullName, dbpath, SavePath.Trim()));
                                if (buff_process.get_NS_str(Nstream, 1) == "") break;
                                CheckReqOrder_str = "true";
                            }
                            else
                            {
                                if (order_s == "[*rename*]d")
                                {
                                    string OldFullName = FullName.Substring(FullName.IndexOf("[*Old*]") + 7, FullName.IndexOf("[*New*]") - FullName.IndexOf("[*Old*]") - 7).Trim();
                                    string NewFullName = FullName.Substring(FullName.IndexOf("[*New*]") + 7).Trim();
                                    LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(OldFullName, dbpath, SavePath.Trim()) + "...");
                                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + order_s + "[*Old*]" + cnn.replace_str_lt(OldFullName, dbpath, SavePath.Trim()) + "[*New*]") + cnn.replace_str_lt(NewFullName, dbpath, SavePath.Trim()));
                                    if (buff_process.get_NS_str(Nstream, 1) == "") break;
                                    CheckReqOrder_str = "true";
                                }
                            }
                        }
                    }
                }
                // Only a confirmed event is removed from the queue.
                if (CheckReqOrder_str == "true")
                {
                    lock (EvtList) EvtList.RemoveAt(0);
                    break;
                }
                if (TcClient.Client.Connected != true)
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
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                }
                // An event that was not confirmed stays at the head of the queue and is sent again
                // on the next call, over the re-opened link.
                break;
            }
            // Logs the queue length and the last result on every call, including calls with an
            // empty queue.
            cnn.write_log(EvtList.Count + " invoke " + CheckReqOrder_str);
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + e.Message + ")...");
        }
        lock (EvtList) if (EvtList.Count == 0)
            EvtListLast = "";
        // Each re-added event also becomes EvtListLast, so checkEvt drops an identical event that
        // arrives right after.
        if (EvtList_Tmp.Count > 0)
        {
            while (EvtList_Tmp.Count > 0)
            {
                lock (EvtList)
                {
                    EvtList.Add(EvtList_Tmp[0].ToString());
                    EvtListLast = EvtList_Tmp[0].ToString();
                }
                EvtList_Tmp.RemoveAt(0);
            }
        }
    }
    #region 文件监控设置
#pragma warning disable
    /// <summary>
    /// With false, every watcher is stopped and disposed and watcherList is emptied. With true, one
    /// watcher is added per non-empty path, covering subfolders, with created, deleted, changed and
    /// renamed events wired to the handlers below.
    /// </summary>
    private void File_Watcher(Boolean true_false, string[] _files_list)
    {
        if (!true_false)
        {
            foreach (FileSystemWatcher oldWatcher in watcherList)
            {
                oldWatcher.EnableRaisingEvents = false;
                oldWatcher.Dispose();
            }
            watcherList.Clear();
            return;
        }

        for (int i = 0; i < _files_list.Length; i++)
        {
            if (_files_list[i].Trim() == "")
            { continue; }
            FileSystemWatcher watcher =   new FileSystemWatcher();
            //监视文件地址,地址要实际存在它才能监视.
            watcher.Path = _files_list[i].ToString().Trim();
            // Setting Path to a folder that does not exist throws ArgumentException, and this
            // method does not catch it.
            watcher.IncludeSubdirectories = true;
            //设置监视的方式，我们监视文件的文件名和大小的变化
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
            //监视全部文件类型
            watcher.Filter = "*.*";
            //指定event缓冲的内部存储器的大小（以字节为单位）
            watcher.InternalBufferSize = 1000000;

            //设置监听文件的哪些动作：增，删，改，名
            watcher.Created += new FileSystemEventHandler(fileWatcher1_Created);
            watcher.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted);
            watcher.Changed += new FileSystemEventHandler(fileWatcher1_Changed);
            watcher.Renamed += new RenamedEventHandler(fileWatcher1_Renamed);
            // true_false is always true here, because the false case returned earlier.
            watcher.EnableRaisingEvents = true_false;
            watcherList.Add(watcher);
        }
    }

    /// <summary>
    /// The kind suffix is taken from the disk when the event is handled: d if a folder exists at
    /// the path then, f otherwise.
    /// </summary>
    private void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
            checkEvt("[*create*]d" + e.FullPath.Trim());
        else
            checkEvt("[*create*]f" + e.FullPath.Trim());
    }
    /// <summary>
    /// By the time this runs the path is usually gone, so Directory.Exists is false and the event
    /// gets the f suffix; d appears only if a folder exists at that path again.
    /// </summary>
    private void fileWatcher1_Deleted(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
            checkEvt("[*delete*]d" + e.FullPath.Trim());
        else
            checkEvt("[*delete*]f" + e.FullPath.Trim());
    }
    /// <summary>
    /// Changes reported for folders are ignored; only file changes are queued.
    /// </summary>
    private void fileWatcher1_Changed(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        { }
        else
            checkEvt("[*change*]f" + e.FullPath.Trim());
    }
    /// <summary>
    /// Old and new paths travel in one string between the [*Old*] and [*New*] markers, which
    /// _SendIncrFilesData splits apart again.
    /// </summary>
    private void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
            checkEvt("[*rename*]d[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        else
            checkEvt("[*rename*]f[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
    }
    /// <summary>
    /// Called from the watcher handlers; the EvtList lock keeps these appends apart from the
    /// removals in _SendIncrFilesData.
    /// </summary>
    private void checkEvt(string evt_s)
    {
        lock (EvtList)
        {
            // An event is skipped when it equals the last queued one, or when the last was a
            // create and this is a change for the same path. Example: after
            // "[*create*]fC:\d\a.db", the event "[*change*]fC:\d\a.db" gives "fC:\d\a.db" on both
            // sides of the second test and is dropped. Only the last queued event is compared, so
            // repeats with other events between them are kept.
            if ((EvtListLast != evt_s) && (EvtListLast.Replace("[*create*]", "") != evt_s.Replace("[*change*]", "")))
            {
                EvtList.Add(evt_s);
                EvtListLast = evt_s;
            }
        }
    }
    #endregion 文件监控设置
}
