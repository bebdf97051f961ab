/*
 * Restores file backup sets by sending them from this machine's target folder back to the host at
 * masterip over one TCP connection, with settings read from a per-task ini file. DoWork picks what
 * to send. It sends either the paths listed in SourceData, or the newest full set at or before the
 * configured start time plus its incremental sets, found by reading index files. It then sends an
 * end marker and marks the task stopped. DirSearch walks a folder tree, asks the peer to create
 * each folder and sends each file with retries, reconnecting through its ref parameters when the
 * link drops. InterrupProcess is polled before each transfer and blocks while the task state is
 * suspend.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Net.Mail;
using System.Windows.Forms;
using System.Windows;
using System.Diagnostics;
using System.Management;


using System.Collections;

using System.Data.OleDb;
using System.Threading;



/// <summary>
/// One instance serves one task named yqname. Every setting is fixed in the constructor. The TCP
/// client and stream exist only as locals of DoWork and are passed by ref into DirSearch, which can
/// replace them.
/// </summary>
public class FileBackUpRestoreRemoteClass
{
    /// <summary>
    /// 软件主备机引擎名称
    /// </summary>
    private string yqname;

    /// <summary>
    /// 文件源服务器IP
    /// </summary>
    private string masterip;

    private string masterhostname;

    /// <summary>
    /// 备用服务器IP
    /// </summary>
    private string remoteip;

    private string remotehostname;

    /// <summary>
    /// 备用服务器Port
    /// </summary>
    private string port;

    /// <summary>
    /// 目标路径
    /// </summary>
    private string remoteDbSavePath;

    /// <summary>
    /// 时间间隔模式
    /// </summary>
    private string IntervalPattern;

    /// <summary>
    /// 备份策略模式
    /// </summary>
    private string BackUpPattern;

    private System.Collections.ArrayList dbStructList = new System.Collections.ArrayList();

    /// <summary>
    /// Helpers for connecting and sending files, framing requests, logging, and reading or setting
    /// the task state.
    /// </summary>
    private Tran_Client TranClient = new Tran_Client();
    private   WindowsServiceClass winServiceClass = new WindowsServiceClass();
    private PublicServerClass _PublicServerClass = new PublicServerClass();

    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    private System.Collections.ArrayList FileList = new System.Collections.ArrayList();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();

    /// <summary>
    /// Base path on the receiving side, taken from the first SourceData part. Detail files, full
    /// sets and the end marker are mapped under it, and tmpFilePath is built beside it.
    /// </summary>
    private string HfPath = "";
    /// <summary>
    /// Optional local files or folders from the second SourceData part. When it has entries, DoWork
    /// sends them instead of reading the index files.
    /// </summary>
    private string[] HfDetail = new string[] { };

    /// <summary>
    /// Start time in folder-name form yyyy-MM-dd@HH#mm#ss. For example, 2020-03-05 14:07:09 becomes
    /// 2020-03-05@14#07#09, which is compared with field 3 of the index records.
    /// </summary>
    private string TimePointStr = "";//时间点
    private System.Collections.Hashtable GroupHt = new System.Collections.Hashtable();

    /// <summary>
    /// Raw SourceData pieces; only the first two are read.
    /// </summary>
    private string[] dblist = new string[] { };
    /// <summary>
    /// Task folder beside HfPath. For example, HfPath D:\data\db and task task1 give D:\data\task1.
    /// Both index files and the incremental sets are sent there.
    /// </summary>
    private string tmpFilePath="";

    /// <summary>
    /// Reads every setting from PublicServerClass.TaskconfigFilePath plus the trimmed yqname plus
    /// ".ini".
    /// </summary>
    public FileBackUpRestoreRemoteClass(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        string user = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string pwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData holds HfPath and an optional detail list separated by the [*1sp1*] marker,
        // with empty pieces dropped.
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        // An empty SourceData leaves dblist with no entries, so this index throws and the object
        // is not built.
        HfPath = dblist[0].Trim();
        if (dblist.Length > 1)
            HfDetail = dblist[1].Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);

        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");



    }

    /// <summary>
    /// Runs one restore pass. Afterwards it marks the task stopped, whether the connection failed,
    /// the pass finished or an exception was caught and logged.
    /// </summary>
    public void DoWork()
    {
        try
        {

            string errmsg = "";

            // The interval pattern supplies the StartTime and IntervalDetail read below.
            IntervalPatternEntity _IntervalPatternEntity = new IntervalPatternEntity(IntervalPattern, ref errmsg);

            string str = "";
            LogProcess.LogProcessWork(yqname.Trim(), "服务器:" + remoteip + "正在连接:" + masterip.Trim() + "...");
            // If this connection fails, nothing is sent and control falls through to the stop
            // steps after the catch.
            TcpClient _TcpClient = TranClient.ConnectNet(masterip.Trim(), port.Trim());


            //连接失败时没有网络流，先判断连接再取流
            NetworkStream Nstream = _TcpClient.Client.Connected ? _TcpClient.GetStream() : null;

            if (_TcpClient.Client.Connected)
            {
                LogProcess.LogProcessWork(yqname, "服务器:" + remoteip + "备份集服务器:" + masterip.Trim() + "成功!");
                // IntervalDetail must split on < into at least two parts. Otherwise S1[1] throws,
                // the catch logs it and no end marker is sent.
                string[] S1 = (_IntervalPatternEntity.IntervalDetail).Split(new string[] { "<" }, StringSplitOptions.RemoveEmptyEntries);

                // Drops the last character of S1[1] and keeps the final path segment. For example,
                // D:\sets\HOSTA plus one trailing character gives HOSTA. This name prefixes the
                // index file, the set folders and the end marker.
                string hostnameStr = System.IO.Path.GetFileName(S1[1].Trim().Substring(0, S1[1].Trim().Length - 1));
                string remoteindex = remoteDbSavePath + "\\" + hostnameStr + "-index";
                string goNextTimePount = "";
                // StartTime carries the host name and a dash before the date, as in
                // HOSTA-2020-03-05 14:07:09. That prefix is removed before parsing.
                DateTime dt = Convert.ToDateTime(_IntervalPatternEntity.StartTime.Replace(hostnameStr + "-", ""));
                TimePointStr = dt.ToString("yyyy-MM-dd@HH#mm#ss");


                tmpFilePath = System.IO.Path.Combine(Path.GetDirectoryName(HfPath), yqname);
                buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + tmpFilePath));
                buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到

                // Explicit detail list: each folder is sent as a tree and each other entry as a
                // single file.
                if (HfDetail.Length > 0)
                {
                    for (int j = 0; j < HfDetail.Length; j++)
                    {
                        string DFP = HfDetail[j].Trim();


                        if (Directory.Exists(DFP))
                        {
                            // Target paths replace remoteDbSavePath\TimePointStr with HfPath, so
                            // only entries under that time-point folder change location.
                            DirSearch(DFP, ref _TcpClient, ref Nstream, remoteDbSavePath + "\\" + TimePointStr, HfPath);
                        }
                        else
                        {
                            try
                            {
                                // Each file send is preceded by a receive request. A failure to
                                // send that request is ignored, and SendFile is still tried.
                                buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));


                            }
                            catch { }

                            // For example, with R as remoteDbSavePath, DFP =
                            // R\2020-03-05@14#07#09\a.dat lands at HfPath\a.dat. A DFP outside
                            // that folder keeps its own path on the peer.
                            str = TranClient.SendFile(_TcpClient, Nstream, DFP, DFP.Replace(remoteDbSavePath + "\\" + TimePointStr, HfPath));
                            // Replace turns a "true" result into the success word in the log; any
                            // other result is logged as returned.
                            LogProcess.LogProcessWork(yqname, " 回传数据库全备份索引" + DFP.Replace(remoteDbSavePath + "\\" + TimePointStr, HfPath) + "(" + str.Replace("true", "成功") + ")!");

                        }
                    }
                }
                else
                {
                    // Index mode: the full-set index is sent into tmpFilePath first, then read
                    // locally to pick a set.
                    if (File.Exists(remoteindex))
                    {
                        try
                        {
                            buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));


                        }
                        catch { }

                        str = TranClient.SendFile(_TcpClient, Nstream, remoteindex, tmpFilePath + "\\" + hostnameStr + "-index");

                        LogProcess.LogProcessWork(yqname, " 回传数据库全备集索引" + remoteindex + "(" + str.Replace("true", "成功") + ")!");

                        //不考虑向前兼容.From 06.03.20.
                        System.IO.StreamReader sr = System.IO.File.OpenText(remoteindex);
                        string s = null;

                        // Records are taken as sorted by time. Each record earlier than dt
                        // replaces the choice, and the first later one stops the scan. For
                        // example, sets at 01-01, 02-01 and 03-01 with a point of 02-15 pick
                        // 02-01.
                        while ((s = sr.ReadLine()) != null)
                        {
                            // Each record needs at least four [1*sp*1] fields. A shorter line
                            // throws, which ends the pass in DoWork's catch.
                            string[] S = s.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);

                            // An exact match on the point in time takes that full set, which the
                            // code below sends with its increment index.
                            if (S[3].Trim() == TimePointStr)
                            {
                                goNextTimePount = hostnameStr + "-" + TimePointStr;
                                break;
                            }
                            else if (dt > Convert.ToDateTime((S[3].Trim().Replace("@", " ").Replace("#", ":"))))
                            {
                                goNextTimePount = hostnameStr + "-" + S[3].Trim();

                            }
                            else
                                break;

                        }

                        sr.Close();



                    }
                    // If no record was earlier than the point, goNextTimePount is "" and no set is
                    // sent (remoteDbSavePath itself would send every set).
                    if (goNextTimePount != "" && Directory.Exists(remoteDbSavePath + "\\" + goNextTimePount))
                    {
                        // The chosen full set's folder is the mapping root and HfPath the target,
                        // so its contents are written under that base.
                        DirSearch(remoteDbSavePath + "\\" + goNextTimePount, ref _TcpClient, ref Nstream, remoteDbSavePath + "\\" + goNextTimePount, HfPath);
                    }

                    // The increment index shares the chosen set's name, for example
                    // incr-HOSTA-2020-02-01@00#00#00-index.
                    if (File.Exists(remoteDbSavePath + "\\incr-" + goNextTimePount + "-index"))
                    {
                        try
                        {
                            buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));


                        }
                        catch { }

                        // The increment index goes into tmpFilePath, beside the full-set index.
                        str = TranClient.SendFile(_TcpClient, Nstream, remoteDbSavePath + "\\incr-" + goNextTimePount + "-index", tmpFilePath + "\\incr-" + goNextTimePount + "-index");

                        LogProcess.LogProcessWork(yqname, " 回传数据库增量集索引" + remoteDbSavePath + "\\incr-" + goNextTimePount + "-index" + "(" + str.Replace("true", "成功") + ")!");


                        //不考虑向前兼容.From 06.03.20.
                        System.Collections.ArrayList alst = new System.Collections.ArrayList();
                        System.IO.StreamReader sr = System.IO.File.OpenText(remoteDbSavePath + "\\incr-" + goNextTimePount + "-index");
                        string s = null;

                        while ((s = sr.ReadLine()) != null)
                        {
                            string[] S = s.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            // The first [2*sp*2] part of field 2 is the local folder of one
                            // incremental set. Field 3 is its time point, compared as in the
                            // full-set scan.
                            string[] SS = S[2].Split(new string[] { "[2*sp*2]" }, StringSplitOptions.RemoveEmptyEntries);
                            string incrStr = SS[0].Trim();

                            if (S[3].Trim() == TimePointStr)
                            {
                                // IndexOf keeps each set folder once even when several records
                                // name it. The list keeps index order, so sets are sent in the
                                // order the index lists them.
                                if (alst.IndexOf(incrStr) < 0)
                                    alst.Add(incrStr);

                                break;
                            }
                            else if (dt > Convert.ToDateTime((S[3].Trim().Replace("@", " ").Replace("#", ":"))))
                            {
                                if (alst.IndexOf(incrStr) < 0)
                                    alst.Add(incrStr);
                            }
                            else
                                break;

                        }

                        sr.Close();

                        // Each incremental set goes into its own folder under tmpFilePath, named
                        // after the set's folder, and that folder is created before its tree is
                        // sent. Sets are not merged into HfPath.
                        for (int j = 0; j < alst.Count; j++)
                        {
                            buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + System.IO.Path.Combine(tmpFilePath, System.IO.Path.GetFileName(alst[j].ToString()))));
                            buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到

                            // The set's own path is the mapping root, so its files keep their
                            // relative paths under the new folder.
                            DirSearch(alst[j].ToString(), ref _TcpClient, ref Nstream, alst[j].ToString(), System.IO.Path.Combine(tmpFilePath, System.IO.Path.GetFileName(alst[j].ToString())));


                        }


                    }

                }




                // The end marker is written locally, sent, then deleted. It is created on every
                // successful connection, even when no set was sent, but not after an error while
                // a set was sent (DirSearch passes it on to the catch below).
                File.WriteAllText(remoteDbSavePath + "\\" + hostnameStr + "-end-restore", "end");
                try
                {
                    buff_process.Send_tcpc_Client(_TcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));


                }
                catch { }

                // The marker lands directly under HfPath as the host name followed by
                // -end-restore.
                str = TranClient.SendFile(_TcpClient, Nstream, remoteDbSavePath + "\\" + hostnameStr + "-end-restore", HfPath + "\\" + hostnameStr + "-end-restore");

                LogProcess.LogProcessWork(yqname, " 回传数据库增量备份集结束标志 " + hostnameStr + "-end-restore" + "(" + str.Replace("true", "成功") + ")!");

                File.Delete(remoteDbSavePath + "\\" + hostnameStr + "-end-restore");
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 文件恢复发生错误:" + e.Message + " " + e.StackTrace);

        }
        // Reached after success, a failed connection or a logged exception. The state is set to f
        // and a stop request is sent for the task.
        _PublicServerClass.YqState(yqname, "f");
        _PublicServerClass.RequestYqStateServer(yqname, "stop");
        Thread.Sleep(1000);
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");


    }

    //循环传送文件方法2
    private void DirSearch(string p, ref TcpClient TcClient, ref NetworkStream Nstream, string localTimpointPath, string RemoteBkPath)
    {
        // Sends one folder tree. Files at this level go first. Then each subfolder gets a create
        // request and a recursive call, so a folder exists on the peer before its files arrive.
        // Each target path is the local full name with localTimpointPath replaced by RemoteBkPath.
        // Any exception is rethrown, which ends the whole walk and passes to DoWork's catch.
        try
        {
            string str = "";
            //与 FullName 同一写法（完整路径、本机分隔符），下面的替换才能成立
            localTimpointPath = Path.GetFullPath(localTimpointPath);

            DirectoryInfo d = new DirectoryInfo(p);

            FileInfo[] Files = d.GetFiles();
            DirectoryInfo[] Dirs = d.GetDirectories();

            foreach (FileInfo f in Files)
            {
                // Once allbreak_Sig is 1, every remaining file and folder is skipped without
                // sending.
                if (cnn.allbreak_Sig != 1)
                {

                    // A false result skips this file: the state is stop, or allbreak_Sig was set
                    // while waiting. The next file checks again.
                    if (InterrupProcess())
                    {
                        LogProcess.LogProcessWork(yqname, " 正在传输文件" + f.FullName.Trim());

                        // This probes that the file can be opened for reading. If it cannot, for
                        // example because it is locked, that file is skipped and the rest of the
                        // folder is sent.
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
                                    // fs is still null when the constructor threw, so this Close
                                    // throws as well and the inner catch absorbs it.
                                    fs.Close();
                                }
                                catch { }
                                continue;
                            }
                        }


                        // Each file gets up to 10 send attempts and stops at the first "true"
                        // result. After each attempt a lost connection triggers a reconnect, and
                        // every attempt sends the receive request again for the new connection.
                        for (int i=0;i<10;i++)
                        {
                            if (cnn.allbreak_Sig != 1)
                            {
                                if (InterrupProcess())
                                {
                                    try
                                    {
                                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                                    }
                                    catch{}

                                    // For example, with localTimpointPath
                                    // D:\bak\2020-03-05@14#07#09 and RemoteBkPath E:\data,
                                    // D:\bak\2020-03-05@14#07#09\a\b.dat is sent as
                                    // E:\data\a\b.dat.
                                    str = TranClient.SendFile(TcClient, Nstream, f.FullName.Trim(), f.FullName.Replace(localTimpointPath, RemoteBkPath.Trim()));

                                    LogProcess.LogProcessWork(yqname, " 传输文件:" + f.FullName.Trim() + "(" + str.Replace("true", "成功") + ")...");

                                    // The link is checked after each attempt, whatever its result.
                                    // A failed reconnect leaves a disconnected client, and the
                                    // remaining attempts run on it.
                                    if (!TcClient.Client.Connected)
                                    {
                                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                                        // The reconnect goes to masterip, as the first connection
                                        // in DoWork. The new client and stream go back through
                                        // the ref parameters, so DoWork sends the rest on them.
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

                                    // Any result other than "true" retries. After ten attempts the
                                    // file is left behind and the walk goes on.
                                    if (str == "true")
                                        break;
                                }
                            }
                        }

                    }
                }
            }

            foreach (DirectoryInfo myDir in Dirs)
            {
                if (cnn.allbreak_Sig != 1)
                {
                    if (InterrupProcess())
                    {
                        // Folder creation also gets up to 10 attempts. str becomes "true" here
                        // only when the request and its acknowledgement both complete; an
                        // exception leaves str holding its earlier value.
                        for (int i = 0; i < 10; i++)
                        {
                            if (cnn.allbreak_Sig != 1)
                            {
                                if (InterrupProcess())
                                {
                                    try
                                    {
                                        LogProcess.LogProcessWork(yqname, " 传输目录:" + myDir.FullName + "...");
                                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + myDir.FullName.Replace(localTimpointPath, RemoteBkPath.Trim())));


                                        // As in DoWork, the acknowledgement is awaited before the
                                        // next request. This also makes sure the folder exists
                                        // before the recursive call sends files into it.
                                        buff_process.get_NS_str(Nstream, 1);
                                        str = "true";


                                    }
                                    catch { }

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



                                    if (str == "true")
                                        break;
                                }
                            }

                        }


                        // Recursion passes the client and stream by ref, so a reconnect in it
                        // reaches this level and DoWork.
                        DirSearch(myDir.FullName, ref TcClient, ref Nstream, localTimpointPath, RemoteBkPath);
                    }
                }

            }
        }
        catch (Exception)
        { throw; }

    }

    /// <summary>
    /// Blocks until the task may proceed. The state start, or any state it does not recognise,
    /// returns true, and stop returns false. Suspend keeps polling GetYqState with no pause.
    /// allbreak_Sig set to 1 ends the wait with false, and an exception from the state lookup is
    /// logged and also gives false.
    /// </summary>
    private bool InterrupProcess()
    {
        bool IsContinue = false;
        string YqState;

        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {   break;}

                YqState = _PublicServerClass.GetYqState(yqname.Trim());

                if (YqState == "stop")
                {
                    IsContinue = false;
                    break;
                }
                else if (YqState == "start")
                {
                    IsContinue = true;
                    break;
                }
                else if (YqState == "suspend")
                {
                    IsContinue = false;

                }
                 else
                {
                    IsContinue = true;
                    break;
                }
            }

        }
        catch (Exception se)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + se.Message + ")...");
        }
        return IsContinue;

    }




}



    /// <summary>
    /// Built from a server, credentials and a database name. The constructor queries that server
    /// twice through SQLServerDBClass, once for the data file path and once for the logical name.
    /// </summary>
    internal struct DbStruct
    {
        public string dbname;
        public string dbpathFile;
        public string dbuser;
        public string dbpwd;
        public string logicName;
        public DbStruct(string _dbserver, string _dbuser, string _dbpwd, string _dbname)
        {
            dbname = _dbname;
            SQLServerDBClass _SQLServerDBClass = new SQLServerDBClass();

            dbpathFile = _SQLServerDBClass.GetSQLServerDBDataFilePath(_dbserver, _dbuser, _dbpwd, _dbname);
            logicName = _SQLServerDBClass.GetSQLServerLogicName(_dbserver, _dbuser, _dbpwd, _dbname);
            dbuser = _dbuser;
            dbpwd = _dbpwd;
        }

    }

    /// <summary>
    /// Same fields as DbStruct, but filled straight from the caller's values with no server query.
    /// </summary>
    internal struct DbStructPara
    {
        public string dbname;
        public string dbpathFile;
        public string dbuser;
        public string dbpwd;
        public string logicName;
        public DbStructPara(string _dbpathFile, string _logicName, string _dbuser, string _dbpwd, string _dbname)
        {
            dbname = _dbname;

            dbpathFile = _dbpathFile;
            logicName = _logicName;
            dbuser = _dbuser;
            dbpwd = _dbpwd;
        }
    }

/// <summary>
/// Holds a check flag, false at first, and writeDate, which is set to the time the instance is
/// created.
/// </summary>
internal class ReadDBtoWriteDbStruct
{
	public bool check=false;
	public DateTime writeDate = DateTime.Now;
}
