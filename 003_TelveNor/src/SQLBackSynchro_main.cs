/*
 * Runs the master side of a SQL data synchronisation task: connects to the backup machines, sends
 * each a start message and keeps only those that reply with success, then copies the configured
 * source files or directories to them in full. Two file system watchers, on the local .ql
 * directory and on the database data directory, then turn file creations, deletions, renames and
 * size changes into "kind|payload" strings on a shared queue. One worker thread at a time drains
 * that queue and forwards each entry to the backups, guarded by isAlive and a lock on the queue. A
 * polling thread stops everything once the task state ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using ProcessConfig;
using LogProcessCenterClass;
using ExecuteIni;

namespace TelveNor
{
    public class SQLBackSynchro_main
    {
        /// <summary>
        /// Every connection to a backup machine; ConnectClass receives this list by reference and
        /// fills it during connRemote.
        /// </summary>
        private List<TcpClient> tcList;
        /// <summary>
        /// Subset of tcList whose start message was answered with Success; full backup and queued
        /// events go only to these. repeatConnect keeps both lists in step.
        /// </summary>
        private List<TcpClient> sccessTcList;
        private SQLBackSynchroStartArgs sqlBackSynchroStartArgs;
        private SendFileOp sfo;
        private ProtocolHandler ph;
        private PublicClass pc;
        private Thread threadSource;
        /// <summary>
        /// Holds "kind|payload" strings from the watcher handlers; also serves as the lock object
        /// for isAlive.
        /// </summary>
        private Queue<String> taskList;
        private SendFileArgs sendFile;
        private System.IO.FileSystemWatcher qlFsw;
        private System.IO.FileSystemWatcher sqlFsw;
        private Par par;
        /// <summary>
        /// True while a disposeTask worker runs, and also held true during setup and the full
        /// backup so that events queued then start no worker.
        /// </summary>
        private bool isAlive = false;
        private DeleteArgs delete;
        private RenameArgs rename;
        private FileLengthArgs fileLength;
        /// <summary>
        /// Set by taskState once a stop is seen; the backup and queue loops check it to end early.
        /// </summary>
        private bool isStopTask = false;
        private SQLHelper sqlHelper;
        private int checkpointNum = 0;//判断执行二进制日志刷盘的次数

        /// <summary>
        /// Everything, including the connection, start handshake and full backup, runs
        /// synchronously inside the constructor; only the stop poller and queue worker continue on
        /// background threads.
        /// </summary>
        public SQLBackSynchro_main(string currentid, ReadIni readIni)
        {
            pc = new PublicClass();
            par = new Par();
            initPar(currentid, readIni);
            tcList = new List<TcpClient>();

            ph = new ProtocolHandler(ref pc, currentid);

            // The temp directory must exist before workStart because files in use are copied there
            // before being sent.
            if (!Directory.Exists(par.Master.masterTempDir))
            {
                Directory.CreateDirectory(par.Master.masterTempDir);
            }
            workStart();
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="currentid"></param>
        /// <param name="readIni"></param>
        private void initPar(string currentid, ReadIni readIni)
        {
            // Fills par from the ini settings and opens the SQL helper for the configured database
            // and credentials.
            par.Task.Currentid = currentid;
            par.Master.MasterIP = readIni.Master.MasterIP;

            // SourceData must split into at least two parts: the first is taken as the database
            // name and the second as the data path that is watched and backed up.
            string[] paths = pc.getSplit(readIni.Master.SourceData);
            par.Master.SourceData = paths[1];
            par.Master.SQLDatabase = paths[0];

            par.Master.User = readIni.Master.User;

            par.Master.Pwd = readIni.Master.Pwd;

            // The .ql directory and the temp directory for busy files are the same local
            // directory.
            string tempDir = pc.getTempDir(currentid, MachineType.main);
            par.Master.masterQlDir = tempDir;
            par.Master.masterTempDir = tempDir;

            par.Remote.BackUpIP = readIni.Remote.BackUpIP;
            par.Remote.BackUpPort = readIni.Remote.BackUpPort;

            par.Remote.TargetPath = readIni.Remote.TargetPath;
            // The backup's .ql directory lies under its TargetPath; queued .ql files are sent
            // there.
            par.Remote.backQlDir = Path.Combine(par.Remote.TargetPath, pc.getTempDir(currentid, MachineType.back));

            sqlHelper = new SQLHelper(par.Master.SQLDatabase, par.Master.User, par.Master.Pwd);
        }

        private bool connRemote()
        {
            ConnectClass cc = new ConnectClass(ref pc, ref tcList);

            string error = string.Empty;
            // A non-empty error string means the connection attempt failed, and the task is not
            // started.
            error = cc.workStart(par.Task.Currentid, par.Remote.BackUpIP, par.Remote.BackUpPort, string.Empty, ref error);
            if (!error.Equals(string.Empty))
            {
                pc.wlog.updateState("连接备机时出错：" + error, par.Task.Currentid);
                error = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 接收终止任务指令
        /// </summary>
        private void taskState()
        {
            // Polls every two seconds on a background thread while the task is still running; once
            // getTaskState returns false, isStopTask is raised first so running loops can exit,
            // then everything is stopped.
            isStopTask = false;
            while (pc.getTaskState(par.Task.Currentid)) Thread.Sleep(2000);
            isStopTask = true;
            pc.wlog.updateState("收到终止任务指令......", par.Task.Currentid);
            stopTask_new();
        }

        private void workStart()
        {
            bool isContinue = connRemote();
            if (!isContinue) return;

            Thread.Sleep(10);
            sqlBackSynchroStartArgs = new SQLBackSynchroStartArgs();
            sfo = new SendFileOp();
            taskList = new Queue<String>();
            sccessTcList = new List<TcpClient>();
            sqlBackSynchroStartArgs.Title = TitleType.SQLBackSynchroStart;
            InitConfig sendInitConfig = new InitConfig(sqlBackSynchroStartArgs);
            string sendMsg = sendInitConfig.ToString();
            // Sends the start message to each connection and waits for its reply before moving to
            // the next one.
            for (int i = 0; i < tcList.Count; i++)
            {
                try
                {
                    ph.sendProtocol(tcList[i], sendMsg);
                }
                catch
                {
                    TcpClient newTc = repeatConnect(tcList[i]);
                    // A failed reconnect has already removed this entry from tcList, so i-- makes
                    // the loop revisit the same index, which now holds the next connection. On
                    // success repeatConnect placed newTc at tcList[i], so the read below uses the
                    // new connection.
                    isContinue = newTc == null;
                    if (isContinue)
                    {
                        i--;
                        continue;
                    }
                    ph.sendProtocol(newTc, sendMsg);
                }

                readProtocol(tcList[i]);
            }

            // The task goes on only if at least one backup accepted the start message.
            isContinue = sccessTcList.Count > 0;
            if (isContinue)
            {

                //创建文件系统监视器，实例化文件系统监视器
                qlFsw = new System.IO.FileSystemWatcher();
                sqlFsw = new System.IO.FileSystemWatcher();

                // Raised before the watchers are enabled so that events arriving during setup and
                // the full backup are only queued, not processed.
                isAlive = true;

                //为文件系统监视器设置相关属性
                isContinue = setSystemWatcher(qlFsw, par.Master.masterQlDir) && setSQLSystemWatch(sqlFsw, par.Master.SourceData);
                if (!isContinue)
                {
                    qlFsw.EnableRaisingEvents = false;
                    closeTcpClient();
                    return;
                }


                isContinue = pc.startQlDrive(par.Master.masterQlDir, par.Master.SourceData);

                if (!isContinue)
                {
                    // Cleared first because stopTask_new waits while isAlive is true and would
                    // otherwise never return.
                    isAlive = false;
                    stopTask_new();
                    return;
                }

                // The stop poller is started before the full backup so that a stop can interrupt
                // sendAll through isStopTask.
                threadSource = new Thread(taskState);//创建一个监视终止指令文件的线程
                threadSource.IsBackground = true;
                threadSource.Start();

                sendAll();

                // Clearing isAlive and starting a worker here drains anything queued while the
                // full backup ran.
                isAlive = false;

                //下面的线程用于处理同步队列
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();

                pc.wlog.updateState("SQL同步任务已开启。", par.Task.Currentid);
            }
        }

        /// <summary>
        /// 将备数据目录拷贝到所有备机
        /// </summary>
        private void sendAll()
        {
            pc.wlog.updateState("开始执行全备任务。", par.Task.Currentid);

            // Source and target paths are paired by position: the j-th source goes to the j-th
            // target on every accepted backup. A source list longer than the target list hits the
            // catch below, which logs and abandons the rest of the backup.
            string[] fromPath = pc.getSplit(par.Master.SourceData);
            string[] toPath = pc.getSplit(par.Remote.TargetPath);

            GetResult sendResult;

            for (int j = 0; j < fromPath.Length; j++)
            {
                if (isStopTask) return;
                bool isFile = File.Exists(fromPath[j]);

                for (int i = 0; i < sccessTcList.Count; i++)
                {
                    TcpClient tempTc = sccessTcList[i];
                    string path = string.Empty;
                    try
                    {
                        path = toPath[j];
                    }
                    catch (Exception ex)
                    {
                        pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                        return;
                    }
                    if (isFile)
                    {
                        sendResult = sendFileStart(ref tempTc, fromPath[j], path, SendFileAttribute.AllBack);
                    }
                    else
                    {
                        sendResult = findFile(ref tempTc, fromPath[j], path, fromPath[j]);
                    }

                    // A disconnect that could not be repaired removed this client from
                    // sccessTcList, so i-- revisits the index that the next client shifted into.
                    // Example: with three clients, dropping index 1 moves index 2 to 1 and the
                    // loop visits it; dropping the last leaves i equal to Count and the loop
                    // simply ends.
                    if (sendResult == GetResult.disconnect && i < sccessTcList.Count) i--;
                }
            }
            pc.wlog.updateState("全备任务执行完成。", par.Task.Currentid);
        }

        /// <summary>
        /// Sends one file to one backup and returns sccess, err or disconnect; tc is passed by
        /// reference so the caller's variable picks up any replacement connection. Failures are
        /// retried by calling this method again.
        /// </summary>
        private GetResult sendFileStart(ref TcpClient tc, string sourcePath, string targetPath, SendFileAttribute attribute)
        {
            string error = string.Empty;
            string fileName = getFileName(sourcePath);
            string realTargetPath = Path.Combine(targetPath, fileName);
            string temp = string.Empty;

            if (attribute == SendFileAttribute.AllBack)
            {
                // During a full backup a file held open by another process is first copied to the
                // temp directory, and that copy is sent instead, then deleted once the backup
                // acknowledges it.
                if (pc.IsFileInUse(sourcePath))
                {
                    pc.wlog.updateState(string.Format("{0}文件被占用，准备拷贝到临时目录{1}......", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                    string fn = Path.GetFileName(sourcePath);
                    temp = Path.Combine(par.Master.masterTempDir, fn);

                    bool issuccess = QYMLIDLL_USE.copyf(sourcePath, temp, "COPY_FLAG_PLACEHOLDER");
                    if (!issuccess)
                    {
                        pc.wlog.updateState(string.Format("{0}占用，准备拷贝到临时目录{1}失败。", sourcePath, par.Master.masterTempDir),
                            par.Task.Currentid);
                        return GetResult.err;
                    }

                    pc.wlog.updateState(string.Format("{0}已拷贝到临时目录，准备向{1}传输文件......", sourcePath, tc.Client.RemoteEndPoint),
                        par.Task.Currentid);
                    sourcePath = temp;
                }
            }


            // The header names the transfer kind and the full target path, built from targetPath
            // plus the source file's name.
            sendFile.Title = TitleType.SendFile;
            sendFile.Attribute = attribute.ToString();
            sendFile.TargetPath = realTargetPath;
            InitConfig initConfigSendFile = new InitConfig(sendFile);
            string sendMsgSendFile = initConfigSendFile.ToString();
            try
            {
                ph.sendProtocol(tc, sendMsgSendFile);
            }
            catch
            {
                TcpClient newTc = repeatConnect(tc);
                if (newTc == null) return GetResult.disconnect;
                ph.sendProtocol(newTc, initConfigSendFile.ToString());
                tc = newTc;
            }

            NetworkStream ns;
            try
            {
                ns = tc.GetStream();
            }
            catch (Exception ex)
            {
                // The exception text is matched against the localized message for an aborted
                // established connection; only that case reconnects and restarts the whole send.
                if (ex.ToString().Contains("中止了一个已建立的连接"))
                {
                    TcpClient newTc = repeatConnect(tc);
                    if (newTc == null) return GetResult.disconnect;
                    tc = newTc;
                    pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
                return GetResult.err;
            }
            pc.wlog.updateState(string.Format("开始向{0}传输文件{1}", tc.Client.RemoteEndPoint, sourcePath, sourcePath),
                par.Task.Currentid);
            sfo.SendFile(tc, ns, sourcePath, realTargetPath, ref error);
            if (!error.Equals(string.Empty))
            {
                pc.wlog.updateState(string.Format("发出文件{0}至{1}时出错：{2}", sourcePath, tc.Client.RemoteEndPoint, error),
                    par.Task.Currentid);
                if (error.Contains("中止了一个已建立的连接"))
                {
                    TcpClient newTc = repeatConnect(tc);
                    if (newTc == null) return GetResult.disconnect;
                    else
                    {
                        tc = newTc;
                        pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                        return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                    }

                }
                else
                {
                    // For any other send error the file is sent again unless it is now in use, in
                    // which case the method gives up with err.
                    if (pc.IsFileInUse(sourcePath)) return GetResult.err;
                    pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }

            }

            // The sender waits for the backup's acknowledgement. An Error reply
            // resends the same file, and this repeats for as long as that reply comes back.
            InitConfig icAccept = getReceiveInitConfig(tc, 200);
            // Null means the reply could not be read, including when reconnecting failed.
            if (icAccept == null) return GetResult.err;
            if (icAccept.Title == TitleType.Error)
            {
                pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                return sendFileStart(ref tc, sourcePath, targetPath, attribute);
            }

            pc.wlog.updateState(string.Format("TO:{0}:{1}已发出。", tc.Client.RemoteEndPoint, sourcePath), par.Task.Currentid);

            if (!temp.Equals(string.Empty))
            {
                try
                {
                    System.IO.File.Delete(temp);
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState(string.Format("删除临时目录文件{0}时出错：{1}", temp, ex.Message), par.Task.Currentid);
                }
            }
            return GetResult.sccess;
        }

        /// <summary>
        /// Reads one protocol reply with the given buffer length and returns null on any failure.
        /// After an aborted connection it reconnects through repeatConnect and reads again on the
        /// new client with a length of 200.
        /// </summary>
        private InitConfig getReceiveInitConfig(TcpClient tc, int buffLength)
        {
            InitConfig ic = null;
            try
            {
                ic = ph.receiveProtocol(tc, buffLength);
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("止了一个已建立的连接"))
                {
                    TcpClient newTc = repeatConnect(tc);
                    if (newTc == null)
                    {
                        return null;
                    }
                    tc = newTc;
                    return getReceiveInitConfig(tc, 200);

                }
                pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                return null;
            }
            return ic;
        }

        /// <summary>
        /// Expects tc to be in tcList. On failure the client is removed from both lists; on success
        /// the new client takes the old one's place at the same positions, so index-based loops
        /// over either list stay valid.
        /// </summary>
        private TcpClient repeatConnect(TcpClient tc)
        {
            int index = -1, successIndex = -1;
            ConnectClass cc = new ConnectClass(ref pc, ref tcList);
            TcpClient newTc = cc.repeatConnect(ref tc);
            index = tcList.IndexOf(tc);
            successIndex = sccessTcList.IndexOf(tc);
            if (newTc == null)
            {
                tcList.RemoveAt(index);
                if (successIndex > -1)
                {
                    sccessTcList.RemoveAt(successIndex);
                }

                pc.wlog.updateState(string.Format("连接备机{0}超时，放弃连接偿试，继续执行其它备机的任务......",
                    tc.Client.RemoteEndPoint), par.Task.Currentid);
            }
            else
            {
                tcList[index] = newTc;
                if (successIndex > -1)
                {
                    sccessTcList[successIndex] = newTc;
                }
            }

            return newTc;
        }

        /// <summary>
        /// Sends every file under sourceDirPath, then recurses into subdirectories. The root
        /// directory is passed down unchanged so each file's path relative to that root can be
        /// rebuilt under targetPath.
        /// </summary>
        private GetResult findFile(ref TcpClient tc, string sourceDirPath, string targetPath, string oldSourceDirPath)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirPath);
            FileInfo[] fil;

            GetResult result = GetResult.sccess;
            try
            {
                fil = dir.GetFiles();
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(string.Format("获取目录{0}的文件列表时出错：{1}", sourceDirPath, ex.ToString()),
                    par.Task.Currentid);
                return GetResult.err;
            }

            foreach (FileInfo file in fil)
            {
                if (isStopTask) return result;
                string dirPath = file.DirectoryName.TrimEnd('\\');
                // Example: with root D:\data and a file in D:\data\sub\a, removing the root's 7
                // characters leaves \sub\a, which is trimmed and combined into targetPath\sub\a.
                string targetRootPath = dirPath.Remove(0, oldSourceDirPath.TrimEnd('\\').Length);
                string dirTargetPath = Path.Combine(targetPath, targetRootPath.TrimStart('\\', '/'));

                result = sendFileStart(ref tc, file.FullName, dirTargetPath, SendFileAttribute.AllBack);
                // Only a disconnect stops the walk, because this client has been dropped; an err
                // for one file is overwritten by the next file's result.
                if (result == GetResult.disconnect) return GetResult.disconnect;
            }

            DirectoryInfo[] dii = dir.GetDirectories();
            foreach (DirectoryInfo d in dii)
            {
                result = findFile(ref tc, d.FullName, targetPath, oldSourceDirPath);
                if (result == GetResult.disconnect) break;
            }

            return result;
        }

        /// <summary>
        /// 得到文件名，不含路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string getFileName(string filePath)
        {
            FileInfo f = new FileInfo(filePath);
            return f.Name;
        }

        /// <summary>
        /// 得到处理协议
        /// </summary>
        /// <param name="tc">网络客户端</param>
        private void readProtocol(TcpClient tc)
        {
            pc.wlog.updateState(string.Format("等待备机{0}返回执行结果......", tc.Client.RemoteEndPoint), par.Task.Currentid);
            InitConfig ic = getReceiveInitConfig(tc, 200);
            if (ic == null) return;
            if (ic.Title == TitleType.Sccess)
            {
                sccessTcList.Add(tc);
            }
            else
            {
                pc.wlog.updateState(string.Format("收到{0}返回的关闭Oricle服务执行结果：错误：{1}",
                    tc.Client.RemoteEndPoint, ic.Text), par.Task.Currentid);
            }
        }

        /// <summary>
        /// 设置监听指令文件夹
        /// </summary>
        private bool setSystemWatcher(FileSystemWatcher qlFsw, string localQlDir)
        {
            try
            {
                if (!Directory.Exists(localQlDir)) Directory.CreateDirectory(localQlDir);
                qlFsw.Path = localQlDir;
                // Only file name changes for *.ql are watched, and the Created handler is attached
                // before raising events is turned on.
                qlFsw.NotifyFilter = NotifyFilters.FileName;
                qlFsw.Filter = "*.ql";
                qlFsw.Created += new FileSystemEventHandler(qlSystemWatcher_EventHandle);
                qlFsw.InternalBufferSize = 10000;  //设置系统监视器缓冲区大小为10K
                qlFsw.EnableRaisingEvents = true;  //启动文件系统监视器
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.Message, par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 为数据库数据文件设置监视器
        /// </summary>
        private bool setSQLSystemWatch(FileSystemWatcher fsw, string sourcePath)
        {
            try
            {
                fsw.Path = sourcePath;
                fsw.NotifyFilter = NotifyFilters.FileName;
                fsw.IncludeSubdirectories = false;
                fsw.Filter = "*.*";
                fsw.InternalBufferSize = 10000;  //设置系统监视器缓冲区大小为10K

                // This assignment replaces the one above, so both file name and size changes raise
                // events; only the top level of the data directory is watched.
                fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size; //设置文件过滤器

                fsw.Deleted += new FileSystemEventHandler(SQLSystemWatcher_Deleted); //设置删除事件回调函数
                fsw.Renamed += new RenamedEventHandler(SQLSystemWatcher_Renamed); //设置重命名回调函数
                fsw.Changed += new FileSystemEventHandler(SQLSystemWatcher_Changed);//设置文件大小改变回调事件
                fsw.EnableRaisingEvents = true;    //启动文件系统监视器
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.ToString(), par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each handler queues an entry, counts it towards the checkpoint and starts a worker if
        /// none is running. disposeTask rechecks isAlive under the lock, so a worker started
        /// alongside a running one returns at once.
        /// </summary>
        private void qlSystemWatcher_EventHandle(Object sender, FileSystemEventArgs e)
        {
            string msg = string.Format("{0}|{1}",
                    SystemWatcherInfo.Ql, e.Name);

            lock (taskList) taskList.Enqueue(msg);

            checkpointNum++;  //Checkpoint次数 加1
            exCheckpoint();  //执行Checkpoint

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        /// <summary>
        /// 数据库数据文件文件被删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SQLSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            string msg = string.Format("{0}|{1}",
                    SystemWatcherInfo.Delete, e.Name);

            lock (taskList) taskList.Enqueue(msg);

            checkpointNum++;  //Checkpoint次数 加1
            exCheckpoint();  //执行Checkpoint

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        private void SQLSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // The payload carries both names joined by '^'; for example, renaming a.mdf to b.mdf
            // queues the Renamed kind followed by a.mdf^b.mdf. The names are relative to the
            // watched directory.
            string msg = string.Format("{0}|{1}^{2}",
                    SystemWatcherInfo.Renamed, e.OldName, e.Name);

            lock (taskList) taskList.Enqueue(msg);

            checkpointNum++;  //Checkpoint次数 加1
            exCheckpoint();  //执行Checkpoint

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        private void SQLSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The current length is read at event time; if the file cannot be read, for example
            // because it no longer exists, the error is logged and nothing is queued.
            long fileLength = 0;
            try
            {
                FileInfo fi = new FileInfo(e.FullPath);
                fileLength = fi.Length;
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(string.Format("错误：计算文件{0}长度时出错：{1}", e.Name, ex.Message), par.Task.Currentid);
                return;
            }
            
            string msg = string.Format("{0}|{1}^{2}",
                    SystemWatcherInfo.Length, e.Name, fileLength);

            lock (taskList) taskList.Enqueue(msg);

            checkpointNum++;  //Checkpoint次数 加1
            exCheckpoint();  //执行Checkpoint

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        private void disposeTask()
        {
            // The check and set happen under the queue's lock, which lets only one worker drain
            // the queue at a time.
            lock (taskList)
            {
                if (isAlive) return;
                isAlive = true;
            }
            String[] taskSplit = null;
            while (taskList.Count > 0)
            {
                if (isStopTask) break;
                string tempTask = string.Empty;
                string localPath = string.Empty; 
                // Entries are removed under the same lock the handlers use to add them.
                lock (taskList) tempTask = taskList.Dequeue();

                taskSplit = tempTask.Split('|');
                SystemWatcherInfo info = pc.getSystemWatcherInfo(taskSplit[0]);
                //对于新添加事件的回调处理
                if (info.Equals(SystemWatcherInfo.Ql))
                {
                    string fileName = taskSplit[1];
                    localPath = Path.Combine(par.Master.masterQlDir, fileName);
                    // Entries whose name does not end in .ql are skipped without being sent.
                    if (!Path.GetExtension(localPath).Equals(".ql") || localPath.Equals(string.Empty))
                    {
                        continue;
                    }
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tempTc = sccessTcList[i];
                        // Spins until the .ql file is no longer in use before sending it, so the
                        // busy file is not sent.
                        while (pc.IsFileInUse(localPath))
                        {
                            continue;
                        }

                        GetResult result = sendFileStart(ref tempTc, localPath, par.Remote.backQlDir,
                            SendFileAttribute.BackSynchro);

                        // Same index repair as in sendAll when a backup is dropped.
                        if (result == GetResult.disconnect && i < sccessTcList.Count) i--;
                    }
                }
                //对于重命名事件的回调处理
                else if (info.Equals(SystemWatcherInfo.Renamed))
                {
                    rename.Title = TitleType.Rename;
                    rename.RenameMode = RenameModeType.File;
                    string[] dataBaseFileNames = taskSplit[1].Split('^');
                    rename.OldPath = dataBaseFileNames[0];
                    rename.NewName = dataBaseFileNames[1];
                    InitConfig qlIcConfirm = new InitConfig(rename);
                    string targetRenameMsg = qlIcConfirm.ToString();
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tempTc = sccessTcList[i];
                        sendMsg(targetRenameMsg, ref tempTc);
                        // sendMsg sets the client to null when reconnecting failed; that client
                        // has already been removed from sccessTcList, so i-- revisits its index.
                        if (tempTc == null)
                        {
                            i--;
                            continue;
                        }
                        // The reply is read so that each request and response pair completes
                        // before the next client; its content is not used.
                        InitConfig icAccept = getReceiveInitConfig(tempTc, 200);
                    }
                }
                //对于删除事件的回调处理
                else if (info.Equals(SystemWatcherInfo.Delete))
                {
                    delete.Title = TitleType.Delete;
                    delete.DeleteMod = DeleteModeType.File;
                    // The path sent is the deleted file's name relative to the watched directory.
                    delete.TargetPath = taskSplit[1];
                    InitConfig qlIcConfirm = new InitConfig(delete);
                    string targetQlDelete = qlIcConfirm.ToString();

                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tempTc = sccessTcList[i];

                        sendMsg(targetQlDelete, ref tempTc);
                        if (tempTc == null)
                        {
                            i--;
                            continue;
                        }
                        InitConfig icAccept = getReceiveInitConfig(tempTc, 200);

                    }
                }
                else if (info.Equals(SystemWatcherInfo.Length))
                {
                    fileLength.Title = TitleType.FileLength;

                    string[] dataBaseFileNames = taskSplit[1].Split('^');
                    fileLength.FilePath = dataBaseFileNames[0];
                    // The length is sent as the text captured by the Changed handler.
                    fileLength.Length = dataBaseFileNames[1];

                    InitConfig qlIcConfirm = new InitConfig(fileLength);
                    string targetRenameMsg = qlIcConfirm.ToString();
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tempTc = sccessTcList[i];
                        sendMsg(targetRenameMsg, ref tempTc);
                        if (tempTc == null)
                        {
                            i--;
                            continue;
                        }
                        InitConfig icAccept = getReceiveInitConfig(tempTc, 200);
                    }
                }
            }
            // isAlive is cleared under the lock, then the queue is checked again: an entry added
            // after the loop ended, whose handler still saw isAlive true and started no worker, is
            // drained by this recursive call.
            lock (taskList) isAlive = false;
            if (taskList.Count > 0 && !isStopTask) disposeTask();
        }

        /// <summary>
        /// Sends one message, reconnecting and retrying on failure. If reconnecting fails, tc is
        /// set to null, which tells the caller that the client was dropped.
        /// </summary>
        private void sendMsg(string msg, ref TcpClient tc)
        {
            try
            {
                ph.sendProtocol(tc, msg);
            }
            catch
            {
                TcpClient newTc = repeatConnect(tc);
                tc = newTc;
                if (newTc == null) return;
                sendMsg(msg, ref tc);
            }
        }

        /// <summary>
        /// Closes every connection and empties both client lists.
        /// </summary>
        private void closeTcpClient()
        {
            foreach (TcpClient tc in tcList) tc.Close();
            sccessTcList.Clear();
            tcList.Clear();
            if (tcList.Count > 0)
            {
                pc.wlog.updateState("有多个连接:" + tcList.Count.ToString(), par.Task.Currentid);
            }
            tcList.Clear();
        }

        /// <summary>
        /// 终止任务
        /// </summary>
        private void stopTask_new()
        {
            pc.wlog.updateState("正在终止SQL同步任务......", par.Task.Currentid);
            pc.stopQlDrive(par.Master.masterQlDir, par.Master.SourceData);
            if (qlFsw != null) qlFsw.EnableRaisingEvents = false;  //停止文件系统监视器
            if (sqlFsw != null) sqlFsw.EnableRaisingEvents = false;  //停止文件系统监视器
            while (isAlive) Thread.Sleep(100);
            taskList.Clear();
            closeTcpClient();
            pc.wlog.updateState("主机SQL同步任务已终止。", par.Task.Currentid);
        }

        /// <summary>
        /// 执行Checkpoint，（使更改写到数据库里）
        /// </summary>
        public void exCheckpoint()
        {
            // The counter rises once per watcher event, so the 50th event runs the Checkpoint
            // statement. If it throws, the counter is not reset and the 51st event tries again.
            if (checkpointNum >= 50)
            {
                try
                {
                    sqlHelper.ExecuteQuery("Checkpoint");
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState("执行Checkpoint出错：" + ex.Message, par.Task.Currentid);
                    return;
                }

                checkpointNum = 0;
            }
        }
    }
}
