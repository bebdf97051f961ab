/*
 * Restores an Oracle database on the master from staged backups up to a configured time point.
 * BackUpWork stops the OracleService<DBNAME> service and waits for an end-restore marker in a
 * staging folder. It then picks the full backup and the incremental records from two index files,
 * swaps the full backup in as the data folder, replays the increments through
 * DriverIncrWriterClass and deletes the staging folder. A finally block restarts the service,
 * after which the task state is set to "f" and a stop is requested. InterrupProcess or
 * cnn.allbreak_Sig can end the wait early, and then nothing is restored.
 */
using System;
using System.IO;
using System.Collections;
using PublicCoreDriver;
using lanleTec;

public class OracleBackUpRestoreClass
{

    private string yqname = "";
    private string masterip = "";
    private string remoteip = "";
    private string port = "";

    private string remoteDbSavePath = "";
    private string IntervalPattern = "";//备份模式
    private string BackUpPattern = "";//备份模式

    private System.Collections.ArrayList dbStructList = new System.Collections.ArrayList();
    Tran_Client TranClient = new Tran_Client();

    private Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = new PublicDriverClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    SQLServerDBClass sqldbclass = new SQLServerDBClass();

    WindowsServiceClass _windowsSevice = new WindowsServiceClass();
    string qltmpFilePath = "";
    string[] dblist = new string[0];

    string[] HfDetail = new string[0];

    string TimePointStr = "";
    /// <summary>
    /// Reads the task INI file. SourceData must hold at least two "[*1sp1*]"-separated entries. The
    /// first entry, plus the first "[*2sp2*]" part of the second, go into the single OracleDbStruct
    /// that BackUpWork uses.
    /// </summary>
    public OracleBackUpRestoreClass(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string userid = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string passwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        OracleDbStruct dbstr = new OracleDbStruct(masterip, userid, passwd, dblist[0].Trim(), dblist[1].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
        dbStructList.Add(dbstr);

        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }

    public void BackUpWork()
    {
        string _r = "";
        // The interval pattern supplies the restore time point through IntervalDetail.
        IntervalPatternEntity IntervalEntity = new IntervalPatternEntity(IntervalPattern, ref _r);
        OracleDbStruct dbclass = (OracleDbStruct)dbStructList[0];

        string response = "";
        // The staging folder sits beside the data folder and is named after the task: a dbpathFile
        // of D:\oradata\ORCL for task T1 gives D:\oradata\T1. Leftover staging data is removed
        // first, so only files from this run are used.
        qltmpFilePath = dbclass.dbpathFile.Replace(System.IO.Path.GetFileName(dbclass.dbpathFile), yqname);
        if (System.IO.Directory.Exists(qltmpFilePath) == true)
        {
            LogProcess.LogProcessWork(yqname, " 正在清理缓存数据...");
            System.IO.Directory.Delete(qltmpFilePath,true);
        }

        System.IO.Directory.CreateDirectory(qltmpFilePath);




        string dbname = dbclass.dbname;
        string dbpathFile = dbclass.dbpathFile;
        string savepath = qltmpFilePath;
        DateTime dateTime = Convert.ToDateTime(IntervalEntity.IntervalDetail);




        LogProcess.LogProcessWork(yqname, " 正在关闭主机端Oracle服务..");
        // The service is stopped before the data folder is replaced; the finally block below
        // restarts it even if the restore throws.
        response = _windowsSevice.StopService(yqname, "OracleService" + dbclass.dbname.ToUpper());
        LogProcess.LogProcessWork(yqname, " 主机端OracleService" + dbclass.dbname.ToUpper() + "服务(" + response.Replace("true", "成功") + ")");
        try
        {
    


        LogProcess.LogProcessWork(yqname, " 正在等待文件恢复数据...");
        LogProcess.LogProcessWork(yqname, " 正在准备恢复文件...");


        // Checks once a second for the <dbname>-end-restore marker. A global break, or a false
        // result from InterrupProcess, ends the wait and skips the restore.
        bool _endend = true;
        while (true)
        {
            if (File.Exists(savepath + "\\" + dbname + "-end-restore") == true) break;
            if (cnn.allbreak_Sig == 1) break;
            _endend = InterrupProcess();
            if (_endend == false) break;
            System.Threading.Thread.Sleep(1000);
        }


        if (cnn.allbreak_Sig != 1 && _endend == true)
        {

            // Each index line is split on "[1*sp*1]", and field 3 is a timestamp written as
            // yyyy-MM-dd@HH#mm#ss, read back by turning '#' into ':' and '@' into a space. Lines
            // are taken as ascending. An exact match is chosen at once, each earlier entry
            // replaces the choice, and the first later entry stops the scan, so the latest full
            // backup not after the time point wins.
            string _fullbackfile = savepath + "\\" + dbname + "-index";
            string _incrfile = "";
            string _fullfile = "";
            if (File.Exists(_fullbackfile.Trim()) == true)
            {
                LogProcess.LogProcessWork(yqname, " 正在处理" + dbname + " 全备集...");
                StreamReader sr = File.OpenText(_fullbackfile.Trim());
                string fileLine = null;
                while ((fileLine = sr.ReadLine()) != null)
                {
                    HfDetail = fileLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (Convert.ToDateTime(HfDetail[3].Trim().Replace("#", ":").Replace("@", " ")) == dateTime)
                    {
                        _fullfile = savepath + "\\" + HfDetail[3].Trim();
                        // The incremental index for a full backup is named incr-<dbname>-<full
                        // backup timestamp>-index.
                        _incrfile = savepath + "\\" + "incr-" + dbname + "-" + HfDetail[3].Trim() + "-index";
                        break;
                    }else if ( dateTime > Convert.ToDateTime(HfDetail[3].Trim().Replace("#", ":").Replace("@", " ")))
                    {
                        _fullfile = savepath + "\\" + HfDetail[3].Trim();
                        _incrfile = savepath + "\\" + "incr-" + dbname + "-" + HfDetail[3].Trim() + "-index";
                    }
                    else
                    {
                        break;
                    }
                }

                sr.Close();
            }
            else
            {
                LogProcess.LogProcessWork(yqname, " 没有检测到数据库全备集索引,无法恢复数据库" + dbname + "!");
            }



            // Collects incremental record files whose timestamps are not after the time point,
            // stopping at the first later one. If no full backup was chosen, _incrfile is empty
            // and nothing is collected.
            ArrayList IncrList = new ArrayList();
            if (File.Exists(_incrfile.Trim()))
            {
                LogProcess.LogProcessWork(yqname, " 正在处理" + dbname + " 增量集...");
                StreamReader sr = File.OpenText(_incrfile.Trim());
                string fileLine = null;
                while ((fileLine = sr.ReadLine()) != null)
                {
                    HfDetail = fileLine.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);

                    if (Convert.ToDateTime(HfDetail[3].Trim().Replace("#", ":").Replace("@", " ")) <= dateTime)
                    {
                        IncrList.Add(savepath + "\\" + HfDetail[3].Trim());
                    }
                    else
                    {
                        break;
                    }
                }
                sr.Close();
            }

            #region 恢复数据库

            #region 先恢复全备集数据
            LogProcess.LogProcessWork(yqname, " 正在检测原有数据路径...");
            // The current data folder is renamed with a timestamp suffix rather than deleted, and
            // only when a full backup was chosen, so the old data remains on disk.
            if (_fullfile.Length > 0 && Directory.Exists(dbpathFile) == true)
            {
                LogProcess.LogProcessWork(yqname, " 正在备份原有数据路径...");
                Directory.Move(dbpathFile, dbpathFile + System.DateTime.Now.ToString("yyyy-MM-dd@HH#mm#ss"));
            }

            LogProcess.LogProcessWork(yqname, " 正在恢复全备数据...");
            // The old folder has to be moved away first, because Directory.Move fails when the
            // destination already exists.
            if (_fullfile.Length > 0) Directory.Move(_fullfile, dbpathFile);
            LogProcess.LogProcessWork(yqname, " 正在恢复全备数据(完成)...");

            #endregion

            // Increments are replayed in index order after the full backup is in place.
            if (IncrList.Count > 0)
            {
                LogProcess.LogProcessWork(yqname, " 正在恢复增量数据...");
                DriverIncrWriterClass _writedbfile = new DriverIncrWriterClass();

                for (int i = 0; i < IncrList.Count; i++)
                {
                    _writedbfile._WriteIncrFilesData(IncrList[i].ToString(),yqname);
                }

                LogProcess.LogProcessWork(yqname, " 正在恢复增量数据(完成)...");
            }

            // The staging folder, including any backups that were not chosen, is removed after the
            // restore.
            if (Directory.Exists(savepath) == true)
            {
                LogProcess.LogProcessWork(yqname, " 正在清理缓存数据...");
                Directory.Delete(savepath, true);
                LogProcess.LogProcessWork(yqname, " 正在清理缓存数据(完成)...");
            }

            LogProcess.LogProcessWork(yqname, " 恢复完成!");

            #endregion

            

        }
        }
        finally
        {
            _windowsSevice.StartService(yqname, "OracleService" + dbclass.dbname.ToUpper());
        }


        // Marks the task finished and asks the state server to stop it, then waits a second before
        // the final log line.
        _PublicServerClass.YqState(yqname, "f");
        _PublicServerClass.RequestYqStateServer(yqname, "stop");


        System.Threading.Thread.Sleep(1000);


        LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
    }

    /// <summary>
    /// 任务暂停检测
    /// </summary>
    /// <returns></returns>
    private bool InterrupProcess()
    {
        // Polls the task state. "start" or any unrecognized value returns true, and "stop" returns
        // false. While the state is "suspend" it keeps polling without a pause until another state
        // appears. A set global flag or an exception returns false.
        bool cd = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                string txt = _PublicServerClass.GetYqState(yqname.Trim());
                if (txt == "stop")
                {
                    cd = false;
                    break;
                }
                if (txt == "start")
                {
                    cd = true;
                    break;
                }
                if (txt == "suspend")
                {
                    cd = false;
                    
                }
                else
                {
                    cd = true;
                    break;
                }
            }
        }
        catch (System.Exception ex)
        {

            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ex.Message + ")...");//记录日志
        }
        return cd;
    }
}
