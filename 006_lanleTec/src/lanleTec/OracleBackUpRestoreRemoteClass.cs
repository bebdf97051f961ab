/*
 * Sends a database's backup sets from a local save folder to the host at the configured master
 * address, up to a target point in time, so that host can restore to it. The constructor reads
 * every setting from the task's ini file, and DoWork then runs the whole session. DoWork sends the
 * full-backup index and the newest full backup set not later than the target. It then sends the
 * incremental index and each incremental set up to the target, and finishes with an end-restore
 * marker file. DirSearch walks each backup folder recursively and sends its files and subfolders.
 * InterrupProcess is polled before each step so the task's state can pause or stop the walk.
 */
using System;
using PublicCoreDriver;
using System.IO;
using wrtof;
using LogProcessCenterClass;
using System.Threading;

namespace lanleTec
{
    /// <summary>
    /// Built once per task name; call DoWork once afterwards, and it always ends by setting the
    /// task state to stop, whether or not the transfer succeeded.
    /// </summary>
    public class OracleBackUpRestoreRemoteClass
    {
        #region 实例化
        PublicServerClass _PublicServerClass = new PublicServerClass();

        LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

        System.Collections.ArrayList FileList = new System.Collections.ArrayList();

        Public_Function buff_process = new Public_Function();

        cnn PublicCnn = new cnn();

        string TimePointStr = "";

        System.Collections.Hashtable GroupHt = new System.Collections.Hashtable();

        string[] dblist = new string[0];

        System.Collections.ArrayList dbStructList = new System.Collections.ArrayList();
        #endregion

        /// <summary>
        /// Filled from the ini file by the constructor; masterip and port are the endpoint that
        /// DoWork and every reconnect in DirSearch connect to.
        /// </summary>
        private string yqname, masterip, masterhostname, remoteip, remotehostname, port, remoteDbSavePath, IntervalPattern, BackUpPattern;
        private Tran_Client TranClient = new Tran_Client();
        private WindowsServiceClass winServiceClass = new WindowsServiceClass();

        /// <summary>
        /// Every value comes from the file PublicServerClass.TaskconfigFilePath + trimmed _yqname +
        /// ".ini", from its Master, Remote and Task sections.
        /// </summary>
        public OracleBackUpRestoreRemoteClass(string _yqname)
        {
            yqname = _yqname;
            masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
            masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
            remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
            port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
            string oraUserStr = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            string oraPwdStr = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

            //备份数据库结构
            dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);

            // SourceData must hold at least two entries separated by "[*1sp1*]", or this line
            // throws and the object is never built. For "db1[*1sp1*]x[*2sp2*]y" the fourth
            // argument is "db1" and the last is "x", the text before the first "[*2sp2*]".
            OracleDbStruct CdbstructClass = new OracleDbStruct(masterip, oraUserStr, oraPwdStr, dblist[0].Trim(), dblist[1].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());

            // The list only ever holds this one struct, and DoWork reads index 0.
            dbStructList.Add(CdbstructClass);
            IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

            BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        }

        /// <summary>
        /// Runs the session in a fixed order: full index, chosen full set, incremental index,
        /// incremental sets, end marker. Any exception stops the session, and the stop-state steps
        /// at the end still run.
        /// </summary>
        public void DoWork()
        {
            try
            {
                string ReturnMessage = "";

                // ReturnMessage is not checked here; an IntervalDetail that is not a valid date
                // makes Convert.ToDateTime below throw, and the catch logs it.
                IntervalPatternEntity _IntervalPatternEntity = new IntervalPatternEntity(IntervalPattern, ref ReturnMessage);

                string SendReturnStr = "";

                OracleDbStruct _CdbstructClass = (OracleDbStruct)dbStructList[0];

                LogProcess.LogProcessWork(yqname.Trim(), "服务器:" + remoteip + "正在连接:" + masterip.Trim() + "...");

                #region 向备节点服务器发出连接请求
                System.Net.Sockets.TcpClient TcClient = TranClient.ConnectNet(masterip.Trim(), port.Trim());
                #endregion
                // When the connection fails, Nstream stays null and the whole transfer block is
                // skipped, so only the stop-state steps run.
                System.Net.Sockets.NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
                if (TcClient.Client.Connected)
                {
                    LogProcess.LogProcessWork(yqname, "服务器:" + remoteip + "备份集服务器:" + masterip.Trim() + "成功!");

                    //传回备份索引表
                    string fromfile1 = _CdbstructClass.dbname.Trim();
                    string BackupIndexPath = _CdbstructClass.dbpathFile;
                    // Swaps the file name in dbpathFile for the task name to form the base folder
                    // on the other host, e.g. "D:\ora\a.dbf" with task "T1" gives "D:\ora\T1".
                    string remoteHotBackSavePath = _CdbstructClass.dbpathFile.Replace(Path.GetFileName(_CdbstructClass.dbpathFile), yqname);
                    DateTime TimeDetail = Convert.ToDateTime(_IntervalPatternEntity.IntervalDetail);
                    // E.g. save path "E:\save" and database "db1" give "E:\save\db1-index"; when
                    // this file is absent no full set is sent.
                    string tofile = remoteDbSavePath + "\\" + fromfile1 + "-index";
                    string returnfile = "";
                    string returnFilepath = "";

                    //回传数据完全备份集
                    if (File.Exists(tofile))
                    {
                        #region 通知备机反馈器准备接收文件
                        try
                        {
                            // Failure to send the notice is ignored, and the file send below is
                            // attempted anyway.
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                        }
                        catch
                        {

                        }
                        #endregion

                        SendReturnStr = TranClient.SendFile(TcClient, Nstream, tofile, remoteHotBackSavePath + "\\" + _CdbstructClass.dbname.Trim() + "-index");

                        LogProcess.LogProcessWork(yqname, " 回传数据库全备份索引" + tofile + "(" + SendReturnStr.Replace("true", "成功") + ")!");

                        string filepath;
                        string s;
                        StreamReader objreader = File.OpenText(tofile.Trim());
                        // Each index line is split on "[1*sp*1]"; its fourth field is a time
                        // point, with "#" standing for ":" and "@" for a space. An exact match to
                        // the target is taken at once. Otherwise the last entry earlier than the
                        // target is kept, and reading stops at the first later entry, which
                        // assumes the lines are in ascending time order.
                        while ((s = objreader.ReadLine()) != null)
                        {
                            filepath = s;

                            // A line with fewer than four fields throws here and ends the session.
                            string[] timepoint = filepath.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            //检查是否有相同的还原时间点
                            if (Convert.ToDateTime(timepoint[3].Trim().Replace("#", ":").Replace("@", " ")) == TimeDetail)
                            {
                                returnFilepath = timepoint[3].Trim();

                                // The incremental index belonging to the chosen full set, e.g.
                                // "E:\save\incr-db1-<timepoint>-index".
                                returnfile = remoteDbSavePath + "\\incr-" + fromfile1 + "-" + timepoint[3].Trim() + "-index";

                                break;
                            }
                            else
                            {
                                //查找是否在存在比设定还原时间点次的还原时间点

                                DateTime floatT = Convert.ToDateTime(timepoint[3].Trim().Replace("#", ":").Replace("@", " "));
                                DateTime intervalT = TimeDetail;

                                //比较时间
                                if (intervalT > floatT)
                                {
                                    returnFilepath = timepoint[3].Trim();

                                    returnfile = remoteDbSavePath + "\\incr-" + fromfile1 + "-" + timepoint[3].Trim() + "-index";
                                }
                                else
                                {
                                    // Stopping here leaves the earlier candidate, if any, as the
                                    // choice; when the first line is already later than the
                                    // target, returnfile stays empty.
                                    break;
                                }
                            }
                        }
                        objreader.Close();

                        #region 查询备份完全集
                        // Asks the other side to create the time-point folder under its base path
                        // before any file from it is sent.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteHotBackSavePath + "\\" + returnFilepath));
                        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                        // Walks the local time-point folder; each file path has that folder prefix
                        // replaced by the matching remote folder.
                        DirSearch(remoteDbSavePath + "\\" + returnFilepath, ref TcClient, ref Nstream, remoteDbSavePath + "\\" + returnFilepath, remoteHotBackSavePath + "\\" + returnFilepath);
                        #endregion
                    }

                    //回传数据增量备份集
                    if (File.Exists(returnfile.Trim()))
                    {
                        #region 通知备机反馈器准备接收文件
                        try
                        {
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                        }
                        catch
                        {

                        }
                        #endregion

                        // The remote name is the local path with the save folder replaced by the
                        // remote base folder.
                        SendReturnStr = TranClient.SendFile(TcClient, Nstream, returnfile, returnfile.Replace( remoteDbSavePath , remoteHotBackSavePath ));

                        LogProcess.LogProcessWork(yqname, " 回传数据库增量索引" + returnfile + "(" + SendReturnStr.Replace("true", "成功") + ")!");

                        LogProcess.LogProcessWork(yqname, " 正在处理" + fromfile1 + " 增量集...");

                        string filepath;
                        string s;
                        StreamReader objreader = File.OpenText(returnfile.Trim());
                        while ((s = objreader.ReadLine()) != null)
                        {
                            filepath = s;
                            // Every incremental set whose time is not later than the target is
                            // sent in file order; the first later entry ends the loop.
                            string[] timepoint = filepath.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            //检查是否有相同的还原时间点
                            if (Convert.ToDateTime(timepoint[3].Trim().Replace("#", ":").Replace("@", " ")) <= TimeDetail)
                            {
                                // Same folder-creation handshake as for the full set, done once
                                // for each incremental time point.
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteHotBackSavePath + "\\" + timepoint[3].Trim()));
                                buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到

                                DirSearch(remoteDbSavePath + "\\" + timepoint[3].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + timepoint[3].Trim(), remoteHotBackSavePath + "\\" + timepoint[3].Trim());
                            }
                            else
                            {
                                break;
                            }
                        }
                        objreader.Close();
                    }

                    // Written locally only so it can be sent; the other side receives it as the
                    // signal that this transfer is finished.
                    File.WriteAllText(remoteDbSavePath + "\\" + fromfile1 + "-end-restore", "end");

                    #region 通知备机反馈器准备接收文件
                    try
                    {
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch
                    {

                    }
                    #endregion

                    SendReturnStr = TranClient.SendFile(TcClient, Nstream, remoteDbSavePath + "\\" + fromfile1 + "-end-restore", remoteHotBackSavePath + "\\" + fromfile1 + "-end-restore");

                    LogProcess.LogProcessWork(yqname, " 回传数据库增量备份集结束标志 end-restore(" + SendReturnStr.Replace("true", "成功") + ")!");

                    // Removes the local copy so it cannot be sent on a later run.
                    File.Delete(remoteDbSavePath + "\\" + fromfile1 + "-end-restore");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from DirSearch are rethrown up to here, so a failure inside any
                // folder ends the whole session.
                LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 数据库恢复发生错误:" + ex.Message + " " + ex.StackTrace);
            }

            
            // Runs on every path, connected or not, marking the task "f" and asking the state
            // server to stop it.
            _PublicServerClass.YqState(yqname, "f");
            _PublicServerClass.RequestYqStateServer(yqname, "stop");

            System.Threading.Thread.Sleep(1000);

            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        }


        //根据主机要求查找数据逐文件遍历。
        private void DirSearch(string p, ref System.Net.Sockets.TcpClient TcClient, ref System.Net.Sockets.NetworkStream Nstream, string localTimpointPath, string RemoteBkPath)
        {
            // Sends the files directly in p, then creates each subfolder remotely and recurses
            // into it. Remote names are built by replacing localTimpointPath in each full path
            // with RemoteBkPath. TcClient and Nstream are passed by ref, so a reconnect made at
            // any depth is seen by the callers and by DoWork.
            try
            {
                string SendReturnStr = "";
                //与 FullName 同一写法(分隔符统一)，下面才能替换成主机上的路径
                localTimpointPath = Path.GetFullPath(localTimpointPath);
                // GetFiles and GetDirectories throw when p does not exist; the exception is
                // rethrown below.
                DirectoryInfo di = new DirectoryInfo(p);
                FileInfo[] Files = di.GetFiles();
                DirectoryInfo[] Dires = di.GetDirectories();

                foreach (FileInfo fi in Files)
                {
                    #region 中断处理
                    if (cnn.allbreak_Sig == 1) break;
                    bool InterrupCMD = InterrupProcess();
                    // A false result (stop, break signal or a failed state check) ends the file
                    // loop, but the subfolder loop below still starts and runs its own check.
                    if (!InterrupCMD) break;
                    #endregion

                    LogProcess.LogProcessWork(yqname, " 正在传输文件" + fi.FullName.Trim());

                    #region 判断文件是否被打开
                    if (File.Exists(fi.FullName.Trim()))
                    {
                        FileStream fs = null;
                        try
                        {
                            // A file that cannot be opened for reading is treated as in use and
                            // skipped without being sent.
                            fs = new System.IO.FileStream(fi.FullName.Trim(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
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
                            continue;//文件已经被打开 继续
                        }
                    }
                    #endregion

                    #region 传输数据
                    // Up to ten attempts per file; a file still failing after the tenth is skipped
                    // silently.
                    for (int i = 0; i < 10; i++)
                    {
                        #region 中断处理
                        if (cnn.allbreak_Sig == 1) break;
                        InterrupCMD = InterrupProcess();
                        if (!InterrupCMD) break;
                        #endregion

                        #region 通知备机反馈器准备接收文件(每次重试都重新请求)
                        try
                        {
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                        }
                        catch
                        {

                        }
                        #endregion

                        // E.g. with localTimpointPath "E:\save\tp" and RemoteBkPath
                        // "D:\ora\T1\tp", "E:\save\tp\a\b.dat" is sent as "D:\ora\T1\tp\a\b.dat".
                        SendReturnStr = TranClient.SendFile(TcClient, Nstream, fi.FullName.Trim(), fi.FullName.Replace(localTimpointPath, RemoteBkPath.Trim()));

                        LogProcess.LogProcessWork(yqname, " 传输文件:" + fi.FullName.Trim() + "(" + SendReturnStr.Replace("true", "成功") + ")...");

                        // Reconnects to the same master endpoint; the next attempt uses the new
                        // connection, or the dead one if the reconnect failed.
                        if (!TcClient.Client.Connected)
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");

                            #region 重新连接主机(本会话连接的是主机)
                            TcClient = TranClient.ConnectNet(masterip.Trim(), port.Trim());
                            #endregion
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

                        // Only the exact string "true" from SendFile counts as success.
                        if (SendReturnStr == "true")
                        {
                            break;
                        }
                    }
                    #endregion
                }
                // Subfolders are handled only after all files at this level, so a parent folder
                // exists remotely before anything inside it is sent.
                foreach (DirectoryInfo d in Dires)
                {
                    #region 中断处理
                    if (cnn.allbreak_Sig == 1) break;
                    bool InterrupCMD = InterrupProcess();
                    if (!InterrupCMD) break;
                    #endregion

                    //创建目录文件夹
                    for (int i = 0; i < 10; i++)
                    {
                        #region 中断处理
                        if (cnn.allbreak_Sig == 1) break;
                        InterrupCMD = InterrupProcess();
                        if (!InterrupCMD) break;
                        #endregion

                        try
                        {
                            LogProcess.LogProcessWork(yqname, " 传输目录:" + d.FullName + "...");
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + d.FullName.Replace(localTimpointPath, RemoteBkPath.Trim()))); //创建文件夹
                            buff_process.get_NS_str(Nstream, 1);
                            // Success means the create request was sent and one reply was read
                            // without an exception; the reply's content is not checked.
                            SendReturnStr = "true";
                        }
                        catch
                        {
                        }
                        if (!TcClient.Client.Connected)
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");

                            TcClient = TranClient.ConnectNet(masterip.Trim(), port.Trim());
                            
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

                        if (SendReturnStr == "true")
                        {
                            break;
                        }
                    }

                    // Recursion happens even when all ten create attempts failed, using the same
                    // path mapping.
                    DirSearch(d.FullName, ref TcClient, ref Nstream, localTimpointPath, RemoteBkPath);
                }
            }
            catch (Exception)
            {
                // Rethrown unchanged so DoWork's handler logs it and stops the session.
                throw;
            }
        }

        /// <summary>
        /// Polls the task state and returns true to continue and false to stop. "start" or any
        /// unknown state gives true; "stop" gives false. "suspend" keeps polling until the state
        /// changes or the global break signal is set, in which case it returns false.
        /// </summary>
        private bool InterrupProcess()
        {
            bool SendEnable = false;

            try
            {
                while (true)
                {
                    if (cnn.allbreak_Sig == 1) break;

                    #region 引擎暂停
                    string YqState = _PublicServerClass.GetYqState(yqname.Trim());

                    if (YqState == "stop")
                    {
                        SendEnable = false;//发送停止
                        break;
                    }

                    if (YqState == "start")
                    {
                        SendEnable = true;//发送开始
                        break;
                    }

                    // Stays in the loop with no delay, so the caller waits here for as long as the
                    // task is suspended.
                    if (YqState == "suspend")
                    {
                        SendEnable = false;

                    }
                    else
                    {
                        SendEnable = true;
                        break;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // A failed state read lands here before SendEnable is set, so the caller gets
                // false and stops its loop.
                LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + ex.Message + ")...");
            }

            return SendEnable;
        }
    }
}
