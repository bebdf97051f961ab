/*
 * Runs the master side of a SQL Server restore to the remote host named by BackUpIP, plus a
 * remote-side worker that stays alive while the task is active. Both classes read their settings
 * from <TaskconfigFilePath><task name>.ini. Both poll the shared task state through GetYqState and
 * the global cnn.allbreak_Sig flag to decide when to pause or stop. SQLServerRestore picks one
 * database from the backup set's bakindex file in its constructor. Its DoWork then clears the
 * remote folder, sends the index, requests database creation, sends the full data files with
 * retries and reconnects, streams the numbered incremental .ql files, and finishes by sending a
 * restoreend marker.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using LogProcessCenterClass;
using PublicCoreDriver;

/// <summary>
/// Holds per-task settings and keeps a worker thread looping until the task state or the global
/// break signal says to stop.
/// </summary>
public class FileBackUpRemoteClass
{
    string yqname;
    string masterip, masterhostname;
    string remoteip, remotehostname, port;
    string remoteDbSavePath;
    /// <summary>
    /// Entries of the SourceData key, split on the [*1sp1*] separator with empty pieces dropped.
    /// </summary>
    string[] dblist = new string[0];
    public string[] serviceList;
    public string[] jgyyexeList;
    ArrayList dbStructList = new ArrayList();
    Tran_Client TranClient = new Tran_Client();
    string jg;
    string jghostname;
    string jgservice;
    string jgyy;
    WindowsServiceClass winServiceClass = new WindowsServiceClass();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    /// <summary>
    /// IP, host name and port are trimmed, but the target path is kept exactly as read; user and
    /// password are read into locals only.
    /// </summary>
    public FileBackUpRemoteClass(string _yqname)
    {
        this.yqname = _yqname;
        this.masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini").Trim();
        this.masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini").Trim();
        this.remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini").Trim();
        this.port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini").Trim();
        string dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini");
        string dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini");
        this.remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini");
        this.dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + this.yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
    }

    ArrayList FileList = new ArrayList();
    cnn PublicCnn = new cnn();
    Hashtable GroupHt = new Hashtable();

    //备机线程
    public void DoWork()
    {
        try
        {
            // The loop continues at a 100 ms pace while the state is "start" or unrecognised. It
            // ends when the break signal is set or InterrupProcess returns false.
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                //检测引擎状态
                if (InterrupProcess() == false) break;
                Thread.Sleep(100);
            }
        }
        catch { }

        // Reached on break, stop or an exception; after a one-second pause the stop is logged and
        // the task state is set to "f".
        Thread.Sleep(1000);
        this.LogProcess.LogProcessWork(this.yqname, " 备机:" + this.remoteip + " 已停止!");
        this._PublicServerClass.YqState(this.yqname, "f");
    }

    /// <summary>
    /// Maps the task state to a go/no-go answer: "stop" gives false, while "start" and any
    /// unrecognised value give true. "suspend" keeps polling with no delay until the state changes.
    /// If the break signal is set during suspension, or GetYqState throws, the result is false.
    /// </summary>
    bool InterrupProcess()
    {
        bool process = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string strgettaskserver = _PublicServerClass.GetYqState(yqname.Trim());
                if (strgettaskserver == "stop")
                {
                    process = false;
                    break;
                }
                else if (strgettaskserver == "start")
                {
                    process = true;
                    break;
                }
                else if (strgettaskserver == "suspend")
                {
                    // No break here, so the state is read again at once; process stays false in
                    // case the break signal ends the wait.
                    process = false;
                }
                else
                {
                    process = true;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + e.Message + ")...");
        }
        return process;
    }
}

/// <summary>
/// Master-side restore pipeline for one SQL Server database; DoWork depends on the constructor
/// having filled BackupSetPath and dbStructList.
/// </summary>
public class SQLServerRestore
{
    string yqname;
    string masterip, remoteip, port;
    string remoteDbSavePath;
    string dbuser;
    string dbpwd;
    string Instance;
    string connectserver = "";
    string doubleactive = "";
    /// <summary>
    /// First SourceData entry, the folder holding bakindex, the full data files and the
    /// &lt;dbname&gt;.Zalvenor folders; stays empty unless SourceData has at least two entries.
    /// </summary>
    string BackupSetPath = "";
    ArrayList dbStructList = new ArrayList();
    Tran_Client TranClient = new Tran_Client();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    PublicDriverClass _publicDriverClass = null;

    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    SQLServerDBClass sqldbclass = new SQLServerDBClass();
    TaskStateClass taskclass = new TaskStateClass();

    string qltmpFilePath = "";
    ArrayList ChcekpointOp = new ArrayList();
    /// <summary>
    /// Number of highest-numbered .ql files held back from each incremental send; stays 0 when
    /// SaveCount cannot be converted.
    /// </summary>
    int savecount = 0;

    public SQLServerRestore(string _yqname)
    {
        yqname = _yqname;
        // The per-task log folder is created if absent, and qltmpFilePath points into it with a
        // trailing backslash.
        if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = System.Windows.Forms.Application.StartupPath + "\\log\\" + yqname + "\\";

        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string[] sTemp = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        this.doubleactive = IniFile.LyIniReadValue("Master", "doubleactive", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        this.connectserver = this.masterip;
        // Example: MasterIP h with Instance SQL1 gives h\SQL1; a blank instance leaves the bare
        // IP.
        if (Instance.Trim() != "") this.connectserver = this.connectserver + "\\" + Instance;

        string strsavecount = IniFile.LyIniReadValue("Master", "SaveCount", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        try
        {
            // A value Convert.ToInt32 rejects is logged and savecount keeps 0, so every
            // incremental file is sent.
            savecount = Convert.ToInt32(strsavecount);
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 读取SaveCount错误..." + ex.Message);
        }

        // SourceData must hold the backup set path and then the database name; with fewer entries
        // dbStructList stays empty and DoWork sends no database files.
        if (sTemp.Length > 1)
        {
            this.BackupSetPath = sTemp[0].Trim(); //备份全集路径
            if (File.Exists(Path.Combine(BackupSetPath, "bakindex")))
            {
                // bakindex holds records split by [*1sp1*], each a database name followed by its
                // data file paths split by [*2sp2*].
                string dbfileset = File.ReadAllText(Path.Combine(BackupSetPath, "bakindex"));
                string[] dbfilesetlist = dbfileset.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < dbfilesetlist.Length; i++)
                {
                    string strtemp = dbfilesetlist[i].Trim();
                    string[] strtemparray = strtemp.Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (strtemparray.Length > 0)
                    {
                        string dbname = strtemparray[0].Trim();
                        string datafiles = "";
                        for (int j = 1; j < strtemparray.Length; j++)
                        {
                            // Example: "db1[*2sp2*]D:\d\db1.mdf[*2sp2*]D:\d\db1_log.ldf" gives
                            // dbname db1 and datafiles "D:\d\db1.mdf*D:\d\db1_log.ldf*", trailing
                            // star included.
                            datafiles = datafiles + strtemparray[j].Trim() + "*";
                        }

                        if (sTemp[1].Trim() == dbname.Trim())
                        {
                            DbStructPara dbp = new DbStructPara(datafiles, "", dbuser, dbpwd, dbname);
                            this.dbStructList.Add(dbp);
                            // Only the first record whose name matches the second SourceData entry
                            // is kept, so dbStructList holds at most one entry.
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the whole transfer on one connection, reconnecting where sends fail. Afterwards it
    /// calls YqListProcess with "stop" whether or not the first connection succeeded, unless master
    /// and remote IPs are equal.
    /// </summary>
    public void DoWork()
    {
        string strInfo = "";
        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        // Nstream is null when the first connect fails; only the connected branch uses it.
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");

            string sql = "";
            string dbnamesql = "";
            for (int i = 0; i < dbStructList.Count; i++)
            {
                if (cnn.allbreak_Sig == 1) break;

                DbStructPara dbp = (DbStructPara)dbStructList[i];

                // Only the file names are kept: "D:\d\db1.mdf*D:\d\db1_log.ldf*" becomes
                // "db1.mdf*db1_log.ldf*", and the empty piece after the trailing star is skipped.
                string[] dbp_dbname_Array = dbp.dbpathFile.Split('*');
                string dbp_dbname = "";
                LogProcess.LogProcessWork(yqname, " 备机正在清理数据库" + dbp.dbname);
                for (int j = 0; j < dbp_dbname_Array.Length; j++)
                {
                    if (dbp_dbname_Array[j].Trim() != "")
                        dbp_dbname = dbp_dbname + dbp_dbname_Array[j].Trim().Substring(dbp_dbname_Array[j].Trim().LastIndexOf("\\") + 1) + "*";
                }

                // Across databases dbnamesql grows as "db1*db2*" and sql as
                // "db1.mdf*db1_log.ldf*#db2.mdf*#", one '#' group per database in matching order.
                dbnamesql = dbnamesql + dbp.dbname + "*";

                sql = sql + dbp_dbname + "#";

                // Asks the remote side to delete all files in <TargetPath>\<dbname>.Zalvenor
                // before new files arrive; the reply is only logged.
                strInfo = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[RequestDelDirFiles]", "t" + Path.Combine(remoteDbSavePath, dbp.dbname + ".Zalvenor") + "[*1sp1*]" + "*.*"));
                LogProcess.LogProcessWork(yqname, " 清理备份集..." + strInfo);
            }

            try
            {
                // Every SendFile in this method follows a [RequestReceiveFile] header; a failed
                // header send is swallowed and SendFile still runs.
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
            }
            catch { }
            // The index goes to TargetPath before the create request that names the same databases
            // and files.
            strInfo = TranClient.SendFile(TcClient, Nstream, Path.Combine(BackupSetPath, "bakindex"), Path.Combine(remoteDbSavePath, "bakindex"));
            LogProcess.LogProcessWork(yqname, " 传输索引文件" + Path.Combine(BackupSetPath, "bakindex").Trim() + "(" + strInfo.Replace("true", "成功") + ")!");

            // The create request carries the task name, the database names and the per-database
            // file-name groups built above.
            strInfo = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SqlServerDbCreate]", "t" + yqname + "[dbname]" + dbnamesql + "[datafile]" + sql));
            LogProcess.LogProcessWork(yqname, " " + strInfo);

            //请求从远程服务器上准备接收数据库文件
            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFileList]", "t" + yqname + "[dbfile]" + sql));
            // Full data files are read from the backup set folder by file name only, not from the
            // directories recorded in bakindex.
            for (int i = 0; i < dbStructList.Count; i++)
            {
                if (cnn.allbreak_Sig == 1) break;

                DbStructPara dbp = (DbStructPara)dbStructList[i];

                string[] dbp_dbname_Array = dbp.dbpathFile.Split('*');
                for (int j = 0; j < dbp_dbname_Array.Length; j++)
                {
                    string localFilepath = dbp_dbname_Array[j].Trim();
                    if (localFilepath.Trim() != "")
                    {
                        localFilepath = Path.Combine(BackupSetPath, localFilepath.Substring(localFilepath.LastIndexOf("\\") + 1));
                        // Each round makes up to 10 send attempts and ends at the first that
                        // returns "true". The loop ends on stop, the global break signal, or a sent
                        // file.
                        while (true)
                        {
                            if (cnn.allbreak_Sig == 1) break;
                            bool OpProcess = InterrupProcess();

                            if (OpProcess == false) break; //检测引擎状态

                            for (int k = 0; k < 10; k++)
                            {
                                OpProcess = InterrupProcess();
                                if (OpProcess == false) break; //检测引擎状态
                                LogProcess.LogProcessWork(yqname, " 正在传输数据库文件" + localFilepath.Trim());
                                
                                try
                                {
                                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                                }catch{}

                                // Path.Combine above joins with the system's separator, so the file name is
                                // taken with Path.GetFileName.
                                strInfo = TranClient.SendFile(TcClient, Nstream, localFilepath, remoteDbSavePath + "\\" + Path.GetFileName(localFilepath));
                                LogProcess.LogProcessWork(yqname, " 传输数据库文件" + localFilepath.Trim() + "(" + strInfo.Replace("true", "成功") + ")!");
                                if (strInfo.Trim() == "true") break;

                                // A dropped socket after a failed send replaces both client and
                                // stream, so later attempts use the new connection; a failed
                                // reconnect is only logged and the attempts go on.
                                if (TcClient.Client.Connected == false)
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

                            if (strInfo.Trim() == "true") break;
                        }
                    }
                }
            }

            // For each database, a dropped connection after the incremental send triggers a
            // reconnect and a fresh send of that database's .ql set. An exception is logged and
            // retried after 20 ms; a stop state ends the loop.
            for (int i = 0; i < dbStructList.Count; i++)
            {
                while (true)
                {
                    try
                    {
                        if (InterrupProcess() == false) break;

                        DbStructPara dbp = (DbStructPara)dbStructList[i];

                        // The incremental ".ql" files are read from the folder "<dbname>.Zalvenor"
                        // inside the backup set. The same name is cleared on the standby earlier.
                        string localFilepath = Path.Combine(BackupSetPath, dbp.dbname + ".Zalvenor");

                        //增量数据恢复
                        _SendIncrFilesData(localFilepath, TcClient, Nstream, remoteDbSavePath);

                        if (TcClient.Client.Connected == false)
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
                        else break;
                    }
                    catch (Exception ex)
                    {
                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + ex.Message + "..");
                    }

                    Thread.Sleep(20);
                }
            }
            // The end marker is a local file in the application folder, written with "end" and
            // sent as TargetPath\restoreend after all databases.
            string restoreendfile = Path.Combine(Application.StartupPath, "restoreend");
            File.WriteAllText(restoreendfile, "end");
            try
            {
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
            }
            catch { }
            strInfo = TranClient.SendFile(TcClient, Nstream, restoreendfile, Path.Combine(remoteDbSavePath, "restoreend"));
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }

        if (masterip.Trim() != remoteip.Trim())
            _PublicServerClass.YqListProcess(yqname, "stop");
    }

    /// <summary>
    /// Same state mapping as the remote worker's InterrupProcess: false on "stop", on a break
    /// signal during "suspend" or on an exception, and true otherwise.
    /// </summary>
    bool InterrupProcess()
    {
        bool process = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string strgettaskserver = _PublicServerClass.GetYqState(yqname.Trim());
                if (strgettaskserver == "stop")
                {
                    process = false;
                    break;
                }
                else if (strgettaskserver == "start")
                {
                    process = true;
                    break;
                }
                else if (strgettaskserver == "suspend")
                {
                    process = false;
                }
                else
                {
                    process = true;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + e.Message + ")...");
        }
        return process;
    }

    /// <summary>
    /// Sends numbered .ql files from LocalPath in numeric order, holding back the highest savecount
    /// of them, and stops at the first send that does not return "true".
    /// </summary>
    private void _SendIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        string strInfo = "";
        try
        {
            DirectoryInfo d = new DirectoryInfo(LocalPath.Trim());
            FileInfo[] d_f_dir = d.GetFiles("*.ql");
            // An empty folder returns at once; a missing folder makes GetFiles throw
            // DirectoryNotFoundException, which is logged below.
            if (d_f_dir.Length <= 0) return;

            ArrayList templist = new ArrayList();
            foreach (FileInfo di in d_f_dir)
            {
                // Names must be integers: a file such as a.ql throws FormatException before
                // anything is sent, and the whole call is logged as an error.
                templist.Add(Convert.ToInt32(di.Name.Replace(".ql", "").Trim()));
            }
            // Integer sort puts 2 before 10, which a string sort would not.
            templist.Sort();

            // Example: files 1 to 5 with savecount 2 send 1, 2 and 3; with savecount 5 or more
            // nothing is sent. No file is removed here, so a repeat call starts again from the
            // lowest number.
            for (int i = 0; i < templist.Count - savecount; i++)
            {
                bool OpProcess = InterrupProcess();
                if (OpProcess == false) break; //检测引擎状态

                string SourcePathFile = LocalPath.Trim() + "\\" + templist[i].ToString() + ".ql";
                string DestinationPathFile = templist[i].ToString() + ".ql";

                if (cnn.allbreak_Sig == 1) break;
                // Incremental headers use the value "sqlserver" where full files use "while". A
                // failure here is not caught locally and ends the call through the outer catch.
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                strInfo = TranClient.SendFile(TcClient, Nstream, SourcePathFile.Trim(), SavePath + "\\" + DestinationPathFile.Trim());
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "恢复增量数据(" + strInfo.Replace("true", "成功") + ")...");

                if (strInfo != "true")
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 恢复增量数据发生错误(" + e.Message + ")...");
        }
    }
}
