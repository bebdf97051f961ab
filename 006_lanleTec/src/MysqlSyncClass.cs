/*
 * Mirrors a local folder tree to a backup machine over TCP for the task named by yqname, first as
 * a full copy and then as a stream of incremental changes. SyncWork connects, clears the task's
 * cache folder, starts FileSystemWatcher instances, runs DirSearch for the full copy, and then
 * polls in a loop that sends queued change events and cached .ql files, reconnecting when the
 * socket drops. The watcher handlers run on watcher threads and feed the shared EvtList through
 * checkEvt, while _SendIncrFilesData drains it from the sync thread, so each change to EvtList
 * goes through lock (EvtList). The sync loops stop when cnn.allbreak_Sig is 1, and most also stop
 * when InterrupProcess reports a stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using LogProcessCenterClass;
using PublicCoreDriver;

public class MysqlSyncClass
{
    string yqname;
    string masterip;
    string remoteip;
    string port;
    string remoteDbSavePath;
    string qltmpFilePath;
    string[] dbpath;
    /// <summary>
    /// Opens connections and sends files; each reconnect in this class replaces the TcpClient it
    /// returns, not this object.
    /// </summary>
    Tran_Client TranClient = new Tran_Client();
    public MysqlSyncClass(string _yqname)
    {
        yqname = _yqname;
        // Every setting comes from the task's own ini file: TaskconfigFilePath, then the trimmed
        // task name, then .ini. MasterIP is used here only in log text.
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData is split on the [*1sp1*] delimiter with empty pieces dropped.
        dbpath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        // Only the second piece, trimmed, is kept as the single watched and copied root, so the
        // setting needs at least two non-empty pieces.
        dbpath = new string[] { dbpath[1].Trim() };
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        // The per-task log folder also serves as the cache for locked files and .ql files, so it
        // must exist before SyncWork clears and reads it.
        if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname);
        }

        // The path ends with a backslash so file names can be appended directly, as DirSearch does
        // when it caches a locked file.
        qltmpFilePath = System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname + "\\";
    }

    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = null;
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    public void SyncWork()
    {
        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        // Nstream stays null when the first connect fails; in that case the else branch only logs
        // before the client is closed.
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;

        if (TcClient.Client.Connected)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");

            // Files left from an earlier run are removed so _SendQlIncrFilesData does not send
            // them again; a file that cannot be deleted is logged and skipped.
            string[] files = Directory.GetFiles(qltmpFilePath);

            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    FileInfo file = new FileInfo(files[i]);
                    file.Delete();
                }
                catch (Exception ex)
                {
                    LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + ex.Message + ").");
                }
            }
            LogProcess.LogProcessWork(yqname, " 清理缓存完成.");

            // Watchers start before the full copy, so changes made while DirSearch runs are queued
            // in EvtList and sent afterwards by the polling loop.
            if (dbpath.Length > 0)
            {
                File_Watcher(true, dbpath);
                LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
            }


            for (int i = 0; i < dbpath.Length; i++)
            {
                if (dbpath[i].Trim() == "") continue;
                if (cnn.allbreak_Sig == 1) break; if (!this.InterrupProcess()) break;

                // Registers the root and the cache folder in PublicDriverClass's shared counter
                // and lists; the removals after the polling loop undo exactly these steps.
                PublicDriverClass.PathCount++;
                PublicDriverClass.MonitorPath.Add(dbpath[i]);
                PublicDriverClass.SavePath.Add(qltmpFilePath);
                PublicDriverClass.Update();

                // TcClient and Nstream are passed by ref, so a reconnect made inside DirSearch is
                // kept for the incremental loop.
                DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream);
            }


            // Polls every 100 ms until a global stop or a stop state. Queued watcher events go
            // first, then the socket is checked and reopened if needed, then cached .ql files are
            // sent. Errors are logged and the loop continues.
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break; if (!this.InterrupProcess()) break;
                try
                {
                    _SendIncrFilesData(TcClient, Nstream, remoteDbSavePath);

                    // A failed reconnect is tried again on the next pass, because Connected is
                    // still false then.
                    if (!TcClient.Client.Connected)
                    {
                        cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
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

                    _SendQlIncrFilesData(qltmpFilePath, TcClient, Nstream, remoteDbSavePath);
                }
                catch (Exception err)
                {
                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + err.Message + "..");
                }
                Thread.Sleep(100);
            }

            // Watchers are disposed first, so no further events are queued once the loop has
            // ended.
            File_Watcher(false, dbpath);

            // The task has stopped here, so the paths are unregistered without a state check.
            for (int i = 0; i < dbpath.Length; i++)
            {
                if (dbpath[i].Trim() == "") continue;
                PublicDriverClass.PathCount--;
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
        // Closes whichever client is current, including one that replaced the first through a
        // reconnect.
        TcClient.Close();
    }

    /// <summary>
    /// Blocks while the task state is suspend, asking once a second. Returns true for start or any
    /// unrecognised state. Returns false for stop, when cnn.allbreak_Sig becomes 1, and when
    /// GetYqState throws, since every true case breaks at once.
    /// </summary>
    bool InterrupProcess()
    {
        bool retur = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string yqstate = _PublicServerClass.GetYqState(yqname.Trim());

                if (yqstate == "stop") { retur = false; break; }
                if (yqstate == "start") { retur = true; break; }
                // suspend sets false but does not break, so the loop sleeps and asks again;
                // callers therefore pause here for the whole suspension.
                if (yqstate == "suspend") { retur = false; }
                else { retur = true; break; }

                Thread.Sleep(1000);
            }
        }
        catch (Exception err)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + err.Message + ")...");
        }
        return retur;
    }

    /// <summary>
    /// Sends each *.ql file in LocalPath to SavePath on the backup, lowest number first, and
    /// deletes it once the send returns "true". Names must be integers: a non-numeric name makes
    /// Convert.ToInt32 throw, the outer catch logs it, and nothing is sent in that pass.
    /// </summary>
    void _SendQlIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        string retur = "";
        try
        {
            DirectoryInfo DR = new DirectoryInfo(LocalPath);
            FileInfo[] files = DR.GetFiles("*.ql");

            ArrayList int_i_l = new ArrayList();
            foreach (FileInfo file in files)
            {
                int_i_l.Add(Convert.ToInt32(file.Name.Replace(".ql", "").Trim()));
            }
            // A numeric sort orders by value. Files 2.ql, 10.ql and 9.ql are sent as 2, 9, 10,
            // where a name sort would put 10 first.
            int_i_l.Sort();

            for (int i = 0; i < int_i_l.Count; i++)
            {
                string lpath = LocalPath.Trim() + "\\" + int_i_l[i].ToString() + ".ql";
                string file_name = int_i_l[i].ToString() + ".ql";

                if (cnn.allbreak_Sig == 1) break;
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                retur = TranClient.SendFile(TcClient, Nstream, lpath, SavePath + "\\" + file_name);
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到新数据正在同步中(" + retur.Replace("true", "成功") + ")...");
                // Stopping at the first failure keeps the remaining files, in their order, for the
                // next call from SyncWork's loop.
                if (retur != "true")
                {
                    break;
                }
                else
                {
                    // A file that cannot be deleted stays in the folder and is sent again on the
                    // next call.
                    try { File.Delete(lpath); }
                    catch { }
                }
            }
        }
        catch (Exception err) { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + err.Message + ")..."); }
    }

    /// <summary>
    /// Full first copy of folder p. It sends all files, then announces each subdirectory and
    /// recurses into it. Any exception ends this level and is logged.
    /// </summary>
    void DirSearch(string p, ref TcpClient TcClient, ref NetworkStream Nstream)
    {
        try
        {
            string retur = "";
            DirectoryInfo fdir = new DirectoryInfo(p);
            FileInfo[] files = fdir.GetFiles();
            DirectoryInfo[] dirs = fdir.GetDirectories();//遍历整理文件系统下的所有文件

            foreach (FileInfo file in files)//要发送的文件
            {
                if (cnn.allbreak_Sig == 1) break;
                if (!this.InterrupProcess()) break;
                LogProcess.LogProcessWork(yqname, " 正在传输文件" + file.FullName.Trim());
                // Opens and closes the file once before transfer; a failure here is swallowed, and
                // the retry loop below makes its own attempt.
                if (File.Exists(file.FullName.Trim()))
                {
                    FileStream Fi = null;
                    try
                    {
                        Fi = new FileStream(file.FullName.Trim(), FileMode.Open, FileAccess.Read);
                        Fi.Close();
                    }
                    catch
                    {
                        try
                        {
                            Fi.Close();
                        }
                        catch { }
                    }
                }
                // Each file gets up to 10 attempts, each announced by its own receive request,
                // with a reconnect between attempts when the socket has dropped.
                for (int i = 0; i < 10; i++)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    if (!this.InterrupProcess()) break;
                    string lpath = file.FullName.Trim();


                    if (File.Exists(lpath.Trim()))
                    {
                        try
                        {
                            // A receive request is sent before each attempt; if sending the
                            // request throws, the attempt still goes ahead.
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                        }
                        catch { }
                        #region
                        // When the file can be opened for reading, it is sent straight from the
                        // source. If opening or sending throws, the file is copied into the cache
                        // folder, first with File.Copy and, if that throws, with
                        // TelveNor.QYMLIDLL_USE.copyf. The copy is then sent under the original's
                        // remote path and deleted afterwards.
                        long f_l = 0;
                        FileStream Fi = null;
                        try
                        {
                            Fi = new FileStream(lpath.Trim(), FileMode.Open, FileAccess.Read);
                            f_l = Fi.Length;
                            Fi.Close();
                            // replace_str_lt receives the local path, dbpath and the remote root,
                            // and returns the target path on the backup side.
                            retur = TranClient.SendFile(TcClient, Nstream, lpath, cnn.replace_str_lt(file.FullName, dbpath, remoteDbSavePath.Trim()));
                            LogProcess.LogProcessWork(yqname, " 传输文件:" + file.FullName.Trim() + "(" + retur.Replace("true", "成功") + ")...");
                        }
                        catch (Exception)
                        {
                            try
                            {
                                Fi.Close();
                            }
                            catch { }

                            try { LogProcess.LogProcessWork(yqname, " 准备普通缓冲数据库文件" + lpath + "!"); File.Copy(lpath, qltmpFilePath + file.Name.Trim(), true); LogProcess.LogProcessWork(yqname, " 普通缓冲数据库文件" + lpath + "完成!"); }
                            catch { LogProcess.LogProcessWork(yqname, " 准备独占缓冲数据库文件" + lpath + "!"); TelveNor.QYMLIDLL_USE.copyf(lpath, qltmpFilePath + file.Name.Trim(), "COPY_KEY_PLACEHOLDER"); LogProcess.LogProcessWork(yqname, " 独占缓冲数据库文件" + lpath + "完成!"); }
                            lpath = qltmpFilePath + file.Name.Trim();
                            retur = TranClient.SendFile(TcClient, Nstream, lpath, cnn.replace_str_lt(file.FullName, dbpath, remoteDbSavePath.Trim()));
                            LogProcess.LogProcessWork(yqname, " 传输文件:" + file.FullName.Trim() + "(" + retur.Replace("true", "成功") + ")...");
                            try { File.Delete(lpath); }
                            catch { }
                        }
                        #endregion
                    }
                    // After each attempt that left the socket closed, a reconnect is tried; if it
                    // fails, the next attempt fails as well, until the 10 attempts run out.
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
                    // Only the exact string "true" counts as success; any other result from
                    // SendFile leads to another attempt.
                    if (retur == "true") break;
                }
            }


            // Subdirectories are handled after all files of this level. Each one is announced to
            // the backup and then walked recursively, so the create request for a folder is sent
            // before its files.
            foreach (DirectoryInfo dir in dirs)//要发送的文件夹
            {
                if (cnn.allbreak_Sig == 1) break;
                if (!this.InterrupProcess()) break;
                for (int i = 0; i < 10; i++)
                {
                    if (cnn.allbreak_Sig == 1) break; if (!this.InterrupProcess()) break;
                    try
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + dir.FullName + "...");
                        // The payload is t, the [*create*]d marker and the remote path. The reply
                        // is read but its content is not checked, so any read that does not throw
                        // counts as success.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + cnn.replace_str_lt(dir.FullName, dbpath, remoteDbSavePath.Trim())));
                        buff_process.get_NS_str(Nstream, 1);
                        retur = "true";
                    }
                    catch { }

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

                    if (retur == "true") break;
                }
                // Recursion happens even when all 10 announcements failed, and the possibly
                // reconnected client is passed on by ref.
                DirSearch(dir.FullName, ref TcClient, ref Nstream);
            }

        }
        catch (Exception er) { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + er.Message + ")..."); }
    }

    /// <summary>
    /// Drains EvtList from the front, one event at a time, and removes an event only after it was
    /// handled, so an event whose send fails stays at the head for the next call. Each entry is an
    /// 11-character marker such as [*create*]f, followed by the path.
    /// </summary>
    void _SendIncrFilesData(TcpClient TcClient, NetworkStream Nstream, string SavePath)//发送变动数据库文件
    {
        string retur = "";
        try
        {
            while (EvtList.Count > 0)
            {
                if (cnn.allbreak_Sig == 1) break;
                if (!this.InterrupProcess()) break;
                // When this is the last entry, EvtListLast is cleared so that checkEvt will queue
                // an identical event that arrives while this one is being sent.
                lock (EvtList) if (EvtList.Count == 1) EvtListLast = "";
                // For [*change*]fD:\d\a.db, evtype is [*change*]f and evpath is D:\d\a.db.
                string evtype = EvtList[0].ToString().Substring(0, 11);
                string evpath = EvtList[0].ToString().Substring(11);

                // Create and change events whose target has vanished are dropped, since there is
                // nothing left to send or create.
                if (evtype == "[*create*]f" || evtype == "[*create*]d" || evtype == "[*change*]f")
                {
                    if (evtype.Substring(evtype.Length - 1) == "f")
                    {
                        if (!File.Exists(evpath)) { lock (EvtList) EvtList.RemoveAt(0); continue; }
                    }
                    else
                    {
                        if (!Directory.Exists(evpath)) { lock (EvtList) EvtList.RemoveAt(0); continue; }
                    }
                }



                if (evtype == "[*create*]f" || evtype == "[*change*]f")
                {
                    if (File.Exists(evpath))
                    {
                        #region
                        // A file that cannot be opened for reading, such as one held exclusively
                        // by another process, moves to EvtList_Tmp. It is queued again at the end
                        // of this call, so it is retried in the next pass rather than blocking the
                        // queue.
                        FileStream Fi = null;
                        try
                        {
                            Fi = new FileStream(evpath, FileMode.Open, FileAccess.Read);
                            Fi.Close();
                        }
                        catch
                        {
                            try
                            {
                                Fi.Close();
                            }
                            catch { }
                            EvtList_Tmp.Add(EvtList[0].ToString());
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                        // The target is the path that replace_str_lt builds from the event path,
                        // dbpath and SavePath.
                        retur = TranClient.SendFile(TcClient, Nstream, evpath.Trim(), cnn.replace_str_lt(evpath, dbpath, SavePath.Trim()));
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到增量文件:" + evpath.Trim() + "正在同步中(" + retur.Replace("true", "成功") + ")...");
                        #endregion
                    }
                    else retur = "true";
                }
                else
                {
                    if (evtype == "[*create*]d")
                    {
                        LogProcess.LogProcessWork(yqname, " 传输目录:" + cnn.replace_str_lt(evpath, dbpath, SavePath.Trim()) + "...");
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + evtype + cnn.replace_str_lt(evpath, dbpath, SavePath.Trim())));
                        // An empty reply ends the whole drain and leaves the event queued for the
                        // next call.
                        if (buff_process.get_NS_str(Nstream, 1) == "") break;
                        retur = "true";
                    }
                    else
                    {
                        if (evtype == "[*delete*]d" || evtype == "[*delete*]f")
                        {
                            LogProcess.LogProcessWork(yqname, " 删除:" + cnn.replace_str_lt(evpath, dbpath, SavePath.Trim()) + "...");
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + evtype + cnn.replace_str_lt(evpath, dbpath, SavePath.Trim())));
                            if (buff_process.get_NS_str(Nstream, 1) == "") break;
                            retur = "true";
                        }
                        else
                        {
                            if (evtype == "[*rename*]f")
                            {
                                // The path part has the form [*Old*]old[*New*]new, and 7 is the
                                // length of each marker. For [*Old*]D:\d\a.db[*New*]D:\d\b.db this
                                // yields D:\d\a.db and D:\d\b.db.
                                string evpath_old = evpath.Substring(evpath.IndexOf("[*Old*]") + 7, evpath.IndexOf("[*New*]") - evpath.IndexOf("[*Old*]") - 7).Trim();
                                string evpath_new = evpath.Substring(evpath.IndexOf("[*New*]") + 7).Trim();

                                LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(evpath_old, dbpath, SavePath.Trim()) + "...");
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + evtype + "[*Old*]" + cnn.replace_str_lt(evpath_old, dbpath, SavePath.Trim()) + "[*New*]") +
                                    cnn.replace_str_lt(evpath_new, dbpath, SavePath.Trim()));
                                if (buff_process.get_NS_str(Nstream, 1) == "") break;
                                retur = "true";
                            }
                            else
                            {
                                if (evtype == "[*rename*]d")
                                {
                                    // Same parsing as the file rename; only the marker sent to the
                                    // backup differs.
                                    string evpath_old = evpath.Substring(evpath.IndexOf("[*Old*]") + 7, evpath.IndexOf("[*New*]") - evpath.IndexOf("[*Old*]") - 7).Trim();
                                    string evpath_new = evpath.Substring(evpath.IndexOf("[*New*]") + 7).Trim();

                                    LogProcess.LogProcessWork(yqname, " 改名:" + cnn.replace_str_lt(evpath_old, dbpath, SavePath.Trim()) + "...");
                                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + evtype + "[*Old*]" + cnn.replace_str_lt(evpath_old, dbpath, SavePath.Trim()) + "[*New*]") +
                                        cnn.replace_str_lt(evpath_new, dbpath, SavePath.Trim()));
                                    if (buff_process.get_NS_str(Nstream, 1) == "") break;
                                    retur = "true";
                                }
                            }
                        }
                    }
                }

                // Any result other than "true" stops the drain with the event still at the head.
                if (retur != "true") break;
                else lock (EvtList) EvtList.RemoveAt(0);
            }
        }
        catch (Exception er) { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + er.Message + ")..."); }

        // An empty queue resets EvtListLast, so the next event is not suppressed as a duplicate.
        lock (EvtList) if (EvtList.Count == 0) EvtListLast = "";

        // Deferred events go back to the end of EvtList, with EvtListLast set to each in turn, so
        // a watcher event for the last one that arrives now is not queued twice.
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

    /// <summary>
    /// One watcher per non-blank root, kept so that File_Watcher(false, ...) can stop and dispose
    /// them.
    /// </summary>
    List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
    /// <summary>
    /// With true, it creates and starts a recursive watcher for each non-blank path. With false, it
    /// ignores the list and stops and disposes every watcher created earlier.
    /// </summary>
    void File_Watcher(bool true_false, string[] _files_list)
    {
        if (!true_false)
        {
            foreach (FileSystemWatcher w in watchers) { w.EnableRaisingEvents = false; w.Dispose(); }
            watchers.Clear();
            return;
        }
        for (int i = 0; i < _files_list.Length; i++)
        {
            if (_files_list[i].Trim() == "") continue;
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = _files_list[i].ToString().Trim();  //获取或设置要监视的目录。 
            watcher.IncludeSubdirectories = true;             //获取或设置一个值，该值指示是否监视指定目录中的子目录。    
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;       //获取或设置更改的类型。 
            watcher.Filter = "*.*";                           //监视的文件    
            // A larger buffer lowers the chance that a burst of changes overflows the watcher and
            // loses events.
            watcher.InternalBufferSize = 1000000;             //内存缓冲区----------------------------------------------------------------------重要!   
            // All four handlers feed checkEvt, which runs on watcher threads and so must lock
            // EvtList.
            watcher.Created += new FileSystemEventHandler(fileWatcher1_Created);
            watcher.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted);
            watcher.Changed += new FileSystemEventHandler(fileWatcher1_Changed);
            watcher.Renamed += new RenamedEventHandler(fileWatcher1_Renamed);
            watcher.EnableRaisingEvents = true_false;                       //开启监视    
            watchers.Add(watcher);
        }
    }

    /// <summary>
    /// EvtList is the first-in, first-out queue of encoded change events, each a marker followed by
    /// a path.
    /// </summary>
    ArrayList EvtList = new ArrayList();
    /// <summary>
    /// Holds events deferred during one drain; they are moved back to EvtList when that drain ends.
    /// </summary>
    ArrayList EvtList_Tmp = new ArrayList();
    /// <summary>
    /// The last string queued, used only to suppress consecutive duplicates; an empty value
    /// suppresses nothing.
    /// </summary>
    string EvtListLast = "";
    void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        // The kind is chosen by checking the disk when the event is handled: a path that is a
        // directory at that moment gets the d marker, anything else the f marker.
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*create*]d" + e.FullPath.Trim());
        }
        else checkEvt("[*create*]f" + e.FullPath.Trim());
    }

    void fileWatcher1_Deleted(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*delete*]d" + e.FullPath.Trim());
        }
        else checkEvt("[*delete*]f" + e.FullPath.Trim());
    }

    /// <summary>
    /// Changes reported on directories are ignored; only file changes are queued for resending.
    /// </summary>
    void fileWatcher1_Changed(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
        }
        else checkEvt("[*change*]f" + e.FullPath.Trim());
    }

    /// <summary>
    /// Both paths are packed into one string with [*Old*] and [*New*] markers, which
    /// _SendIncrFilesData splits again.
    /// </summary>
    void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()))
        {
            checkEvt("[*rename*]d[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
        else checkEvt("[*rename*]f[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
    }

    /// <summary>
    /// Drops an event equal to the last one queued, or a change that directly follows a create of
    /// the same file. After [*create*]fD:\d\a.db, the event [*change*]fD:\d\a.db becomes fD:\d\a.db
    /// once both markers are removed, so it is skipped. Only consecutive repeats are filtered; the
    /// same event after another one is queued.
    /// </summary>
    void checkEvt(string evt_s)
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
