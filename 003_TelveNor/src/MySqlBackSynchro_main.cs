/*
 * Runs the sending side of a MySQL backup sync. The constructor reads the task settings and
 * connects to the backup machines. If any backup accepts the start request, it copies all source
 * data and then streams changes. Two FileSystemWatchers supply the changes: one sees new .ql files
 * in the local temp directory, the other sees deletes and renames in the MySQL data tree. Their
 * handlers queue "type|name" strings on taskList and start disposeTask, which forwards each item
 * to every backup in sccessTcList. A background thread polls the task state and calls stopTask_new
 * once the task is switched off.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Collections.Generic;
using ProcessConfig;

namespace TelveNor
{
    /// <summary>
    /// 数据库++备份同步的主机端
    /// </summary>
    public class MySqlBackSynchro_main
    {
        #region 变量
        //该Eubase任务需要通过以下的IP、端口连接到备机的IP地址列表
        private List<TcpClient> tcList;
        //连接备机成功的TcpClient
        private List<TcpClient> sccessTcList;

        //自动发送文件的启动参数
        private MySQLBackSynchroStartArgs mySQLBackSynchroStartArgs;
        /// <summary>
        /// Used in sendFileStart to stream a file's bytes over the connection's NetworkStream after
        /// the send request has gone out.
        /// </summary>
        private SendFileOp sfo;
        /// <summary>
        /// Every protocol send and receive in this class goes through this handler.
        /// </summary>
        private ProtocolHandler ph;
        private PublicClass pc;
        /// <summary>
        /// Reused for the state-poll thread and for every drain thread; only the most recently
        /// started thread is referenced.
        /// </summary>
        private Thread threadSource;
        //子线程队列
        private Queue<string> taskList;
        //发送文件的协议参数
        private SendFileArgs sendFile;

        /// <summary>
        /// Watches the local temp directory for newly created .ql files.
        /// </summary>
        private FileSystemWatcher qlFsw;
        //数据库文件系统监听
        private FileSystemWatcher mySQLFsw;
        //主机的环境变量
        private Par par;
        private DeleteArgs delete;
        private RenameArgs rename;


        /// <summary>
        /// True while a drain runs, and also for the whole full backup. Watcher handlers start a
        /// drain thread only while it is false, and stopTask_new waits for it to clear.
        /// </summary>
        private bool isAlive = false;
        //任务是否已停止
        private bool isStopTask = false;
        #endregion

        #region 主体
        /// <summary>
        /// Start-up is synchronous: initPar, then directory creation, then workStart. workStart
        /// connects, performs the full backup and starts the drain thread before the constructor
        /// returns.
        /// </summary>
        public MySqlBackSynchro_main(string currentid, ExecuteIni.ReadIni readIni)
        {
            pc = new PublicClass();
            par = new Par();

            //初始化配制
            initPar(currentid, readIni);

            //定义备机连接列表
            tcList = new List<TcpClient>();
            // Must exist before workStart, which sends every request through it.
            ph = new ProtocolHandler(ref pc, currentid);
            // The temp directory is created up front because sendFileStart copies locked files
            // into it.
            if (!Directory.Exists(par.Master.masterTempDir))
            {
                Directory.CreateDirectory(par.Master.masterTempDir);
            }

            
            //主机任务开始
            workStart();
        }

        /// <summary>
        /// 初始化配制参数
        /// </summary>
        private void initPar(string currentid, ExecuteIni.ReadIni readIni)
        {
            // Everything later reads its settings from par, so this must run before any connection
            // is made.
            par.Task.Currentid = currentid;
            //主机配置
            par.Master.MasterIP = readIni.Master.MasterIP;
            // The ini SourceData value is split by getSplit and element 1 is kept, so it must
            // split into at least two parts.
            string[] temp = pc.getSplit(readIni.Master.SourceData);
            par.Master.SourceData = temp[1];
            // One per-task temp directory serves both as the .ql directory that is watched and as
            // the copy area for locked files.
            string tempDir = pc.getTempDir(currentid, MachineType.main);
            par.Master.masterQlDir = tempDir;
            par.Master.masterTempDir = tempDir;
            
            //备机配置
            par.Remote.BackUpIP = readIni.Remote.BackUpIP;
            par.Remote.BackUpPort = readIni.Remote.BackUpPort;
            par.Remote.TargetPath = readIni.Remote.TargetPath;
            // The backup's .ql directory lies under TargetPath; disposeTask sends every .ql file
            // there.
            par.Remote.backQlDir = Path.Combine(par.Remote.TargetPath, pc.getTempDir(currentid, MachineType.back));
        }

        /// <summary>
        /// 连接备机
        /// </summary>
        private bool connRemote()
        {
            // ConnectClass fills tcList, passed by ref, with a connection per backup. A non-empty
            // msg means failure; it is logged and workStart then starts nothing.
            ConnectClass cc = new ConnectClass(ref pc, ref tcList);
            string msg = String.Empty;
            msg = cc.workStart(par.Task.Currentid, par.Remote.BackUpIP, par.Remote.BackUpPort, String.Empty, ref msg);
            if (!msg.Equals(String.Empty))
            {
                pc.wlog.updateState("连接备机时出错：" + msg, par.Task.Currentid);
                msg = String.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a background thread and polls the task state every 2 s while the task is on. It
        /// then sets isStopTask, so the full-backup and drain loops leave at their next check, and
        /// tears the task down.
        /// </summary>
        private void taskState()
        {
            isStopTask = false;
            while (pc.getTaskState(par.Task.Currentid))
            {
                Thread.Sleep(2000);
            }

            isStopTask = true;
            pc.wlog.updateState("收到终止任务指令......", par.Task.Currentid);

            stopTask_new();
        }


        /// <summary>
        /// 主机同步任务开始
        /// </summary>
        private void workStart()
        {

            // If connecting fails, no watcher, thread or transfer is started.
            if (!connRemote())
            {
                return;
            }

            Thread.Sleep(10);
            //向所有连接任务开始
            mySQLBackSynchroStartArgs = new MySQLBackSynchroStartArgs();
            //自动发送文件
            sfo = new SendFileOp();
            //子线程队列
            this.taskList = new Queue<string>();
            //其中，已进入备份状态的备机列表
            this.sccessTcList = new List<TcpClient>();
            // The start request carries only its title; each backup's answer is read in
            // readProtocol.
            mySQLBackSynchroStartArgs.Title = TitleType.MySQLBackSynchroStart;
            //发送备份启动请求
            InitConfig init = new InitConfig(mySQLBackSynchroStartArgs);
            string str = init.ToString();
            // Sends the start request to each connected backup and reads its reply. If a send
            // throws, repeatConnect either puts a new client in the same slot or removes the
            // backup from tcList. In the removed case, i-- makes the loop revisit the index that
            // now holds the next backup.
            for (int i = 0; i < tcList.Count; i++)
            {
                try
                {
                    ph.sendProtocol(tcList[i], str);
                }
                catch
                {
                    TcpClient tc = repeatConnect(tcList[i]);
                    //超时未连接
                    if (tc == null)
                    {
                        i--;
                        continue;
                    }   
                    // repeatConnect has already written the new client into tcList[i], so the
                    // readProtocol call below reads from it.
                    ph.sendProtocol(tc, init.ToString());
                }

                readProtocol(tcList[i]);
            }
                
            // Change streaming starts only if at least one backup answered Sccess; otherwise the
            // method ends here.
            if (sccessTcList.Count > 0)
            {
                qlFsw = new FileSystemWatcher();
                mySQLFsw = new FileSystemWatcher();
                // isAlive is set before the watchers go live. Events that arrive during the full
                // backup are then only queued, and no drain thread starts until sendAll is done.
                isAlive = true;
                // If either watcher cannot be set up, the .ql watcher is switched off and all
                // connections are closed.
                if (!(setSystemWatcher(qlFsw, par.Master.masterQlDir) && setMySQLSystemWatch(mySQLFsw, par.Master.SourceData)))
                {
                    qlFsw.EnableRaisingEvents = false;
                    closeTcpClient();
                    return;
                }
                // pc.startQlDrive receives the .ql directory and the source data. If it reports
                // failure, the task is torn down.
                if (!pc.startQlDrive(par.Master.masterQlDir, par.Master.SourceData))
                {
                    // isAlive is cleared first because stopTask_new waits until it is false.
                    isAlive = false;
                    stopTask_new();
                    return;
                }
                // The state-poll thread starts before the full backup so that a stop request can
                // cut sendAll short.
                threadSource = new Thread(taskState);
                threadSource.IsBackground = true;
                threadSource.Start();

                //开始执行全备
                sendAll();
                // Clearing isAlive and then starting disposeTask drains whatever the watchers
                // queued during the full backup.
                isAlive = false;
                //开启Queue线程
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();

                pc.wlog.updateState("MySQL同步任务已开启。", par.Task.Currentid);
            }
        }

        /// <summary>
        /// 开始执行全备
        /// </summary>
        private void sendAll()
        {
            pc.wlog.updateState("开始执行全备任务。", par.Task.Currentid);
            
            //源目录
            string[] s_sourceDatas = pc.getSplit(par.Master.SourceData);
            string[] b_targetDatas = pc.getSplit(par.Remote.TargetPath);            

            GetResult gr;
            for (int m = 0; m < s_sourceDatas.Length; m++)
            {
                // Checked once per source entry. Stopping returns early, without the completion
                // log line.
                if (isStopTask)
                {
                    return;
                }
                bool isFile = File.Exists(s_sourceDatas[m]);
                //向每个备机发送文件
                for (int i = 0; i < sccessTcList.Count; i++)
                {
                    TcpClient tc = sccessTcList[i];

                    string backPath = string.Empty;
                    // A source entry with no target at the same index throws here. The error is
                    // logged and the whole full backup ends.
                    try
                    {
                        backPath = b_targetDatas[m];
                    }
                    catch (Exception e) {
                        pc.wlog.updateState(e.ToString(), par.Task.Currentid);
                        return;
                    }

                    //如果是单个文件
                    if (isFile)
                    {
                        gr = sendFileStart(ref tc, s_sourceDatas[m], backPath, SendFileAttribute.AllBack);
                    }
                    else
                    {
                        gr = findFile(ref tc, s_sourceDatas[m], backPath, s_sourceDatas[m]);
                    }
                    // On disconnect, repeatConnect has already removed the backup from
                    // sccessTcList, so i-- retries the same index, which now holds the next
                    // backup. The guard skips the decrement when the removed backup was last. For
                    // example, with two backups where the second drops: i is 1, Count becomes 1,
                    // and the loop ends.
                    if (gr == GetResult.disconnect)
                    {
                        if (i < sccessTcList.Count)
                        {
                            i--;
                        }
                    }
                }
            }
            pc.wlog.updateState("全备任务执行完成。", par.Task.Currentid);
        }

        /// <summary>
        /// 向备机发送文件
        /// </summary>
        /// <param name="tc">连接对象</param>
        /// <param name="sourcePath">原文件路径</param>
        /// <param name="targetPath">备机目录</param>
        /// <param name="attribute">文件参数</param>
        private GetResult sendFileStart(ref TcpClient tc, string sourcePath, string targetPath, SendFileAttribute attribute)
        {
            // Returns sccess, err or disconnect. tc is ref because a reconnect replaces it and the
            // caller must keep the new client. Several failure paths call this method again from
            // the beginning, so repeated failures keep recursing.
            string errStr = String.Empty;

            //从sourcePath中截取出文件名
            string name = getFileName(sourcePath);

            //被占用的文件要拷贝出来
            //只有全备文件要
            string tempFilePath = String.Empty;
            // Only full-backup sends check for a lock. A locked file is copied into masterTempDir
            // and the copy is sent, then deleted after a successful reply. BackSynchro sends skip
            // this step.
            if (attribute == SendFileAttribute.AllBack)
            {
                if (pc.IsFileInUse(sourcePath))
                {
                    pc.wlog.updateState(String.Format("{0}文件被占用，准备拷贝到临时目录{1}......", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                    string fName = Path.GetFileName(sourcePath);
                    tempFilePath = Path.Combine(par.Master.masterTempDir, fName);
                    // The boolean result of QYMLIDLL_USE.copyf decides whether this file goes on;
                    // false ends it with err.
                    bool boolCopy = QYMLIDLL_USE.copyf(sourcePath, tempFilePath, "<copy-password>");
                    if (!boolCopy)
                    {
                        pc.wlog.updateState(String.Format("{0}占用，准备拷贝到临时目录{1}失败。", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                        return GetResult.err;
                    }
                    else
                    {
                        pc.wlog.updateState(String.Format("{0}已拷贝到临时目录，准备向{1}传输文件......", sourcePath, tc.Client.RemoteEndPoint), par.Task.Currentid);
                        sourcePath = tempFilePath;
                    }
                }
            }


            //先发送发送文件请求
            sendFile.Title = TitleType.SendFile;
            // name was taken before any temp-copy swap, so the backup always receives the original
            // file name. For example, targetPath D:\bak and source C:\data\a.ibd give
            // D:\bak\a.ibd.
            sendFile.Attribute = attribute.ToString();
            //备份路径加上文件名
            string fullTargetPath = Path.Combine(targetPath, name);
            sendFile.TargetPath = fullTargetPath;
            InitConfig ic = new InitConfig(sendFile);
            string str = ic.ToString();
            try
            {
                ph.sendProtocol(tc, str);
            }
            catch
            {
                // If sending the request throws, one reconnect is tried. A failed reconnect
                // returns disconnect; otherwise the request goes out on the new client, which
                // replaces tc.
                TcpClient repeatTc = repeatConnect(tc);
                if (repeatTc == null)
                {
                    return GetResult.disconnect;
                }
                ph.sendProtocol(repeatTc, ic.ToString());
                tc = repeatTc;
            }

            NetworkStream ns;
            try
            {
                 ns = tc.GetStream();
            }
            catch (Exception ex)
            {
                // Only the aborted-connection error, recognised by its message text, leads to a
                // reconnect and a full resend. Any other stream failure returns err.
                if (ex.ToString().Contains("中止了一个已建立的连接"))
                {
                    TcpClient repeatTc = repeatConnect(tc);
                    if (repeatTc == null)
                    {
                        return GetResult.disconnect;
                    }
                    tc = repeatTc;

                    pc.wlog.updateState(String.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
                return GetResult.err;
            }
            pc.wlog.updateState(String.Format("开始向{0}传输文件{1}", tc.Client.RemoteEndPoint, sourcePath, sourcePath), par.Task.Currentid);
            // SendFile reports failure through errStr, not through a return value.
            sfo.SendFile(tc, ns, sourcePath, fullTargetPath, ref errStr);
            if (!errStr.Equals(String.Empty))
            {
                pc.wlog.updateState(String.Format("发出文件{0}至{1}时出错：{2}", sourcePath, tc.Client.RemoteEndPoint, errStr), par.Task.Currentid);
                // An aborted connection leads to a reconnect and resend. For other errors, a
                // source file that is now locked is given up as err; otherwise it is resent on the
                // same client.
                if (errStr.Contains("中止了一个已建立的连接"))
                {
                    TcpClient repeatTc = repeatConnect(tc);
                    if (repeatTc == null)
                    {
                        return GetResult.disconnect;
                    }
                    else
                    {
                        tc = repeatTc;

                        pc.wlog.updateState(String.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                        return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                    }
                }
                else
                {
                    if (pc.IsFileInUse(sourcePath)) return GetResult.err;
                    pc.wlog.updateState(String.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
            }
            // The backup's reply after the file data decides the outcome. A null reply, from a
            // failed read or a failed reconnect, counts as err.
            InitConfig config = getReceiveInitConfig(tc, 200);
            if (config == null)
            {
                return GetResult.err;
            }
            // An Error reply makes the whole file go again from the start request, and that
            // attempt's result is returned.
            if (config.Title == TitleType.Error)
            {
                pc.wlog.updateState(String.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                return sendFileStart(ref tc, sourcePath, targetPath, attribute);
            }
            pc.wlog.updateState(String.Format("TO:{0}:{1}已发出。", tc.Client.RemoteEndPoint, sourcePath), par.Task.Currentid);

            //如果有临时文件，要删除
            if (!tempFilePath.Equals(String.Empty))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception e)
                {
                    pc.wlog.updateState(String.Format("删除临时目录文件{0}时出错：{1}", tempFilePath, e.Message), par.Task.Currentid);
                }
            }
            return GetResult.sccess;
        }

        /// <summary>
        /// 重复接收InitConfig
        /// </summary>
        private InitConfig getReceiveInitConfig(TcpClient tc, int buffLength)
        {
            // Reads one reply. On an aborted connection it reconnects and reads again from the new
            // client with a length of 200, recursing until a read succeeds or a reconnect fails.
            // Any other error is logged and yields null. The caller's client variable is not
            // replaced, but repeatConnect updates both lists.
            InitConfig config = null;
            try
            {
                config = ph.receiveProtocol(tc, buffLength);
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("止了一个已建立的连接"))
                {
                    TcpClient repeatTc = repeatConnect(tc);
                    if (repeatTc == null)
                    {
                        return null;
                    }
                    tc = repeatTc;

                    return getReceiveInitConfig(tc, 200);
                }
                pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                return null;
            }
            return config;
        }

        /// <summary>
        /// 备机连接
        /// </summary>
        private TcpClient repeatConnect(TcpClient tc)
        {
            // Both lists are updated to match the outcome. On success the new client takes the old
            // client's slot in tcList and, where present, in sccessTcList. On failure the old
            // client is removed from both lists. Callers that decrement their loop index depend on
            // that removal.
            int j = -1;
            int jp = -1;

            ConnectClass cc = new ConnectClass(ref pc, ref tcList);
            TcpClient _tc = cc.repeatConnect(ref tc);
            j = tcList.IndexOf(tc);
            jp = sccessTcList.IndexOf(tc);
            if (_tc == null)
            {
                tcList.RemoveAt(j);
                if (jp > -1)
                {
                    sccessTcList.RemoveAt(jp);
                }
                pc.wlog.updateState(String.Format("连接备机{0}超时，放弃连接偿试，继续执行其它备机的任务......", tc.Client.RemoteEndPoint), par.Task.Currentid);
            }
            else
            {
                tcList[j] = _tc;
                if (jp > -1)
                {
                    sccessTcList[jp] = _tc;
                }
            }
            return _tc;
        }

        /// <summary>
        /// 遍历目录发送文件
        /// </summary>
        private GetResult findFile(ref TcpClient tc, string sourceDirPath, string targetPath, string oldSourceDirPath)
        {
            // Sends every file under sourceDirPath and recurses into subdirectories.
            // oldSourceDirPath stays the root of the walk, so each file keeps its relative folder
            // on the backup.
            DirectoryInfo sdir = new DirectoryInfo(sourceDirPath);
            FileInfo[] fileArray;
            GetResult gr = GetResult.sccess;
            try
            {
                 fileArray = sdir.GetFiles();
            }
            catch (Exception e)
            {
                pc.wlog.updateState(String.Format("获取目录{0}的文件列表时出错：{1}", sourceDirPath, e.ToString()), par.Task.Currentid);
                return GetResult.err;
            }
            foreach (FileInfo file in fileArray)
            {
                if (isStopTask)
                {
                    return gr;
                }
                // Example: root C:\data and a file in C:\data\db1 give subPath "\db1". After
                // trimming it becomes "db1", so the target is targetPath\db1.
                string dictoryPath = file.DirectoryName.TrimEnd('\\');
                string subPath = dictoryPath.Remove(0, oldSourceDirPath.TrimEnd('\\').Length);
                string _targetPath = Path.Combine(targetPath, subPath.TrimStart('\\', '/'));

                // An err result is not fatal; the walk moves on to the next file, and only
                // disconnect stops it. The method returns the last result seen, so an err on the
                // final file surfaces while earlier ones do not.
                gr = sendFileStart(ref tc, file.FullName, _targetPath, SendFileAttribute.AllBack);

                if (gr == GetResult.disconnect)
                {
                    return GetResult.disconnect;
                }
            }
            DirectoryInfo[] subDir = sdir.GetDirectories();
            foreach (DirectoryInfo dir in subDir)
            {
                gr = findFile(ref tc, dir.FullName, targetPath, oldSourceDirPath);
                if (gr == GetResult.disconnect)
                {
                    break;
                }
            }
            return gr;
        }

        /// <summary>
        /// 获得路径中的文件名
        /// </summary>
        private string getFileName(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            return fi.Name;
        }

        /// <summary>
        /// 解析备机返回的协议并加入队列
        /// </summary>
        private void readProtocol(TcpClient tc)
        {
            // Called once per backup after the start request. Only a Sccess reply adds the backup
            // to sccessTcList. A null reply or any other title leaves it out of the sync, though
            // it stays in tcList.
            pc.wlog.updateState(String.Format("等待备机{0}返回执行结果......", tc.Client.RemoteEndPoint), par.Task.Currentid);
            InitConfig config = getReceiveInitConfig(tc, 200);
            if (config == null)
            {
                return;
            }

            if (config.Title == TitleType.Sccess)
            {
                sccessTcList.Add(tc);
            }
            else
            {
                pc.wlog.updateState(String.Format("收到{0}返回的关闭Oricle服务执行结果：错误：{1}", tc.Client.RemoteEndPoint, config.Text), par.Task.Currentid);
            }
        }

        /// <summary>
        /// 设置系统快照
        /// </summary>
        private bool setSystemWatcher(FileSystemWatcher qlFsw, string localQlDir)
        {
            // Creates the directory if it is missing and watches it for new *.ql files by file
            // name only. InternalBufferSize is raised to 10000 bytes. Any exception is logged and
            // reported as false.
            try
            {
                if (!Directory.Exists(localQlDir))
                {
                    Directory.CreateDirectory(localQlDir);
                }
                qlFsw.Path = localQlDir;
                //设置过滤，只过滤文件名的变化
                qlFsw.NotifyFilter = NotifyFilters.FileName;

                //监控新建的.ql文件
                qlFsw.Filter = "*.ql";
                qlFsw.Created += qlSystemWatcher_EventHandle;
                qlFsw.InternalBufferSize = 10000;
                qlFsw.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                pc.wlog.updateState("错误：" + e.Message, par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置MySQL存储目录的监控
        /// </summary>
        private bool setMySQLSystemWatch(FileSystemWatcher fsw, string sourcePath)
        {
            // Watches the whole source tree, subdirectories included, for deletes and renames
            // only. e.Name is relative to sourcePath, so queued items carry paths such as
            // db1\t.ibd.
            try
            {
                fsw.Path = sourcePath;
                //设置过滤，只过滤文件名的变化
                fsw.NotifyFilter = NotifyFilters.FileName;
                //监控子目录的变化
                fsw.IncludeSubdirectories = true;

                fsw.Filter = "*.*";
                fsw.InternalBufferSize = 10000;
                fsw.NotifyFilter = NotifyFilters.FileName;
                //监控删除事件
                fsw.Deleted += new FileSystemEventHandler(MySQLSystemWatcher_Deleted);
                fsw.Renamed += new RenamedEventHandler(MySQLSystemWatcher_Renamed);
                fsw.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                pc.wlog.updateState("错误：" + e.ToString(), par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 监控快照存储目录新建文件事件，向队列添加元素
        /// </summary>
        private void qlSystemWatcher_EventHandle(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread. e.Name is relative to masterQlDir, and disposeTask splits
            // the item on '|'. A drain thread is started only when none appears active;
            // disposeTask repeats the check under the lock.
            string str = string.Format("{0}|{1}", SystemWatcherInfo.Ql, e.Name);
            lock (taskList) this.taskList.Enqueue(str);

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        /// <summary>
        /// 监控MySQL存储目录的删除文件事件，向队列添加元素
        /// </summary>
        private void MySQLSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Queues the deleted path, relative to the source directory, for forwarding as a
            // Delete request.
            string str = string.Format("{0}|{1}", SystemWatcherInfo.Delete, e.Name);
            lock (taskList) this.taskList.Enqueue(str);

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }
        /// <summary>
        /// 监控MySQL存储目录内文件的重命名事件，向队列添加元素
        /// </summary>
        private void MySQLSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Both names go after the '|' joined by '^'. For example, old db1\a.tmp and new
            // db1\a.ibd give "...|db1\a.tmp^db1\a.ibd", which disposeTask splits on '^'.
            string str = string.Format("{0}|{1}^{2}", SystemWatcherInfo.Renamed, e.OldName, e.Name);
            lock (taskList) this.taskList.Enqueue(str);

            if (!isAlive)
            {
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        /// <summary>
        /// 从队列中取出子任务并执行
        /// </summary>
        private void disposeTask()
        {
            //如果当前队列非空闲状态，则不开启线程操作队列
            lock (taskList)
            {
                // Checking and setting isAlive under the lock means a thread that finds a drain
                // already running, or a full backup in progress, returns at once.
                if (isAlive) return;
                isAlive = true;
            }
            string[] taskArray=null;
            // The loop runs until the queue is empty or a stop request is seen.
            while (taskList.Count > 0)
            {
                if (isStopTask)
                {
                    break; ;
                }

                string _tempStr = string.Empty;
                string _fileNameTemp = string.Empty;
                // Dequeue is locked, as the watcher threads' enqueues are.
                lock (taskList)
                {
                    _tempStr = taskList.Dequeue();
                }
                taskArray = _tempStr.Split('|');
                // pc.getSystemWatcherInfo maps the text before '|' back to the item type that
                // chooses the branch below.
                SystemWatcherInfo swi = pc.getSystemWatcherInfo(taskArray[0]);
                string fileNameStr = taskArray[1];
                if (swi.Equals(SystemWatcherInfo.Ql))
                {
                    //获取文件路径
                    string srcPath = Path.Combine(this.par.Master.masterQlDir, fileNameStr);
                    //只操作.ql文件和非空字符串
                    if (!Path.GetExtension(srcPath).Equals(".ql") || srcPath.Equals(String.Empty))
                    {
                        continue;
                    }
                    //向备机发送文件
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tc = sccessTcList[i];
                        //如果文件上被独占着（Qydataserver服务正在执行删除QL）则等待独占结束继续传输文件
                        while (pc.IsFileInUse(srcPath))
                        {
                        }
                        // BackSynchro skips the locked-file copy in sendFileStart, so the file
                        // goes straight from masterQlDir to the backup's .ql directory.
                        GetResult gr = sendFileStart(ref tc, srcPath, par.Remote.backQlDir, SendFileAttribute.BackSynchro);
                        // Same index handling as in sendAll: a disconnected backup has been
                        // removed, so the same index is tried again.
                        if (gr == GetResult.disconnect)
                        {
                            if (i < sccessTcList.Count)
                            {
                                i--;
                            }
                        }
                        if (gr == GetResult.err)
                        {
                            continue;
                        }
                        _fileNameTemp = srcPath;
                    }
                }
                else if (swi.Equals(SystemWatcherInfo.Renamed))
                {
                    // The rename and delete requests reuse shared argument objects, refilled for
                    // each item. Their paths are relative to the MySQL source directory.
                    rename.Title = TitleType.Rename;
                    rename.RenameMode = RenameModeType.File;
                    string[] nameArray = taskArray[1].Split('^');
                    rename.OldPath = nameArray[0];
                    rename.NewName = nameArray[1];
                    InitConfig config = new InitConfig(rename);
                    string str = config.ToString();
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tc = sccessTcList[i];

                        // sendMsg sets tc to null when reconnecting fails, and repeatConnect has
                        // then removed the backup, so i-- revisits the index.
                        sendMsg(str, ref tc);
                        if (tc == null)
                        {
                            i--;
                            continue;
                        }
                        // The backup's reply is read and dropped before the next backup gets the
                        // message.
                        InitConfig _cf = getReceiveInitConfig(tc, 200);
                    }
                }
                else if (swi.Equals(SystemWatcherInfo.Delete))
                {
                    // The delete request names the file by its path relative to the source
                    // directory.
                    delete.Title = TitleType.Delete;
                    delete.DeleteMod = DeleteModeType.File;
                    delete.TargetPath = taskArray[1];
                    InitConfig config = new InitConfig(delete);
                    string str = config.ToString();
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tc = sccessTcList[i];

                        sendMsg(str, ref tc);
                        if (tc == null)
                        {
                            i--;
                            continue;
                        }
                        InitConfig _cf = getReceiveInitConfig(tc, 200);
                    }
                }
            }
            // isAlive is cleared under the lock and the queue is checked again. An item can be
            // queued after the loop's last Count check, while its handler still saw isAlive as
            // true and started no thread. The recursive call drains that item.
            lock (taskList) isAlive = false;
            if (taskList.Count > 0 && !isStopTask) disposeTask();
        }

        /// <summary>
        /// 向备机发送协议消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="tc"></param>
        private void sendMsg(string msg, ref TcpClient tc)
        {
            try
            {
                ph.sendProtocol(tc, msg);
            }
            catch
            {
                // Retries through the reconnected client, recursing until a send succeeds or the
                // backup cannot be reconnected.
                TcpClient _tc = repeatConnect(tc);
                tc = _tc;
                if (_tc == null)
                {
                    return;
                }
                sendMsg(msg, ref tc);

            }
        }

        /// <summary>
        /// 关闭Tcp连接
        /// </summary>
        private void closeTcpClient()
        {
            // Closes every connection and empties both lists.
            foreach (TcpClient tc in tcList)
            {
                tc.Close();
            }
            sccessTcList.Clear();
            tcList.Clear();
            //关闭多个连接
            if (tcList.Count > 0)
            {
                pc.wlog.updateState("有多个连接:" + tcList.Count.ToString(), par.Task.Currentid);
            }
            tcList.Clear();
        }

        /// <summary>
        /// 终止任务（备份同步任务开启后调用方法）
        /// </summary>
        private void stopTask_new()
        {
            //修改状态为停止状态
            pc.wlog.updateState("正在终止MySQL同步任务......", par.Task.Currentid);
            //停止快照监控
            pc.stopQlDrive(par.Master.masterQlDir, par.Master.SourceData);
            if (qlFsw != null)
            {
                qlFsw.EnableRaisingEvents = false;
            }
            if (mySQLFsw != null)
            {
                mySQLFsw.EnableRaisingEvents = false;
            }
            while (isAlive) Thread.Sleep(100);
            // Waiting for isAlive lets a running drain finish its current item and leave at its
            // isStopTask check. Only then are the queue emptied and the connections closed.
            taskList.Clear();
            closeTcpClient();

            pc.wlog.updateState("主机MySQL同步任务已终止。", par.Task.Currentid);
        }
        #endregion
    }
}
