/*
 * Backs up a database's files from this host to a remote backup machine over TCP, for one task
 * whose settings come from a per-task INI file. The constructor loads the addresses, credentials,
 * remote target folder and schedule. BackUpWork connects once, clears the local cache folder,
 * waits for the start time and loops until the task is stopped, using either scheduled full copies
 * (pattern "1") or a full copy followed by incremental .ql files (pattern "2"). PropertyLogic
 * decides from the interval pattern whether a pass runs now and hands off to fullbk or incrbk;
 * both send files and may replace the TcpClient and NetworkStream through ref parameters. After
 * each successful pass BackUpWork sends a notice describing the remote folder, and InterrupProcess
 * is polled throughout so that stop and suspend states take effect between files.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using wrtof;
using sytemex;
using LogProcessCenterClass;
using PublicCoreDriver;



public class OracleBackUpClass
{
    private string yqname;
    private string masterip;
    private string remoteip;
    private string port;
    /// <summary>
    /// Remote root folder; every pass writes into a subfolder under it that is named by the pass
    /// time.
    /// </summary>
    private string remoteDbSavePath = "";
    /// <summary>
    /// Holds the database descriptions. The constructor adds exactly one entry; BackUpWork reads
    /// only index 0, while fullbk walks the whole list.
    /// </summary>
    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();
    private cnn PublicCnn = new cnn();
    private string dbuser;
    private string dbpwd;
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    /// <summary>
    /// Raw "Task" settings. IntervalPattern is parsed by IntervalPatternEntity into type, detail,
    /// start time and full-backup interval. BackUpPattern "1" selects scheduled full copies and "2"
    /// selects a full copy plus incrementals.
    /// </summary>
    private string IntervalPattern;
    private string BackUpPattern;
    private PublicDriverClass _publicDriverClass;
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    /// <summary>
    /// Local cache folder, ending in a backslash. It starts as the task's log folder and is
    /// switched to the hc folder in BackUpWork before any file is copied there.
    /// </summary>
    private string qltmpFilePath = "";
    /// <summary>
    /// Creates the task's log folder, then reads every setting from TaskconfigFilePath + trimmed
    /// task name + ".ini".
    /// </summary>
    public OracleBackUpClass(string _yqname)
    {
        yqname = _yqname;
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string dbpathInfo = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        // SourceData must yield at least two "[*1sp1*]"-separated parts, and the second part must
        // keep a non-empty piece before its first "[*2sp2*]". With fewer parts, the indexing on
        // the next lines throws IndexOutOfRangeException.
        string[] bufaa = dbpathInfo.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        //生成数据库结构体
        OracleDbStruct dbstrv;
        dbstrv = new OracleDbStruct(masterip, dbuser, dbpwd, bufaa[0].Trim(), bufaa[1].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
        dbStructList.Add(dbstrv);
    }

    /// <summary>
    /// Runs the whole task on the calling thread. It returns only after a stop, the global break
    /// flag, or a failed first connection. The connection and stream are passed by ref to the
    /// helpers, so reconnects made inside them are used by later sends.
    /// </summary>
    public void BackUpWork()
    {
        //配置时间间隔模式
        string _return = "";
        IntervalPatternEntity IPEN = new IntervalPatternEntity(IntervalPattern,ref _return);
        // Clearing _return discards whatever IntervalPatternEntity wrote, so the first pass cannot
        // look like a successful send.
        _return = "";

        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        // The stream is null when the connect failed; only the connected branch uses it.
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
#region
            // From here on, qltmpFilePath points at this hc folder, so the full-copy cache and the
            // incremental .ql files share one folder.
            string local_path = Application.StartupPath + "\\hc\\" + yqname;
            
            if (!Directory.Exists(local_path)) Directory.CreateDirectory(local_path);
            qltmpFilePath = local_path + "\\";

            if (dbStructList.Count > 0)
            {
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
                // Every file left in the cache, including old .ql files, is deleted before backup
                // starts; a file that cannot be deleted is logged and left in place.
                String[] mFilenames = Directory.GetFiles(qltmpFilePath);
                for (int chg = 0; chg < mFilenames.Length; chg++)
                {
                    try
                    {
                        FileInfo mFile = new FileInfo(mFilenames[chg]);
                        mFile.Delete();
                    }
                    catch (Exception chgx)
                    {
                        LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + chgx.Message + ").");
                    }
                }
                LogProcess.LogProcessWork(yqname, " 清理缓存完成.");



                // changeFlag and counterDay carry schedule state between PropertyLogic calls.
                // counterDay starts as the configured start time, which lets an interval schedule
                // fire on its first call.
                int changeFlag = 0;
                string counterDay = IPEN.StartTime;
                // Spins without sleeping until the clock passes IPEN.StartTime. The string must
                // parse with Convert.ToDateTime, or the FormatException ends BackUpWork.
                while (true)
                {
                    if (DateTime.Now > Convert.ToDateTime(IPEN.StartTime))
                    {
                        break;
                    }
                }


                OracleDbStruct dbSt = (OracleDbStruct)dbStructList[0];
                // In pattern "2" the source path and this cache folder are appended to
                // PublicDriverClass's shared lists and Update is called. The matching removal
                // after the loop keeps PathCount and the lists balanced.
                if (BackUpPattern.Trim() == "2")
                {
                    PublicDriverClass.PathCount++;
                    PublicDriverClass.MonitorPath.Add(dbSt.dbpathFile);
                    PublicDriverClass.SavePath.Add(qltmpFilePath);
                    PublicDriverClass.Update();
                }
                //首次完全全局备份
                bool fullState = false;
                string fullTime = "";//完全备份的时间，其后的增量索引按它命名
                
                // Each pass checks the global break flag and InterrupProcess first, so a stop or
                // suspend takes effect before any new copy starts.
                while (true)
                {
                    _return = "";
                    if (cnn.allbreak_Sig == 1) break;
                    bool state1 = InterrupProcess();
                    if (!state1) break;
                    // The pass time uses '#' instead of ':' because it becomes a folder name, and
                    // Windows paths cannot contain colons. The same string is sent as the notice's
                    // time field.
                    string ntime = DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                    if (BackUpPattern.Trim() == "1")
                    {
                        // PropertyL is {type#detail..., StartTime, ContinueTime}. The "[*3sp3*]"
                        // detail separators become '#', so PropertyLogic can split on a single
                        // character. bktype 0 means a full copy.
                        PropertyLogic(new string[] { IPEN.IntervalType + "#" + IPEN.IntervalDetail.Replace("[*3sp3*]", "#"), IPEN.StartTime, IPEN.ContinueTime }, 0, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref _return, remoteDbSavePath + "\\" + ntime);

                        // _return is "true" only when the last file send succeeded. If the
                        // schedule did not fire it stays "", and no notice goes out.
                        if (_return.Trim() == "true")
                        {
                            // The notice fields are separated by "[1*sp*1]": "t" + database name,
                            // remote root, this pass's folder, pass time, task name and source
                            // paths.
                            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + dbSt.dbname + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + ntime + "[1*sp*1]" + ntime + "[1*sp*1]" + yqname + "[1*sp*1]" +dbSt.dbpathFile));
                        }
                    }
                    if (BackUpPattern == "2")
                    {
                        //比一次完全备份，再循环增量
                        if (IPEN.FullBackInterval.Trim() != "")
                        {
                            // With a full-backup interval set, a full copy is made at once,
                            // outside the schedule. The inner loop then runs scheduled
                            // incrementals until that many days have passed. Breaking out returns
                            // to the outer loop, whose next pass makes a new full copy in a new
                            // folder. With interval "7", for example, incrementals continue for
                            // seven days, then a fresh full copy starts.
                            fullbk(local_path, ref TcClient, ref Nstream, ref _return, remoteDbSavePath + "\\" + ntime);
                            if (_return.Trim() == "true")
                            {
                                TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + dbSt.dbname + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + ntime + "[1*sp*1]" + ntime + "[1*sp*1]" + yqname + "[1*sp*1]" + dbSt.dbpathFile));
                            }
                            // Start of the full-copy period, stored as a culture-formatted string
                            // and parsed back on each pass. TotalDays keeps fractions, so 6.9 days
                            // stays below an interval of 7.
                            string fullTimeinitial = DateTime.Now.ToString();
                            while (true)
                            {
                                _return = "";
                                if (cnn.allbreak_Sig == 1) break;
                                bool state = InterrupProcess();
                                if (!state) break;
                                DateTime f_initial = Convert.ToDateTime(fullTimeinitial.Trim());
                                DateTime f_change = DateTime.Now;
                                TimeSpan daysb = f_change.Subtract(f_initial);
                                Double daysval = daysb.TotalDays;
                                // If FullBackInterval is not an integer, Convert.ToInt32 throws
                                // and ends BackUpWork.
                                if (daysval >= Convert.ToInt32(IPEN.FullBackInterval.Trim()))
                                {
                                    fullTimeinitial = DateTime.Now.ToString();
                                    break;
                                }
                                string ntime1 = DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                                // With the five-second wait inside PropertyLogic, consecutive
                                // ntime1 values are several seconds apart. Each incremental folder
                                // name therefore differs from the last, even though the names have
                                // only one-second resolution.
                                System.Threading.Thread.Sleep(1000);
                                // bktype 1 sends incremental .ql files, but the schedule still
                                // decides whether anything is sent on this pass.
                                PropertyLogic(new string[] { IPEN.IntervalType + "#" + IPEN.IntervalDetail.Replace("[*3sp3*]", "#"), IPEN.StartTime, IPEN.ContinueTime }, 1, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref _return, remoteDbSavePath + "\\" + ntime1);

                                if (_return.Trim() == "true")
                                {
                                    // The incremental notice names the full copy it follows
                                    // (tincr-<db>-<full time>); like the full notice it carries
                                    // yqname in field 4, the task whose old sets the server prunes.
                                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + dbSt.dbname + "-" + ntime + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + ntime1 + "[1*sp*1]" + ntime1 + "[1*sp*1]" + yqname + "[1*sp*1]" + dbSt.dbpathFile));
                                }
                            }
                        }
                        else
                        {
                            // Without an interval, only the first pass makes a full copy. fullTime
                            // then names that copy in every later incremental notice for the rest
                            // of this call.
                            if (!fullState)
                            {
                                fullbk(local_path, ref TcClient, ref Nstream, ref _return, remoteDbSavePath + "\\" + ntime);
                                if (_return.Trim() == "true")
                                {
                                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + dbSt.dbname + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + ntime + "[1*sp*1]" + ntime + "[1*sp*1]" + yqname + "[1*sp*1]" + dbSt.dbpathFile));
                                }
                                fullState = true;
                                fullTime = ntime;
                                _return = "";//增量只按本次增量的发送结果记索引
                            }
                            string ntime1 = DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                            System.Threading.Thread.Sleep(1000);
                            PropertyLogic(new string[] { IPEN.IntervalType + "#" + IPEN.IntervalDetail.Replace("[*3sp3*]", "#"), IPEN.StartTime, IPEN.ContinueTime }, 1, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref _return, remoteDbSavePath + "\\" + ntime1);

                            if (_return.Trim() == "true")
                            {
                                // The incremental notice's first field is "tincr-" + database name
                                // + "-" + fullTime, which ties each incremental set to its full
                                // copy.
                                TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + dbSt.dbname + "-" + fullTime + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + ntime1 + "[1*sp*1]" + ntime1 + "[1*sp*1]" + yqname + "[1*sp*1]" + dbSt.dbpathFile));
                            }
                        }
                                
                    }
                }
                // Undoes the registration made before the loop, in the same order, and calls
                // Update again.
                if (BackUpPattern.Trim() == "2")
                {
                    PublicDriverClass.PathCount--;
                    PublicDriverClass.MonitorPath.Remove(dbSt.dbpathFile);
                    PublicDriverClass.SavePath.Remove(qltmpFilePath);
                    PublicDriverClass.Update();
                }
            }
            // Logged on every exit from the connected branch, including a normal end of the loop.
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
#endregion
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
    }

    /// <summary>
    /// Decides whether a pass runs now and, if so, calls fullbk (bktype 0) or incrbk (bktype 1).
    /// Results reach the caller only through _return and the ref connection arguments. changeFlag 1
    /// means a run already happened in the current period, and counterDay holds when it happened.
    /// Every caller here passes three elements; only a shorter array reaches the else branch, which
    /// runs the pass unconditionally.
    /// </summary>
    private void PropertyLogic(string[] PropertyL, int bktype, ref int changeFlag, ref string counterDay, string local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref string _return,string RemoteBkPath)
    {
        if(PropertyL.Length>2)
        {
            //配置时间
            string[] changeElement = PropertyL[0].Trim().Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            // counterDay must parse as a date. It starts as StartTime and is later set with
            // DateTime.Now.ToString(), which parses back under the same culture.
            DateTime CounterDate = Convert.ToDateTime(counterDay);
            DateTime nowTime = DateTime.Now;
            string dayweeknum = DateTime.Now.Date.Day.ToString();
            // Weekday as an integer with Sunday = 0, compared with the weekly detail values.
            // dayweeknum is the day of month with no leading zero, e.g. "5", not "05".
            string weeknum = ((int)DateTime.Now.DayOfWeek).ToString("d");
            // Re-arms the schedule. counterDay has whole-second precision, so nowTime almost never
            // equals it and this runs on practically every call. Weekly (3) re-arms only once the
            // weekday differs from the last run's weekday, monthly (4) once the day of month
            // differs, and every other type re-arms at once.
            if (changeFlag == 1 && nowTime != CounterDate)
            {
                if (changeElement[0].Trim() == "3")
                {
                    if (weeknum != ((int)Convert.ToDateTime(counterDay.Trim()).DayOfWeek).ToString("d"))
                    {
                        changeFlag = 0;
                    }
                }
                else if (changeElement[0].Trim() == "4")
                {
                    if (dayweeknum != Convert.ToDateTime(counterDay.Trim()).Date.Day.ToString())
                    {
                        changeFlag = 0;
                    }
                }
                else
                {
                    changeFlag = 0;
                }
            }
            // Five-second pause on every call. It is the only delay in BackUpWork's pattern "1"
            // loop.
            Thread.Sleep(5000);
            switch (changeElement[0].Trim())
            {
                // Type 1 runs a pass on every call.
                case "1":
                    {
                        //频率对比 
                        //频率值 changeElement[1]
                        if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                        if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                    }
                    break;
                // Type 2 is an interval in whole days, given in changeElement[1]. It runs when at
                // least that many days have passed since the last run, or when counterDay still
                // equals the configured start time, as on the first call. With "2#3", the first
                // call runs and sets counterDay to now; later calls re-arm but skip until 3.0 days
                // have elapsed.
                case "2":
                    {
                        //间隔时间对比 
                        //频率值 changeElement[1]
                        DateTime LastTime = Convert.ToDateTime(counterDay.Trim());
                        DateTime nextTime = DateTime.Now;
                        TimeSpan daysa = nextTime.Subtract(LastTime);
                        Double daysval = daysa.TotalDays;
                        if (((nowTime >= CounterDate && daysval >= Convert.ToInt32(changeElement[1])) && changeFlag == 0) || counterDay == PropertyL[1].Trim())
                        {
                            changeFlag = 1;
                            counterDay = DateTime.Now.ToString();
                            if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                            if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                        }
                    }
                    break;
                // Type 3 lists weekday numbers: "3#1#5" runs on Mondays and Fridays. Setting
                // changeFlag to 1 on the first match keeps a duplicate entry from running a second
                // pass in the same call. The re-arm rule above limits it to one pass per matching
                // day.
                case "3":
                    {
                        //每周对比
                        for (int u = 1; u < changeElement.Length; u++)
                        {
                            if (weeknum.Trim() == changeElement[u].Trim() && nowTime >= CounterDate && changeFlag == 0)
                            {
                                changeFlag = 1;
                                counterDay = DateTime.Now.ToString();
                                if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                                if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                            }
                        }
                    }
                    break;
                // Type 4 lists days of the month: "4#1#15" runs on the 1st and 15th. A listed day
                // that a month lacks, such as 31, gives no pass that month.
                case "4":
                    {
                        //每月对比
                        for (int u = 1; u < changeElement.Length; u++)
                        {
                            if (dayweeknum.Trim() == changeElement[u].Trim() && nowTime >= CounterDate && changeFlag == 0)
                            {
                                changeFlag = 1;
                                counterDay = DateTime.Now.ToString();
                                if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                                if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                            }
                        }
                    }
                    break;
                // Type 5 runs on every call, like type 1.
                case "5":
                    {
                        //插入执行方式一 并调用备份方法（必执行）
                        if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                        if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
                    }
                    break;
                // An unknown type runs nothing and leaves _return as the caller set it.
                default:
                    break;
            }
        }
        else
        {
            //插入执行方式三 且调用备份方法（为空执行）
            if (bktype == 0) fullbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
            if (bktype == 1) incrbk(local_path, ref TcClient, ref Nstream, ref _return, RemoteBkPath);
        }
    }

    /// <summary>
    /// Blocks the calling thread for blockAt seconds, sleeping one second at a time; zero or a
    /// negative value returns at once.
    /// </summary>
    private void BlockLogic(long blockAt)
    {
        long initial = 0;
        while (true)
        {
            if (initial >= blockAt)
            {
                return;
            }
            initial++;
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Sends every file of each source directory to RemoteBkPath, from a cached copy. It first asks
    /// the remote side to create the folder and waits for the reply. Directories come from
    /// dbpathFile split on '*', with empty parts skipped. _return ends as the result of the last
    /// file attempted, so the caller sees only the outcome of the last directory processed.
    /// </summary>
    private void fullbk(string local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref string _return,string RemoteBkPath)
    {
        //创建远程备份路径
        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + "[*create*]" + "d" + RemoteBkPath));
        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
        //循环所有实例
        for (int x = 0; x < dbStructList.Count; x++)
        {
            // Checked per database, so the global break flag stops the work before the next one;
            // _return keeps its current value.
            if (cnn.allbreak_Sig == 1) return;
            OracleDbStruct dbSt = (OracleDbStruct)dbStructList[x];
            //单个实例所有结构目录
            string[] _FilePathList = dbSt.dbpathFile.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
            //循环单个实例全部目录
            for (int t = 0; t < _FilePathList.Length; t++)
            {
                string _alldir = _FilePathList[t];
                if (_alldir.Trim() != "")
                {
                    // Repeats the directory pass until every file in it was sent: a file whose ten
                    // attempts all fail ends the pass, and a folder with no files counts as sent.
                    while (true)
                    {
                        if (cnn.allbreak_Sig == 1) break;
                        bool state = InterrupProcess();
                        if (!state) break;
                        DirectoryInfo TheFolder = new DirectoryInfo(_alldir.Trim());
                        FileInfo[] rawFileList = TheFolder.GetFiles();
                        // An empty folder counts as sent, so the pass loop ends instead of
                        // retrying.
                        if (rawFileList.Length == 0) _return = "true";
                        foreach (FileInfo NextFile in rawFileList)
                        {
                            if (cnn.allbreak_Sig == 1) break;
                            state = InterrupProcess();
                            if (!state) break;

                            LogProcess.LogProcessWork(yqname, " 正在缓冲数据库文件" + NextFile.FullName.Trim() + "");
                            // Each file goes through copyf to a cache path and is sent from that
                            // path, not from the source. Two source files with the same name in
                            // different directories map to one cache file.
                            TelveNor.QYMLIDLL_USE.copyf(NextFile.FullName.Trim(), qltmpFilePath + NextFile.Name.Trim(), "<COPY_KEY>");
                            LogProcess.LogProcessWork(yqname, " 缓冲数据库文件" + NextFile.FullName.Trim() + "完成!");
                            // Up to ten send attempts per file. Each attempt first sends a
                            // "[RequestReceiveFile]" header, and errors from that send are
                            // ignored, so SendFile is still called.
                            for (int g = 0; g < 10; g++)
                            {
                                if (cnn.allbreak_Sig == 1) break;
                                state = InterrupProcess();
                                if (!state) break;

                                LogProcess.LogProcessWork(yqname, " 正在传输数据库文件" + NextFile.FullName.Trim());
                                try
                                {
                                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                                }
                                catch
                                {
                                }
                                _return = TranClient.SendFile(TcClient, Nstream, qltmpFilePath + NextFile.Name.Trim(), RemoteBkPath + "\\" + NextFile.Name.Trim());
                                LogProcess.LogProcessWork(yqname, " 传输数据库文件" + NextFile.FullName + "(" + _return.Replace("true", "成功") + ")!");
                                // After a successful send the cache copy is removed, so the cache
                                // holds only files not yet sent.
                                if (_return.Trim() == "true")
                                {
                                    if (File.Exists(qltmpFilePath + NextFile.Name))
                                    {
                                        try
                                        {
                                            File.Delete(qltmpFilePath + NextFile.Name);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    break;
                                }
                                // Reconnects only when the socket reports it is disconnected; a
                                // failed send on a live connection just tries again.
                                if (!TcClient.Client.Connected)
                                {
                                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                                    // The new client and stream go back through the ref
                                    // parameters, so the caller sends on the new connection.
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
                            // A file that fails all ten attempts ends this directory pass. The
                            // surrounding while loop then restarts the pass from the first file,
                            // copying and sending every file again.
                            if (_return.Trim() != "true") break;
                        }
                        if (_return.Trim() == "true")
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the numbered .ql files from local_path to RemoteBkPath, lowest number first, after the
    /// same create-folder handshake as fullbk. local_path is the folder BackUpWork registered in
    /// PublicDriverClass.SavePath. Sent files are deleted locally. The first failure stops the pass
    /// and leaves that file and the later ones for the next call. With no .ql files, _return keeps
    /// the value the caller set.
    /// </summary>
    private void incrbk(string local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref string _return,string RemoteBkPath)
    {
        //创建远程路径
        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + "[*create*]" + "d" + RemoteBkPath));
        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
        try
        {

            DirectoryInfo TheFolder = new DirectoryInfo(local_path);
            FileInfo[] rawFileList = TheFolder.GetFiles("*.ql");
            ArrayList _al = new ArrayList();

            foreach (FileInfo NextFile in rawFileList)
            {
                // File names must be integers such as "12.ql". Any other name throws; the outer
                // catch swallows it, and nothing is sent on this call.
                _al.Add(Convert.ToInt32(NextFile.Name.Replace(".ql", "").Trim()));
            }
            // A numeric sort puts 2.ql before 10.ql, where sorting the names as strings would put
            // 10 first.
            _al.Sort();
            for (int i = 0; i < _al.Count; i++)
            {
                string bksqlf = local_path.Trim() + "\\" + _al[i].ToString() + ".ql";
                string remotebksqlf = _al[i].ToString() + ".ql";
                if (cnn.allbreak_Sig == 1) break;
                // Incremental files go out with the "sqlserver" header value; full-copy files use
                // "while".
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                _return = TranClient.SendFile(TcClient, Nstream, bksqlf, RemoteBkPath + "\\" + remotebksqlf);
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到新数据正在同步中(" + _return.Replace("true", "成功") + ")...");
                if (_return != "true")
                {
                    LogProcess.LogProcessWork(yqname, "主机:" + bksqlf + " 同步失败,系统将重试同步此文件...");
                    if (!TcClient.Client.Connected)
                    {
                        TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
                        if (TcClient.Client.Connected)
                        {
                            Nstream = TcClient.GetStream();
                        }
                        else
                        {
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 由于网络中断重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                    // Stopping at the first failure means no later number is sent before an
                    // earlier one.
                    break;
                }
                else
                {
                    try
                    {
                        // Deleting after success keeps a number from being sent twice; if the
                        // delete fails, that file is sent again next time.
                        File.Delete(bksqlf);
                    }
                    catch { }
                }
            }
        }
        catch (Exception) { }

        // A final reconnect check, also reached after an exception, so the caller's next send has
        // a live connection whenever one can be made.
        if (!TcClient.Client.Connected)
        {
            TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
            if (TcClient.Client.Connected)
            {
                Nstream = TcClient.GetStream();
            }
            else
            {
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 由于网络中断重新连接备机 " + remoteip + " 失败!");
            }
        }
    }
    /// <summary>
    /// Returns whether work may continue, based on the task state from GetYqState. "start" and any
    /// unrecognised value give true; "stop" and the global break flag give false. "suspend" keeps
    /// polling with no delay, so the caller blocks here until the state changes. An exception from
    /// GetYqState is logged and gives false, which makes the callers stop.
    /// </summary>
    private bool InterrupProcess()
    {
        bool state = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string YqState = _PublicServerClass.GetYqState(yqname.Trim());
                if (YqState == "stop")
                {
                    state = false;
                    break;
                }
                else if (YqState == "start")
                {
                    state = true;
                    break;
                }
                else if (YqState == "suspend")
                {
                    state = false;
                    continue;
                }
                else
                {
                    state = true;
                    break;
                }
            }
        }
        catch (Exception ext)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ext.Message.ToString() + ")...");
        }
        return state;
    }
}
