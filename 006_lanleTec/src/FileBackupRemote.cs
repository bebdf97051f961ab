/*
 * Receives replicated change records (.ql files) on the backup machine and applies them to local
 * copies of the configured source files. The constructor loads task settings from the task's ini
 * file, and DoWork then polls until the task is stopped or the global break signal is set. In mode
 * "2", a FileSystemWatcher queues new records from the target folder. _IncreIndexClass moves each
 * record into a per-source md5\name.Zalvenor folder and queue, and _WriteIncrZalvenorFilesData
 * applies them in arrival order. In other modes, _WriteIncrFilesData applies records from the
 * target folder in numeric name order. SearchDbname finds each record's source, w_ql parses it and
 * w writes the byte block; a record is deleted once it is applied or skipped, and after the loop
 * DoWork can start configured services and passes state "f" to YqState.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// 此类为数据同步远程部分所用
/// </summary>
public class FileBackupRemote
{
    /// <summary>
    /// Task name; it builds the ini path TaskconfigFilePath + yqname + ".ini" and is the key for
    /// logging and state queries.
    /// </summary>
    private string yqname;
    private string masterip;				//主p
    private string masterhostname;				//主p
    private string remoteip;				//备p
    private string remotehostname;				//备p
    private string port;						//端口
    /// <summary>
    /// Read without trimming; most uses trim it. In mode "2" it is also the folder the watcher
    /// observes.
    /// </summary>
    private string remoteDbSavePath;		//保存p
    /// <summary>
    /// When "1", w writes through a handle from wrt instead of opening the target by name.
    /// </summary>
    private string doubleactive = "";
    /// <summary>
    /// "2" selects the watcher-and-queue mode; any other value selects the folder scan.
    /// </summary>
    private string Tasktype = "";
    /// <summary>
    /// Separator-delimited list read by DoWork after its loop; a first entry of "1" enables
    /// starting the remaining entries as services.
    /// </summary>
    private string SwitchService = "";
    ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private WindowsServiceClass winServiceClass = new WindowsServiceClass();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private LogProcessCenterClass.LogProcessCenterClass LogProcess
        = new LogProcessCenterClass.LogProcessCenterClass();
    private ArrayList FileList = new ArrayList();
    private cnn PublicCnn = new cnn();
    private FileOpClass fileOp = new FileOpClass();
    /// <summary>
    /// Configured source paths, split on the [*1sp1*] token with empty entries dropped; array order
    /// decides which source SearchDbname picks first.
    /// </summary>
    private string[] SourcePath = new string[0];
    private wrtof.Wrtof wrt = new wrtof.Wrtof();
    private ReadDBtoWriteDbStruct rdbw = new ReadDBtoWriteDbStruct();
    public string[] serviceList;
    public string[] jgyyexeList;
    private string jg;
    private string jghostname;
    private string jgservice;
    private string jgyy;
    struct saveQlContentStruct
    {
        public string FileName;
        public string FileContent;
        public string MdfLdfFlag;
    }
    /// <summary>
    /// Number of newest records held back unapplied in each pass.
    /// </summary>
    int savecount = 0;
    System.Collections.Hashtable pathht = new Hashtable();
    /// <summary>
    /// Record paths from the watcher callback, consumed by _IncreIndexClass; it is filled on the
    /// watcher's event thread, so Enqueue, Peek and Dequeue all lock on it.
    /// </summary>
    Queue RemotePathQlList = new Queue();
    /// <summary>
    /// Maps each trimmed source path to a Queue of record paths already moved into that source's
    /// .Zalvenor folder, oldest first.
    /// </summary>
    Hashtable ZalvenorPathQlHt = new Hashtable();

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="_yqname"></param>
    public FileBackupRemote(string _yqname)
    {
        this.yqname = _yqname;
        // Every task setting comes from TaskconfigFilePath + yqname + ".ini"; the IP, hostname and
        // port values are trimmed.
        masterip
            = IniFile.LyIniReadValue("Master", "MasterIP",
            PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        masterhostname
            = IniFile.LyIniReadValue("Master", "MasterHostName",
            PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteip
            = IniFile.LyIniReadValue("Remote", "BackUpIP",
            PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        port
            = IniFile.LyIniReadValue("Remote", "BackUpPort",
            PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        SourcePath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        string _savecount = IniFile.LyIniReadValue("Master", "SaveCount", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        this.Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        this.SwitchService = IniFile.LyIniReadValue("Task", "SwitchService", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        // A missing or non-numeric SaveCount is logged and leaves savecount at 0, so nothing is
        // held back.
        try { savecount = Convert.ToInt32(_savecount); }
        catch (Exception er) { LogProcess.LogProcessWork(yqname, remoteip + " 读取SaveCount错误..." + er.Message); }
        try
        {
            // WatcherFileTypes comes from system.ini in the startup folder; any failure is
            // swallowed and leaves the empty array, so w_ql then skips no file type.
            this.WatcherFileTypes =
            IniFile.LyIniReadValue("system", "WatcherFileTypes", Application.StartupPath + "\\system.ini").Trim().
            Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch { }
    }

    /// <summary>
    /// 开始工作
    /// </summary>
    public void DoWork()
    {
        int i;
        string YuanTbName;
        string tbName;
        string tbName2;
        Queue tbNameQ;
        try
        {
            #region 若有此，则创建分类
            // The watcher starts before the loop so records arriving from now on are queued. Each
            // source gets its .Zalvenor folder and a fresh empty queue, which replaces any queue
            // from an earlier run.
            if (this.Tasktype.Trim() == "2")
            {
                this.Ql_RemotePath_File_Watcher(true, this.remoteDbSavePath);
                for (i = 0; i < SourcePath.Length; i++)
                {
                    YuanTbName = Path.GetFileName(SourcePath[i].Trim());
                    tbName = SWCheck.GetMd5(SourcePath[i].Trim());
                    tbName2 = Path.Combine(this.remoteDbSavePath.Trim(), tbName + "\\" + YuanTbName + ".Zalvenor");
                    if (!Directory.Exists(tbName2)) Directory.CreateDirectory(tbName2);
                    tbNameQ = new Queue();
                    if (!ZalvenorPathQlHt.Contains(SourcePath[i].Trim())) ZalvenorPathQlHt.Add(SourcePath[i].Trim(), tbNameQ);
                    else
                    {
                        ZalvenorPathQlHt[SourcePath[i].Trim()] = tbNameQ;
                    }
                }
            }
            #endregion 若有此，则创建分类
            // Polls every 20 ms. InterrupProcess blocks while the task is suspended and returns
            // false on stop, which ends the loop; exceptions from one pass are swallowed so the
            // next pass retries.
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                if (!this.InterrupProcess()) break;
                try
                {
                    // Mode "2" works from the watcher queue; any other mode rescans the target
                    // folder on each pass.
                    if (this.Tasktype.Trim() == "2") this._IncreIndexClass(this.remoteDbSavePath);
                    else
                        this._SyncWriteIncrFilesData(this.remoteDbSavePath);//接收同步过来的数据...
                }
                catch
                {
                }
                Thread.Sleep(20);
            }
        }
        catch
        {
        }
        // After the loop the watcher is disposed and each source queue is emptied; records already
        // moved stay on disk in their .Zalvenor folders.
        if (this.Tasktype.Trim() == "2")
        {
            this.Ql_RemotePath_File_Watcher(false, this.remoteDbSavePath);
            for (i = 0; i < SourcePath.Length; i++)
            {
                YuanTbName = Path.GetFileName(SourcePath[i].Trim());
                tbName = SWCheck.GetMd5(SourcePath[i].Trim());
                tbName2 = Path.Combine(this.remoteDbSavePath.Trim(), tbName + "\\" + YuanTbName + ".Zalvenor");
                if (!Directory.Exists(tbName2)) Directory.CreateDirectory(tbName2);
                if (ZalvenorPathQlHt.Contains(SourcePath[i].Trim()))
                {
                    tbNameQ = (Queue)ZalvenorPathQlHt[SourcePath[i].Trim()];
                    tbNameQ.Clear();
                }
            }
        }
        // Example: "1[*1sp1*]SvcA[*1sp1*]SvcB" starts SvcA, then SvcB. A first entry other than
        // "1", or a single entry, starts nothing.
        string[] servicelist = this.SwitchService.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        if (servicelist.Length >= 2)
        {
            if (servicelist[0].Trim() == "1")
            {
                for (i = 1; i < servicelist.Length; i++)//启动 备机 要启动的服务...
                {
                    LogProcess.LogProcessWork(yqname.Trim(), " 正在启动服务" + servicelist[i].Trim() + "...");
                    this.winServiceClass.StartService(yqname, servicelist[i].Trim());
                }
            }
        }
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        this._PublicServerClass.YqState(yqname, "f"); //关闭监视程序 a 1:关闭 f 0:结束           
    }

    /// <summary> 监视 主 端口检测到条记录了.. </summary>
    /// <param name="true_false">true启动，false关闭监视.无论true or false都重新建立监视...</param>
    /// <param name="path">监视路径</param>
    private void Ql_Zalvenor_File_Watcher(bool true_false, string path)
    {
        // The watcher is held only in this local, unlike RemotePathWatcher, and each call builds a
        // new one whether true_false is true or false.
        System.IO.FileSystemWatcher watcher;
        watcher = new FileSystemWatcher();
        watcher.Path = path.Trim();
        watcher.IncludeSubdirectories = false;
        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
            NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
        watcher.Filter = "*.ql";
        // A large buffer lowers the chance of losing events when many records are created at once.
        watcher.InternalBufferSize = 10000000;
        watcher.Created += new System.IO.FileSystemEventHandler(this.QlFileZalvenor_Created);
        watcher.EnableRaisingEvents = true_false;
    }
    /// <summary> 有此目录是新建文件时 </summary>
    private void QlFileZalvenor_Created(object sender, System.IO.FileSystemEventArgs e)
    {
        if (System.IO.Directory.Exists(e.FullPath.ToString().Trim())) { return; }
        // The queue key is taken from the parent folder name with ".Zalvenor" removed.
        string tbName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(e.FullPath.ToString().Trim())).Replace(".Zalvenor", "");
        // Events whose derived key has no queue in ZalvenorPathQlHt are dropped.
        if (ZalvenorPathQlHt.Contains(tbName.Trim()))
        {
            Queue tbNameQ = (Queue)ZalvenorPathQlHt[tbName.Trim()];
            tbNameQ.Enqueue(e.FullPath.ToString().Trim());
        }
    }

    /// <summary>
    /// The watcher started by Ql_RemotePath_File_Watcher(true), kept so the false call can stop and
    /// dispose it.
    /// </summary>
    private FileSystemWatcher RemotePathWatcher = null;
    /// <summary> 监视 主端口 的通讯目录 </summary>
    /// <param name="true_false">true启动，false关闭并释放启动时建立的监视</param>
    /// <param name="path">监视路径</param>
    private void Ql_RemotePath_File_Watcher(bool true_false, string path)
    {
        //关闭：停止并释放开启时建立的监听
        if (!true_false)
        {
            if (RemotePathWatcher != null) { RemotePathWatcher.EnableRaisingEvents = false; RemotePathWatcher.Dispose(); RemotePathWatcher = null; }
            return;
        }
        // A true call builds a new watcher on path that reacts only to *.ql entries created
        // directly in that folder. It stores the watcher in RemotePathWatcher, replacing the
        // reference held before.
        System.IO.FileSystemWatcher watcher;
        watcher = new FileSystemWatcher();
        watcher.Path = path.Trim();
        watcher.IncludeSubdirectories = false;
        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
            NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
        watcher.Filter = "*.ql";
        watcher.InternalBufferSize = 10000000;
        watcher.Created += new System.IO.FileSystemEventHandler(this.QlFileRemotePath_Created);
        watcher.EnableRaisingEvents = true_false;
        RemotePathWatcher = watcher;
    }
    /// <summary>. RemotePath 进来的是 ql文件 </summary>
    private void QlFileRemotePath_Created(object sender, System.IO.FileSystemEventArgs e)
    {
        // Created also fires for folders whose names match *.ql; those are ignored.
        if (System.IO.Directory.Exists(e.FullPath.ToString().Trim())) { return; }
        lock (RemotePathQlList) RemotePathQlList.Enqueue(e.FullPath.ToString().Trim());
    }




    /// <summary>
    /// Returns a record's header text, or empty when it cannot be read. A .ql name present in
    /// PublicServerClass.QlHtable is answered from those cached bytes, decoded with
    /// Encoding.Default. Otherwise at most the first 400 bytes are read: a 1000-byte file yields
    /// bytes 0–399 and a 120-byte file yields all 120; w reads the payload later.
    /// </summary>
    private string readFile(string FileName)
    {
        if (FileName.IndexOf(".ql") > 0)
        {
            if (PublicServerClass.QlHtable.Contains(FileName.Trim()))
            {
                byte[] m_mem = (byte[])PublicServerClass.QlHtable[FileName.Trim()];
                string _h = Encoding.Default.GetString(m_mem);
                return _h.Trim();
            }
        }
        string _content = "";
        System.IO.FileStream r_stream = null;
        try
        {
            r_stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            long r_length = r_stream.Length;
            int length = 400;
            if (r_length < 400) length = (int)r_length;
            byte[] r_byte = new byte[length];
            r_stream.Read(r_byte, 0, length);
            // Bytes are decoded as UTF-8 first. If the text shows the fileName: header, they are
            // decoded again with Encoding.Default, the encoding w_ql uses to turn character
            // positions into byte positions.
            string _h = System.Text.Encoding.UTF8.GetString(r_byte);
            if (_h.IndexOf("fileName:") >= 0) _h = Encoding.Default.GetString(r_byte);
            r_stream.Close();
            _content = _h.Trim();
        }
        catch (System.Exception)
        {
            // Any open or read failure, such as a missing or locked file, closes the stream and
            // yields empty, which callers treat as not ready.
            try { if (r_stream != null) r_stream.Close(); }
            catch { }
            _content = "";
        }
        return _content;
    }


    /// <summary> 增量时建分类文件 </summary> 
    private void _IncreIndexClass(string SavePath)
    {

        // Drains the watcher queue one record at a time. Each path is peeked and dequeued only
        // after it is moved, dropped or found missing, so if a step throws, the head stays queued
        // for the next pass.
        while (RemotePathQlList.Count > 0)
        {
            string FileName;
            lock (RemotePathQlList) FileName = RemotePathQlList.Peek().ToString();
            string YuanQLFileName = Path.GetFileName(FileName);
            string RemoteString = "";
            // Waits until the record has readable content. The loop is left when the task state
            // stops it, or when the record is no longer there (a repeated event for a record
            // already moved).
            while (true)
            {
                RemoteString = this.readFile(FileName);
                if (RemoteString.Trim() != "") break;
                if (!File.Exists(FileName)) break;
                Thread.Sleep(10);
                string yunsheng = this._PublicServerClass.GetYqState(this.yqname.Trim());
                if (!this.InterrupProcess())
                {
                    return;
                }
            }

            // Reached only when the file no longer exists; the entry is dropped and this pass
            // ends.
            if (RemoteString.Trim() == "")
            {
                LogProcess.LogProcessWork(yqname, remoteip + " 检测根目录下的分类ql文件名(" + FileName + ")内容是空的，返回了...");
                lock (RemotePathQlList) RemotePathQlList.Dequeue();
                return;
            }
            saveQlContentStruct sq = new saveQlContentStruct();
            sq.FileContent = RemoteString; sq.FileName = FileName;

            //写根据路径区分分类的子目录
            string path = "";
            string savedbname = "";
            // dbname is the md5 folder name, path is the source file name, and savedbname is the
            // source path that keys ZalvenorPathQlHt.
            string dbname = this.SearchDbname(RemoteString, ref path, ref savedbname);
            if (dbname.Trim() == "") //没有分类转移
            {
                LogProcess.LogProcessWork(yqname, remoteip + " 没有找到路径" + path + ".." + RemoteString);
                File.Delete(FileName);
                lock (RemotePathQlList) RemotePathQlList.Dequeue();
                continue;
            }
            // Layout is SavePath\<md5 of source>\<source file name>.Zalvenor, the same folders
            // DoWork pre-creates.
            string NowRemoteQlPath = Path.Combine(SavePath.Trim(), dbname + "\\" + path + ".Zalvenor");
            if (!Directory.Exists(NowRemoteQlPath))
            {
                Directory.CreateDirectory(NowRemoteQlPath);
            }
            // A record of the same name already in the destination is removed first, since
            // File.Move fails when the target exists.
            if (File.Exists(Path.Combine(NowRemoteQlPath, YuanQLFileName))) File.Delete(Path.Combine(NowRemoteQlPath, YuanQLFileName));
            File.Move(FileName, Path.Combine(NowRemoteQlPath, YuanQLFileName));
            lock (RemotePathQlList) RemotePathQlList.Dequeue();
            // The moved record is queued under its source path so _WriteIncrZalvenorFilesData can
            // pick it up.
            if (ZalvenorPathQlHt.Contains(savedbname.Trim()))
            {
                Queue tbNameQ = (Queue)ZalvenorPathQlHt[savedbname.Trim()];
                //写失败的记录仍在队中，主机重发同名记录时不再入队第二次
                if (!tbNameQ.Contains(Path.Combine(NowRemoteQlPath, YuanQLFileName))) tbNameQ.Enqueue(Path.Combine(NowRemoteQlPath, YuanQLFileName));
            }


            try
            {
                // Applies every queued record of this source except the newest savecount ones.
                // Write errors are logged and the drain continues with the next watcher entry.
                this._WriteIncrZalvenorFilesData(NowRemoteQlPath, savedbname);//往下层写数据...
            }
            catch (System.Exception err_1)
            {
                LogProcess.LogProcessWork(yqname, remoteip + " 检测写数据(" + err_1.Message + ")...");
            }
        }
    }

    /// <summary> 增量时 写数据文件时 </summary>
    /// <param name="SavePath"></param>
    private void _SyncWriteIncrFilesData(string SavePath)//tongbu
    {
        try
        {
            // savecount is forced to 0 here, so the folder scan applies every record whatever
            // SaveCount was configured.
            this.savecount = Int32.Parse("0");
            this._WriteIncrFilesData(SavePath);
        }
        catch (System.Exception err_1)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 检测写数据(" + err_1.Message + ")...");
        }
    }
    /// <summary>
    /// File-name patterns whose records w_ql acknowledges without writing; a "*" is stripped before
    /// matching.
    /// </summary>
    private string[] WatcherFileTypes = new string[0];
    private void _WriteIncrFilesData(string SavePath)
    {
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(SavePath.Trim());
        FileInfo[] fi = di.GetFiles("*.ql");
        if (fi.Length <= 0) return;
        ArrayList ql = new ArrayList();
        // Record names must be integers. A name like "abc.ql" makes Int32.Parse throw, the caller
        // logs it, and the whole pass is abandoned.
        foreach (FileInfo _fn in fi) ql.Add(Int32.Parse(_fn.Name.Replace(".ql", "").Trim()));
        // A numeric sort keeps records in sequence: 9.ql comes before 10.ql, which a name sort
        // would reverse.
        ql.Sort();

        // The newest savecount records are left for a later pass. Example: files 3, 10, 7 sort to
        // 3, 7, 10; with savecount 1, records 3 and 7 are applied and 10 is kept.
        for (int ql_v = 0; ql_v < ql.Count - this.savecount; ql_v++)
        {
            string tongbuMsg = this._PublicServerClass.GetYqState(this.yqname.Trim());
            bool tongbuflag = this.InterrupProcess();
            if (!tongbuflag)
            {
                return;
            }
            string readpath = SavePath.Trim() + "\\" + ql[ql_v].ToString() + ".ql";

            string read_c = this.readFile(readpath);
            // An unreadable record stops the pass so later records are not applied ahead of it;
            // DoWork retries on its next iteration.
            if (read_c.Trim() == "")
            {
                return;
            }

            saveQlContentStruct sq = new saveQlContentStruct();
            sq.FileContent = read_c; sq.FileName = readpath;

            //写根据路径区分分类的子目录
            string path = "";
            string savedbname = "";
            string dbname = this.SearchDbname(read_c, ref path, ref savedbname);
            // A record matching no configured source is deleted without being applied.
            if (dbname.Trim() == "")
            {
                File.Delete(readpath);
            }
            else
            {
                // Only a successful write deletes the record; a failed one ends the pass with the
                // file kept for retry.
                bool wflag = this.w_ql(readpath, SavePath, read_c);
                if (wflag)
                {
                    try
                    {
                        File.Delete(readpath);
                    }
                    catch
                    {
                    }
                }
                else return;
            }
        }
    }

    /// <summary> 往下层写数据文件 </summary>
    /// <param name="SavePath"></param>
    /// <param name="_SourcePath"></param>
    private void _WriteIncrZalvenorFilesData(string SavePath, string _SourcePath)
    {
        // An unknown source path gets a throwaway empty queue, so nothing is written.
        Queue ZalvenorTbNameQ = new Queue();
        if (ZalvenorPathQlHt.Contains(_SourcePath.Trim()))
        {
            ZalvenorTbNameQ = (Queue)ZalvenorPathQlHt[_SourcePath.Trim()];
        }

        // Applies from the head while more than savecount entries remain. Example: 5 queued with
        // savecount 2 applies the oldest 3.
        while (ZalvenorTbNameQ.Count > this.savecount)
        {
            //写入或丢弃后才出队；写失败的记录留在队首，下一条记录到来时先写它
            string readpath = ZalvenorTbNameQ.Peek().ToString();
            string YuanQLFileName = Path.GetFileName(readpath.Trim());
            string read_c = "";
            // Unlike the wait in _IncreIndexClass, this wait does not check whether the file
            // exists. It ends only on readable content or when InterrupProcess returns false.
            while (true)
            {
                read_c = this.readFile(readpath);
                if (read_c.Trim() != "") break;
                Thread.Sleep(10);
                string yunsheng = this._PublicServerClass.GetYqState(this.yqname.Trim());
                bool tongbuflag = this.InterrupProcess();
                if (!tongbuflag)
                {
                    return;
                }
            }

            if (read_c.Trim() == "")
            {
                return;
            }
            saveQlContentStruct sq = new saveQlContentStruct();
            sq.FileContent = read_c; sq.FileName = readpath;

            //写根据路径区分分类的子目录
            string path = "";
            string savedbname = "";
            string dbname = this.SearchDbname(read_c, ref path, ref savedbname);
            if (dbname.Trim() == "")
            {
                File.Delete(readpath);
            }
            else
            {
                // SavePath here is the .Zalvenor folder; w_ql maps targets under its parent.
                bool wflag = this.w_ql(readpath, SavePath, read_c);
                if (wflag)
                {
                    try
                    {
                        File.Delete(readpath);
                    }
                    catch
                    {
                    }
                }
                else return;
            }
            ZalvenorTbNameQ.Dequeue();
        }
    }


    /// <summary>
    /// 通过路径取得路径名.
    /// </summary>
    /// <param name="content">ql文件内容.</param>
    /// <returns>路径名.</returns>
    private string SearchDbname(string content, ref string _PathName, ref string _SourcePath)
    {
        // An empty result means either that no configured source matched or that an exception was
        // logged.
        string dbBackUp = "";
        try
        {
            for (int i = 0; i < SourcePath.Length; i++)
            {
                string tempstr = Path.GetFileName(SourcePath[i].Trim());
                // The MD5 of the trimmed source path is the folder name used under the target
                // folder.
                string _tb = SWCheck.GetMd5(SourcePath[i].Trim());
                // A record belongs to a source when it contains that source's MD5 name or its raw
                // path, ignoring case. The first matching source in configured order wins.
                // 模式"1"下主机的事件记录写的是备份目录中的路径（各源目录都映射到TargetPath），含TargetPath的也属本任务
                if (content.ToLower().IndexOf(_tb.ToLower()) >= 0 || content.ToLower().IndexOf(SourcePath[i].Trim().ToLower()) >= 0
                    || (this.Tasktype.Trim() != "2" && content.ToLower().IndexOf(this.remoteDbSavePath.Trim().ToLower()) >= 0))
                {
                    _PathName = tempstr;
                    _SourcePath = SourcePath[i].Trim();
                    return _tb;
                }
            }
        }
        catch (System.Exception err)
        {
            cnn.write_log("201208151507:" + err.Message + " " + err.StackTrace);
        }
        return dbBackUp;
    }

    /// <summary>
    /// 给备机写文件.
    /// </summary>
    /// <param name="FullFileName">绝对路径</param>
    /// <param name="SavePath"></param>
    /// <param name="_read_c"></param>
    private bool w_ql(string FullFileName, string SavePath, string _read_c)
    {
        // Returns true when the record is finished (written, skipped or handed off) and may be
        // deleted; false asks the caller to keep it and stop.
        bool re_bool = false;
        try
        {
            string m_FullFileName = FullFileName;
            string p_q = _read_c;
            //第一个不为空的话进方法.
            if (p_q.IndexOf("fileName:") >= 0 && p_q.IndexOf("length:") > 0 && p_q.IndexOf("offset:") > 0)
            {
                //取得ql描述中的文件名
                string WJ_name = p_q.Substring(p_q.IndexOf("fileName:") + 9, p_q.IndexOf("length:") - p_q.IndexOf("fileName:") - 9);
                // Header positions are character indexes in the decoded text, but w seeks in
                // bytes. This adds the extra bytes the file name takes in Encoding.Default: a
                // 10-character name taking 12 bytes adds 2.
                int _length = Encoding.Default.GetBytes(WJ_name).Length; _length = _length - WJ_name.Length;
                string l_length = p_q.Substring(p_q.IndexOf("length:") + 7, p_q.IndexOf("offset:") - p_q.IndexOf("length:") - 7);
                // The length: and offset: fields are cut from between their labels. A record
                // without content: gives a negative length here, so Substring throws and false is
                // returned.
                string l_offset = p_q.Substring(p_q.IndexOf("offset:") + 7, p_q.IndexOf("content:") - p_q.IndexOf("offset:") - 7);
                // The payload starts right after the 8-character "content:" label.
                int l_wz = p_q.IndexOf("content:") + 8;
                bool hasFlag = false;
                // A name containing a configured type, with its "*" removed, is acknowledged
                // without writing. Example: "*.tmp" becomes ".tmp" and matches "D:\data\a.tmp"; a
                // match at position 0 does not count.
                for (int flagi = 0; flagi < this.WatcherFileTypes.Length; flagi++)
                {
                    if (WJ_name.ToLower().IndexOf(this.WatcherFileTypes[flagi].ToLower().Replace("*", "")) > 0)
                    {
                        hasFlag = true;
                        break;
                    }
                }
                if (hasFlag)
                {
                    re_bool = true;
                }
                else
                {
                    // In mode "2" SavePath is the ...\md5\name.Zalvenor folder, so its parent, the
                    // md5 folder, is the base for target files.
                    string targetBase = this.Tasktype.Trim() == "2" ? Path.GetDirectoryName(SavePath) : SavePath;
                    // cnn.replace_str_lt maps the recorded name onto targetBase using the
                    // configured source paths.
                    string targetFile = cnn.replace_str_lt(WJ_name, SourcePath, targetBase);
                    // IsUnderFolder rejects a mapped name that resolves outside targetBase. Such
                    // records are logged and returned as done, so the caller deletes them.
                    if (!IsUnderFolder(targetFile.Replace("\r\n", ""), targetBase))
                    {
                        cnn.write_log("ql:" + m_FullFileName + " 目标文件" + targetFile.Replace("\r\n", "") + "不在备份目录" + targetBase + "下,已跳过");
                        re_bool = true;
                    }
                    else
                        re_bool = this.w(m_FullFileName, l_wz + _length, Convert.ToInt32(l_length), targetFile, Convert.ToInt64(l_offset));
                }

            }
            else
            {
                // Records without the fileName/length/offset header use another layout. The first
                // 11 characters of the trimmed text go in as _clength and the rest, up to any
                // "filecontent:" label, as _data; text shorter than 11 characters throws and
                // returns false.
                string _clength = p_q.Trim().Substring(0, 11); string _data = "";
                if (p_q.IndexOf("filecontent:") > 0) _data = p_q.Trim().Substring(11, p_q.IndexOf("filecontent:") - 11);
                else _data = p_q.Trim().Substring(11);
                this.fileOp.fileEevProcess(_clength, _data, m_FullFileName);
                // The record path goes to fileOp.fileEevProcess and its outcome is not checked, so
                // the record counts as done.
                re_bool = true;
            }
        }
        catch (System.Exception y_e) { cnn.write_log("201208141113:分析ql时发生错误" + y_e.Message + " " + y_e.StackTrace); }
        return re_bool;
    }

    /// <summary> 判断文件是否位于指定目录之内 </summary>
    private static bool IsUnderFolder(string filePath, string baseFolder)
    {
        // An empty base resolves to the current directory. The separator is appended so that
        // "D:\bak2\x" is not taken to lie under "D:\bak".
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) || baseFolder.Trim() == "" ? "." : baseFolder.Trim());
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
        // GetFullPath collapses "..", so "D:\bak\..\x" becomes "D:\x" and is rejected. The
        // comparison ignores case, as Windows paths do.
        string full = Path.GetFullPath(filePath.Trim());
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 写文件.
    /// </summary>
    /// <param name="m_desFileName">主机发来的数据库文件名.</param>
    /// <param name="wz">偏移量.</param>
    /// <param name="writerfilename">绝对路径</param>
    /// <returns></returns>
    private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
    {
        // Copies _length bytes starting at byte wz of the record file into writerfilename at
        // offset; returns false on any failure or a short read.
        bool flag_ok = false;
        try
        {
            string m_FileName = m_desFileName.Replace("\r\n", "");
            System.IO.FileStream file = new System.IO.FileStream(m_FileName,
                System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader m_BinaryReader =
                new System.IO.BinaryReader(file);
            m_BinaryReader.BaseStream.Seek(wz, System.IO.SeekOrigin.Begin);
            byte[] m_byte = new byte[_length];
            int readLength = m_BinaryReader.Read(m_byte, 0, _length);
            file.Close();
            m_BinaryReader.Close();
            // Fewer bytes than the header's length means the record holds less payload than
            // declared; nothing is written and the caller keeps the record.
            if (readLength < _length) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(writerfilename.Replace("\r\n", "")));
            System.IO.FileStream fs = null;
            // The handle comes from wrt.GetFileWriteOrReadHandle; a non-positive handle is only
            // logged before the stream is built on it.
            if (this.doubleactive.Trim() == "1")
            {
                IntPtr ipfile = wrt.GetFileWriteOrReadHandle(writerfilename.Replace("\r\n", ""), 1180054);  //rw...
                if (ipfile.ToInt32() <= 0) cnn.write_log("获取到的" + writerfilename.Replace("\r\n", "") + "值为" + ipfile.ToInt32().ToString());
                fs = new System.IO.FileStream(ipfile, FileAccess.Write);
            }
            else
                fs = new System.IO.FileStream(writerfilename.Replace("\r\n", ""),
                System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
            try
            {
                // OpenOrCreate keeps existing bytes, so only the block at offset is overwritten,
                // and the file grows if the block reaches past its end.
                fs.Seek(offset, System.IO.SeekOrigin.Begin);//到文件块的起始位置
                fs.Write(m_byte, 0, _length);
                fs.Flush();
                cnn.write_log("将ql:" + m_FileName + "写入到了" + writerfilename.Replace("\r\n", "" ) + " 写入成功");
                flag_ok = true;
            }
            catch (System.Exception err)
            { cnn.write_log("将ql:" + m_FileName + "写入到了" + writerfilename.Replace("\r\n", "") + " 写入失败" + err.Message + " " + err.StackTrace); }
            // fs is closed whether or not the write succeeded.
            fs.Close();
        }
        catch (System.Exception q) { q.Message.ToString(); flag_ok = false; }
        return flag_ok;
    }

    /// <summary> 判断数据监视状态 </summary>
    private bool InterrupProcess()
    {
        // Returns true to continue and false to stop, polling GetYqState. "start" and any
        // unrecognised state give true; "stop" or the global break signal give false.
        bool _disflag = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string ret_msg = this._PublicServerClass.GetYqState(this.yqname.Trim());
                if (ret_msg == "stop")
                {
                    _disflag = false;
                    break;
                }
                if (ret_msg == "start")
                {
                    _disflag = true; break;
                }
                // "suspend" polls again at once with no pause, so the caller blocks until the
                // state changes.
                if (ret_msg == "suspend")
                {
                    _disflag = false;
                }
                else
                {
                    _disflag = true;
                    break;
                }
            }
        }
        catch (System.Exception _c)
        {
            // A failing state query is logged and returns false, because true is set only right
            // before leaving the loop.
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + _c.Message + ")...");
        }
        return _disflag;
    }
}
