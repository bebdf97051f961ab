/*
 * Runs the standby side of a SQL Server file replication task: it reads the task's ini file, then
 * loops applying incremental ".ql" files that arrive in a local folder to the database data files
 * kept there. Each .ql starts with a text header (fileName:, length:, offset:, content:) followed
 * by raw bytes; w_ql parses the header and w copies those bytes into the named data file at the
 * given offset. A "bakindex" file maps each database to the data file names it owns; it is loaded
 * into dbcheckht before any increment is applied, and SearchDbname uses it to route a .ql to its
 * database. Task types 1 and 3 apply root-folder .ql files in numeric order, after growing data
 * files to the sizes listed in .qs files; type 2 queues files from FileSystemWatcher events, moves
 * each into a per-database ".Zalvenor" folder and drains that folder's queue. The loop ends when
 * the engine state becomes stop, the global cnn.allbreak_Sig is set, or a type 3 restore is
 * finished.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using LogProcessCenterClass;
using PublicCoreDriver;
using System.Threading;
using TelveNor;
/// <summary>
///20120323 有的机器中会出现在读取数据文件中出现异常失败的情况,此时需要重读.
/// </summary>
public class SQLServerBackupRemote
{
    /// <summary>
    /// Task name: it picks the ini file "&lt;TaskconfigFilePath&gt;&lt;yqname&gt;.ini", tags every
    /// log line and is the key for engine-state queries and for SqlServerSyncDbFile.ht.
    /// </summary>
    string yqname = "";
    string masterip = "";
    string masterhostname = "";
    string remoteip = "";
    string remotehostname = "";
    string port = "";//端口号
    string remoteDbSavePath = "";//侍机端的数据保存路径
    string Instance = "";
    string connectserver = "";
    string doubleactive = "";
    string dbuser = "";
    string dbpwd = "";
    string activefresh = "";
    string doublesql = "";
    /// <summary>
    /// Database names from the ini "SourceData" value; their order decides which database wins in
    /// SearchDbname when more than one matches.
    /// </summary>
    string[] dblist = new string[0];
    ArrayList dbStructList = new ArrayList();
    wrtof.Wrtof wrt = new wrtof.Wrtof();
    ReadDBtoWriteDbStruct rdbw = new ReadDBtoWriteDbStruct();
    Tran_Client TranClient = new Tran_Client();
    private WindowsServiceClass winServiceClass = new WindowsServiceClass();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    ArrayList FileList = new ArrayList();
    public string[] serviceList;
    public string[] jgyyexeList;
    cnn PublicCnn = new cnn();
    Hashtable GroupHt = new Hashtable();
    /// <summary>
    /// Number of newest queued .ql files held back by _WriteIncrZalvenorFilesData.
    /// _SyncWriteIncrFilesData resets it to 0, so for task types 1 and 3 every file is applied.
    /// </summary>
    int savecount = 0;
    /// <summary>
    /// Selects the apply path in DoWork: "1" and "3" write root .ql files directly, "2" classifies
    /// them into per-database folders, and "3" also ends the run once a restore completes.
    /// </summary>
    private string Tasktype = "";
    private string jg = "";
    private string jghostname = "";
    private string jgservice = "";
    private string jgyy = "";

    //以下是用于栈结构的实现
    private Queue RemotePathQlList = Queue.Synchronized(new Queue());          //放在根目录下的ql队列
    /// <summary>
    /// Key is the trimmed database name; each value is a synchronized Queue of full .ql paths
    /// raised by that database's folder watcher.
    /// </summary>
    private Hashtable ZalvenorPathQlHt = new Hashtable();   //每个数据库一个ql队列
    /// <summary>
    /// Key is the trimmed watched path; StopWatcher uses it to find, disable and dispose the
    /// watcher.
    /// </summary>
    private Hashtable watcherHt = new Hashtable();          //每个监视路径一个watcher

    /// <summary>
    /// Database name to list of data file names, read from bakindex by loaddbht; while it is empty
    /// DoWork keeps trying to load it and applies nothing.
    /// </summary>
    private Hashtable dbcheckht = new Hashtable();
    /// <summary>
    /// Reads all settings from the task's ini file; every later method relies on these fields being
    /// set here.
    /// </summary>
    public SQLServerBackupRemote(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        Instance = IniFile.LyIniReadValue("Master", "Instance", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // Names are joined with the literal separator "[*1sp1*]"; empty pieces are dropped, so an
        // empty setting gives an empty dblist.
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        doubleactive = IniFile.LyIniReadValue("Master", "doubleactive", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        doublesql = IniFile.LyIniReadValue("Master", "doublesql", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        activefresh = IniFile.LyIniReadValue("Master", "ActiveFresh", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string filecount = IniFile.LyIniReadValue("Master", "SaveCount", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // A missing or non-numeric SaveCount is only logged and leaves savecount at 0, so nothing
        // is held back.
        try
        {
            savecount = Convert.ToInt32(filecount);
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 读取SaveCount错误..." + ex.Message);
        }
        connectserver = masterip;
        // A named instance is appended as "ip\instance"; an empty Instance leaves just the master
        // IP.
        if (Instance.Trim() != "") connectserver = connectserver + "\\" + Instance;
        for (int i = 0; i < dblist.Length; i++)
        {
            ArrayList _list = new ArrayList();//其实在此并没有起到用处
            // Hashtable.Add throws on a duplicate key, so the same database listed twice in
            // SourceData makes the constructor throw.
            GroupHt.Add(dblist[i].Trim(), _list);
        }
    }
    //主线程
    public void DoWork()
    {

        //首先清理上次缓存的数据,否则程序启动后会出异常.
        LogProcess.LogProcessWork(yqname, remoteip + " 开始清理缓存...");
        // Leftover .ql and .qs files from an earlier run are deleted before watchers start, so
        // stale increments are not applied again. The test matches ".ql" or ".qs" anywhere after
        // the first character of the path.
        string[] dbfiles = Directory.GetFiles(remoteDbSavePath);
        for (int i = 0; i < dbfiles.Length; i++)
        {
            if (cnn.allbreak_Sig == 1) break;
            if (dbfiles[i].Trim().IndexOf(".ql") > 0 || dbfiles[i].Trim().IndexOf(".qs") > 0)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(dbfiles[i]);
                    fileInfo.Delete();
                }
                catch (Exception ex)
                {
                    LogProcess.LogProcessWork(yqname, remoteip + " 清理缓存出现错误(" + ex.Message + ").");
                }
            }
        }
        LogProcess.LogProcessWork(yqname, remoteip + " 清理缓存完成.");

        // Type 2 only: one watcher on the root folder plus one per database folder, each database
        // getting a fresh queue that replaces any old one.
        if (Tasktype.Trim() == "2")//loosun数据同步方式
        {
            Ql_RemotePath_File_Watcher(true, remoteDbSavePath);//监视放在根目录下的分类ql

            for (int i = 0; i < dblist.Length; i++)
            {
                string dbpath = Path.Combine(remoteDbSavePath, dblist[i].Trim() + ".Zalvenor");

                if (!Directory.Exists(dbpath)) Directory.CreateDirectory(dbpath);

                Queue _ql_queue = Queue.Synchronized(new Queue());//放在属于当前数据库下的ql队列
                if (!ZalvenorPathQlHt.Contains(dblist[i].Trim())) ZalvenorPathQlHt.Add(dblist[i].Trim(), _ql_queue);
                else { ZalvenorPathQlHt[dblist[i].Trim()] = _ql_queue; }
                Ql_Zalvenor_File_Watcher(true, dbpath);//监视属于当前数据库下的ql


            }
        }

        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                // Blocks while the engine is suspended and returns false once it is stopped, which
                // ends the loop.
                bool state = InterrupProcess();
                if (!state)
                {
                    break;
                }
                // Nothing is applied until the primary has sent bakindex, because routing a .ql
                // needs the database-to-file map.
                if (File.Exists(Path.Combine(remoteDbSavePath, "bakindex")))
                {
                    if (dbcheckht.Count <= 0)
                    {
                        // The short wait gives the primary time to finish writing bakindex before
                        // it is read; a read failure is logged and retried on the next pass.
                        Thread.Sleep(1000);
                        try
                        {
                            loaddbht(remoteDbSavePath);
                        }
                        catch (Exception exc12)
                        {
                            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + "装载关系异常" + exc12.Message);
                        }
                    }
                    else
                    {
                        //恢复任务(3)与同步方式1一样直接写入根目录下的ql
                        if (Tasktype.Trim() == "1" || Tasktype.Trim() == "3") _SyncWriteIncrFilesData(remoteDbSavePath);
                        else _IncreIndexClass(remoteDbSavePath);
                        //恢复任务：主机发完增量后发送restoreend,增量全部写入后结束
                        if (Tasktype.Trim() == "3" && File.Exists(Path.Combine(remoteDbSavePath, "restoreend")) && Directory.GetFiles(remoteDbSavePath, "*.ql").Length == 0) break;
                    }
                }
                // Polls every 20 ms; each pass applies whatever has arrived, and files that fail
                // stay on disk to be retried.
                Thread.Sleep(20);
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + "发生异常" + ex.Message);
        }
        //2012-7-22之后增加的
        if (Tasktype.Trim() == "1" || Tasktype.Trim() == "3") _PublicServerClass.RequestAttachSQLServerDB(yqname);
        // The teardown order matters: for types 1 and 3 the databases are re-attached first, then
        // a type 3 restore deletes its marker files so a later run does not end at once, and the
        // task is asked to stop.
        GroupHt.Clear();
        if (Tasktype.Trim() == "3")
        {
            File.Delete(Path.Combine(remoteDbSavePath, "restoreend"));
            File.Delete(Path.Combine(remoteDbSavePath, "bakindex"));
            _PublicServerClass.YqListProcess(yqname, "stop");
        }


        if (Tasktype.Trim() == "2")//loosun数据同步方式
        {
            // Watchers are stopped and disposed, and each database queue is cleared so no paths
            // are kept past the end of the run.
            Ql_RemotePath_File_Watcher(false, remoteDbSavePath);//监视放在根目录下的分类ql

            for (int i = 0; i < dblist.Length; i++)
            {
                string dbpath = Path.Combine(remoteDbSavePath, dblist[i].Trim() + ".Zalvenor");

                if (!Directory.Exists(dbpath)) Directory.CreateDirectory(dbpath);


                if (ZalvenorPathQlHt.Contains(dblist[i].Trim()))
                {
                    Queue _ql_queue = (Queue)ZalvenorPathQlHt[dblist[i].Trim()];
                    _ql_queue.Clear();
                }
                Ql_Zalvenor_File_Watcher(false, dbpath);//监视属于当前数据库下的ql


            }
        }

        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        // Reports the final state "f" for this task after all cleanup.
        _PublicServerClass.YqState(yqname, "f");
    }


    /// <summary>
    /// Starts (true) or stops (false) a non-recursive watcher for *.ql in one database folder; its
    /// Created events feed that database's queue in ZalvenorPathQlHt. Storing it under the same
    /// path replaces any earlier watcher entry.
    /// </summary>
    private void Ql_Zalvenor_File_Watcher(bool true_false, string path)
    {
        if (!true_false)
        {
            StopWatcher(path);
            return;
        }
        FileSystemWatcher watcher = new FileSystemWatcher();
        watcher.Path = path.Trim();
        watcher.IncludeSubdirectories = false;
        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes
                                         | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
        watcher.Filter = "*.ql";
        // The 10,000,000-byte event buffer lets bursts of many new files be recorded before the
        // handler catches up.
        watcher.InternalBufferSize = 10000000;

        watcher.Created += new FileSystemEventHandler(QlFileZalvenor_Created);
        watcher.EnableRaisingEvents = true_false;
        watcherHt[path.Trim()] = watcher;
    }
    /// <summary>
    /// Runs on a watcher thread. The database name comes from the parent folder:
    /// "...\sales.Zalvenor\12.ql" gives the folder "sales.Zalvenor" and the name "sales". Paths in
    /// a folder whose database has no queue are ignored.
    /// </summary>
    private void QlFileZalvenor_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim())) return;

        string _dbname = Path.GetFileName(Path.GetDirectoryName(e.FullPath.ToString().Trim())).Replace(".Zalvenor", "");
        if (ZalvenorPathQlHt.Contains(_dbname.Trim()))
        {
            Queue _ql_queue = (Queue)ZalvenorPathQlHt[_dbname.Trim()];
            _ql_queue.Enqueue(e.FullPath.ToString().Trim());
        }



    }




    /// <summary>
    /// Same setup as the per-database watcher, but for the root save folder; new .ql paths go to
    /// RemotePathQlList for _IncreIndexClass to classify.
    /// </summary>
    private void Ql_RemotePath_File_Watcher(bool true_false, string path)
    {
        if (!true_false)
        {
            StopWatcher(path);
            return;
        }
        FileSystemWatcher watcher = new FileSystemWatcher();
        watcher.Path = path.Trim();
        watcher.IncludeSubdirectories = false;
        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes
                                         | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security;
        watcher.Filter = "*.ql";
        watcher.InternalBufferSize = 10000000;

        watcher.Created += new FileSystemEventHandler(QlFileRemotePath_Created);
        watcher.EnableRaisingEvents = true_false;
        watcherHt[path.Trim()] = watcher;
    }
    /// <summary>
    /// A path with no stored watcher is skipped, because the Hashtable indexer returns null for a
    /// missing key.
    /// </summary>
    private void StopWatcher(string path)
    {
        FileSystemWatcher _oldwatcher = (FileSystemWatcher)watcherHt[path.Trim()];
        if (_oldwatcher != null)
        {
            _oldwatcher.EnableRaisingEvents = false;
            _oldwatcher.Dispose();
            watcherHt.Remove(path.Trim());
        }
    }
    private void QlFileRemotePath_Created(object sender, FileSystemEventArgs e)
    {
        if (Directory.Exists(e.FullPath.ToString().Trim())) return;
        RemotePathQlList.Enqueue(e.FullPath.ToString().Trim());
    }
    /// <summary>
    /// Parses bakindex into dbcheckht. Records are split on "[*1sp1*]" and fields on "[*2sp2*]";
    /// the first field is the database name and the rest are its file names, e.g.
    /// "sales[*2sp2*]sales.mdf[*2sp2*]sales_log.ldf" gives dbcheckht["sales"] = {sales.mdf,
    /// sales_log.ldf}. Existing entries are replaced but never removed.
    /// </summary>
    private void loaddbht(string BackupSetPath)
    {
        if (File.Exists(Path.Combine(BackupSetPath, "bakindex")))
        {
            string[] strlist = File.ReadAllText(Path.Combine(BackupSetPath, "bakindex")).Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strlist.Length; i++)
            {
                string[] sp = strlist[i].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                if (sp.Length > 0)
                {
                    string dbname = sp[0].Trim();
                    ArrayList _list = new ArrayList();
                    for (int k = 1; k < sp.Length; k++)
                    {
                        _list.Add(sp[k].Trim());
                    }
                    if (!dbcheckht.Contains(dbname)) dbcheckht.Add(dbname, _list);
                    else dbcheckht[dbname] = _list;
                }
            }
        }
    }


    /// <summary>
    /// 读取某方式保存文件的函数.
    /// 如果失败将会返回错误,需要重读.
    /// </summary>
    /// <param name="FileName"></param>
    /// <returns></returns>
    private string readFile(string FileName)
    {
        // FileInfo.Length is read outside the try, so a file that no longer exists throws to the
        // caller instead of returning "".
        FileInfo flie_info = new FileInfo(FileName);
        // Files under 10 bytes are treated as not fully written yet; callers read "" as "retry
        // later".
        if (flie_info.Length < 10) return "";

        string _restr = "";
        FileStream fs_restore = null;
        try
        {
            fs_restore = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            long file_x = fs_restore.Length;
            // Only the first 400 bytes are decoded, so the whole header up to "content:" must fit
            // in them for w_ql to parse it.
            int fl = 400;//不能大于01.ql中fileName后的长度
            if (file_x < 400) fl = (int)file_x;
            byte[] streamdata = new byte[fl];
            fs_restore.Read(streamdata, 0, fl);
            string c = System.Text.Encoding.Default.GetString(streamdata);
            fs_restore.Close();
            _restr = c.Trim();
        }
        catch (Exception ex)
        {
            // The one-second wait before closing gives a writer that still holds the file time to
            // finish; the error is logged and "" returned so the caller retries.
            Thread.Sleep(1000);//如果文件正在被写入,那么此句等待他写完后再进行处理，所以必须放在关闭文件流之前.
            LogProcess.LogProcessWork(yqname, remoteip + " 读取ql(" + FileName + "    " + ex.Message + ")错误...");
            try
            {
                if (fs_restore != null) fs_restore.Close();
            }
            catch { }
            _restr = "";
        }
        return _restr;
    }
    /// <summary>
    /// 分类后写ql
    /// </summary>
    private void _IncreIndexClass(string SavePath)
    {
        try
        {
            while (true)
            {
                if (RemotePathQlList.Count <= 0) break;
                string filePathName = RemotePathQlList.Dequeue().ToString();
                string filename = Path.GetFileName(filePathName);
                string _c = "";
                while (true)
                {
                    // Retries every 10 ms until the file is readable, checking engine state each
                    // time so a stop request ends the wait.
                    _c = readFile(filePathName);
                    if (_c.Trim() != "") break;

                    Thread.Sleep(10);

                    string state = _PublicServerClass.GetYqState(yqname.Trim());
                    bool statestr = InterrupProcess();
                    if (!statestr)
                    {
                        return;//已经结束

                    }
                }

                if (_c.Trim() == "")
                {
                    LogProcess.LogProcessWork(yqname, remoteip + " 检测根目录下的分类ql文件名(" + filePathName + ")内容是空的，返回了...");
                    break;
                }

                SQLServerBackupRemote.saveQlContentStruct ss = new SQLServerBackupRemote.saveQlContentStruct();
                ss.FileContent = _c;
                ss.FileName = filePathName;

                string _dbname = SearchDbname(_c);

                if (_dbname.Trim() == "")
                {
                    // A .ql that matches no known database is deleted, so it cannot block the
                    // queue.
                    File.Delete(filePathName);
                }
                else
                {
                    string _dbfolder = Path.Combine(SavePath.Trim(), _dbname + ".Zalvenor");
                    if (!Directory.Exists(_dbfolder))
                    {
                        Directory.CreateDirectory(_dbfolder);
                    }

                    // A same-named file left in the database folder is removed first, because
                    // File.Copy without overwrite throws when the target exists.
                    if (File.Exists(Path.Combine(_dbfolder, filename))) File.Delete(Path.Combine(_dbfolder, filename));

                    try
                    {
                        File.Copy(filePathName, Path.Combine(_dbfolder, filename));
                        File.Delete(filePathName);
                    }
                    catch (Exception ex3)
                    {
                        LogProcess.LogProcessWork(yqname, remoteip + " 复制ql(" + filePathName + "    " + ex3.Message + ")错误...");
                        // If the copy fails the path is queued again and the pass ends, so it is
                        // retried on the next DoWork pass instead of being spun on here.
                        RemotePathQlList.Enqueue(filePathName);
                        break;


                    }

                    try
                    {
                        _WriteIncrZalvenorFilesData(_dbfolder, _dbname.Trim());
                    }
                    catch (Exception ex5)
                    {
                        LogProcess.LogProcessWork(yqname, remoteip + " 检测写数据(" + ex5.Message + ")...");
                    }
                }
                if (RemotePathQlList.Count <= 0) break;
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 数据分类错误(" + ex.Message + ")...");
        }
    }

    /// <summary>
    /// Used by task types 1 and 3. savecount is forced to 0 so every root .ql is applied; any
    /// exception, for example from a .ql name that is not a number, is only logged.
    /// </summary>
    private void _SyncWriteIncrFilesData(string SavePath)
    {
        //加上对数据文件大小的检测
        try
        {
            savecount = 0;
            _WriteIncrFilesData(SavePath);
        }
        catch (Exception exc13)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 检测写数据(" + exc13.Message + ")...");
        }
    }

    /// <summary>
    /// Applies root .ql files oldest first. It stops at the first file that cannot be read or
    /// written, so a later increment is never written before an earlier one.
    /// </summary>
    private void _WriteIncrFilesData(string SavePath)
    {
        DirectoryInfo theFolder = new DirectoryInfo(SavePath.Trim());
        FileInfo[] infoArray = theFolder.GetFiles("*.ql");
        if (infoArray.Length <= 0) return;
        ArrayList arraylist = new ArrayList();
        foreach (FileInfo fi in infoArray)
        {
            // File names must be integers, e.g. "12.ql"; sorting the numbers puts "2.ql" before
            // "10.ql", which a text sort would not.
            arraylist.Add(Convert.ToInt32(fi.Name.Replace(".ql", "").Trim()));
        }
        arraylist.Sort();
        //在写文件之前先检测文件是否存在需要的大小然后在进行写入吧.
        DirectoryInfo theFolder2 = new DirectoryInfo(SavePath.Trim());
        FileInfo[] gs_lstFile = theFolder2.GetFiles("*.qs");//得到所有qs文件,2008-10-21

        //在添加数据之前需要检测 数据文件是否存在。
        bool edcfstate = checkMdfSize(SavePath.Trim(), gs_lstFile);
        // Data files must first be grown to the sizes the .qs files demand; if that fails nothing
        // is written this pass.
        if (!edcfstate) return;
        // The newest savecount files are skipped: with 5 files and savecount 2, files 0 to 2 are
        // applied.
        for (int i = 0; i < arraylist.Count - savecount; i++)
        {
            string FileName = SavePath.Trim() + "\\" + arraylist[i].ToString() + ".ql";
            string filename = Path.GetFileName(arraylist[i].ToString());
            string _c = readFile(FileName);
            if (_c.Trim() == "")
            {
                return;//出循环再重试
            }

            SQLServerBackupRemote.saveQlContentStruct ss = new SQLServerBackupRemote.saveQlContentStruct();
            ss.FileContent = _c;
            ss.FileName = FileName;

            string _dbname = SearchDbname(_c);
            if (_dbname.Trim() == "")
            {
                File.Delete(FileName);
            }
            else
            {
                // Only a successful write deletes the .ql; on failure the method returns and the
                // file is retried on the next pass.
                bool _switchstate = w_ql(FileName, SavePath, _c);
                if (_switchstate)
                {
                    try
                    {
                        File.Delete(FileName);

                    }
                    catch { }
                }
                else return;
            }
        }
    }
    /// <summary>
    /// Applies one database's queued .ql paths in arrival order while more than savecount remain,
    /// e.g. 5 queued with savecount 2 applies 3. An unknown database name leaves an empty local
    /// queue, so nothing runs.
    /// </summary>
    private void _WriteIncrZalvenorFilesData(string SavePath, string dbname)
    {
        Queue _ql_queue = new Queue();//放在属于当前数据库下的ql队列
        if (ZalvenorPathQlHt.Contains(dbname.Trim()))
        {
            _ql_queue = (Queue)ZalvenorPathQlHt[dbname.Trim()];
        }

        while (_ql_queue.Count > savecount)
        {
            string filePathName = _ql_queue.Dequeue().ToString();
            string filename = Path.GetFileName(filePathName.Trim());

            string _c = "";//ql内容
            while (true)
            {
                _c = readFile(filePathName);
                if (_c.Trim() != "") break;

                Thread.Sleep(10);

                string state = _PublicServerClass.GetYqState(yqname.Trim());
                bool statestr = InterrupProcess();
                if (!statestr)
                {
                    return;//已经结束
                }
            }

            if (_c.Trim() == "")
            {
                return;
            }

            SQLServerBackupRemote.saveQlContentStruct ss = new SQLServerBackupRemote.saveQlContentStruct();
            ss.FileContent = _c;
            ss.FileName = filePathName;

            string _dbname = SearchDbname(_c);

            if (_dbname.Trim() == "")
            {
                File.Delete(filePathName);
            }
            else
            {
                // SavePath is the database folder, but w_ql writes to data files in
                // remoteDbSavePath, so all data files stay in the root.
                bool _switchstate = w_ql(filePathName, SavePath, _c);
                if (_switchstate)
                {
                    try
                    {
                        File.Delete(filePathName);
                    }
                    catch { }
                }
                else return;
            }
        }
    }
    /// <param name="content"></param>
    /// <returns>String型的数据中含有数据库背景信息</returns>
    private string SearchDbname(string content)
    {

        string _dbname = "";
        try
        {
            for (int i = 0; i < dblist.Length; i++)
            {
                string dbname = dblist[i].Trim();

                if (dbcheckht.Contains(dbname))
                {
                    ArrayList _list = (ArrayList)dbcheckht[dbname];
                    for (int k = 0; k < _list.Count; k++)
                    {
                        if (content.ToLower().IndexOf(_list[k].ToString().ToLower().Trim()) >= 0) return dbname;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            cnn.write_log("201208151507:" + ex.Message + " " + ex.StackTrace);
        }

        return _dbname;
    }
    /// <summary>
    /// Reads every .qs file ("name#size" entries separated by "*") and grows each named data file
    /// in SavePath to at least the listed size by appending zero bytes. A .qs file is deleted only
    /// after all its entries succeed; any read, parse or write error returns false and keeps it for
    /// retry. With no .qs files it returns true.
    /// </summary>
    private bool checkMdfSize(string SavePath, FileInfo[] gs_lstFile)
    {
        bool reflag = false;
        try
        {
            foreach (FileInfo _fileinfo in gs_lstFile)
            {
                string _readstr = "";
                try
                {
                    StreamReader _streamreader = new StreamReader(_fileinfo.FullName.Trim(), Encoding.Default);
                    _readstr = _streamreader.ReadToEnd();
                    _streamreader.Close();
                }
                catch (Exception)
                {
                    return false;
                }
                try
                {
                    string[] _readstrarr = _readstr.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < _readstrarr.Length; i++)
                    {
                        string reafilestr = _readstrarr[i].Trim();
                        // An entry without "#" makes IndexOf return -1 and Substring throw, which
                        // is caught below and returns false.
                        string reafilename = reafilestr.Substring(0, reafilestr.IndexOf("#"));
                        string reafilesize = reafilestr.Substring(reafilestr.IndexOf("#") + 1).Trim();
                        long reafilesizelong = Convert.ToInt64(reafilesize);
                        FileInfo _fileinfo_mdf = new FileInfo(SavePath.Trim() + "\\" + reafilename.Trim());
                        // Length throws if the data file does not exist, so the data file must
                        // already be present before a .qs can be applied.
                        long _mdffilesizelong = _fileinfo_mdf.Length;
                        if (reafilesizelong > _mdffilesizelong)
                        {
                            long _needlong = reafilesizelong - _mdffilesizelong;
                            // Growth is written in 100,000,000-byte blocks: needing 250,000,000
                            // bytes gives divinum 2 and modnum 50,000,000, so two full blocks and
                            // then 50,000,000 bytes are written.
                            int divinum = (int)(_needlong / (100000000));
                            int modnum = (int)(_needlong - ((long)divinum * 100000000));
                            byte[] _zeroBlock = new byte[100000000];
                            FileStream _fileStream = null;
                            if (doubleactive.Trim() == "1")
                            {
                                // In double-active mode the file is opened through a handle from
                                // wrt with this access value instead of a path-based FileStream.
                                IntPtr _filehandle = wrt.GetFileWriteOrReadHandle(SavePath.Trim() + "\\" + reafilename.Trim(), 1180054);
                                _fileStream = new FileStream(_filehandle, FileAccess.Write);
                            }
                            else
                                _fileStream = new FileStream(SavePath.Trim() + "\\" + reafilename.Trim(), FileMode.OpenOrCreate, FileAccess.Write);

                            // Writing starts at the current end of the file, so existing data is
                            // never overwritten.
                            _fileStream.Seek(_mdffilesizelong, SeekOrigin.Begin);
                            if (divinum > 0)
                            {
                                for (long j = 0; j < divinum; j++)
                                {
                                    _fileStream.Write(_zeroBlock, 0, _zeroBlock.Length);
                                    _fileStream.Flush();
                                }
                                if (modnum > 0)
                                {
                                    _fileStream.Write(_zeroBlock, 0, modnum);
                                    _fileStream.Flush();
                                }
                            }
                            else
                            {
                                // Fewer than 100,000,000 bytes needed means divinum is 0, so the
                                // whole gap, e.g. 30 bytes, is written from the zero block in one
                                // call.
                                _fileStream.Write(_zeroBlock, 0, (int)_needlong);
                                _fileStream.Flush();
                            }
                            _fileStream.Close();
                        }
                    }
                }
                catch (Exception exc13)
                {
                    cnn.write_log("20128141505:" + exc13.Message + " " + exc13.StackTrace);
                    return false;
                }
                try
                {
                    _fileinfo.Delete();
                }
                catch { }
            }
            reflag = true;
        }
        catch(Exception ex2)
        {
            
        }

        return reflag;
    }

    /// <summary>
    /// 分析ql内容,取出目标文件名、长度和偏移后写入数据文件
    /// </summary>
    private bool w_ql(string FullFileName, string SavePath, string _read_c)
    {
        bool reflag = false;
        try
        {
            string desFileName = FullFileName;
            string _content = _read_c;
            string _filename = _content.Substring(_content.IndexOf("fileName:") + 9, _content.IndexOf("length:") - _content.IndexOf("fileName:") - 9);
            // _wz is a character index, but the file is read by bytes; the extra bytes
            // Encoding.Default spends on the file name are added, so a name with two double-byte
            // characters shifts the start of the content by 2.
            int _bytediff = Encoding.Default.GetBytes(_filename).Length - _filename.Length;
            string _length = _content.Substring(_content.IndexOf("length:") + 7, _content.IndexOf("offset:") - _content.IndexOf("length:") - 7);
            string _offset = _content.Substring(_content.IndexOf("offset:") + 7, _content.IndexOf("content:") - _content.IndexOf("offset:") - 7);
            int _wz = _content.IndexOf("content:") + 8;
            reflag = w(desFileName, _wz + _bytediff, Convert.ToInt32(_length), remoteDbSavePath + "\\" + _filename.Substring(_filename.LastIndexOf("\\") + 1), Convert.ToInt64(_offset));
        }
        catch (Exception ex)
        {
            cnn.write_log("201208141113:分析ql时发生错误" + ex.Message + " " + ex.StackTrace);
        }
        return reflag;
    }

    /// <summary>
    /// 传入的参数包含与ql相同的含义
    /// </summary>
    /// <param name="m_desFileName"></param>
    /// <param name="wz"></param>
    /// <param name="_length"></param>
    /// <param name="writerfilename"></param>
    /// <param name="offset"></param>
    private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
    {

        bool reflag = false;
        try
        {
            string desFileName = m_desFileName.Replace("\r\n", "");

            //先判断此数据是否属于目标文件,避免其他任务在此线中处理的文件被当作自已的.
            ArrayList _list = (ArrayList)SqlServerSyncDbFile.ht[yqname];
            // The target name is lower-cased before the lookup, so it matches only if the list
            // stores the name in lower case.
            if (_list.IndexOf(writerfilename.Substring(writerfilename.LastIndexOf("\\") + 1).ToLower()) < 0)
            {
                cnn.write_log("ql:" + desFileName + "不是此数据文件的增量，所以放弃写入到" + writerfilename.Replace("\r\n", "") + "");
                return true;

            }

            FileStream fs_restore = new FileStream(desFileName, FileMode.Open, FileAccess.Read);

            //长度和偏移必须落在ql文件内容的范围内
            if (wz < 0 || _length < 0 || offset < 0 || wz > fs_restore.Length || _length > fs_restore.Length - wz)
            {
                fs_restore.Close();
                cnn.write_log("ql:" + desFileName + "中的长度或偏移无效(length:" + _length.ToString() + " offset:" + offset.ToString() + "),放弃写入到" + writerfilename.Replace("\r\n", ""));
                return false;
            }

            BinaryReader br = new BinaryReader(fs_restore);    //读取流

            br.BaseStream.Seek(wz, SeekOrigin.Begin);       //将文件read指针移动到起始写入ql的位置

            byte[] data_restore = new byte[_length];

            br.Read(data_restore, 0, _length);

            fs_restore.Close();

            br.Close();

            //==========
            FileStream fs_full = null;
            if (doubleactive.Trim() == "1")
            {

                IntPtr _filehandle = wrt.GetFileWriteOrReadHandle(writerfilename.Replace("\r\n", ""), 1180054);
                if (_filehandle.ToInt32() <= 0)
                    cnn.write_log("获取到的" + writerfilename.Replace("\r\n", "") + "值为" + _filehandle.ToInt32().ToString());
                fs_full = new FileStream(_filehandle, FileAccess.Write);
            }
            else
                fs_full = new FileStream(writerfilename.Replace("\r\n", ""), FileMode.OpenOrCreate, FileAccess.Write);

            try
            {
                // Seeking past the end of the target and writing extends the file, so an offset
                // beyond its current length still succeeds.
                fs_full.Seek(offset, SeekOrigin.Begin);    //将文件Write指针移动到起始写入ql的位置
                fs_full.Write(data_restore, 0, _length);
                fs_full.Flush();

                cnn.write_log("将ql:" + desFileName + "写入到了" + writerfilename.Replace("\r\n", "") + " 写入成功");
                reflag = true;
            }
            catch (Exception e)
            {
                cnn.write_log("将ql:" + desFileName + "写入到了" + writerfilename.Replace("\r\n", "") + " 写入失败" + e.Message + " " + e.StackTrace);
            }
            // The target stream is closed whether or not the write succeeded; reflag stays false
            // after a write error.
            fs_full.Close();

        }
        catch (Exception)
        {

            reflag = false;

        }
        return reflag;
    }

    /// <summary>
    /// Polls the engine state: "stop" gives false and "start" or any other value gives true.
    /// "suspend" keeps it polling with no pause until the state changes, e.g. suspend, suspend,
    /// start returns true. If cnn.allbreak_Sig becomes 1 it returns false. An exception is logged
    /// and also returns false.
    /// </summary>
    private bool InterrupProcess()
    {
        bool reflag = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string state = _PublicServerClass.GetYqState(yqname.Trim());
                if (state == "stop")
                {
                    reflag = false;
                    break;
                }
                else if (state == "start")
                {
                    reflag = true;
                    break;
                }
                else if (state == "suspend")//表示正在强制同步,将要停止这个线
                {
                    reflag = false;
                }
                else
                {
                    reflag = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + ex.Message + ")...");
        }
        return reflag;
    }
    #region 结构
    /// <summary>
    /// Pairs a .ql path with the header text read from it; MdfLdfFlag is never set in this class.
    /// </summary>
    private struct saveQlContentStruct
    {
        public string FileName;//文件的物理全路径加名字
        public string FileContent;
        public string MdfLdfFlag;
    }
    #endregion
}
