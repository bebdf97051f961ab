/*
 * Watches a remote target folder for newly created files and keeps each one open for reading until
 * the task ends. A FileSystemWatcher callback queues the full path of every created file into
 * EvtList under a lock. DoWork drains that queue about once per second, opening each file and
 * parking the handle in the shared FileStreamHandleList. A file that can't be opened stays at the
 * head of the queue and is retried on the next pass. When the task state or the global break
 * signal says stop, DoWork closes every held handle, disposes the watchers and reports state "f".
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using  sytemex;
using LogProcessCenterClass;



public class SQLServerBackUpRemoteClass
{
    /// <summary>
    /// Static, so it is shared by every instance in the process; the cleanup at the end of DoWork
    /// closes every handle in it, including ones added by other instances.
    /// </summary>
    public static ArrayList FileStreamHandleList = new ArrayList();

    private string yqname;
    private string masterip;
    private string masterhostname;
    private string remoteip;
    private string remotehostname;
    private string port;
    private string remoteDbSavePath;
    private string BackupSetManagePattern;

    private string connectserver;
    private string Instance;
    private string jg;
    private string jghostname;
    private string jgservice;
    private string jgyy;

    private System.Collections.ArrayList dbStructList = new ArrayList();
   
    private Tran_Client TranClient = new Tran_Client();
   
    private WindowsServiceClass winServiceClass = new WindowsServiceClass();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    private System.Collections.ArrayList FileList = new ArrayList(); 

    private cnn PublicCnn = new cnn();
  
    private Hashtable GroupHt = new Hashtable();



    string[] dblist = new string[0]; 

    /// <summary>
    /// FIFO of full file paths. checkEvt appends to it from watcher callback threads, and DoWork
    /// removes entries from the front once a file has been opened.
    /// </summary>
    private ArrayList EvtList = new ArrayList();
    // The watchers are kept here so that they stay alive while the task runs, and are stopped
    // when it ends.
    private ArrayList watcherList = new ArrayList();
    public  string[] serviceList;
    public string[] jgyyexeList;
    /// <summary>
    /// Every setting comes from the task's ini file at PublicServerClass.TaskconfigFilePath +
    /// trimmed task name + ".ini". For example, the task "T1" reads
    /// "&lt;TaskconfigFilePath&gt;T1.ini".
    /// </summary>
    public SQLServerBackUpRemoteClass(string _yqname)
    {

        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();

        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();

        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");


        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();

        string dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // Database names are stored in one value joined by the "[*1sp1*]" separator;
        // RemoveEmptyEntries drops the blank pieces left by a trailing separator.
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        BackupSetManagePattern = IniFile.LyIniReadValue("Task", "BackupSetManagePattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
   

        // Builds the server\instance form only when an instance is configured. For example, host
        // "srv" with instance "SQL1" gives "srv\SQL1", and an empty instance leaves just "srv".
        connectserver = masterip;
        if (Instance.Trim() != "")
            connectserver = connectserver + "\\" + Instance;
    }
    public  void DoWork()
	{
		string ret = "";
		try
		{
			bool onoff = true;
			string[] path = new string[1] {remoteDbSavePath };
			// The watch starts before the polling loop, so files created from this point on are
			// already queued when the loop first runs.
			this.File_Watcher( onoff, path);
		
			while (true)
			{
                if (cnn.allbreak_Sig == 1)
                    break;

				// InterrupProcess blocks while the task is suspended and returns false on stop or
				// on the global break signal, which ends the watch.
				if (!this.InterrupProcess())
				{
					break;
				}
				System.Threading.Thread.Sleep(1000);

				// Drains as many queued files as can be opened now. The loop only advances when
				// the head entry is removed, so one unopenable file holds back the rest until the
				// next outer pass.
				for (	; EvtList.Count > 0; )
				{
					string tmpp = EvtList[0].ToString();
					try
					{
						// A file still being written by the receiver can't be opened yet; it stays at the
						// head of the queue and is retried on the next pass.
						FileStream fileStreamHandle = new FileStream(tmpp, FileMode.Open, FileAccess.Read);
						long length = fileStreamHandle.Length;
                        // The handle stays open until DoWork exits. It is opened with
                        // FileAccess.Read and the default FileShare.Read, so other openers can
                        // read the file but cannot open it for writing while it is held.
                        FileStreamHandleList.Add((object)fileStreamHandle);
						EvtList.RemoveAt(0);
					}
					catch
					{
					}

                    if (cnn.allbreak_Sig == 1)
                        break;
					if (!this.InterrupProcess())
						break;
				}
                if (cnn.allbreak_Sig == 1)
                    break;
			}
		}
		catch
		{
		}
        // Runs after the loop ends normally and also after any exception swallowed above, so held
        // files are released on every exit path.
        while (FileStreamHandleList.Count > 0)
		{
			FileStream fileStreamHandle = (FileStream)FileStreamHandleList[0];
			fileStreamHandle.Close();
            FileStreamHandleList.RemoveAt(0);
		}
        foreach (FileSystemWatcher watcher in watcherList)
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        // State "f" is written on every exit path of DoWork.
        this._PublicServerClass.YqState(yqname, "f");
    }


    /// <summary>
    /// Creates one watcher per non-blank path, covering subdirectories as well. Each watcher is
    /// kept in watcherList so DoWork can disable and dispose it later.
    /// </summary>
    private void File_Watcher(bool true_false, string[] _files_list)
    {
        for (int i = 0; i < _files_list.Length; i++)
        {
            if (_files_list[i].Trim() == "")
                continue;
            FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
            watcherList.Add(fileSystemWatcher);
            fileSystemWatcher.Path = _files_list[i].ToString().Trim();
            fileSystemWatcher.IncludeSubdirectories = true;
            fileSystemWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security);
            fileSystemWatcher.Filter = "*.*";
            fileSystemWatcher.InternalBufferSize = 1000000;
            // Only the Created event is handled, so files that are renamed or overwritten in place
            // are not queued.
            fileSystemWatcher.Created += new FileSystemEventHandler(this.fileWatcher1_Created);
            fileSystemWatcher.EnableRaisingEvents = true_false;
        }
    }

  

    /// <summary>
    /// Runs on a watcher thread. File.Exists is false for a directory, so only new files are
    /// queued.
    /// </summary>
    private void fileWatcher1_Created(object sender, FileSystemEventArgs e)
    {
        if (File.Exists(e.FullPath.ToString().Trim()))
        {
            this.checkEvt(e.FullPath.Trim());
        }
    }


    private void checkEvt(string evt_s)
	{
		
		ArrayList evtlist_handle2;
		// Takes a lock because several watcher callbacks can run at the same time on pool threads.
		Monitor.Enter(evtlist_handle2 = this.EvtList);
		try
		{
			this.EvtList.Add(evt_s);
		}
		finally
		{
			Monitor.Exit(evtlist_handle2);
		}
	}

	/// <summary>
	/// Returns true for "start" and for any state it does not recognise, and false for "stop". On
	/// "suspend" it keeps re-reading the state until the state changes. It also returns false when
	/// the global break signal is set or the state read throws, and in that second case it logs the
	/// error.
	/// </summary>
	private bool InterrupProcess()
	{
		bool result = false;
        try
        {
            while (true)
            {
                
                    if (cnn.allbreak_Sig ==  1)
                        break;
                string yq_zt;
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
            this.LogProcess.LogProcessWork(this.yqname, " 备机:" + this.remoteip + " 检测引擎状态错误(" + ex.Message + ")...");
        }
		return result;

	}

}
