/*
 * Runs one scheduled SQL Server backup task, named by the constructor argument, against a remote
 * backup host. The constructor reads the task's ini settings and builds one DbStruct per
 * configured database. BackUpWork then connects over TCP, waits for the plan's start time and
 * loops; on each pass PropertyLogic decides from the interval type whether fullbk (.fbk) or incrbk
 * (.ibk log backup) runs now. Both write a backup file into a local cache folder, send it and
 * report it to the backup host. The TcpClient and NetworkStream are passed by ref down this chain,
 * so a reconnect deep inside a backup replaces the connection the outer loop keeps using.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using PublicCoreDriver;

/// <summary>
/// The constructor must run first, since BackUpWork, fullbk and incrbk only walk the dbStructList
/// it fills.
/// </summary>
public class SQLServerBackUpClass
{
    /// <summary>
    /// The task name serves as the ini file name, the log and cache folder name, and the key for
    /// every task-state query and stop request.
    /// </summary>
    private string yqname;

    //配置文件信息
    /// <summary>
    /// 主机IP
    /// </summary>
    private string masterip;
    /// <summary>
    /// 备机IP(目标主机)
    /// </summary>
    private string remoteip;
    /// <summary>
    /// 连接端口
    /// </summary>
    private string port;
    /// <summary>
    /// 备机数据库存放路径
    /// </summary>
    private string remoteDbSavePath;
    /// <summary>
    /// 数据库账户
    /// </summary>
    private string dbuser;
    /// <summary>
    /// 数据库密码
    /// </summary>
    private string dbpwd;
    /// <summary>
    /// 备份计划表达式
    /// </summary>
    private string IntervalPattern;
    /// <summary>
    /// 备份方式 1:两个都做 2只做增量备份
    /// </summary>
    private string BackUpPattern;
    /// <summary>
    /// 连接字符串服务器部分
    /// </summary>
    private string connectserver;
    /// <summary>
    /// 实例名
    /// </summary>
    private string Instance;
    //数据库账户列表
    /// <summary>
    /// 客户数据库账户结构表 
    /// </summary>
    private ArrayList dbStructList = new ArrayList();
    /// <summary>
    /// 通信类
    /// </summary>
    private Tran_Client TranClient = new Tran_Client();
    /// <summary>
    /// 公用方法
    /// </summary>
    private Public_Function buff_process = new Public_Function();
    /// <summary>
    /// 公共结构
    /// </summary>
    private cnn PublicCnn = new cnn();
    /// <summary>
    /// 公共结构
    /// </summary>
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    /// <summary>
    /// 驱动数据走向类
    /// </summary>
    private PublicDriverClass _publicDriverClass = null;
    /// <summary>
    /// 日志管理中心类
    /// </summary>
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    /// <summary>
    /// sqlserver专用类
    /// </summary>
    SQLServerDBClass sqldbclass = new SQLServerDBClass();
    //临时备份文件路径
    private string qltmpFilePath="";

    /// <summary>
    /// 构造方法
    /// </summary>
    /// <param name="_yqname">任务名</param>
    public SQLServerBackUpClass(string _yqname)
    {
        // The per-task log folder doubles as qltmpFilePath, the folder whose leftover .fbk and
        // .ibk files BackUpWork deletes before the schedule starts.
        yqname = _yqname;
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
        // Every setting comes from the file TaskconfigFilePath + trimmed task name + ".ini", read
        // once here, so edits to it take effect only for a new instance.
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        String SqlServerDbStr = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData holds the database names joined by this separator, and RemoveEmptyEntries
        // drops empty pieces, so "a[*1sp1*][*1sp1*]b" yields just "a" and "b".
        String[] stringSeparators = new string[] { "[*1sp1*]" };
        String[] SqlServerDbStrs = SqlServerDbStr.Split(stringSeparators,StringSplitOptions.RemoveEmptyEntries);
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // The server part of every connection string is the master IP alone, or IP\Instance when
        // Instance is not blank, for example "host\SQL2".
        connectserver = masterip;
        if (Instance.Trim() != "")
            connectserver += "\\" + Instance;
        // Names that are blank after trimming are skipped, but duplicates are kept, so a database
        // listed twice is backed up twice on each pass.
        for (int i = 0; i < SqlServerDbStrs.Length; i++)
        {
            if (SqlServerDbStrs[i].Trim() != "")
            {
                   String dbname = SqlServerDbStrs[i].Trim();
                   // If the first character of the name is found in cnn.number, or the name holds a
                   // space or hyphen, the name is wrapped in brackets, because it is later put unquoted
                   // into BACKUP, BACKUP LOG and DBCC statements.
                   if(cnn.number.IndexOf(dbname.Substring(0,1))>=0 || dbname.IndexOfAny(new char[] { ' ', '-' })>=0)
                    dbname = "[" + dbname + "]";
                // Every DbStruct gets the same server, user and password; only the possibly
                // bracketed name differs, and fullbk and incrbk turn it back into a plain name
                // through SQLServerDBClass.PlainName for file names and messages.
                DbStruct _DbStruct = new DbStruct(connectserver, dbuser, dbpwd, dbname);
                dbStructList.Add(_DbStruct);
            }
        }
    }
    /// <summary>
    /// 开启数据备份访问线程
    /// </summary>
    public void BackUpWork()
    {


        string sbError = "";
        // The parsed plan supplies StartTime, IntervalType, IntervalDetail, ContinueTime and
        // FullBackInterval, which drive every branch of the loops below.
        IntervalPatternEntity PropertyLists = new IntervalPatternEntity(IntervalPattern, ref sbError);
        string _return = "";
        LogProcess.LogProcessWork(yqname.Trim(),"主机:"+masterip+"正在连接备机:"+remoteip.Trim()+"...");
        // A failed connection ends the whole task with one log line in the else branch; the stream
        // is only taken when the socket reports it is connected.
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected)
        {
            String rets;
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            //本机缓存路径
            String g_filepath =System.Windows.Forms.Application.StartupPath+"\\hc\\"+yqname;
            if(!System.IO.Directory.Exists(g_filepath))
                System.IO.Directory.CreateDirectory(g_filepath);
            // With no configured databases the scheduling loops are skipped entirely and the task
            // goes straight to the stopped log line.
            if (dbStructList.Count > 0)
            {
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
                //清理缓存
                String[] bkfilepath = Directory.GetFiles(qltmpFilePath);
                for (int i = 0; i < bkfilepath.Length; i++)
                {
                    // IndexOf greater than zero matches the extension anywhere after the first
                    // character, so a name such as "x.fbk.old" is removed too; a file that can't
                    // be deleted is logged and the scan goes on.
                    if (bkfilepath[i].Trim().IndexOf(".fbk") > 0 || bkfilepath[i].Trim().IndexOf(".ibk") > 0)
                    {
                        try
                        {
                            FileInfo _FileInfo = new FileInfo(bkfilepath[i]);
                            _FileInfo.Delete();
                        }
                        catch (Exception err)
                        {
                            LogProcess.LogProcessWork(yqname, " 清理缓存出现错误("+err.Message+").");
                        }
                    }
                }
                LogProcess.LogProcessWork(yqname, " 清理缓存完成.");
                // changeFlag and counterDay live across all passes and go by ref into
                // PropertyLogic: changeFlag 1 marks a run already made in the current period, and
                // counterDay holds when the last run started, beginning as the plan's StartTime
                // text.
                int changeFlag = 0;
                string counterDay = PropertyLists.StartTime;
                // Waits in one-second steps until the current time is past StartTime, leaving
                // early on the global break signal or a stop state, which the next loop then also
                // sees on its first check.
                while (true)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    bool _isS = InterrupProcess();
                    if (!_isS)
                        break;
                    if (DateTime.Now > Convert.ToDateTime(PropertyLists.StartTime))
                        break;
                    System.Threading.Thread.Sleep(1000);
                }

                // Used only by pattern 2 without FullBackInterval, so that the single full backup
                // before the log backups happens on the first pass only.
                bool IsFirstFullBackup = false;
                while (true)
                {
                    _return = "";
                    if (cnn.allbreak_Sig == 1)
                        break;
                    bool _isS = InterrupProcess();
                    if (!_isS)
                        break;
                    // One stamp per pass, with '@' and '#' in place of the space and colons that a
                    // Windows file name can't hold; fullbk names every database file in the pass
                    // with it.
                    String bkDateNow =System.DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                    //备份方式=1 两个备份方式 2只有增量备份 3只有完整备份
                    //1
                    if (BackUpPattern.Trim() == "1")
                    {
                        // Element 0 is "type#detail" with the detail separators turned into "#",
                        // so PropertyLogic can split once; for example type 3 with detail
                        // "1[*3sp3*]5" becomes "3#1#5", meaning Monday and Friday. Element 1 is
                        // StartTime and element 2 ContinueTime, and bktype 0 selects full backups.
                        String[] PropertyString = { PropertyLists.IntervalType + "#" + PropertyLists.IntervalDetail.Replace("[*3sp3*]", "#"), PropertyLists.StartTime, PropertyLists.ContinueTime };
                        PropertyLogic(PropertyString, 0, ref changeFlag, ref counterDay, g_filepath, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    }
                    ///2
                    if (BackUpPattern == "2")
                    {
                        // With FullBackInterval set, each outer pass makes a full backup and then
                        // stays in the inner loop doing log backups by the plan until that many
                        // days have passed, so "7" gives a fresh full backup every seven days. A
                        // non-integer value makes Convert.ToInt32 throw, and nothing in this
                        // method catches it.
                        if (PropertyLists.FullBackInterval.Trim() !="")
                        {
                            fullbk(g_filepath, ref TcClient, ref Nstream, ref _return,bkDateNow);
                            string fullbk_counterDay = System.DateTime.Now.ToString();
                            while (true)
                            {
                                _return = "";
                                if (cnn.allbreak_Sig == 1)
                                    break;
                                _isS = InterrupProcess();
                                if (!_isS)
                                    break;
                                DateTime dt = Convert.ToDateTime(fullbk_counterDay.Trim());
                                DateTime currentday = System.DateTime.Now;
                                TimeSpan ts = currentday.Subtract(dt);
                                double td = ts.TotalDays;
                                if (td >= Convert.ToInt32(PropertyLists.FullBackInterval.Trim()))
                                {
                                    fullbk_counterDay = System.DateTime.Now.ToString();
                                    break;
                                }
                                String[] PropertyString = { PropertyLists.IntervalType + "#" + PropertyLists.IntervalDetail.Replace("[*3sp3*]", "#"), PropertyLists.StartTime, PropertyLists.ContinueTime };
                                PropertyLogic(PropertyString, 1, ref changeFlag, ref counterDay, g_filepath, ref TcClient, ref Nstream, ref _return, bkDateNow);
                            }
                        }
                        else
                        {
                            //第一次做完成数据库的备份
                            if (IsFirstFullBackup == false)
                            {
                                fullbk(g_filepath, ref TcClient, ref Nstream, ref _return, bkDateNow);
                                IsFirstFullBackup = true;
                            }
                            String[] PropertyString = { PropertyLists.IntervalType + "#" + PropertyLists.IntervalDetail.Replace("[*3sp3*]", "#"), PropertyLists.StartTime, PropertyLists.ContinueTime };
                            PropertyLogic(PropertyString, 1, ref changeFlag, ref counterDay, g_filepath, ref TcClient, ref Nstream, ref _return, bkDateNow);
                        }
                        
                    }
                    //当不间隔备份数据库时，做完一次增量备份任务就关闭
                    if (PropertyLists.IntervalType.Trim() == "5")
                    {
                        String _ret = TranClient.Get_Ret_Info(TcClient, PublicCnn.FormatTitleInfo("[RequestYqStateServer]","f"+yqname+"[1*sp*1]stop"), ref sbError);
                        _PublicServerClass.YqState(yqname, "f");
                        _PublicServerClass.RequestYqStateServer(yqname, "stop");
                    }
                }
            }
            // Reached once the loops end on a break or stop, or at once when no database is
            // configured.
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
    }
    /// <summary>
    /// 作业计划逻辑
    /// </summary>
    /// <param name="PropertyL">作业计划属性列表</param>
    /// <param name="bktype">备份类型</param>
    private void PropertyLogic(String[] PropertyL,int bktype,ref int changeFlag,ref string counterDay, String local_path, ref TcpClient TcClient, ref NetworkStream Nstream,ref String _return,String bkDateNow)
    {
        // BackUpWork always builds three elements, so the else branch runs only for a shorter
        // array, and then it backs up unconditionally.
        if (PropertyL.Length > 2)
        {
            // IntervalL[0] is the interval type; IntervalL[1] onward hold its details, such as the
            // day count, weekdays or days of the month.
            String[] IntervalL = PropertyL[0].Trim().Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            DateTime counterD = Convert.ToDateTime(counterDay);
            DateTime currentD = DateTime.Now;
            // cday is the day of the month as "1".."31" and cweek is the DayOfWeek number as text,
            // "0" for Sunday to "6" for Saturday.
            String cday = System.DateTime.Now.Date.Day.ToString();
            String cweek = ((int)DateTime.Now.DayOfWeek).ToString("d");
            // Clears the once-per-period flag when the period has moved on: for weekly plans when
            // today's weekday differs from that of the last run, for monthly plans when the day of
            // the month differs, and for any other type at once. So a weekly run at 09:00 on a
            // Monday keeps the flag set for the rest of that Monday, and the first pass on Tuesday
            // clears it.
            if (changeFlag == 1)
            {
                if (currentD != counterD)
                {
                    if (IntervalL[0].Trim() == "3")
                    {
                        DateTime cweek2 = Convert.ToDateTime(counterDay.Trim());
                        if (cweek != ((int)cweek2.DayOfWeek).ToString("d"))
                        {
                            changeFlag = 0;
                        }
                    }
                    else
                    {
                        if (IntervalL[0].Trim() == "4")
                        {
                            DateTime cweek2 = Convert.ToDateTime(counterDay.Trim());
                            if (cday != (cweek2.Date.Day.ToString()))
                            {
                                changeFlag = 0;
                            }
                        }
                        else
                            changeFlag = 0;
                    }
                }
            }
            // This five-second pause is the only wait between passes, so types 1 and 5, which
            // don't check any time, back up on every call.
            System.Threading.Thread.Sleep(5000);
            switch (IntervalL[0].Trim())
            {
                #region 按 秒 分 小时 备份
                /**备份  秒 分 小时*/
                case "1":
                    if (bktype == 0)
                        fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    if (bktype == 1)
                        incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    break;
                //*********************************按天备份数据库
                case "2":
                    // The day count is measured from the start of the last run, which counterDay
                    // holds.
                    DateTime dt = Convert.ToDateTime(counterDay.Trim());
                    DateTime currentday = System.DateTime.Now;
                    TimeSpan ts = currentday.Subtract(dt);
                    double td = ts.TotalDays;

                    // A daily plan runs when at least IntervalL[1] days have passed since the last
                    // run and the flag is clear. For example, with "2", a run at 08:00 on the 1st
                    // is followed by the next one at or after 08:00 on the 3rd. The comparison
                    // with the start time makes the first pass run at once.
                    if ((currentD >= counterD) && (td >= Convert.ToInt32(IntervalL[1])) && changeFlag == 0 || counterDay == PropertyL[1].Trim())
                    {
                        changeFlag = 1;
                        // counterDay records when the run started, not when it ended, so a long
                        // backup does not push the next daily run later.
                        counterDay = System.DateTime.Now.ToString();
                        if (bktype == 0)
                            fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                        if (bktype == 1)
                            incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    }
                    break;
                #endregion
                #region 按周备份
                //*********************************按周备份数据库
                case "3":
                    // IntervalL[1..] are weekday numbers as DayOfWeek gives them, with 0 for Sunday.
                    // Setting the flag stops a second run on the same day.
                    for (int i = 1; i < IntervalL.Length; i++)
                    {
                        // Once a match sets the flag, later entries in the list can't match in the
                        // same call, so a weekday listed twice still gets one run.
                        if (Convert.ToInt32(cweek.Trim()) == Convert.ToInt32(IntervalL[i].Trim()) && currentD >= counterD && changeFlag == 0)
                        {
                            changeFlag = 1;
                           
                            counterDay = System.DateTime.Now.ToString();
                            if (bktype == 0)
                                fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                            if (bktype == 1)
                                incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                        }
                    }
                    break;
                #endregion
                #region 按月
                //*********************************按月备份数据库
                case "4":
                    // IntervalL[1..] are days of the month. A day that the current month lacks, such
                    // as 31, never matches in that month.
                    for (int i = 1; i < IntervalL.Length; i++)
                    {
                        if (Convert.ToInt32(cday.Trim()) == Convert.ToInt32(IntervalL[i].Trim()) && currentD >= counterD && changeFlag == 0)
                        {
                            changeFlag = 1;
                            counterDay = System.DateTime.Now.ToString();
                            if (bktype == 0)
                                fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                            if (bktype == 1)
                                incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                        }
                    }
                    break;
                #endregion
                #region 不间隔备份数据库
                //*********************************只执行一次备份作业
                case "5":
                    // Runs at once; for type 5 BackUpWork then sends the stop request after this
                    // pass.
                    if (bktype == 0)
                        fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    if (bktype == 1)
                        incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
                    
                    break;
                #endregion
                // An unknown type makes no backup; the call only costs the five-second pause, and
                // BackUpWork keeps polling.
                default:
                    break;
            }
        }
        else
        {
            if (bktype == 0)
                fullbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
            if (bktype == 1)
                incrbk(local_path, ref TcClient, ref Nstream, ref _return, bkDateNow);
        }
    }
    //延迟程序
    private void BlockLogic(Int64 blockAt)
    {
        Int64 findex = 0;
        while (true)
        {
            if (findex >= blockAt)
                break;
            findex++;
            System.Threading.Thread.Sleep(1000);
        }
    }
    //完整数据库备份
    private void fullbk(String local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref String _return,String bkDateNow)
    {
        for (int i = 0; i < dbStructList.Count; i++)
        {
            if (cnn.allbreak_Sig == 1)
                break;
            DbStruct _DbStruct = (DbStruct)dbStructList[i];
            //备份文件名和索引用不带方括号的库名，与恢复端按SourceData查找的名称一致
            string dbname = SQLServerDBClass.PlainName(_DbStruct.dbname);
            //真实的绝对路径
            string bkDate = bkDateNow;
            // For a database Sales in a pass stamped S, the file is "<cache>\SalesS.fbk" here and
            // "<TargetPath>\SalesS.fbk" on the backup host, and S also goes into the notice.
            string local_FileNamepath = local_path + "\\" + dbname + bkDate + ".fbk";
            string bkFileNamepath = remoteDbSavePath + "\\" + dbname + bkDate + ".fbk";
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                bool _isS = InterrupProcess();
                if (!_isS)
                    break;
                LogProcess.LogProcessWork(yqname, " 正在缓冲数据库" + _DbStruct.dbname);
                //存在则删除
                try
                {
                    // Removing an old file first matters because BACKUP ... TO DISK onto an
                    // existing file appends a new backup set by default instead of replacing it.
                    if (File.Exists(local_FileNamepath))
                        File.Delete(local_FileNamepath);
                }
                catch
                {
                }
                // Set before the ENQCC batches below and rebuilt for each database with that
                // database's user and password; pooling is off.
                SQLServerDBClass._SQLServerDBClass.master_conn = "server=" + connectserver.Trim() + ";database=master;uid=" + _DbStruct.dbuser + ";pwd=" + _DbStruct.dbpwd + ";Max Pool Size=512;User Instance=False;pooling=false";
                // Here the database name is a string literal, so single quotes are doubled,
                // turning O'Neil into 'O''Neil'; the BACKUP and DBCC lines use the name unquoted,
                // which is why the constructor brackets some names.
                sqldbclass.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + _DbStruct.dbname.Replace("'", "''") + "'");
                sqldbclass.ENQCC("DBCC shrinkdatabase(" + _DbStruct.dbname + ")");
                sqldbclass.ENQCC("backup database " + _DbStruct.dbname + " to disk='" + local_FileNamepath.Replace("'", "''") + "'");
                LogProcess.LogProcessWork(yqname, " 缓冲数据库" + _DbStruct.dbname + "完成!");
                for (int j = 0; j < 10; j++)
                {
                    _isS = InterrupProcess();
                    if (!_isS)
                        break;
                    LogProcess.LogProcessWork(yqname, " 正在备份数据库" + _DbStruct.dbname);
                    try
                    {
                        // A send failure of this notice is ignored, so SendFile is still tried.
                        buff_process.Send_tcpc_Client(TcClient, 10000,PublicCnn.FormatTitleInfo("[RequestReceiveFile]","while"));
                    }
                    catch
                    {
                    }
                    // A return of exactly "true", after trimming, counts as success; any other
                    // text is logged as the error, with "true" shown as 成功 in the log.
                    _return = TranClient.SendFile(TcClient, Nstream, local_FileNamepath, bkFileNamepath);
                    LogProcess.LogProcessWork(yqname, " 备份数据库" + _DbStruct.dbname + "(" + _return.Replace("true", "成功") + ")!");
                    if (_return.Trim()=="true")
                    {//[SendSqlServerDbFullBkInfo]sqldbName[1*sp*1]path[1*sp*1]logName
                        //[1*sp*1]date[1*sp*1]yqname
                        TranClient.Get_Info(TcClient,PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]","t"+ dbname + "[1*sp*1]"+ remoteDbSavePath + "[1*sp*1]" + _DbStruct.logicName + "[1*sp*1]" + bkDate+ "[1*sp*1]" + yqname));
                        if (File.Exists(local_FileNamepath))
                        {
                            try
                            {
                                File.Delete(local_FileNamepath);
                            }
                            catch
                            {
                            }
                        }
                        break;
                    }
                    else
                    {
                        // Reconnects only when the socket reports it is disconnected; the new
                        // client and stream go back to the caller by ref, and if reconnecting
                        // fails the next try uses the failed client.
                        if (!TcClient.Client.Connected)
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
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
                    }
                }
                // Only a successful send ends the loop for this database; ten failed tries repeat
                // the cache step, and a stop state or break signal leaves through the checks at
                // the top.
                if (_return.Trim() == "true")
                    break;
            }
        }
    }
    //增量备份
    private void incrbk(String local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref String _return,String bkDateNow)
    {
        try
        {
            try
            {
                for (int i = 0; i < dbStructList.Count; i++)
                {
                    if (cnn.allbreak_Sig == 1)
                        break;
                    DbStruct _DbStruct = (DbStruct)dbStructList[i];
                    string dbname = SQLServerDBClass.PlainName(_DbStruct.dbname);
                    //真实的绝对路径
                    string bkDate = System.DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                    string local_FileNamepath = local_path + "\\" + dbname + bkDate + ".ibk";
                    string bkFileNamepath = remoteDbSavePath + "\\" + dbname + bkDate + ".ibk";
                    SQLServerDBClass._SQLServerDBClass.master_conn = "server=" + connectserver.Trim() + ";database=master;uid=" + _DbStruct.dbuser + ";pwd=" + _DbStruct.dbpwd + ";Max Pool Size=512;User Instance=False;pooling=false";
                    sqldbclass.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + _DbStruct.dbname.Replace("'", "''") + "'");
                    // SQL Server only takes BACKUP LOG for a database in the full or bulk-logged
                    // recovery model that already has a full backup, which is why pattern 2 starts
                    // with fullbk.
                    sqldbclass.ENQCC("BACKUP LOG " + _DbStruct.dbname + " to disk='" + local_FileNamepath.Replace("'", "''") + "'");
                    // Every try sends the notice, the file request and the file again, so a retry
                    // also repeats the notice.
                    while (true)
                    {
                        //[SendSqlServerDbincrBkInfo]sqldbName[1*sp*1]path[1*sp*1]logName 
                        //[1*sp*1]date[1*sp*1]bkDateNow
                        TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbincrBkInfo]", "t" + dbname + "[1*sp*1]"+ remoteDbSavePath + "[1*sp*1]" + _DbStruct.logicName + "[1*sp*1]" + bkDate + "[1*sp*1]" + bkDateNow));
                        try
                        {
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                        }
                        catch
                        {
                        }
                        _return = TranClient.SendFile(TcClient, Nstream, local_FileNamepath, bkFileNamepath);
                        LogProcess.LogProcessWork(yqname, " 备份数据库增量" + _DbStruct.dbname + "(" + _return.Replace("true", "成功") + ")!");
                        if (_return.Trim()=="true")
                        {
                            if (File.Exists(local_FileNamepath))
                            {
                                try
                                {
                                    File.Delete(local_FileNamepath);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        }
                        else
                        {
                            if (!TcClient.Client.Connected)
                            {
                                cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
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
                        }
                    }
                }
            }
            catch (Exception err)
            {
                cnn.write_log("主机:" + masterip + " 操作SQL Server缓冲数据错误(" + err.Message + ")...");
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 操作SQL Server缓冲数据错误(" + err.Message + ")...");
            }
            // Runs after both a finished loop and a caught error, so a connection dropped
            // mid-backup is replaced before the caller's next pass.
            if (!TcClient.Client.Connected)
            {
                cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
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
        }
        catch (Exception err)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + err.Message + "..");
        }
    }
    /// <summary>
    /// 询问引擎是否被中断
    /// </summary>
    /// <returns></returns>
    private bool InterrupProcess()
    {
        bool _bool = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                String tmpstr = _PublicServerClass.GetYqState(yqname.Trim());
                if (tmpstr == "stop")
                {
                    _bool = false;
                    break;
                }
                if (tmpstr == "start")
                {
                    _bool = true;
                    break;
                }
                if (tmpstr == "suspend")
                {
                    _bool = false;
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    _bool = true;
                    break;
                }
            }
        }
        catch (Exception err)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + err.Message + ")...");
        }

        return _bool;
        
    }
}
