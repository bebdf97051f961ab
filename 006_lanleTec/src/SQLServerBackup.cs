/*
 * Replicates SQL Server database files from the master to a remote backup host over one TCP
 * connection, then streams incremental change files. The constructor reads the task's ini
 * settings, registers each database for checkpoint handling and builds one DbStruct per database.
 * DoWork then runs in fixed order. First it asks the remote side to clear the old backup sets,
 * create or register the databases, and receive a "bakindex" list. Next it clears the local cache
 * and registers the first database's folder with PublicDriverClass, so .ql change files start
 * collecting in the task's temp folder. It then copies and sends each full data file with retries,
 * and afterwards loops sending .ql files until the task is stopped. Finally it undoes the driver
 * registration and the checkpoint entries it set.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using  sytemex;
using LogProcessCenterClass;
using PublicCoreDriver;


public class SQLServerBackup
{
    private string yqname;
    private string masterip;
    private string remoteip;
    private string port;
    private string remoteDbSavePath;
    private string dbuser;
    private string dbpwd;
    private string Instance;
    /// <summary>
    /// Either the master IP alone or "ip\instance"; it is passed to every DbStruct as its server.
    /// </summary>
    private string connectserver="";
    private string doubleactive = "";
    private string Tasktype = "";
   

    private ArrayList dbStructList = new ArrayList();

    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();

    private cnn PublicCnn = new cnn();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private PublicDriverClass _publicDriverClass=null;

    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    private SQLServerDBClass sqldbclass = new SQLServerDBClass();
    private TaskStateClass taskclass = new TaskStateClass();

    /// <summary>
    /// The per-task folder "&lt;startup&gt;\log\&lt;task&gt;\". It holds the temporary copies of
    /// the full files, the bakindex file, and the numbered .ql change files picked up by
    /// _SendIncrFilesData.
    /// </summary>
    private string qltmpFilePath = "";

    /// <summary>
    /// Only the databases this instance newly registered for checkpoint handling go here, so the
    /// release at the end of DoWork leaves alone entries that another task already held.
    /// </summary>
    private ArrayList ChcekpointOp = new ArrayList();

    public SQLServerBackup(string _yqname)
    {
        yqname = _yqname;
        
        // The temp folder must exist before the driver is told to save into it and before bakindex
        // is written.
        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        { 
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";

        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
       
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string[] dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        doubleactive = IniFile.LyIniReadValue("Master", "doubleactive", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        
        
        connectserver = masterip;
        if (Instance.Trim() != "")
            connectserver = connectserver + "\\" + Instance;
        for (int i = 0; i < dblist.Length; i++)
        {
            if (dblist[i].Trim() != "")
            {
                string dbne = dblist[i].Trim();

                // Registers a database only if it is not already registered, and records it only
                // when the set call reports success.
                if (taskclass.GetMssqlDbForChcekPoint(dbne.Trim()) == false)
                {
                    if(taskclass.SetMssqlDbForChcekPoint(dbne.Trim())==true)                    
                      ChcekpointOp.Add(dbne.Trim());
                }
               
                // Brackets the name when its first character is found in cnn.number. Substring(0,
                // 1) is safe here because blank names were skipped above.
                if (cnn.number.IndexOf(dbne.Substring(0, 1)) >= 0)
                    dbne = "[" + dbne + "]";
              
                DbStruct dbstruct = new DbStruct(connectserver, dbuser, dbpwd, dbne);
                dbStructList.Add(dbstruct);
            }
        }
    }
    /// <summary>
    /// If the first connection fails, this only logs the failure and sets state "f"; there is no
    /// retry at this point.
    /// </summary>
    public void DoWork()
	{
		string ret = "";
		LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip+ "正在连接备机:" + remoteip.Trim() + "...");
		TcpClient tcpClient = this.TranClient.ConnectNet(this.remoteip.Trim(), this.port.Trim());
		// The stream is null when the connection failed; the else branch at the bottom handles
		// that case.
		NetworkStream ns = tcpClient.Client.Connected ? tcpClient.GetStream() : null;
		if (tcpClient.Client.Connected)
		{
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            string Filesinfo_str= "";
            string Dbnameinfo_str = "";
            string Createinfo_str = "";

			int ii = 0;
		
			// For each database, builds three descriptors from the file names without their
			// folders, and asks the remote side to clear that database's backup-set folder.
			while (ii< this.dbStructList.Count  )
			{
                if (cnn.allbreak_Sig == 1)
                    break;
				DbStruct dbStruct = (DbStruct)this.dbStructList[ii];
				string[] dbpath = dbStruct.dbpathFile.Split(new char[]
				{
					'*'
				});
				string mdbclr = "";
                LogProcess.LogProcessWork(yqname, " 备机正在清理数据库" + dbStruct.dbname);
                // For example, database "Sales" with dbpathFile
                // "D:\d\Sales.mdf*D:\d\Sales_log.ldf" adds
                // "Sales[*2sp2*]Sales.mdf[*2sp2*]Sales_log.ldf[*2sp2*][*1sp1*]" to Createinfo_str,
                // "Sales*" to Dbnameinfo_str and "Sales.mdf*Sales_log.ldf*#" to Filesinfo_str.
                Createinfo_str = Createinfo_str + dbStruct.dbname + "[*2sp2*]";
				
				for (int j = 0; j < dbpath.Length; j++)
				{
					if (dbpath[j].Trim() != "")
					{
						mdbclr = mdbclr + dbpath[j].Trim().Substring(dbpath[j].Trim().LastIndexOf("\\") + 1) + "*";
                        Createinfo_str = Createinfo_str + dbpath[j].Trim().Substring(dbpath[j].Trim().LastIndexOf("\\") + 1) + "[*2sp2*]";
				    }
                }

                Createinfo_str = Createinfo_str + "[*1sp1*]";
                Dbnameinfo_str = Dbnameinfo_str + dbStruct.dbname + "*";
                Filesinfo_str = Filesinfo_str + mdbclr + "#";
                // Requests deletion of "*.*" inside remoteDbSavePath\<dbname>.Zalvenor, so earlier
                // backup files don't mix with the new full copy.
                ret = TranClient.Get_Info(tcpClient, PublicCnn.FormatTitleInfo("[RequestDelDirFiles]", "t" + System.IO.Path.Combine(remoteDbSavePath, dbStruct.dbname + ".Zalvenor") + "[*1sp1*]" + "*.*"));
                LogProcess.LogProcessWork(yqname, " 清理备份集..." + System.IO.Path.Combine(remoteDbSavePath, dbStruct.dbname + ".Zalvenor") + ret);

                ii++;
			}

            // The create request is sent only for task type "1"; the registration request below is
            // sent for every type.
            if (Tasktype.Trim() == "1")
            {
                ret = TranClient.Get_Info(tcpClient, PublicCnn.FormatTitleInfo("[SqlServerDbCreate]", "t" + yqname + "[dbname]" + Dbnameinfo_str + "[datafile]" + Filesinfo_str));
                LogProcess.LogProcessWork(yqname, " " + ret);
            }

            // bakindex holds the Createinfo_str list. It is written locally and then sent to the
            // same name under the remote target path.
            File.WriteAllText(Path.Combine(qltmpFilePath, "bakindex"), Createinfo_str);
            try
            {
                // Each SendFile is preceded by a RequestReceiveFile header. A failure sending the
                // header is ignored, so SendFile is still tried and its result decides success.
                buff_process.Send_tcpc_Client(tcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
            }
            catch { }
            ret = TranClient.SendFile(tcpClient, ns, Path.Combine(qltmpFilePath, "bakindex"), Path.Combine(remoteDbSavePath, "bakindex"));
            LogProcess.LogProcessWork(yqname, " 传输数据库文件" + Path.Combine(qltmpFilePath, "bakindex").Trim() + "(" + ret.Replace("true", "成功") + ")!");
          

             //汇报状态
            ret = TranClient.Get_Info(tcpClient, PublicCnn.FormatTitleInfo("[RequestmssqlReg]", "t" + yqname + "[dbname]" + Dbnameinfo_str + "[datafile]" + Filesinfo_str));
            LogProcess.LogProcessWork(yqname, " " + ret);

            TranClient.Get_Info(tcpClient, PublicCnn.FormatTitleInfo("[SendSqlServerDbFileList]", "t" + yqname + "[dbfile]" + Filesinfo_str));
            // Before the driver starts writing change files, old .ql and .qs files are deleted
            // from the cache so stale increments are never sent. Each deletion failure is logged
            // and skipped.
            if (dbStructList.Count > 0)
            {
                LogProcess.LogProcessWork(yqname, " 开始清理缓存...");

                string[] ax = Directory.GetFiles(qltmpFilePath);

                for (ii = 0; ii < ax.Length; ii++)
                {
                    try
                    {
                        // IndexOf(...) > 0 matches ".ql" or ".qs" anywhere in the path after its
                        // first character, not only as the extension.
                        if (ax[ii].Trim().IndexOf(".ql") > 0 || ax[ii].Trim().IndexOf(".qs") > 0)
                        {
                            System.IO.FileInfo di = new System.IO.FileInfo(ax[ii]);
                            di.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + ex.Message + ").");
                    }
                }

                this.LogProcess.LogProcessWork(yqname, " 清理缓存完成.");

                // Only the folder of the first database's first file is registered for monitoring.
                // The stop section at the end removes exactly this path and qltmpFilePath and
                // decrements PathCount, so both places must pick the same entry.
                DbStruct dbStruct = (DbStruct)dbStructList[0];
                string[] dbpath = dbStruct.dbpathFile.Split(new char[]
				{
					'*'
				});
                string mdbpath = dbpath[0].Trim();
                PublicDriverClass.PathCount++;
                PublicDriverClass.MonitorPath.Add(mdbpath.Substring(0, mdbpath.LastIndexOf("\\")));
                PublicDriverClass.SavePath.Add(qltmpFilePath);
                PublicDriverClass.Update();
                this.LogProcess.LogProcessWork(yqname, " 已开启缓存检测增量数据...");
            }
            // Sends the full copy of every file of every database, one file at a time.
            for(int ix=0;ix<this.dbStructList.Count;ix++)
			{
				if (cnn.allbreak_Sig == 1)
                    break;
				DbStruct dbStruct = (DbStruct)this.dbStructList[ix];
				string[] dbpath = dbStruct.dbpathFile.Split(new char[]
				{
					'*'
				});
				for (int j = 0; j < dbpath.Length; j++)
				{
				    string dbpathf = dbpath[j].Trim();
                    if (dbpathf.Trim() != "")
					{
						 // Outer loop: copy the live file into the cache, then try to send the
						 // copy. If all ten send attempts fail, it copies again and retries, until
						 // a send succeeds or the task is stopped.
						 while (true)
						{
                            if (cnn.allbreak_Sig == 1)
                                break;
							if (!this.InterrupProcess())
							{
								break;
							}
                            LogProcess.LogProcessWork(yqname, " 正在缓冲数据库文件" + dbpathf.Trim());

                            try
                            {
                                // Removes a leftover copy from an earlier attempt before copying
                                // again. A failed delete is ignored.
                                if (System.IO.File.Exists(qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1)) == true)
                                    System.IO.File.Delete(qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1));
                            }
                            catch { }
                            TelveNor.QYMLIDLL_USE.copyf(dbpathf, qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1), "YOUR_COPY_KEY");

                            LogProcess.LogProcessWork(yqname, " 缓冲数据库文件" + dbpathf.Trim() + "完成!");

							// Up to 10 send attempts per copy. After a failure, the connection is
							// rebuilt if it dropped, and the new stream is used on the next
							// attempt.
							for (int i = 0; i < 10; i++)
							{
								if (!this.InterrupProcess())
								{
									break;
								}
								
									LogProcess.LogProcessWork(yqname, " 正在传输数据库文件" + dbpathf.Trim() );
									try
									{
                                        buff_process.Send_tcpc_Client(tcpClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
									}
									catch
									{
									}
                                    ret = TranClient.SendFile(tcpClient, ns, qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1), remoteDbSavePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1));
                                    LogProcess.LogProcessWork(yqname, " 传输数据库文件" + dbpathf.Trim() + "(" + ret.Replace("true", "成功") + ")!");
									
                                    // On success the cached copy is deleted and both loops move on
                                    // to the next file.
                                    if (ret.Trim() == "true")
                                    {
                                        if (System.IO.File.Exists(qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1)) == true)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(qltmpFilePath + "\\" + dbpathf.Substring(dbpathf.LastIndexOf("\\") + 1));
                                            }
                                            catch { }
                                        }
                                        break;
                                    }
								
								if (!tcpClient.Client.Connected)
								{
                                    this.LogProcess.LogProcessWork(this.yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
									tcpClient = this.TranClient.ConnectNet(this.remoteip.Trim(), this.port.Trim());
									if (tcpClient.Client.Connected)
									{
										ns = tcpClient.GetStream();
                                        this.LogProcess.LogProcessWork(this.yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
									}
									else
									{
                                        this.LogProcess.LogProcessWork(this.yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
									}
								}
							}
							if (ret.Trim() == "true")
							{
                                break;
							}
						}

					}
				}
			}
			// When doubleactive is "1", waits 2 s and then asks the remote side to load the
			// databases.
			if (doubleactive.Trim() == "1")
			{
                System.Threading.Thread.Sleep(2000);
                ret = TranClient.Get_Info(tcpClient, PublicCnn.FormatTitleInfo("[SqlServerLoad]", "t" + yqname ));
                LogProcess.LogProcessWork(yqname, " " + ret);
			}

            // Incremental phase: every ~20 ms, sends whatever .ql files are waiting, and
            // reconnects if the link dropped. Exceptions are logged and the loop continues, so
            // only stop or the global break ends it.
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                    break;
                try
                {
                    if (!this.InterrupProcess())
                    {
                        break;
                    }
                    this._SendIncrFilesData(qltmpFilePath, tcpClient, ns, remoteDbSavePath);

                    if (!tcpClient.Client.Connected)
                    {
                        cnn.write_log("主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                         LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
                        tcpClient = this.TranClient.ConnectNet(this.remoteip.Trim(), this.port.Trim());
                        if (tcpClient.Client.Connected)
                        {
                            ns = tcpClient.GetStream();
                            this.LogProcess.LogProcessWork(this.yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
                        }
                        else
                        {
                        
                            this.LogProcess.LogProcessWork(this.yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogProcess.LogProcessWork(this.yqname, "主机:" + this.masterip + " " + ex.Message + "..");
                }
                System.Threading.Thread.Sleep(20);
            }
          

            // Undoes the monitor registration made before the full copy, using the same
            // first-database path.
            if (this.dbStructList.Count > 0)
            {
                DbStruct dbStruct2 = (DbStruct)this.dbStructList[0];
			    string[] jdbpath = dbStruct2.dbpathFile.Split(new char[]
			    {
				    '*'
			    });
			    string mdbpath2 = jdbpath[0].Trim();
			    PublicDriverClass.PathCount--;
                PublicDriverClass.MonitorPath.Remove(mdbpath2.Substring(0, mdbpath2.LastIndexOf("\\")));
                PublicDriverClass.SavePath.Remove(qltmpFilePath);
			    PublicDriverClass.Update();
            }
            // Releases the checkpoint entries that this instance set.
            for (int ic = 0; ic < ChcekpointOp.Count; ic++)
                taskclass.RemoveMssqlDbForChcekPoint(ChcekpointOp[ic].ToString());
			LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
			
		}
		else
		{
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
		}
        // Runs on every exit path, including a failed first connection.
        this._PublicServerClass.YqState(this.yqname, "f");
	}

    /// <summary>
    /// Returns true for "start" and for any unrecognised state, and false for "stop", for the
    /// global break signal, or when reading the state throws. On "suspend" it keeps re-reading
    /// until the state changes.
    /// </summary>
    private bool InterrupProcess()
    {
        bool result = false;
        try
        {
            while (true)
            {
                string yq_zt;
                if (cnn.allbreak_Sig == 1)
                    break;
                yq_zt = this._PublicServerClass.GetYqState(this.yqname.Trim());
                
                if (yq_zt == "stop")
                {
                    result = false;
                    break;
                }
                if (yq_zt == "start")
                {
                    result = true;
                    break;
                }
                if (yq_zt == "suspend")
                {
                    result = false;
                }
                else
                {
                    result = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            this.LogProcess.LogProcessWork(this.yqname, " 备机:" + this.masterip + " 检测引擎状态错误(" + ex.Message + ")...");
        }
        return result;
    }
   

    /// <summary>
    /// Sends the pending .ql change files in numeric order. Each file is deleted locally once its
    /// send returns "true". The first failure stops the pass, so that file and all later ones wait
    /// for the next call and the order is kept.
    /// </summary>
    private void _SendIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath)
    {
        string ret = "";
        try
        {
            DirectoryInfo dir = new DirectoryInfo(LocalPath.Trim());
            FileInfo[] fileinfo = dir.GetFiles("*.ql");
            if (fileinfo.Length <= 0)
                return;
            System.Collections.ArrayList files_a = new ArrayList();
            foreach (FileInfo fi in fileinfo)
            {
               // File names must be integers. "12.ql" becomes 12, while a non-numeric name throws,
               // and the outer catch logs it and abandons the whole pass.
               files_a.Add(Convert.ToInt32(fi.Name.Replace(".ql","").Trim()));
            }
             // Sorts numerically, so 2.ql is sent before 10.ql; a string sort would put 10 first.
             files_a.Sort();

             for (int i = 0; i < files_a.Count; i++)
            {
               bool isStoped = this.InterrupProcess();
                if (!isStoped) 
                {
                    break;
                }
                string locaf=LocalPath.Trim() + "\\" +  files_a[i].ToString() + ".ql";
                string savef=files_a[i].ToString() + ".ql";
                if (cnn.allbreak_Sig == 1)
                    break;
                // Every file is announced with a RequestReceiveFile header marked "sqlserver" and
                // is saved remotely under the same N.ql name.
                this.buff_process.Send_tcpc_Client(TcClient, 10000, this.PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                ret = TranClient.SendFile(TcClient, Nstream, locaf.Trim(), SavePath + "\\" + savef.Trim());
                LogProcess.LogProcessWork(yqname, "主机:" + masterip + "同步增量数据(" + ret.Replace("true", "成功") + ")...");
                if (ret != "true")
                {
                    break;
                }
                try
                {
                    // Deleting after a successful send keeps the file from being sent again on the
                    // next pass. A failed delete is ignored.
                    System.IO.File.Delete(locaf); 
                }
                catch { }
            }
               
           
        }
        catch (Exception ex)
        {
            this.LogProcess.LogProcessWork(this.yqname, "主机:" + this.masterip + " 数据同步中发生错误(" + ex.Message + ")...");
        }

    }



}
