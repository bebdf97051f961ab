/*
 * Backs up the folders listed for one task to a remote host over one TCP connection, either as
 * scheduled full copies or as one full copy followed by replays of file-system events. The
 * constructor reads every setting from the task's ini file. BackUpWork then connects, waits for
 * the start time, starts one FileSystemWatcher per source folder, and loops over PropertyLogic
 * until a global stop or a stop state. PropertyLogic decides from the interval type and the
 * caller-owned changeFlag and counterDay whether to run now, then walks folders with DirSearch or
 * drains the event queue with _SendIncrFilesData. Watcher callbacks append tagged event strings to
 * EvtList through checkEvt while the sending side removes them from the head, so both sides lock
 * EvtList.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using wrtof;
using System.IO;
using PublicCoreDriver;


public class FileBackUpClass
{
    private string yqname;
    /// <summary>
    /// All of these are read once in the constructor and never reread by this class, so an ini
    /// change only takes effect in a new instance.
    /// </summary>
    private string masterip, remoteip, port, remoteDbSavePath, IntervalPattern, BackUpPattern;
    /// <summary>
    /// Source folder roots. An empty SourceData gives length 0, and BackUpWork then only connects
    /// and logs.
    /// </summary>
    private string[] dbpath;
    private ArrayList dbStructList = new ArrayList();
    Tran_Client TranClient = new Tran_Client();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass;
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    /// <summary>
    /// Queue of event strings, each an 11-character tag followed by a path. Watcher callbacks
    /// append through checkEvt; only _SendIncrFilesData removes entries, always from index 0.
    /// </summary>
    ArrayList EvtList = new ArrayList();
    /// <summary>
    /// Events whose file could not be opened during a pass; they are appended to EvtList again at
    /// the end of that pass.
    /// </summary>
    ArrayList EvtList_Tmp = new ArrayList();
    /// <summary>
    /// The last event string queued, used by checkEvt to drop immediate repeats; cleared when the
    /// queue drains.
    /// </summary>
    string EvtListLast = "";
    /// <summary>
    /// The task's log folder; BackUpWork deletes every file in it before the backup starts.
    /// </summary>
    string qltmpFilePath = "";
    /// <summary>
    /// The log folder uses yqname as given, while the ini file name uses it trimmed.
    /// </summary>
    public FileBackUpClass(string _yqname)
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
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // Example: "C:\a[*1sp1*]C:\b" splits to {"C:\a","C:\b"}; a doubled separator yields no
        // empty entry.
        dbpath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        EvtList.Clear();
        EvtList_Tmp.Clear();
        EvtListLast = "";
    }
    /// <summary>
    /// Runs the whole task on the calling thread and returns only after a stop. TcClient and
    /// Nstream are passed by ref into every sending helper because those helpers can replace them
    /// after a reconnect; the client closed at the end is whichever one they left here.
    /// </summary>
    public void BackUpWork()
    {
        string _return = "";
        // IntervalType, IntervalDetail, StartTime, ContinueTime and FullBackInterval from this
        // parsed entity drive every schedule below.
        IntervalPatternEntity ipe = new IntervalPatternEntity(IntervalPattern, ref _return);
        string bkWayFlag = "";
        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        //连接失败时没有网络流，先判断连接再取流
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        // Without a connection nothing else runs; only the failure is logged before the client is
        // closed.
        if (TcClient.Client.Connected == true)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            string local_path = Application.StartupPath + "\\hc\\" + yqname;
            if (!Directory.Exists(local_path)) Directory.CreateDirectory(local_path);
            // With no source folders configured the task connects, logs and stops without watching
            // or sending anything.
            if (dbpath.Length > 0)
            {
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
                // This clears the task's log folder (qltmpFilePath), not the local_path folder
                // created above. A file that cannot be deleted is logged and skipped.
                string[] lstfile = Directory.GetFiles(qltmpFilePath, "*.*");
                for (int i = 0; i < lstfile.Length; i++)
                {
                    try
                    {
                        FileInfo FI = new FileInfo(lstfile[i]);
                        FI.Delete();
                    }
                    catch (Exception ex)
                    {
                        LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + ex.Message + ").");
                    }
                }
                LogProcess.LogProcessWork(yqname, " 清理缓存完成.");
                // changeFlag and counterDay live for the whole run and are shared by every
                // PropertyLogic call. counterDay starts as the configured start time string, which
                // the type 2 schedule reads as a run that has not happened yet.
                int changeFlag = 0;
                string counterDay = ipe.StartTime;

                // Polls once per second until the configured start time has passed. A stop during
                // the wait ends it early, and the main loop below checks for the stop again.
                while (true)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    if (InterrupProcess() == false) break;
                    if (System.DateTime.Now > Convert.ToDateTime(ipe.StartTime)) break;
                    System.Threading.Thread.Sleep(1000);
                }

                int changeFlagFull = 0;
                if (dbpath.Length > 0)
                {
                    // Watchers start only after the wait, so changes made before the start time
                    // are not queued.
                    File_Watcher(true, dbpath);
                }


                while (true)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    if (InterrupProcess() == false) break;
                    bkWayFlag = "";
                    // Timestamp for remote folder names. It is taken once per outer pass, so every
                    // set and incremental record made by the inner loops of that pass shares it.
                    // The format has no ':' and so can be part of a Windows folder name.
                    string DataNow = System.DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
                    // Pattern 1 sends scheduled full copies only: PropertyLogic runs once per
                    // outer pass with bktype 0.
                    if (BackUpPattern.Trim() == "1")
                    {
                        string[] PropertyL = { ipe.IntervalType + "#" + ipe.IntervalDetail.Replace("[*3sp3*]", "#"), ipe.StartTime, ipe.ContinueTime, DataNow };
                        PropertyLogic(PropertyL, 0, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref bkWayFlag, DataNow);
                    }
                    // Pattern 2 sends a full copy of every source, then replays events with bktype
                    // 1. Unlike pattern 1, the value is compared without trimming.
                    if (BackUpPattern == "2")
                    {

                        // With FullBackInterval set, the full copy repeats. The inner loop replays
                        // events until that many whole days have passed, then the outer loop takes
                        // a new DataNow and copies everything again.
                        if (ipe.FullBackInterval.Trim() != "")
                        {
                            for (int i = 0; i < dbpath.Length; i++)
                            {
                                bkWayFlag = "";
                                // Asks the remote to create the set folder
                                // <remoteDbSavePath>\<source folder name>-<DataNow> before any
                                // file goes into it. For example, source C:\data\db1 with target
                                // D:\bk gives D:\bk\db1-<DataNow>.
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                                buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                                DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref bkWayFlag);

                                // Only a walk that ends with "true" is recorded on the remote as a
                                // set. The record's fields are joined with the [1*sp*1] separator.
                                if (bkWayFlag == "true")
                                {
                                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                                }
                            }
                            string lastday = System.DateTime.Now.ToString();
                            while (true)
                            {
                                bkWayFlag = "";
                                if (cnn.allbreak_Sig == 1) break;
                                if (InterrupProcess() == false) break;
                                DateTime Last_d = Convert.ToDateTime(lastday.Trim());
                                DateTime Now_d = System.DateTime.Now;
                                TimeSpan tmpTimeSpan = Now_d.Subtract(Last_d);
                                double dDays = tmpTimeSpan.TotalDays;
                                // Example: FullBackInterval "7" with lastday 7.2 days ago gives
                                // dDays = 7.2 ≥ 7, so the inner loop ends and the next outer pass
                                // starts a new full set. A non-numeric FullBackInterval makes
                                // Convert.ToInt32 throw here.
                                if (dDays >= Convert.ToInt32(ipe.FullBackInterval.Trim()))
                                {
                                    lastday = System.DateTime.Now.ToString();
                                    break;
                                }

                                string[] PropertyL = { ipe.IntervalType + "#" + ipe.IntervalDetail.Replace("[*3sp3*]", "#"), ipe.StartTime, ipe.ContinueTime, DataNow };
                                PropertyLogic(PropertyL, 1, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref bkWayFlag, DataNow);
                            }
                        }
                        else
                        {
                            // Without FullBackInterval the full copy happens once per run.
                            // changeFlagFull stops a later outer pass from repeating it, and the
                            // inner loop below ends only on a stop.
                            if (changeFlagFull == 0)
                            {
                                for (int i = 0; i < dbpath.Length; i++)
                                {
                                    bkWayFlag = "";
                                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                                    buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                                    DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref bkWayFlag);

                                    if (bkWayFlag == "true")
                                    {
                                        TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                                    }
                                }

                                changeFlagFull = 1;
                            }

                            while (true)
                            {
                                if (cnn.allbreak_Sig == 1) break;
                                if (InterrupProcess() == false) break;
                                string[] PropertyL = { ipe.IntervalType + "#" + ipe.IntervalDetail.Replace("[*3sp3*]", "#"), ipe.StartTime, ipe.ContinueTime, DataNow };
                                PropertyLogic(PropertyL, 1, ref changeFlag, ref counterDay, local_path, ref TcClient, ref Nstream, ref bkWayFlag, DataNow);
                            }
                        }

                    }

                    // For interval type 5, after a pass the task sends a stop request to the
                    // remote, sets its own state to "f" and requests a local stop.
                    if (ipe.IntervalType.Trim() == "5")
                    {
                        string startResult = TranClient.Get_Ret_Info(TcClient, PublicCnn.FormatTitleInfo("[RequestYqStateServer]", "f" + yqname + "[1*sp*1]stop"), ref _return);
                        _PublicServerClass.YqState(yqname, "f");
                        _PublicServerClass.RequestYqStateServer(yqname, "stop");
                    }
                }
                //停止监听
                File_Watcher(false, dbpath);
            }


            Thread.Sleep(1000);


            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
        TcClient.Close();
    }


    /// <summary>
    /// Decides from the interval type whether this call runs a backup. A run is either a full copy
    /// of every source (bktype 0) or one pass over the event queue (bktype 1). changeFlag marks
    /// that a run already happened in the current period and counterDay records when; both belong
    /// to the caller. _return receives the caller's bkWayFlag and ends up holding the last walk's
    /// result. PropertyL is {type#details, StartTime, ContinueTime, DataNow}.
    /// </summary>
    private void PropertyLogic(string[] PropertyL, int bktype, ref int changeFlag, ref string counterDay, string local_path, ref TcpClient TcClient, ref NetworkStream Nstream, ref string _return, string DataNow)
    {
        if (PropertyL.Length > 2)
        {
            // Example: type "3" with detail "1[*3sp3*]5" arrives as "3#1#5" and splits to
            // {"3","1","5"}. Index 0 is the type and the rest are its values.
            string[] IntervalL = PropertyL[0].Trim().Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            DateTime counterDate = Convert.ToDateTime(counterDay);
            DateTime dtBK = System.DateTime.Now;
            // Day of month and weekday number (DayOfWeek: Sunday = 0 to Saturday = 6) as strings,
            // compared with the detail values below.
            string dayBK = System.DateTime.Now.Date.Day.ToString();
            string dayOfWeekBK = ((int)System.DateTime.Now.DayOfWeek).ToString("d");

            // Reopens the period after a run. Weekly types wait until today's weekday differs from
            // the last run's, monthly types wait until the day of month differs, and every other
            // type reopens on the next call.
            if (changeFlag == 1)
            {
                // counterDay is stored through ToString, which drops fractions of a second, so
                // this comparison is almost always true.
                if (dtBK != counterDate)
                {
                    if (IntervalL[0].Trim() == "3")
                    {
                        if (dayOfWeekBK != ((int)Convert.ToDateTime(counterDay.Trim()).DayOfWeek).ToString("d"))
                        {
                            changeFlag = 0;
                        }
                    }
                    else if (IntervalL[0].Trim() == "4")
                    {
                        if (dayBK != Convert.ToDateTime(counterDay.Trim()).Date.Day.ToString())
                        {
                            changeFlag = 0;
                        }
                    }
                    else
                        changeFlag = 0;
                }


            }
            // Every call waits five seconds first, which paces the callers' loops. Types 1 and 5
            // therefore run at most once per five seconds plus the transfer time.
            System.Threading.Thread.Sleep(5000);
            switch (IntervalL[0].Trim())
            {
            // Type 1 runs on every call.
            case "1":
                if (bktype == 0)
                {
                    for (int i = 0; i < dbpath.Length; i++)
                    {
                        _return = "";
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                        DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref  _return);
                        if (_return == "true")
                        {
                            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                        }
                    }
                }
                // Incremental mode sends the events queued since the last pass instead of walking
                // the folders.
                if (bktype == 1) _SendIncrFilesData(ref TcClient, ref Nstream, DataNow);
                break;
            // Type 2 runs every N days, where N = IntervalL[1].
            case "2":
                DateTime counterDate_2 = Convert.ToDateTime(counterDay.Trim());
                DateTime Now = System.DateTime.Now;
                TimeSpan tmpTimeSpan = Now.Subtract(counterDate_2);
                double dDays = tmpTimeSpan.TotalDays;
                // Runs when at least N days have passed since counterDay, or on the first call
                // while counterDay still equals the start time. Example: N = 2 and a last run 49
                // hours ago gives dDays ≈ 2.04, so it runs and counterDay moves to now.
                if (((dtBK >= counterDate && dDays >= Convert.ToInt32(IntervalL[1])&&changeFlag ==0) || (counterDay == PropertyL[1].Trim())))
                {
                    changeFlag = 1;
                    counterDay = System.DateTime.Now.ToString();
                    if (bktype == 0)
                    {
                        for (int i = 0; i < dbpath.Length; i++)
                        {
                            _return = "";
                            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                            buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                            DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref  _return);
                            if (_return == "true")
                            {
                                TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                            }
                        }
                    }
                    if (bktype == 1) _SendIncrFilesData(ref TcClient, ref Nstream, DataNow);
                }
                break;
            // Type 3 runs weekly on the listed weekdays.
            case "3":
                for (int j = 1; j < IntervalL.Length; j++)
                {
                    // Example: details {1,5} run on Monday and Friday. After a run, changeFlag
                    // blocks further runs until a call on another weekday clears it, so each
                    // matching day gets one run.
                    if ((Convert.ToInt32(dayOfWeekBK.Trim()) == Convert.ToInt32(IntervalL[j].Trim()) && dtBK >= counterDate) && changeFlag == 0)
                    {
                        changeFlag = 1;
                        counterDay = System.DateTime.Now.ToString();
                        if (bktype == 0)
                        {
                            for (int i = 0; i < dbpath.Length; i++)
                            {
                                _return = "";
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                                buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                                DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref  _return);
                                if (_return == "true")
                                {
                                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                                }
                            }
                        }
                        if (bktype == 1) _SendIncrFilesData(ref TcClient, ref Nstream, DataNow);

                    }
                }
                break;
            // Type 4 runs monthly on the listed days of the month, gated by changeFlag in the same
            // way as type 3. A day such as 31 never matches in shorter months.
            case "4":
                for (int j1 = 1; j1 < IntervalL.Length; j1++)
                {
                    if ((Convert.ToInt32(dayBK.Trim()) == Convert.ToInt32(IntervalL[j1].Trim()) && dtBK >= counterDate) && changeFlag == 0)
                    {
                        changeFlag = 1;
                        counterDay = System.DateTime.Now.ToString();
                        if (bktype == 0)
                        {
                            for (int i = 0; i < dbpath.Length; i++)
                            {
                                _return = "";
                                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                                buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                                DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref  _return);
                                if (_return == "true")
                                {
                                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                                }
                            }
                        }
                        if (bktype == 1) _SendIncrFilesData(ref TcClient, ref Nstream, DataNow);
                    }
                }
                break;
            // Type 5 runs on every call, like type 1; BackUpWork then requests a stop after the
            // pass.
            case "5":
                if (bktype == 0)
                {
                    for (int i = 0; i < dbpath.Length; i++)
                    {
                        _return = "";
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow));
                        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                        DirSearch(dbpath[i].Trim(), ref TcClient, ref Nstream, remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow, ref  _return);
                        if (_return == "true")
                        {
                            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "t" + Path.GetFileName(dbpath[i].Trim()) + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePath + "\\" + Path.GetFileName(dbpath[i].Trim()) + "-" + DataNow + "[1*sp*1]" + DataNow + "[1*sp*1]" + yqname + "[1*sp*1]" + dbpath[i].Trim()));
                        }
                    }
                }
                if (bktype == 1) _SendIncrFilesData(ref TcClient, ref Nstream, DataNow);
                break;

            }
        }
    }


    /// <summary>
    /// Sleeps blockAt seconds in one-second steps; zero or a negative value returns at once.
    /// </summary>
    private void BlockLogic(long blockAt)
    {
        for (long i = 0; true; i++)
        {
            if (i >= blockAt)
                break;
            System.Threading.Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Recursively sends the files of p, then its subfolders, to RemoteBkPath. _return holds the
    /// result of the last transfer or folder request. Any exception (a folder that cannot be listed)
    /// ends the walk of the current folder with its message in _return, as a stop leaves it empty,
    /// and a subfolder whose walk ends without "true" ends the walk of the folders above it, so the
    /// caller records no set.
    /// </summary>
    private void DirSearch(string p, ref TcpClient TcClient, ref NetworkStream Nstream, string RemoteBkPath, ref string _return)
    {
        try
        {
            DirectoryInfo dir = new DirectoryInfo(p);
            FileInfo[] files = dir.GetFiles();
            DirectoryInfo[] directory = dir.GetDirectories();

            foreach (FileInfo d in files)
            {
                if (cnn.allbreak_Sig == 1) break;
                if (InterrupProcess() == false) break;
                LogProcess.LogProcessWork(yqname, " 正在传输文件" + d.FullName.Trim());

                // Probes each file by opening it for reading. A file that cannot be opened, such
                // as one another process holds for writing, is skipped, and the skip does not
                // count as a failure.
                if (File.Exists(d.FullName.Trim()))
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(d.FullName.Trim(), FileMode.Open, FileAccess.Read);
                        fs.Close();
                    }
                    catch
                    {
                        try
                        {
                            // fs is still null when the FileStream constructor threw, so this
                            // Close throws and the empty catch swallows it.
                            fs.Close();
                        }
                        catch
                        {
                        }
                        continue;
                    }

                }

                // Each file is tried up to 10 times. After each try, a dropped connection is
                // reopened, and the loop stops at the first "true". Every try sends the receive
                // request again, because a new connection waits for it before the file.
                for (int i = 0; i < 10; i++)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    if (InterrupProcess() == false) break;
                    try
                    {
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));

                    }
                    catch
                    {

                    }
                    // SendFile gets the local path and the remote path that cnn.replace_str_lt
                    // builds from the source roots and the set folder. The code treats only the
                    // result "true" as success.
                    _return = TranClient.SendFile(TcClient, Nstream, d.FullName.Trim(), cnn.replace_str_lt(d.FullName, dbpath, RemoteBkPath.Trim()));
                    LogProcess.LogProcessWork(yqname, " 传输文件:" + d.FullName.Trim() + "(" + _return.Replace("true", "成功") + ")...");
                    if (TcClient.Client.Connected == false)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        // The reopened client goes back through the ref parameters, so the caller
                        // and the rest of the walk send on the new connection.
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
                    if (_return == "true") break;

                }
            }
            foreach (DirectoryInfo d in directory)
            {


                if (cnn.allbreak_Sig == 1) break;
                if (InterrupProcess() == false) break;
                // Each subfolder is first created on the remote, with up to 10 tries. _return
                // becomes "true" only when both the request and the wait for its reply return
                // without throwing.
                for (int i1 = 0; i1 < 10; i1++)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    if (InterrupProcess() == false) break;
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
                    if (_return == "true") break;

                }
                // The recursion shares the connection and _return. RemoteBkPath is passed down
                // unchanged, and each deeper path is mapped again from its full local path.
                DirSearch(d.FullName, ref TcClient, ref Nstream, RemoteBkPath, ref _return);
                if (_return != "true") break;
            }
            if (cnn.allbreak_Sig == 1 || InterrupProcess() == false) _return = "";
        }
        catch (Exception ex)
        {
            _return = ex.Message;
        }
    }
    /// <summary>
    /// Returns whether work may go on. "start" or any unrecognised state returns true, and "stop"
    /// returns false. "suspend" makes it ask again right away, which holds the caller until the
    /// state changes. A global stop, or an exception from the state lookup, returns false; the
    /// exception is also logged.
    /// </summary>
    private bool InterrupProcess()
    {
        bool tmpbool = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string state = _PublicServerClass.GetYqState(yqname.Trim());
                if (state == "stop")
                {
                    tmpbool = false;
                    break;
                }
                else if (state == "start")
                {
                    tmpbool = true;
                    break;
                }
                else if (state == "suspend")
                {
                    tmpbool = false;
                }
                else
                {
                    tmpbool = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ex.Message + ")...");
        }
        return tmpbool;
    }

    /// <summary>
    /// Replays queued file-system events to the remote in order. All of this pass's changes go into
    /// one folder per source, &lt;remoteDbSavePath&gt;\&lt;parent name&gt;-&lt;EvtDataNow&gt;. An
    /// event is removed only after it is handled. A failed send, an empty reply or an exception
    /// stops the pass with that event still at the head, so the next pass tries it first.
    /// </summary>
    private void _SendIncrFilesData(ref TcpClient TcClient, ref NetworkStream Nstream, string DataNow)
    {
        // Reconnects first in case a previous pass left a dropped client; the new client goes back
        // to the caller through ref.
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

        string EvtResult = "";
        string remoteDbSavePathOld = remoteDbSavePath;

        try
        {
            // One timestamp per pass, so every event handled in this call lands in the same remote
            // folder for its source.
            string EvtDataNow = DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss");
            while (EvtList.Count > 0)
            {
                if (cnn.allbreak_Sig == 1) break;
                if (InterrupProcess() == false) break;
                // Clearing EvtListLast before the last queued event is handled lets checkEvt
                // accept an identical event that arrives meanwhile.
                lock (EvtList) if (EvtList.Count == 1) EvtListLast = "";
                // Every tag is 11 characters, e.g. "[*change*]f", followed by the path. For
                // renames the rest is "[*Old*]<old>[*New*]<new>".
                string evtType = EvtList[0].ToString().Substring(0, 11);
                string filePath = EvtList[0].ToString().Substring(11);
                string parent_path = cnn.GetParentPath(filePath, dbpath);
                string parentname = Path.GetFileName(parent_path);
                remoteDbSavePathOld = remoteDbSavePath + "\\" + parentname + "-" + EvtDataNow;

                // Creates and changes whose path no longer exists are removed without contacting
                // the remote.
                if (evtType == "[*create*]f" || evtType == "[*create*]d" || evtType == "[*change*]f")
                {
                    if (evtType.Substring(evtType.Length - 1) == "f")
                    {
                        if (!File.Exists(filePath))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(filePath))
                        {
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }
                    }
                }
                if (evtType == "[*create*]f" || evtType == "[*change*]f")
                {
                    if (File.Exists(filePath))
                    {
                        // A file that cannot be opened for reading is moved to EvtList_Tmp and
                        // removed from the head, so the rest of the queue still goes out; it is
                        // appended again at the end of this call.
                        FileStream fs = null;
                        try
                        {
                            fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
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

                            EvtList_Tmp.Add(EvtList[0].ToString());
                            lock (EvtList) EvtList.RemoveAt(0);
                            continue;
                        }

                        // The pass folder is requested before each file, so the first event for a
                        // source creates it and later events repeat the request.
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePathOld));
                        buff_process.get_NS_str(Nstream, 1);//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                        buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));

                        // The remote path is the file's path mapped onto the pass folder. Only a
                        // "true" result is followed by the info record.
                        EvtResult = TranClient.SendFile(TcClient, Nstream, filePath.Trim(), cnn.replace_str_lt(filePath, dbpath, remoteDbSavePathOld.Trim()));
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到增量文件:" + filePath.Trim() + "正在同步中(" + EvtResult.Replace("true", "成功") + ")...");
                        if (EvtResult == "true")
                        {
                            // The record names the set "incr-<parent>-<DataNow>". After [2*sp*2]
                            // it carries the raw event string, tag included.
                            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + parentname + "-" + DataNow + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePathOld + "[2*sp*2]" + EvtList[0] + "[1*sp*1]" + EvtDataNow + "[1*sp*1]" + parent_path));
                        }
                    }
                    else
                        EvtResult = "true";
                }
                else if (evtType == "[*create*]d")
                {
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePathOld));
                    // An empty reply ends the pass and keeps this event at the head.
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                    LogProcess.LogProcessWork(yqname, " 传输目录:" + cnn.replace_str_lt(filePath, dbpath, remoteDbSavePathOld.Trim()) + "...");
                    // After the pass folder, the new folder itself is requested at its mapped
                    // remote path.
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t" + evtType + cnn.replace_str_lt(filePath, dbpath, remoteDbSavePathOld.Trim())));

                    buff_process.get_NS_str(Nstream, 1);
                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + parentname + "-" + DataNow + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePathOld + "[2*sp*2]" + EvtList[0] + "[1*sp*1]" + EvtDataNow + "[1*sp*1]" + parent_path));
                    EvtResult = "true";
                }
                else if (evtType == "[*delete*]d" || evtType == "[*delete*]f")
                {
                    // Deletes and renames move no file data: the pass folder is ensured and the
                    // event string reaches the remote only inside the info record.
                    LogProcess.LogProcessWork(yqname, " 删除:" + cnn.replace_str_lt(filePath, dbpath, remoteDbSavePathOld.Trim()) + "...");
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePathOld));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + parentname + "-" + DataNow + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePathOld + "[2*sp*2]" + EvtList[0] + "[1*sp*1]" + EvtDataNow + "[1*sp*1]" + parent_path));
                    EvtResult = "true";
                }
                else if (evtType == "[*rename*]f")
                {
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePathOld));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + parentname + "-" + DataNow + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePathOld + "[2*sp*2]" + EvtList[0] + "[1*sp*1]" + EvtDataNow + "[1*sp*1]" + parent_path));
                    EvtResult = "true";
                }
                else if (evtType == "[*rename*]d")
                {
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePathOld));
                    if (buff_process.get_NS_str(Nstream, 1) == "") break;//等目录建好的确认再发下一条请求，否则两条请求会被备机一次读到
                    TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFullBkInfo]", "tincr-" + parentname + "-" + DataNow + "[1*sp*1]" + remoteDbSavePath + "[1*sp*1]" + remoteDbSavePathOld + "[2*sp*2]" + EvtList[0] + "[1*sp*1]" + EvtDataNow + "[1*sp*1]" + parent_path));
                    EvtResult = "true";
                }
                // Any result other than "true" stops the pass and leaves the event for the next
                // one.
                if (EvtResult != "true")
                {
                    break;
                }
                lock (EvtList) EvtList.RemoveAt(0);
            }
        }
        catch (Exception ex)
        {
            // An exception is logged, and the current event stays queued because it has not been
            // removed yet.
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + ex.Message + ")...");
        }
        // Once the queue is empty the duplicate filter is cleared as well.
        lock (EvtList) if (EvtList.Count == 0) EvtListLast = "";
        if (EvtList_Tmp.Count > 0)
        {
            // Events set aside for being locked go back to the tail in their original order.
            // EvtListLast is set to the last of them so checkEvt drops an identical event that
            // arrives right after.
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

    /// <summary> 文件监控器  </summary>
    /// <summary>   
    /// 文件变更监测 
    /// </summary>
    /// <param name="true_false">false:关闭　ture:开启</param>
    /// <param name="_files_list">要监控的目录绝对路径</param>
    ArrayList watchers = new ArrayList();
    /// <summary>
    /// A call with true adds new watchers to the list without removing earlier ones, and a call
    /// with false disposes all of them. Blank entries are skipped. The watchers include subfolders,
    /// and their callbacks arrive on other threads, which is why checkEvt locks EvtList.
    /// </summary>
    private void File_Watcher(bool true_false, string[] _files_list)
    {
        //关闭：停止并释放开启时建立的监听
        if (!true_false)
        {
            foreach (FileSystemWatcher w in watchers) { w.EnableRaisingEvents = false; w.Dispose(); }
            watchers.Clear();
            return;
        }
        for (int i = 0; i < _files_list.Length; i++)
        {
            if (_files_list[i].Trim() == "")
            {
            }
            else
            {
                FileSystemWatcher fileWatcher1 = new FileSystemWatcher();
                fileWatcher1.Path = _files_list[i].ToString().Trim();
                fileWatcher1.IncludeSubdirectories = true;
                fileWatcher1.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
                fileWatcher1.Filter = "*.*";
                // A larger internal buffer (1,000,000 bytes) holds more pending changes before the
                // watcher overflows and loses events.
                fileWatcher1.InternalBufferSize = 1000000;
                fileWatcher1.Created += new FileSystemEventHandler(fileWatcher1_Created);
                fileWatcher1.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted);
                fileWatcher1.Changed += new FileSystemEventHandler(fileWatcher1_Changed);
                fileWatcher1.Renamed += new RenamedEventHandler(fileWatcher1_Renamed);
                // Raising starts only after all four handlers are attached.
                fileWatcher1.EnableRaisingEvents = true_false;
                watchers.Add(fileWatcher1);
            }
        }
    }

    /// <summary>
    /// The tag depends on what exists at the path when the callback runs. A path that is already
    /// gone is tagged as a file, and _SendIncrFilesData later drops it.
    /// </summary>
    private void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()) == true)
        {
            checkEvt("[*create*]d" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*create*]f" + e.FullPath.Trim());
        }

    }

    /// <summary>
    /// A deleted path normally no longer exists at this point, so the tag is "d" only if a folder
    /// has reappeared there. Both tags are handled the same way downstream.
    /// </summary>
    private void fileWatcher1_Deleted(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()) == true)
        {
            checkEvt("[*delete*]d" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*delete*]f" + e.FullPath.Trim());
        }

    }

    /// <summary>
    /// Changes to folders are ignored; only file changes are queued.
    /// </summary>
    private void fileWatcher1_Changed(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()) == true)
        {
        }
        else
        {
            checkEvt("[*change*]f" + e.FullPath.Trim());
        }
    }
    /// <summary>
    /// The event string keeps both the old and the new path, and _SendIncrFilesData forwards it
    /// whole to the remote.
    /// </summary>
    private void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim()) == true)
        {
            checkEvt("[*rename*]d[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }
        else
        {
            checkEvt("[*rename*]f[*Old*]" + e.OldFullPath.Trim() + "[*New*]" + e.FullPath.Trim());
        }

    }

    /// <summary>
    /// Appends an event unless it repeats the last queued one. A change right after a create of the
    /// same path also counts as a repeat: last "[*create*]fC:\a.txt" and new "[*change*]fC:\a.txt"
    /// both reduce to "fC:\a.txt", so one write that raises Created then Changed queues one event.
    /// Only the last event is compared, so a repeat with another event in between is queued again.
    /// </summary>
    private void checkEvt(string evt_s)
    {
        lock (EvtList)
        {
            if (!(EvtListLast == evt_s || EvtListLast.Replace("[*create*]", "") == evt_s.Replace("[*change*]", "")))
            {
                EvtList.Add(evt_s);
                EvtListLast = evt_s;
            }
        }
    }
}
