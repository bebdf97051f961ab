/*
 * Runs the standby side of one Oracle backup-synchronisation session over an already-accepted
 * TcpClient, with the connection held in this object. The constructor blocks in readProtocol,
 * which either starts a new session or resumes with an already-read protocol. A new session stops
 * the local Oracle services, receives files into the target folder and queues split QL files by
 * name in the shared taskList. A background disposeTask thread merges each queued QL file into its
 * real file at the offset given in its header. A stop request from the peer, or the task-state
 * poller ending, drains the queue, resets the flags and starts the Oracle services again.
 */
using ExecuteIni;
using ProcessConfig;
using PublicCoreDriver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace TelveNor
{
    public class OrclBackSynchro_back
    {
        /// <summary>
        /// The single connection used for every protocol exchange and file transfer in this
        /// session.
        /// </summary>
        private TcpClient tc;
        private SendFileOp sfo;
        private ProtocolHandler ph;

        /// <summary>
        /// These two argument objects are reused and overwritten for every reply, so replies must
        /// be built and sent one at a time.
        /// </summary>
        private SuccessArgs successArgs;
        private ErrorArgs errorArgs;

        private PublicClass pc;

        /// <summary>
        /// soursPath is the source-side folder prefix that getSaveFilePath strips from header
        /// paths, and backQlDir is where received QL pieces wait for merging.
        /// </summary>
        private string soursPath, targetDir, oracleServiceName,
            backOraclePort, backComputerName, currentid,
            user, pwd, backQlDir;

        //The queue of ql file.
        private Queue<string> taskList;

        //Check is the thread of disposeTask working
        private bool isAlive;

        //Last task queue count to wait.
        private int taskListCount = 50;

        //Check is the thread of disposeTask start
        private bool isThreadStart;

        //Check is the full backup complete
        private bool isFullBackupComplete;
        /// <summary>
        /// When true, disposeTask may end early once the last merged file is the control file
        /// checked in verifyOrcl, instead of merging the whole remaining queue.
        /// </summary>
        private bool isBrokenNetwork;
        /// <summary>
        /// Set by taskState once the task is reported stopped; mergeFile then gives up on errors
        /// instead of retrying.
        /// </summary>
        private bool isStopTask;

        //Check if SyncTask stop;
        public bool IsStop
        {
            // Read by disposeTask on every loop pass and by mergeFile's error handler, so setting
            // it true ends merging after the current file.
            get { return isStop; }
            set { isStop = value; }
        }
        private bool isStop;
        /// <summary>
        /// Holds the result for the last service name handled by setOrclDBServer; stopTask_new uses
        /// it to choose the broken-network stop mode.
        /// </summary>
        private bool isDBNull;

        //The merging file path,readied clean up.
        private string lastMergeFileName;

        //构造

        #region 初始化
        public OrclBackSynchro_back(TcpClient tc, string currentid, ref Queue<string> taskList, ReadIni readIni)
        {
            this.tc = tc;
            isAlive = false;
            isBrokenNetwork = false;
            isThreadStart = false;
            isFullBackupComplete = false;
            isStopTask = false;
            lastMergeFileName = string.Empty;

            this.currentid = currentid;
            pc = new PublicClass();

            sfo = new SendFileOp();
            ph = new ProtocolHandler(ref pc, currentid);
            this.taskList = taskList;

            successArgs = new ProcessConfig.SuccessArgs();
            errorArgs = new ProcessConfig.ErrorArgs();

            // SourceData is split into the Oracle service-name list at index 0 and the source
            // folder at index 1, and both indexes must be present.
            string[] DBRawStr = pc.getSplit(readIni.Master.SourceData);
            soursPath = DBRawStr[1];//FTPBackupPath;
            targetDir = readIni.Remote.TargetPath;
            oracleServiceName = DBRawStr[0];
            backOraclePort = readIni.Master.OraclePort;
            backComputerName = readIni.Remote.BackUpIP;
            this.currentid = currentid;

            user = readIni.Master.User;
            pwd = readIni.Master.Pwd;

            // Split QL pieces are looked up in this per-task temp folder, so disposeTask builds
            // each full path from a queued file name plus this folder.
            backQlDir = Path.Combine(targetDir, pc.getTempDir(currentid, MachineType.back));

            //记录日志
            pc.wlog.updateState(string.Format("{0}已连接至本机{1}。", tc.Client.RemoteEndPoint.ToString(), tc.Client.LocalEndPoint.ToString()), currentid);
            // The poller thread starts before readProtocol blocks, so a stop recorded in the task
            // state can end synchronisation even while this thread is waiting on the socket.
            Thread tStart = new Thread(new ThreadStart(taskState));
            tStart.IsBackground = true;
            tStart.Start();

            // readProtocol returns only when the session ends, so the constructor does not return
            // until then.
            readProtocol();
        }

        #endregion



        /// <summary>
        /// 从客户端获取一个协议，并判断该协议是什么协议，给该协议分配任务
        /// </summary>
        private void readProtocol()
        {
            // The first protocol has a 10000 timeout; any failure here ends the session without a
            // reply to the peer.
            InitConfig ic = null;
            try
            {
                ic = ph.receiveProtocol(tc, 10000);
            }
            catch (Exception ee)
            {
                // Setting the threshold to zero lets a merge thread that is already running drain
                // the whole queue and exit.
                taskListCount = 0;
                pc.wlog.updateState(@"读取协议时出错：" + ee.ToString(),currentid);
                return;
            }

            // A start request begins a fresh session; any other title is passed straight to
            // receiveQlFile as the protocol that was already read.
            if (ic.Title == TitleType.OracleBackSynchroStart)
            {
                //删除备机备份目标文件夹内的冗余Ql文件。
                DirectoryInfo di = new DirectoryInfo(backQlDir);
                // Leftover QL pieces from an earlier session are removed so they are not confused
                // with new pieces, and deletion stops at the first file that cannot be deleted.
                if (di.Exists)
                {
                    FileInfo[] qls = di.GetFiles("*.ql");
                    foreach (FileInfo fi in qls)
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception ee)
                        {
                            pc.wlog.updateState(string.Format("删除冗余QL文件失败：{0}", ee.ToString()), currentid);
                            break;
                        }
                    }
                }

                workStart(ic);
                return;
            }
            else
            {
                // Passing true tells receiveQlFile to handle this ic first instead of reading a
                // new protocol on its first pass.
                receiveQlFile(ic, true);
            }
        }


        private void workStart(InitConfig ic)
        {
            string sendc = string.Empty;
            // The peer gets an error reply if any service fails to stop, but the receive loop
            // below is entered either way.
            if (setOrclDBServer(oracleServiceName, false))
            {
                //关闭Oracle服务成功。
                successArgs.Title = TitleType.Sccess;
                successArgs.Belong = TitleType.OracleBackSynchroStart;
                successArgs.Text = string.Empty;
                InitConfig icc = new InitConfig(successArgs);
                sendc = icc.ToString();
            }
            else
            {
                //关闭Oracle服务失败。
                errorArgs.Title = TitleType.Error;
                errorArgs.Text = string.Format("备机{0}关闭Oracle服务操作失败。",
                                               tc.Client.LocalEndPoint.ToString());
                InitConfig icc = new InitConfig(errorArgs);
                sendc = icc.ToString();
            }

            //发送服务关闭是否成功的状态。
            try
            {
                // A failed send is only logged; the session still moves on to receiving files.
                ph.sendProtocol(tc, sendc);
            }
            catch (Exception ee)
            {
                pc.wlog.updateState(ee.ToString(),currentid);
            }
            // ic is null here and false forces the loop to read its first protocol from the
            // socket.
            receiveQlFile(null, false);
        }


        /// <summary>
        /// 进入循环，准备接收一系列的ql文件。
        /// </summary>
        private void receiveQlFile(InitConfig ic, bool isConnErr)
        {
            string receivePath = string.Empty;
            //进入全备过程。

            while (true)
            {
                // isConnErr is true only on the first pass after readProtocol already read a
                // protocol, and every branch that continues the loop sets it back to false.
                if (!isConnErr)
                {
                    try
                    {
                        ic = ph.receiveProtocol(tc, 10000);
                    }
                    catch (Exception ee)
                    {
                        pc.wlog.updateState("receiveQlFile出错：" + ee.ToString(),currentid);
                        return;
                    }
                }

                //接收文件。
                if (ic.Title == TitleType.SendFile)
                {
                    isConnErr = false;
                    if (!isFullBackupComplete)
                    {
                        // The first file marked BackSynchro marks the end of the full backup;
                        // whole files sent before it are written straight to the target folder.
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            pc.wlog.updateState("全备完成，准备接收QL文件......",currentid);
                            isFullBackupComplete = true;
                        }
                    }

                    receivePath = string.Empty;
                    // ReceiveFile reports failure by putting a message in receivePath, so an empty
                    // string means the file arrived.
                    sfo.ReceiveFile(tc, tc.GetStream(), ref receivePath, targetDir);
                    if (!receivePath.Equals(string.Empty))
                    {
                        pc.wlog.updateState("错误：" + receivePath,currentid);
                        // This message means the transfer connection itself failed, so the session
                        // ends without a reply; other errors send an Error reply and wait for the
                        // next protocol.
                        if (receivePath.Contains("无法从传输连接中读取数据"))
                        {
                            return;
                        }
                        sendReceiveResult(TitleType.Error, TitleType.SendFile);
                        continue;
                    }

                    // Only BackSynchro pieces are queued; their content still has to be written
                    // into the real file at a given offset by disposeTask.
                    if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                    {
                        //加入到队列中准备拼合成原ql文件。

                        //获取QL文件名用以合成原ql文件。

                        //取出文件名，而非全路径文件名。
                        string qlFileName = Path.GetFileName(ic.TargetPath);
                        //放入队列中等待拼接。
                        lock (taskList)
                        {
                            // The queue is shared with the merge thread and the creator of this
                            // object, so every access takes the lock on it.
                            taskList.Enqueue(qlFileName);
                        }
                        pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath),currentid);
                        //异步操作，文件放入队列后，如果当前进程是isAlive=false则开启执行。
                        if (!isAlive)
                        {
                            // disposeTask exits while the queue count is at or below
                            // taskListCount, so a new thread is started whenever none is running;
                            // with the default 50 it merges nothing until a 51st piece is queued.
                            startDisposeTask();
                        }
                    }
                    else
                    {
                        //全备过程中。

                        //倘若当前文件是无分卷文件（整体文件）,则不需加入队列中等待异步合并，直接复制即可。
                        pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath),currentid);
                    }

                    // The Success reply for every received file acts as the acknowledgement the
                    // sender waits for before sending the next one.
                    sendReceiveResult(TitleType.Sccess, TitleType.SendFile);
                }
                else if (ic.Title == TitleType.StopTask && ic.TaskName == TitleType.OracleBackSynchroStart)
                {
                    pc.wlog.updateState("收到终止任务指令......",currentid);
                    pc.wlog.updateState("等待队列中的QL文0件拼合完成......",currentid);
                    // A threshold of zero makes disposeTask merge every remaining piece rather
                    // than leaving the last 50 in the queue.
                    taskListCount = 0;
                    // Any stop mode other than Normal lets disposeTask stop early at the
                    // control-file check.
                    if (ic.StopTaskMode == StopTaskModeType.Normal)
                        isBrokenNetwork = false;
                    else
                        isBrokenNetwork = true;
                    // isThreadStart is cleared before a new thread starts, so the wait below
                    // cannot end until that thread has set it true and then finished.
                    if (!isAlive)
                    {
                        isThreadStart = false;
                        startDisposeTask();
                    }
                    // Polls every 30 ms until a merge thread has started and is no longer running,
                    // meaning the queue is drained or the control-file check ended it.
                    while (true)
                    {
                        Thread.Sleep(30);
                        if (!isAlive && isThreadStart)
                            break;
                    }
                    // The flags return to their defaults so the next session starts with the
                    // 50-piece buffer and a new full backup.
                    isBrokenNetwork = false;
                    taskListCount = 50;
                    isFullBackupComplete = false;
                    pc.wlog.updateState("Oracle同步任务已停止。准备开启ORACLE服务......",currentid);
                    sendReceiveResult(TitleType.Sccess, TitleType.StopTask);
                    // The peer is answered before the services are started, and the result of
                    // starting them is not returned to the peer.
                    setOrclDBServer(oracleServiceName, true);
                    return;
                }
                else
                {
                    isConnErr = false;
                }
            }
        }


        /// <summary>
        /// Runs on the poller thread after the task state reports stopped, repeating the peer stop
        /// sequence without sending any reply.
        /// </summary>
        private void stopTask_new()
        {
            pc.wlog.updateState("等待队列中的QL文件拼合完成......",currentid);
            // isDBNull holds the value for the last service name handled in setOrclDBServer, and
            // true selects the broken-network mode.
            if(!isDBNull)
                isBrokenNetwork = false;
            else
                isBrokenNetwork = true;
            taskListCount = 0;
            if (!isAlive)
            {
                isThreadStart = false;
                startDisposeTask();
            }
            // Same handshake as the peer stop: wait for a merge thread that has set isThreadStart
            // and then cleared isAlive.
            while(true)
            {
                Thread.Sleep(30);
                if(!isAlive && isThreadStart)
                    break;
            }
            isBrokenNetwork = false;
            taskListCount = 50;
            isFullBackupComplete = false;
            pc.wlog.updateState("Oracle同步任务已停止。准备开启ORACLE服务......",currentid);
            setOrclDBServer(oracleServiceName, true);
        }


        #region 启动队列任务、回应客户端已接收全备ql文件、关闭和开启Oracle服务、任务状态监控。

        /// <summary>
        /// 创建一个异步线程执行拼合任务。
        /// </summary>
        private void startDisposeTask()
        {
            // Each call starts a new background thread; disposeTask itself returns at once if
            // another merge thread is already running.
            Thread t = new Thread(new ThreadStart(disposeTask));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 回应客户端已接收成功。
        /// </summary>
        /// <param name="res">TitleType枚举值，例：Sccess</param>
        private void sendReceiveResult(TitleType res, TitleType belong)
        {
            //回应客户端我已收到！
            successArgs.Title = res;
            // Belong tells the peer which request this reply answers, such as SendFile or
            // StopTask.
            successArgs.Belong = belong;
            successArgs.Text = string.Empty;

            InitConfig ic = new InitConfig(successArgs);

            string re = ic.ToString();
            try
            {
                ph.sendProtocol(tc, re);
            }
            catch (Exception ee)
            {
                // A failed reply lets a running merge thread drain the queue, but the receive loop
                // keeps going and fails on its next read.
                taskListCount = 0;
                pc.wlog.updateState(ee.ToString(),currentid);
            }
        }

        /// <summary>
        /// 取得Oracle数据库服务名是否是独立多个且以逗号隔开
        /// </summary>
        /// <param name="dbNameStr">Oracle服务数据库服务名</param>
        /// <param name="bol">true为开始数据库服务，false为关闭服务</param>
        /// <returns>布尔值操作是否成功</returns>
        private bool setOrclDBServer(string dbNameStr, bool bol)
        {
            // Each part of the split list is handled in turn, and the method stops with false at
            // the first part that throws.
            string[] DBRawStrs = pc.getSplit(dbNameStr);

            for (int i = 0; i < DBRawStrs.Length; i++)
            {
                string tempname = DBRawStrs[i];
                string tem = tempname;
                // Service names are built as OracleService plus the lowercased part with any *null
                // marker removed, so ORCL becomes OracleServiceorcl.
                tempname = "OracleService" + tempname.ToLower().Replace("*null", string.Empty);
                string command = string.Empty;
                if (bol)
                    command = "开启";
                else
                    command = "关闭";

                // A part containing *null is logged as done but its service is never queried,
                // started or stopped.
                if (tem.ToLower().Contains("*null"))
                {
                    isDBNull = true;
                }
                else
                {
                    isDBNull = false;
                }

                pc.wlog.updateState(string.Format("正在{0}{1}服务......", command, tempname),currentid);

                try
                {
                    ServiceController myService = new ServiceController(tempname);
                    if (bol)
                    {
                        if (isDBNull == true)
                        {
                            pc.wlog.updateState(string.Format("{0}服务已{1}。", tempname, command),currentid);
                            continue;
                        }
                        // Only a Stopped service is started and only a Running one is stopped, and
                        // WaitForStatus has no timeout, so a service that never reaches the state
                        // blocks here.
                        if (myService.Status == ServiceControllerStatus.Stopped)
                        {
                            myService.Start();
                            myService.WaitForStatus(ServiceControllerStatus.Running);
                        }
                    }
                    else
                    {
                        if (isDBNull == true)
                        {
                            pc.wlog.updateState(string.Format("{0}服务已{1}。", tempname, command),currentid);
                            continue;
                        }
                        if (myService.Status == ServiceControllerStatus.Running)
                        {
                            myService.Stop();
                            myService.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                    }

                }
                catch (Exception ee)
                {
                    pc.wlog.updateState(string.Format("错误：{0}", ee.ToString()),currentid);
                    // Parts after the failing one are not processed.
                    return false;
                }

                pc.wlog.updateState(string.Format("{0}服务已{1}。", tempname, command),currentid);
            }
            // Returns true only when every part was handled or skipped without an exception.
            return true;
        }

        /// <summary>
        /// 轮询任务状态，任务终止时停止同步。
        /// </summary>
        void taskState()
        {
            isStopTask = false;
            // Polls every 2 seconds; when getTaskState returns false the stop sequence runs on
            // this thread.
            while (pc.getTaskState(currentid))
            {
                Thread.Sleep(2000);
            }
            isStopTask = true;
            this.pc.wlog.updateState("收到终止任务指令......", this.currentid);
            stopTask_new();
        }
        #endregion


        #region 检查Oracle QL文件是否可以恢复。
        /// <summary>
        /// 该方法通过线程执行。
        /// 从队列中读取QL文件并拼合还原回本来操作的大小，并且可以实现自动终止的效果，
        /// 检查队列中的数量，发起终止指令后，队列中的任务拼合完成即终止该方法的运行
        /// </summary>
        private void disposeTask()
        {
            // Set before the isAlive check, so even a thread that returns at once marks a start
            // for the stop waits.
            isThreadStart = true;
            // The check and set of isAlive happen under the queue lock, so only one merge thread
            // passes at a time.
            lock (taskList)
            {
                if (isAlive)
                    return;

                isAlive = true;
            }

            // Merges only while more than taskListCount pieces are queued: with 53 queued and the
            // default 50, three are merged and 50 stay; after a stop sets zero, all are merged.
            while (taskList.Count > taskListCount && !IsStop)
            {
                string filePath = string.Empty;
                lock (taskList)
                {
                    // Dequeue runs under the lock while the receive thread enqueues.
                    filePath = Path.Combine(backQlDir, taskList.Dequeue());
                }

                // In broken-network mode, once 50 or fewer pieces remain, merging ends if the last
                // file written was the control file, leaving this piece and the rest of the queue
                // untouched.
                if (isBrokenNetwork && taskList.Count <= 50)
                {
                    if (verifyOrcl(filePath))
                    {
                        break;
                    }
                }

                pc.wlog.updateState(string.Format("开始拼合文件：{0}......", filePath),currentid);

                mergeFile(filePath);
                pc.wlog.updateState(string.Format("文件：{0}拼合完成。", filePath),currentid);
                try
                {
                    // The piece is deleted after merging even if mergeFile logged an error and
                    // gave up.
                    File.Delete(filePath);
                }
                catch (Exception ee)
                {
                    pc.wlog.updateState(string.Format("删除临时文件{0}时出错：{1}", filePath, ee.ToString()),currentid);
                }
            }
            // Clearing isAlive lets the stop waits finish and lets the receive loop start another
            // thread.
            isAlive = false;
        }

        /// <summary>
        /// 检查最后拼合的文件是否为控制文件。
        /// </summary>
        /// <returns></returns>
        private bool verifyOrcl(string qlPath)
        {
            pc.wlog.updateState("开始验证QL文件。",currentid);
            try
            {
                // lastMergeFileName is set in getSaveFilePath, so it names the target of the most
                // recent merge and is empty until the first one.
                if (!lastMergeFileName.Equals(string.Empty))
                {
                    lastMergeFileName = lastMergeFileName.ToLower();
                    // The name is lowercased first, so the match ignores case.
                    if (lastMergeFileName.Equals("control03.ctl"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ee)
            {
                pc.wlog.updateState(ee.ToString(),currentid);
                return false;
            }
        }

        /// <summary>
        /// 连接Oracle数据库（因为当网络中断之前异常关闭时，无法使用sqlloader装载）
        /// </summary>
        /// <returns>布尔值，连接是否成功</returns>
        private bool orclCon()
        {
            string str = "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + backComputerName + ")(PORT=" +
                         backOraclePort
                         + "))(CONNECT_DATA=(SERVICE_NAME=" + oracleServiceName + ")));User Id=" + user + ";Password=" +
                         pwd + "";
            OracleConnection sqlCon = new OracleConnection(str);

            if (sqlCon.State == ConnectionState.Closed)
            {
                try
                {
                    sqlCon.Open();
                }
                catch (Exception ee)
                {
                    if (ee.Message.Contains("1017") || ee.Message.Contains("01017") || ee.Message.ToLower().Contains("username"))
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    sqlCon.Close();
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 拼合备份文件。
        /// </summary>
        /// <param name="qlPath">拼合的原始文件名。</param>
        private void mergeFile(string qlPath)
        {
            try
            {
                // A null header means the piece could not be read or has disappeared, and the
                // piece is skipped.
                string[] dataAry = readHeader(qlPath);
                if (dataAry == null)
                {
                    return;
                }
                string filename = dataAry[0];
                // Header fields are the source file's full path, the data length, the write offset
                // in the target file and the content start in this piece.
                long fileLength = long.Parse(dataAry[1]);
                long offset = long.Parse(dataAry[2]);
                int contentOffset = int.Parse(dataAry[3]);

                // Null means the target path falls outside targetDir, so nothing is written.
                string saveFilePath = getSaveFilePath(filename);
                if (saveFilePath == null)
                {
                    return;
                }

                //读取ql文件大小数组。
                byte[] fileBuffer = new byte[fileLength];

                //达成使用BinaryReader的效果。
                using (FileStream fs = new FileStream(qlPath, FileMode.Open, FileAccess.Read))
                {
                    // The content starts right after the header, at the index readHeader derived
                    // from the file size.
                    fs.Seek(contentOffset, SeekOrigin.Begin);
                    //合成。
                    writeFile(fs, offset, fileLength, fileBuffer, saveFilePath);
                }
            }
            catch (Exception ee)
            {

                // Once a stop is in progress, errors end this merge silently.
                if (isStop || isStopTask)
                {
                    return;
                }
                pc.wlog.updateState(string.Format("文件{0}在执行拼合操作时出错：{1}。准备重新拼合......",
                                                  qlPath, ee.ToString()),currentid);
                // Only IOException is retried, after 20 ms and by calling this method again with
                // no limit on attempts; other errors are logged and the piece is dropped.
                if (!(ee is IOException)) return;
                Thread.Sleep(20);
                mergeFile(qlPath);
            }
        }

        /// <summary>
        /// 读取备份QL的文件标头信息。
        /// </summary>
        /// <param name="path">QL的原始路径。</param>
        /// <returns>返回一个string[],与文件标头一致。</returns>
        private string[] readHeader(string path)
        {
            // The header must fit in the first 300 bytes, which are read raw and decoded below.
            byte[] buf = new byte[300];
            int record = 0;
            string str1 = string.Empty;
            //返回值数组。
            string[] returnAry = new string[4];

            //尝试读取文件标头。
            try
            {
                // StreamReader is used only for its underlying stream; the bytes are read directly
                // into buf.
                using (StreamReader sr = new StreamReader(path))
                {
                    record = sr.BaseStream.Read(buf, 0, buf.Length);
                }
            }
            catch (IOException)
            {
                //解决mergeFile()执行期间，读取ql文件时，文件可能被执行写入操作后出现的错误。
                //文件已不存在（所在目录已删除）时不再重试
                if (!File.Exists(path)) return null;
                // An IOException while the file still exists is treated as the file being busy and
                // is retried every 5 ms with no limit.
                Thread.Sleep(5);
                return readHeader(path);
            }
            catch (Exception ee)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader:" + ee.ToString(),currentid);
                return null;
            }

            // The header text is expected in the form fileName:<path>length:<n>offset:<o>content:,
            // and splitting at those tags gives the fields; if a tag is missing, indexing below
            // throws.
            str1 = Encoding.GetEncoding("GB2312").GetString(buf, 0, record);

            //字符串处理，取得文件标头信息
            string[] b1 = str1.Split(new string[] { "length:" }, StringSplitOptions.RemoveEmptyEntries);
            // Everything before length: is the source path once the fileName: tag is removed.
            string b2 = b1[0].Replace("fileName:", string.Empty);

            // The text between offset: and content: is the write offset, and the text before
            // offset: is the data length.
            string[] b3 = b1[1].Split(new string[] { "offset:" }, StringSplitOptions.RemoveEmptyEntries);
            string dataLength = b3[0];

            string[] b4 = b3[1].Split(new string[] { "content:" }, StringSplitOptions.RemoveEmptyEntries);
            string writeOffset = b4[0];

            //计算出内容索引值。
            FileInfo fi = new FileInfo(path);
            long ind = 0;
            try
            {
                // The content start is the piece size minus the data length, for example 1300 -
                // 1000 = 300; if parsing fails, the index stays 0.
                ind = fi.Length - long.Parse(dataLength);
            }
            catch (Exception ee)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader(取得contentIndex内容索引位置时出错):" + ee.ToString(),currentid);
            }

            // The four fields are returned as strings in the order mergeFile parses them.
            returnAry[0] = b2;
            returnAry[1] = dataLength;
            returnAry[2] = writeOffset;
            returnAry[3] = ind.ToString();

            return returnAry;
        }

        /// <summary>
        /// 取得文件应存放的完整名称.
        /// </summary>
        /// <param name="fileFullPath">原文件完整路径名。从文件标头中取得.</param>
        private string getSaveFilePath(string fileFullPath)
        {
            //待备份的源文件路径字符串。
            string sp = soursPath;

            //原文件容器的文件夹部分路径.
            string equalstr = sp.TrimEnd(new char[] { '\\' });

            //截取掉原文件路径中相同的部分（文件夹目录），得到剩余的信息（文件名）
            string remainStr = fileFullPath.Remove(0, equalstr.Length);

            //文件相对路径
            string relativePath = remainStr.TrimStart(new char[] { '\\' });

            //需保存的目标路径和文件名.
            string tp = Path.Combine(targetDir, relativePath);

            // The header path loses the source folder prefix, for example soursPath D:\ora\ and
            // D:\ora\db\a.dbf give db\a.dbf under targetDir, and the result must resolve inside
            // targetDir.
            if (!isUnderTargetDir(tp))
            {
                // The piece is skipped, and lastMergeFileName keeps its previous value.
                pc.wlog.updateState(string.Format("文件{0}的目标路径不在目标文件夹内，已跳过。", fileFullPath), currentid);
                return null;
            }

            // Records the name only for paths that passed the check, which is what verifyOrcl
            // later compares.
            FileInfo fi = new FileInfo(tp);

            //创建目标目录
            createdir(fi.Directory);

            //取得原文件名，赋值到class级变量。检查是否拼合成功以便进行同步。
            lastMergeFileName = fi.Name;

            //返回目标文件名
            return tp;
        }

        private bool isUnderTargetDir(string path)
        {
            // An empty targetDir resolves against the current directory, and a separator is added
            // so a sibling folder like D:\target2 does not match D:\target.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // The comparison ignores case, matching how Windows paths compare.
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///  尝试创建不存在的目录.
        /// </summary>
        /// <param name="dirInfo"></param>
        private void createdir(DirectoryInfo dirInfo)
        {
            // A failure to create the folder is only logged, so the FileStream open in writeFile
            // then fails and mergeFile handles that exception.
            if (!dirInfo.Exists)
            {
                try
                {
                    dirInfo.Create();
                }
                catch (Exception ee)
                {
                    pc.wlog.updateState("TelveNor_OrclBackSynchro_back_createdir:" + ee.ToString(),currentid);
                }
            }
        }

        /// <summary>
        /// 写入文件至文件系统.
        /// </summary>
        /// <param name="sourceFs"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="fileBuffer"></param>
        /// <param name="saveFilePath"></param>
        private void writeFile(FileStream sourceFs, long offset, long length, byte[] fileBuffer, string saveFilePath)
        {
            // mergeLength counts bytes copied so far and stops the copy once it reaches length.
            long mergeLength = 0;
            int lon = 0;


            //文件流信息类。
            try
            {
                using (FileStream fs = new FileStream(saveFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // OpenOrCreate plus Seek writes this piece into place without truncating, so
                    // bytes already written to other regions of the file stay as they are.
                    fs.Seek(offset, SeekOrigin.Begin);

                    // The buffer is as large as the whole data length, so one read usually copies
                    // everything; the loop also ends early if the piece holds fewer bytes than its
                    // header states.
                    while (mergeLength < length)
                    {
                        lon = sourceFs.Read(fileBuffer, 0, fileBuffer.Length);
                        if (lon <= 0)
                            break;
                        fs.Write(fileBuffer, 0, lon);
                        mergeLength += lon;
                    }
                }
            }
            catch (Exception ee)
            {
                pc.wlog.updateState("错误：" + ee.ToString(),currentid);
                // The exception is rethrown after logging, so mergeFile still decides whether to
                // retry.
                throw ee;
            }
        }

        /// <summary>
        /// 判断条目是否为文件，"F"为文件，其余为目录.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool getIsFile(string str)
        {
            if (str.Equals("F"))
            {
                return true;
            }
            else
            {
                //为目录时。
                return false;
            }
        }

    }
}
