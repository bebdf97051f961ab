/*
 * Two classes carry out the two ends of a point-in-time SQL Server restore for one task, whose
 * settings are read from "<task>.ini" under PublicServerClass.TaskconfigFilePath.
 * SQLServerBackUpRemoteRestoreClass.DoWork reads each database's full-backup index from its local
 * save folder and picks the latest full backup at or before the restore time. It then sends that
 * index, the chosen .fbk, the incremental index and the qualifying .ibk files over TCP to the
 * master host. Each database ends with a "-end-restore" marker file.
 * SQLServerBkRestoreClass.BackUpWork waits for that marker, re-reads the same index files, builds
 * one T-SQL batch of RESTORE DATABASE and RESTORE LOG steps and runs it against master. Both
 * methods finish by setting the task state to "f" and requesting "stop".
 */
using System;
using System.Threading;
using System.Data;
using System.IO;
using System.Collections;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows.Forms; 
using PublicCoreDriver;

/// <summary>
/// Restore side: waits for transferred backup sets in each configured folder, restores every
/// database to the configured time point, then deletes the transferred backup and index files.
/// </summary>
public class SQLServerBkRestoreClass
{
    private string yqname;
    private string masterip;
    private string remoteip;
    private string port;
    private string remoteDbSavePath;
    private string dbuser;
    private string dbpwd;
    /// <summary>
    /// Filled from the SourceData value; entries are separated by "[*1sp1*]", and each entry is
    /// "dbname[*2sp2*]folder", where the folder is where backup files arrive and the restored
    /// .mdf/.ldf are placed.
    /// </summary>
    private string[] dblist = new string[] { };
    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();
    private cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    private PublicDriverClass _publicDriverClass;
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    SQLServerDBClass sqldbclass = new SQLServerDBClass();
    /// <summary>
    /// Per-task log folder path with a trailing backslash; the constructor creates the folder first
    /// if it is missing.
    /// </summary>
    string qltmpFilePath = "";
    private string IntervalPattern;
    private string BackUpPattern;
    private string connectserver;
    private string Instance;
    /// <summary>
    /// Reads every setting once from the task ini; later edits to the ini are not seen by an
    /// existing instance.
    /// </summary>
    public SQLServerBkRestoreClass(string _yqname)
    {
        yqname = _yqname;
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        connectserver = masterip;
        // With an instance name the server becomes "ip\instance" for the connection string; an
        // empty or blank Instance leaves the plain IP.
        if (Instance.Trim() != "") connectserver = connectserver + @"\" + Instance;
    }

    /// <summary>
    /// Wraps an identifier in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]"
    /// and is read as one database name.
    /// </summary>
    private static string QuoteName(string name)
    {
        return "[" + name.Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Doubles single quotes only and adds no surrounding quotes, so every caller puts the result
    /// between its own quote marks: "O'Brien" becomes "O''Brien" inside '...'.
    /// </summary>
    private static string QuoteLiteral(string value)
    {
        return value.Replace("'", "''");
    }

    /// <summary>
    /// Databases are handled one after another; each one is restored only after its "-end-restore"
    /// marker appears, so the sender must send that marker last.
    /// </summary>
    public void BackUpWork()
    {
        string msg = "";
        IntervalPatternEntity Ipe = new IntervalPatternEntity(IntervalPattern, ref msg);
        string tran_flag = "";
        if (dblist.Length == 0)
        {
            LogProcess.LogProcessWork(yqname, " 没有可恢复的数据库...");
            return;
        }
        // The restore point comes from the interval pattern's detail text; every index and
        // incremental entry below is compared against this single value.
        DateTime restoredatetime = Convert.ToDateTime(Ipe.IntervalDetail);
        for (int m = 0; m < dblist.Length; m++)
        {
            //取得数据库信息
            string[] onedb = dblist[m].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
            string dbname = onedb[0].Trim();
            string Resource_sqbkfile = onedb[1].Trim();

            LogProcess.LogProcessWork(yqname, " 正在准备恢复数据库" + dbname + "...");
            LogProcess.LogProcessWork(yqname, " 正在等待数据库" + dbname + "恢复数据...");
            bool pflag = true;
            // Polls once a second until the marker file exists, the global break signal is set, or
            // the task state says stop.
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                pflag = InterrupProcess();
                if (!pflag) break;
                if (File.Exists(Resource_sqbkfile + "\\" + dbname + "-end-restore")) break;
                Thread.Sleep(1000);

            }
            // These checks leave the whole database loop rather than the current database, so the
            // remaining databases are skipped but the file cleanup below still runs.
            if (cnn.allbreak_Sig == 1) break;
            pflag = InterrupProcess();
            if (!pflag) break;

            // Index lines are split on "[1*sp*1]"; field 3 is the timestamp with "#" standing for
            // ":" and "@" for a space, and field 2 holds the data and log logical names joined by
            // "*".
            string dbindexfile = Resource_sqbkfile + "\\" + dbname + "-index";
            string fullbkfilename = "";
            string fullbkMdffilename = "";
            string fullbkLdffilename = "";
            string incrbkfilename = "";
            string norecovery = "";
            ArrayList IbkFileList=new ArrayList();
            // The master connection string is assigned before lc is created and points at the
            // master database of connectserver, with pooling switched off.
            local.master_conn = "server=" + this.connectserver.Trim() + ";database=master;uid=" + this.dbuser + ";pwd=" + this.dbpwd + ";Max Pool Size=512;User Instance=False;pooling=false";
            local lc = new local();
            //读取最后的备份索引
            if (!File.Exists(dbindexfile.Trim()))
            {
                LogProcess.LogProcessWork(yqname, " 没有检测到数据库全备集索引,无法恢复数据库" + dbname + "!");
                continue;
            }
            LogProcess.LogProcessWork(yqname, " 正在处理" + dbname + " 全备集...");
            StreamReader sr = File.OpenText(dbindexfile.Trim());
            string strLine = null;
            // The scan expects lines in ascending time order: it keeps the last entry earlier than
            // the restore point, stops at an exact match, and stops at the first later entry. With
            // entries T1 < T2 < R < T3 it ends on T2.
            while ((strLine = sr.ReadLine()) != null)
            {
                string[] splinfoarry = strLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                if (Convert.ToDateTime(splinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")) == restoredatetime)
                {
                    string[] mdfldfname=splinfoarry[2].Trim().Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
                    fullbkMdffilename = mdfldfname[0];
                    fullbkLdffilename = mdfldfname[1];
                    // Backup file names are the database name plus the raw timestamp text, so they
                    // must match the names the sender used for the same index line.
                    fullbkfilename = dbname + splinfoarry[3].Trim() + ".fbk";
                    // The incremental index for this full backup sits beside it and is named
                    // "dbname-<timestamp>-incr".
                    incrbkfilename = Resource_sqbkfile + "\\" + dbname + "-" + splinfoarry[3].Trim() + "-incr";
                    break;

                }
                else if (restoredatetime > Convert.ToDateTime(splinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")))
                {
                    string[] mdfldfname = splinfoarry[2].Trim().Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
                    fullbkMdffilename = mdfldfname[0];
                    fullbkLdffilename = mdfldfname[1];
                    fullbkfilename = dbname + splinfoarry[3].Trim() + ".fbk";
                    incrbkfilename = Resource_sqbkfile + "\\" + dbname + "-" + splinfoarry[3].Trim() + "-incr";
                }
                else break;
            }
            sr.Close();
            // Stays empty when every index entry is later than the restore point, or when the
            // index has no lines.
            if (fullbkfilename.Trim() == "")
            {
                LogProcess.LogProcessWork(yqname, " 没有检测到有效的全备集时间点,无法恢复数据库" + dbname + "!");
                continue;
            }
            LogProcess.LogProcessWork(yqname, " 正在处理" + dbname + " 全备集完成!");
            // The full restore is left in recovery mode only when no incremental index exists;
            // otherwise it stays non-recovered so log backups can follow. The batch first kills
            // sessions on the database, then restores with MOVE of both logical files to
            // "<folder>\<logicalname>.mdf/.ldf" and REPLACE.
            if (!File.Exists(incrbkfilename.Trim())) norecovery = "recovery";
            else norecovery = "norecovery";
            //恢复之前的准备，先将正在使用的用户中断
            string modesql = " use master exec     killspid     '" + QuoteLiteral(dbname) + "'   RESTORE DATABASE " + QuoteName(dbname) +
                             " FROM DISK = '" + QuoteLiteral(Resource_sqbkfile + "\\" + fullbkfilename) + "' with  MOVE   '" + QuoteLiteral(fullbkMdffilename) + "'   to   '" + QuoteLiteral(Resource_sqbkfile + "\\" + fullbkMdffilename + ".mdf") + "'," +
                             "MOVE   '" + QuoteLiteral(fullbkLdffilename) + "' to '" + QuoteLiteral(Resource_sqbkfile + "\\" + fullbkLdffilename + ".ldf") + "'," + norecovery + ",replace";
            //执行全备份恢复
            if (File.Exists(incrbkfilename.Trim()))
            {
                // Collects, in file order, every incremental backup whose time is at or before the
                // restore point, stopping at the first later one.
                LogProcess.LogProcessWork(yqname, " 正在处理" + dbname + " 增量集...");
                StreamReader incrsr = File.OpenText(incrbkfilename.Trim());
                string incrstrLine = null;
                while ((incrstrLine = incrsr.ReadLine()) != null)
                {
                    string[] incrsplinfoarry = incrstrLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (Convert.ToDateTime(incrsplinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")) <= restoredatetime)
                    {
                        IbkFileList.Add(Resource_sqbkfile + "\\" + dbname + incrsplinfoarry[3].Trim() + ".ibk");
                    }
                    else break;
                }
                incrsr.Close();
                if (IbkFileList.Count > 0)
                {
                    // Every log backup except the last is applied with NORECOVERY, each one
                    // preceded by killing any sessions that reconnected.
                    for (int x = 0; x < IbkFileList.Count - 1; x++)
                    {
                        modesql = modesql + " use master exec     killspid     '" + QuoteLiteral(dbname) + "' RESTORE log " + QuoteName(dbname) + " FROM DISK = '" + QuoteLiteral(IbkFileList[x].ToString()) + "' with norecovery ";


                    }
                    // The last log backup is replayed only up to the restore time through STOPAT;
                    // the text comes from DateTime.ToString, so SQL Server has to parse it in the
                    // current culture format.
                    if (IbkFileList.Count > 0) modesql = modesql + " use master exec     killspid     '" + QuoteLiteral(dbname) + "' RESTORE log " + QuoteName(dbname) + " FROM DISK = '" + QuoteLiteral(IbkFileList[IbkFileList.Count - 1].ToString()) + "' with stopat='" + restoredatetime.ToString() + "',norecovery ";
                    // A final RESTORE LOG WITH RECOVERY brings the database online once all log
                    // steps are done.
                    modesql = modesql + " use master exec     killspid     '" + QuoteLiteral(dbname) + "' restore   log   " + QuoteName(dbname) + "   with  recovery";
                }
            }
            try
            {
                try
                {
                    // Creates the killspid helper that cursors over sysprocesses for the database
                    // and kills each spid. Errors are swallowed because creation fails once the
                    // procedure already exists.
                    lc.ExecuteMasterNonQuery("CREATE PROC killspid(@dbname sysname) AS BEGIN DECLARE @sql nvarchar(500), @temp varchar(1000) DECLARE @spid int SET @sql = 'declare     getspid     cursor     for           select     spid     from     sysprocesses     where     dbid=db_id(' + quotename(@dbname, '''') + ')' EXEC (@sql) OPEN getspid FETCH next FROM getspid INTO @spid WHILE @@fetch_status = 0 BEGIN SET @temp = 'kill     ' + rtrim(@spid) EXEC (@temp) FETCH next FROM getspid INTO @spid END CLOSE getspid DEALLOCATE getspid END");
                }
                catch { }
                LogProcess.LogProcessWork(yqname, " 正在写入" + dbname + " 数据...");
                // The entire multi-step batch runs as one command; an error is logged and
                // processing moves on to the next database.
                lc.ExecuteMasterNonQuery(modesql);
                LogProcess.LogProcessWork(yqname, " 恢复数据库" + dbname + " 成功!");
            }
            catch (Exception ee)
            {
                LogProcess.LogProcessWork(yqname, " 恢复数据库" + dbname + " 发生错误!" + ee.Message);
            }
        }
        // Cleanup walks every configured database folder, including those that failed or were
        // skipped, so a later run starts without stale backup sets or markers.
        if (dblist.Length > 0)
        {
            for (int x = 0; x < dblist.Length; x++)
            {
                string[] onedb = dblist[x].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                string dbname = onedb[0].Trim();
                string Resource_sqbkfile = onedb[1].Trim();
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
                string[] clearFileList = Directory.GetFiles(Resource_sqbkfile);
                for (int i = 0; i < clearFileList.Length; i++)
                {
                    // Matches by substring of the full path, so .mdf/.ldf data files survive while
                    // .fbk, .ibk, index, incremental index and marker files are deleted; each
                    // failed delete is logged and the rest continue.
                    if (clearFileList[i].Trim().IndexOf(".fbk") > 0 || clearFileList[i].Trim().IndexOf(".ibk") > 0 || clearFileList[i].Trim().IndexOf("-index") > 0 || clearFileList[i].Trim().IndexOf("-incr") > 0 || clearFileList[i].Trim().IndexOf("end-restore") >= 0)
                    {
                        try
                        {
                            FileInfo tempdeletefile = new FileInfo(clearFileList[i]);
                            tempdeletefile.Delete();
                        }
                        catch (Exception E)
                        {
                            LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + E.Message + ").");
                        }
                    }
                }
            }
            LogProcess.LogProcessWork(yqname, " 清理缓存完成.");
        }
        // Marks the task state "f" and requests stop, whether the loop finished or broke out
        // early.
        System.Threading.Thread.Sleep(500);
        _PublicServerClass.YqState(yqname, "f");
        _PublicServerClass.RequestYqStateServer(yqname, "stop");
        System.Threading.Thread.Sleep(1000);
        LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");


    }
    /// <summary>
    /// Returns true for "start" or any state other than "stop"/"suspend", false for "stop". It
    /// keeps asking while the state is "suspend", and returns false when the global break is set or
    /// reading the state throws.
    /// </summary>
    private bool InterrupProcess()
    {
        bool flag = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string YqState = _PublicServerClass.GetYqState(yqname.Trim());
                if (YqState == "stop")
                {
                    flag = false;
                    break;
                }
                if (YqState == "start")
                {
                    flag = true;
                    break;
                }
                if (YqState == "suspend")
                {
                    flag = false;

                }
                else
                {
                    flag = true;
                    break;
                }

            }


        }
        catch (Exception ee)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ee.Message + ")...");
        }
        return flag;
    }

}

/// <summary>
/// Sending side: picks the backup files needed for the restore point from its save folder and
/// pushes them to the master host, followed by a completion marker for each database.
/// </summary>
public class SQLServerBackUpRemoteRestoreClass
{
    private string yqname;
    private string masterip;
    private string masterhostname;
    private string remoteip;
    private string remotehostname;
    private string port;
    private string remoteDbSavePath;
    private string[] dblist = new string[] { };
    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    WindowsServiceClass winServiceClass = new WindowsServiceClass();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    System.Collections.ArrayList FileList = new ArrayList();
    private Public_Function buff_process = new Public_Function();
    private cnn PublicCnn = new cnn();
    Hashtable GroupHt = new Hashtable();
    private string IntervalPattern;
    private string BackUpPattern;
    /// <summary>
    /// Reads the same ini keys as the restore side, so both ends agree on the database list,
    /// folders and restore time; User and Pwd are read into locals only.
    /// </summary>
    public SQLServerBackUpRemoteRestoreClass(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        string dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // Same "[*1sp1*]" / "[*2sp2*]" entry format as the restore side; the folder part is the
        // destination path on the master host.
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }

    /// <summary>
    /// All databases share one TCP connection; any exception ends the whole transfer, and the task
    /// is then still marked stopped.
    /// </summary>
    public void DoWork()
    {
        try 
        {
            string msg = "";
            IntervalPatternEntity Ipe = new IntervalPatternEntity(IntervalPattern, ref msg);
            string tran_flag = "";
            LogProcess.LogProcessWork(yqname.Trim(), "服务器:" + remoteip + "正在连接:" + masterip.Trim() + "...");
            TcpClient socket = TranClient.ConnectNet(masterip.Trim(), port.Trim());
            // The stream is only obtained when the socket reports connected; when it is not, the
            // block below is skipped and nothing is sent.
            NetworkStream streamToMaster = socket.Client.Connected ? socket.GetStream() : null;
            if (socket.Client.Connected)
            {
                LogProcess.LogProcessWork(yqname, "服务器:" + remoteip + "备份集服务器:" + masterip.Trim() + "成功!");
                // Must resolve to the same value as on the restore side, or the two ends would
                // choose different backup sets.
                DateTime restoredatetime = Convert.ToDateTime(Ipe.IntervalDetail);
                for (int m = 0; m < dblist.Length; m++)
                {
                    //取得数据库信息
                    string[] onedb = dblist[m].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                    string dbname = onedb[0].Trim();
                    string Resource_sqbkfile = onedb[1].Trim();
                    string dbindexfile = dbname + "-index";
                    string backupfilename = "";
                    string backuptranfilename = "";
                    ArrayList FileList = new ArrayList();
                    // A missing index still jumps to the marker step, so the restore side stops
                    // waiting and logs that it found no index.
                    if (!File.Exists(remoteDbSavePath + "\\" + dbindexfile.Trim()))
                    {
                        LogProcess.LogProcessWork(yqname, " 没有检测到数据库全备集索引,无法回传数据库" + dbname + "全备索引!");
                        goto sendend;
                    }

                    //将数据库全备集索引传到备机目录下
                    try
                    {
                        // Each SendFile is preceded by a "[RequestReceiveFile]" header; a failure
                        // sending the header is ignored and the file transfer is still tried.
                        buff_process.Send_tcpc_Client(socket, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch
                    { }
                    // The first path is the local source in the save folder; the second is the
                    // destination under the database's folder on the master host.
                    tran_flag = TranClient.SendFile(socket, streamToMaster, remoteDbSavePath + "\\" + dbindexfile, Resource_sqbkfile + "\\" + dbindexfile);
                    LogProcess.LogProcessWork(yqname, " 回传数据库全备份索引" + dbindexfile + "(" + tran_flag.Replace("true", "成功") + ")!");
                    //找到时间点对应的全备文件和增量备份集
                    StreamReader sr = File.OpenText(remoteDbSavePath + "\\" + dbindexfile.Trim());
                    string strLine = null;
                    // Same ascending-order selection as the restore side: the last entry before
                    // the restore point, or an exact match, decides the .fbk and incremental index
                    // names.
                    while ((strLine = sr.ReadLine()) != null)
                    {

                        string[] splinfoarry = strLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                        if (Convert.ToDateTime(splinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")) == restoredatetime)
                        {
                            backupfilename = dbname + splinfoarry[3].Trim() + ".fbk";
                            backuptranfilename = dbname + "-" + splinfoarry[3].Trim() + "-incr";
                            break;
                        }
                        else if (restoredatetime > Convert.ToDateTime(splinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")))
                        {
                            backupfilename = dbname + splinfoarry[3].Trim() + ".fbk";
                            backuptranfilename = dbname + "-" + splinfoarry[3].Trim() + "-incr";

                        }
                        else break;
                    }
                    sr.Close();
                    // No qualifying full backup means no files are sent, but the marker is still
                    // sent.
                    if (backupfilename.Trim() == "")
                    {
                        LogProcess.LogProcessWork(yqname, " 没有检测到有效的全备集时间点,无法回传数据库" + dbname + "全备!");
                        goto sendend;
                    }

                    //将数据库备份集传到备机目录下
                    try
                    {
                        buff_process.Send_tcpc_Client(socket, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch
                    { }
                    tran_flag = TranClient.SendFile(socket, streamToMaster, remoteDbSavePath + "\\" + backupfilename, Resource_sqbkfile + "\\" + backupfilename);
                    LogProcess.LogProcessWork(yqname, " 回传数据库全备份库" + backupfilename + "(" + tran_flag.Replace("true", "成功") + ")!");
                    // The incremental index is sent only when at least one .ibk qualifies; the
                    // restore side decides on NORECOVERY just by checking whether that index file
                    // exists.
                    if (File.Exists(remoteDbSavePath + "\\" + backuptranfilename))
                    {
                        sr = File.OpenText(remoteDbSavePath + "\\" + backuptranfilename);
                        strLine = null;
                        while ((strLine = sr.ReadLine()) != null)
                        {
                            string[] splinfoarry = strLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            // Entries after the restore point are not sent, matching the restore
                            // side, which stops reading at the same entry.
                            if (Convert.ToDateTime(splinfoarry[3].Trim().Replace("#", ":").Replace("@", " ")) <= restoredatetime)
                            {
                                FileList.Add(dbname + splinfoarry[3].Trim() + ".ibk");
                            }
                            else break;
                        }
                        sr.Close();
                        if (FileList.Count > 0)
                        {

                            try
                            {
                                buff_process.Send_tcpc_Client(socket, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                            }
                            catch
                            { }
                            tran_flag = TranClient.SendFile(socket, streamToMaster, remoteDbSavePath + "\\" + backuptranfilename, Resource_sqbkfile + "\\" + backuptranfilename);
                            LogProcess.LogProcessWork(yqname, " 回传数据库增量索引" + backuptranfilename + "(" + tran_flag.Replace("true", "成功") + ")!");
                            // Log backups are sent in index order, the same order in which they
                            // are restored.
                            for (int i = 0; i < FileList.Count; i++)
                            {
                                try
                                {
                                    buff_process.Send_tcpc_Client(socket, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                                }
                                catch
                                { }
                                tran_flag = TranClient.SendFile(socket, streamToMaster, remoteDbSavePath + "\\" + FileList[i].ToString(), Resource_sqbkfile + "\\" + FileList[i].ToString());
                                LogProcess.LogProcessWork(yqname, " 回传数据库增量备份集" + FileList[i].ToString() + "(" + tran_flag.Replace("true", "成功") + ")!");
                            }
                        }
                    }

                    // Reached after the normal sends or from either goto; the marker is written
                    // locally, sent, then deleted, so only the copy on the master host remains.
                    sendend:
                    File.WriteAllText(remoteDbSavePath + "\\" + dbname + "-end-restore", "end");
                    try
                    {
                        buff_process.Send_tcpc_Client(socket, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                    }
                    catch
                    { }
                    // Sending the marker last matters: its arrival is what ends the restore side's
                    // wait for this database.
                    tran_flag = TranClient.SendFile(socket, streamToMaster, remoteDbSavePath + "\\" + dbname + "-end-restore", Resource_sqbkfile + "\\" + dbname + "-end-restore");
                    File.Delete(remoteDbSavePath + "\\" + dbname + "-end-restore");

                }
            }
        }
        catch (Exception ee)
        {
            // The stack trace is logged along with the message, because one exception here stops
            // every remaining database.
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 数据库恢复发生错误:" + ee.Message + " " + ee.StackTrace);
        }
        _PublicServerClass.YqState(yqname, "f");
        _PublicServerClass.RequestYqStateServer(yqname, "stop");
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
    }
    /// <summary>
    /// Same state check as the restore side: false on "stop", true on "start" or any other
    /// non-suspend state, keeps asking while "suspend".
    /// </summary>
    private bool InterrupProcess()
    {
        bool flag = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string YqState = _PublicServerClass.GetYqState(yqname.Trim());
                if (YqState == "stop")
                {
                    flag = false;
                    break;
                }
                if (YqState == "start")
                {
                    flag = true;
                    break;
                }
                if (YqState == "suspend")
                {
                    flag = false;

                }
                else
                {
                    flag = true;
                    break;
                }

            }


        }
        catch (Exception ee)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + ee.Message + ")...");
        }
        return flag;
    }
}
