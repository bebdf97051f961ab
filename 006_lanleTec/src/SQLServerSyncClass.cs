/*
 * Mirrors one engine's SQL Server databases from the master to a backup host over TCP. The
 * constructor reads the engine's ini file, builds one DbStruct per configured database and
 * registers each database for checkpoint tracking. SyncWork connects and asks the backup to
 * prepare the databases, then copies each database file through a local cache directory and sends
 * it, and optionally requests a load. After that it loops sending incremental .ql and .qs files
 * until the global stop signal or a stop state. InterrupProcess gates each send step on the engine
 * state, and on exit SyncWork undoes the checkpoint registrations and the monitored-path
 * registration it made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;

using sytemex;
using wrtof;
using System.Management;
using System.Security.Principal;
using LogProcessCenterClass;
using PublicCoreDriver;


/// <summary>
/// 微软SQLSERVER数据库件同步
/// </summary>
public class SQLServerSyncClass
{
    /// <summary>
    /// Engine name; it names both the cache subdirectory under log and the ini file that the
    /// constructor reads.
    /// </summary>
    private string yqname;//引擎名
    private string masterip;//主机IP
    private string remoteip;//备机IP
    private string port;//端口
    private string remoteDbSavePath;//远程文件存储路径
    private string dbuser;
    private string dbpwd;
    /// <summary>
    /// Master IP, plus "\" and the instance name when one is configured; every DbStruct is built
    /// with this value.
    /// </summary>
    private string connectserver = "";
    private string Instance;
    /// <summary>
    /// Read from the ini; only the value "1" makes SyncWork send the load request after the full
    /// copy.
    /// </summary>
    private string doubleactive="";
    /// <summary>
    /// One DbStruct per non-empty database name from SourceData, in ini order; the first entry
    /// alone decides the directory that SyncWork registers for monitoring.
    /// </summary>
    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();
    private cnn PublicCnn = new cnn();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private PublicDriverClass _publicDriverClass=null;
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    private SQLServerDBClass sqldbclass = new SQLServerDBClass();
    private TaskStateClass taskclass=new TaskStateClass();
    /// <summary>
    /// Cache directory path, ending in a backslash; it holds cached copies of database files,
    /// numbered .ql increment files and .qs size-list files.
    /// </summary>
    private string qltmpFilePath = "";//缓冲文件路径(4.2版本无此判断关键)
    /// <summary>
    /// Plain (unbracketed) names of the databases this instance itself registered for checkpoint;
    /// RemoveMssqlDbForChcekPoint unregisters only these, so databases that were already registered
    /// stay registered.
    /// </summary>
    private ArrayList ChcekpointOp = new ArrayList();//记录执行过Chechpoint的库
    //构造函数
    public SQLServerSyncClass(string _yqname)
    {
        yqname = _yqname;
        //创建缓冲目录
        if (!System.IO.Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            System.IO.Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }

        // The trailing backslash matters because later code appends file names to this path
        // directly.
        this.qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
        //初始化
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string source = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData holds database names joined by the separator token; empty pieces are dropped,
        // so "a", separator, separator, "b" yields two names.
        string[] strArr = source.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        doubleactive = IniFile.LyIniReadValue("Master", "doubleactive", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        connectserver = masterip;
        // For example, host "h" and instance "inst" give "h\inst"; with an empty instance the bare
        // host is used.
        if (Instance.Trim() != "")
            connectserver = connectserver + "\\" + Instance;

        for (int i = 0; i < strArr.Length; i++)
        {
            if (strArr[i].Trim() != "")
            {
                string dbname = strArr[i].Trim();//数据库名
                //判断是否在挂载点下
                bool isexist = taskclass.GetMssqlDbForChcekPoint(dbname.Trim());
                if (!isexist)
                {
                    //创建挂载点
                    isexist = taskclass.SetMssqlDbForChcekPoint(dbname.Trim());
                    if (isexist)
                        ChcekpointOp.Add(dbname.Trim());
                }
                //处理有些库名开头为数字的情况
                if (cnn.number.IndexOf(dbname.Substring(0, 1)) >= 0)
                    dbname = "[" + dbname + "]";
                DbStruct dbs = new DbStruct(connectserver, dbuser, dbpwd, dbname);
                dbStructList.Add(dbs);

            }
        }
    }
    //处理业务
    public void SyncWork()
    {
        string retStr = "";
        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());//连接备机
        // The stream is null when the first connection failed; that case only reaches the failure
        // log at the end.
        NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
        if (TcClient.Client.Connected)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            //将数据库文件路径，数据库名称发送到远程
            /*先清理数据库，然后再写入数据*/
            string dbpathlst = "";
            string dbnamelst = "";
            // Builds the lists for the backup: dbnamelst is like "a*b*", and dbpathlst holds each
            // database's bare file names joined by '*' and closed by '#', e.g.
            // "a.mdf*a_log.ldf*#b.mdf*#". A stop signal ends the loop early and leaves later
            // databases out.
            for (int i = 0; i < dbStructList.Count && cnn.allbreak_Sig != 1; i++)
            {
                DbStruct dbs = (DbStruct)dbStructList[i];
                // dbpathFile holds full file paths separated by '*'; the text after the last
                // backslash is the bare file name.
                string[] dbpathArr = dbs.dbpathFile.Split('*');
                string dbfilehead = "";
                LogProcess.LogProcessWork(yqname, " 备机正在清理数据库" + dbs.dbname);
                for (int j = 0; j < dbpathArr.Length; j++)
                {
                    if (dbpathArr[j].Trim() != "")
                        dbfilehead += dbpathArr[j].Trim().Substring(dbpathArr[j].Trim().LastIndexOf("\\") + 1) + "*";
                }
                dbnamelst += dbs.dbname + "*";
                dbpathlst += dbfilehead + "#";  //DATAFILE

            }
            // The create request must come before the file list so that the backup knows the
            // databases first; only this reply is logged.
            retStr = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SqlServerDbCreate]",
                          "t" + yqname + "[dbname]" + dbnamelst + "[datafile]" + dbpathlst));//检查或创建数据库
            LogProcess.LogProcessWork(yqname, " " + retStr);
            TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFileList]",
                       "t" + yqname + "[dbfile]" + dbpathlst));//发送数据库文件路径

            int i_count = 0;
            if (dbStructList.Count > 0)
            {
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
                // Stale .ql and .qs files from an earlier run are deleted before monitoring
                // starts, so they are not sent as new increments; a failed delete is logged and
                // skipped.
                string[] dbfileList = System.IO.Directory.GetFiles(qltmpFilePath);
                for (i_count = 0; i_count < dbfileList.Length; i_count++)
                {
                    if (dbfileList[i_count].Trim().IndexOf(".ql") > 0 || dbfileList[i_count].Trim().IndexOf(".qs") > 0)
                    {
                        try
                        {
                            System.IO.FileInfo filedel = new System.IO.FileInfo(dbfileList[i_count]);
                            filedel.Delete();
                        }

                        catch (Exception ex_del)
                        {
                            LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + ex_del.Message + ").");
                        }

                    }
                }
                LogProcess.LogProcessWork(yqname, " 清理缓存完成.");

                //初始化数据库检测点
                DbStruct dbstmp = (DbStruct)dbStructList[0];
                string[] dbpathArr00 = dbstmp.dbpathFile.Split('*');
                string monitorbackpath00 = dbpathArr00[0].Trim();
                PublicCoreDriver.PublicDriverClass.PathCount++;
                PublicDriverClass.MonitorPath.Add(monitorbackpath00.Substring(0, monitorbackpath00.LastIndexOf("\\")));
                PublicDriverClass.SavePath.Add(qltmpFilePath);
                PublicDriverClass.Update();

                LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
            }
            // Full-copy phase: every non-empty file path is copied to the cache and sent, and the
            // outer while repeats until the send succeeds, InterrupProcess returns false, or the
            // stop signal is set.
            for (i_count = 0; i_count < dbStructList.Count && cnn.allbreak_Sig != 1; i_count++)
            {
                DbStruct dbsc = (DbStruct)dbStructList[i_count];
                string[] dbpathArrc = dbsc.dbpathFile.Split('*');
                for (int j = 0; j < dbpathArrc.Length; j++)
                {
                    string localbackfilenamec = dbpathArrc[j].Trim();
                    if (localbackfilenamec.Trim() != "")
                    {
                        // InterrupProcess blocks while the engine is suspended and returns false
                        // when it is stopped, which skips this file and moves on.
                        while (cnn.allbreak_Sig != 1 && InterrupProcess())// 已停止  已启动 中断状态
                        {
                            LogProcess.LogProcessWork(yqname, " 正在缓冲数据库文件" + localbackfilenamec.Trim());
                            try
                            {
                                // Removes any earlier cached copy first; a failed delete is
                                // ignored.
                                if (System.IO.File.Exists(qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1)))
                                    System.IO.File.Delete(qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1));
                            }
                            catch { }
                            //复制数据库文件到缓冲目录下
                            TelveNor.QYMLIDLL_USE.copyf(localbackfilenamec, qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1), "<COPY_KEY_PLACEHOLDER>");

                            LogProcess.LogProcessWork(yqname, " 缓冲数据库文件" + localbackfilenamec.Trim() + "完成!");
                            // Allows up to ten send attempts per cached copy; after ten failures
                            // the outer loop copies the file again and starts a new round of ten.
                            int icount = 0;//重试十次
                            while (cnn.allbreak_Sig != 1 && InterrupProcess())// 已停止  已启动 中断状态
                            {
                                //=====发送数据库文件
                                LogProcess.LogProcessWork(yqname, " 正在传输数据库文件" + localbackfilenamec.Trim());
                                try
                                {
                                    // Announces a file transfer before each SendFile; any
                                    // exception is ignored.
                                    buff_process.Send_tcpc_Client(TcClient, 1000 * 10, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));//中断流程
                                }
                                catch { }
                                // Sends the cached copy, not the live file, to remoteDbSavePath
                                // under the same bare file name.
                                retStr = TranClient.SendFile(TcClient, Nstream, qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1), remoteDbSavePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1));
                                LogProcess.LogProcessWork(yqname, " 传输数据库文件" + localbackfilenamec.Trim() + "(" + retStr.Replace("true", "成功") + ")!");
                                // Only the exact reply "true" counts as success; the cached copy
                                // is then deleted and the retry loop ends.
                                if (retStr.Trim() == "true")
                                {
                                    if (System.IO.File.Exists(qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1)))
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(qltmpFilePath + "\\" + localbackfilenamec.Substring(localbackfilenamec.LastIndexOf("\\") + 1));
                                        }
                                        catch { }
                                    }
                                    break;
                                }
                                else if (!TcClient.Client.Connected)
                                {
                                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                                    TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
                                    if (TcClient.Client.Connected)
                                    {
                                        Nstream = TcClient.GetStream();
                                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                                    }
                                    else
                                        LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                                }
                                icount++;
                                if (icount >= 10) break;

                            }
                            // Success ends the outer loop for this file; any other result recopies
                            // the file.
                            if (retStr.Trim() == "true")
                                break;

                        }
                    }
                }

            }
            /*非应急需要执行数据库加载*/
            if (doubleactive.Trim() == "1")
            {
                // Waits two seconds and then asks the backup to load the databases; the reply is
                // logged.
                System.Threading.Thread.Sleep(2000);
                retStr = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[SqlServerLoad]", "t" + yqname));
                LogProcess.LogProcessWork(yqname, " " + retStr);
            }
            // Incremental phase: about every 20 ms it sends the cached increments and reconnects
            // when the connection has dropped. It ends on the stop signal or a stop state, and
            // exceptions are logged without leaving the loop.
            while (cnn.allbreak_Sig != 1)
            {
                try
                {
                    // False here means stopped, because InterrupProcess itself waits out a
                    // suspend.
                    if (!InterrupProcess())
                    {
                        break;//不启动

                    }

                    SendIncrFilesData(qltmpFilePath, TcClient, Nstream, remoteDbSavePath);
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
                            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                    }
                }
                catch (Exception ex_send) { LogProcess.LogProcessWork(yqname, "主机:" + masterip + " " + ex_send.Message + ".."); }
                Thread.Sleep(20);

            }
            // Cleanup runs in this order: checkpoints first, then removal of the monitor entries.
            // The path is computed the same way as at registration so that Remove matches the
            // stored strings.
            this.RemoveMssqlDbForChcekPoint();//解挂载点
            if (dbStructList.Count > 0)
            {
                DbStruct dbstmpend = (DbStruct)dbStructList[0];
                string[] dbpathArrend = dbstmpend.dbpathFile.Split('*');
                string monitorbackpathend = dbpathArrend[0].Trim();
                PublicCoreDriver.PublicDriverClass.PathCount--;
                PublicDriverClass.MonitorPath.Remove(monitorbackpathend.Substring(0, monitorbackpathend.LastIndexOf("\\")));
                PublicDriverClass.SavePath.Remove(qltmpFilePath);
                PublicDriverClass.Update();
            }
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
    }
    // 移除检查点
    private void RemoveMssqlDbForChcekPoint()
    {
        for (int i = 0; i < dbStructList.Count; i++)
        {
            DbStruct dbs = (DbStruct)dbStructList[i];
            //检查点登记的是不带方括号的库名
            string plainname = SQLServerDBClass.PlainName(dbs.dbname);
            if (ChcekpointOp.IndexOf(plainname) >= 0 && taskclass.GetMssqlDbForChcekPoint(plainname))
            {
                taskclass.RemoveMssqlDbForChcekPoint(plainname);

            }
        }
    }

    /// <summary>
    /// 中断处理
    /// </summary>
    /// <returns></returns>
    private bool InterrupProcess()
    {
        bool flag = false;//返回值
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string yqstate = _PublicServerClass.GetYqState(yqname.Trim());
                if (yqstate == "stop")
                {
                    flag = false;//停止状态,挂起表示继续监测可写入的路径,
                    break;//不启动
                }
                else if (yqstate == "start")
                {
                    flag = true;//启动状态 监测数据增量，删除已经备份的数据
                    break;//启动	
                }
                else if (yqstate == "suspend")
                {
                    flag = false;
                }
                else
                {
                    flag = true;//中断
                    break;
                }
                Thread.Sleep(50);
            }
        }
        catch (Exception es)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + es.Message + ")...");
        }
        return flag;
    }
    /// <summary>
    /// 发送增量数据
    /// </summary>
    /// <param name="LocalPath">缓冲目录</param>
    private void SendIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        string retStr = "";
        try
        {
            DirectoryInfo d = new DirectoryInfo(LocalPath.Trim());
            FileInfo[] fileInfo = d.GetFiles("*.ql");
            // With no .ql files it returns before writing any .qs file.
            if (fileInfo.Length <= 0) return;
            ArrayList FilesList = new ArrayList();//缓冲目录文件增量数据
            foreach (FileInfo file_c in fileInfo)
            {
                // Each .ql name must parse as an integer; otherwise the exception is caught at the
                // end and the whole call is abandoned. The numeric sort puts 9 before 10, unlike
                // string order.
                FilesList.Add(Convert.ToInt32(file_c.Name.Replace(".ql", "").Trim()));
            }
            FilesList.Sort();
            //==================生成*.qs文件，为了sqlserver数据库进行附加发送一次
            for (int nl = 0; nl < dbStructList.Count; nl++)
            {
                bool flag = InterrupProcess();
                if (!flag) break;

                DbStruct dbstmp = (DbStruct)dbStructList[nl];
                if (dbstmp.dbname.Trim() != "")
                {
                    // Lists each file as name#size followed by '*', e.g.
                    // "a.mdf#1024*a_log.ldf#512*", with sizes read from the live files at this
                    // moment.
                    string qsFileContent = "";
                    string[] dbpathArr = dbstmp.dbpathFile.Split('*');
                    for (int i = 0; i < dbpathArr.Length; i++)
                    {
                        string localbackfilename = dbpathArr[i].Trim();
                        if (localbackfilename.Trim() != "")
                        {
                            FileInfo fmdbfilecur = new FileInfo(localbackfilename);
                            qsFileContent += localbackfilename.Substring(localbackfilename.LastIndexOf("\\") + 1).Trim() + "#" + fmdbfilecur.Length.ToString().Trim() + "*";
                        }

                    }
                    //生成qs缓冲文件
                    System.IO.File.WriteAllText(qltmpFilePath + "\\" + Guid.NewGuid().ToString() + ".qs", qsFileContent);

                }
            }
            //发送*.qs前缀文件
            DirectoryInfo dfileinfo = new DirectoryInfo(LocalPath);
            // Picks up every .qs file in the directory, including leftovers from calls that
            // stopped early.
            FileInfo[] incrFileInfo = dfileinfo.GetFiles("*.qs");
            foreach (FileInfo file_c in incrFileInfo)
            {
                bool flag = InterrupProcess();
                if (!flag) break;
                if (cnn.allbreak_Sig == 1) break;
                buff_process.Send_tcpc_Client(TcClient, 1000 * 10, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));//快速中断流程
                retStr = TranClient.SendFile(TcClient, Nstream, file_c.FullName.Trim(), SavePath + "\\" + file_c.Name.Trim());//文件存储备机全路径
                // A failed file is kept and the loop ends, so the next call sends it again; a
                // successful one is deleted.
                if (retStr != "true")
                {
                    break;//只重试一次
                }
                try
                {
                    file_c.Delete();
                }
                catch
                {
                }
            }
            //==================以下是ql文件发送流程
            for (int j = 0; j < FilesList.Count; j++)
            {
                // Waits while the engine is suspended and stops sending when it is stopped.
                bool flag = InterrupProcess();//等待引擎启动
                if (!flag) break;
                // The path is rebuilt from the parsed integer, so the name sent matches the
                // numeric order used by the sort.
                string fileNamePath = LocalPath.Trim() + "\\" + FilesList[j].ToString() + ".ql";
                string fileName = FilesList[j].ToString() + ".ql";//发送文件名
                if (cnn.allbreak_Sig == 1) break;
                buff_process.Send_tcpc_Client(TcClient, 1000 * 10, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));//快速中断流程
                retStr = TranClient.SendFile(TcClient, Nstream, fileNamePath.Trim(), SavePath + "\\" + fileName.Trim());//文件存储备机全路径
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "同步增量数据(" + retStr.Replace("true", "成功")+")...");
                if (retStr != "true")
                {
                    break;//只重试一次
                }
                try
                {
                    // Deleted only after a "true" reply, so each increment is sent once and is
                    // removed only after the backup confirms it.
                    System.IO.File.Delete(fileNamePath);
                }
                catch { }
            }
        }
        catch (Exception ex_sync)
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + ex_sync.Message + ")...");
        }

    }

}
