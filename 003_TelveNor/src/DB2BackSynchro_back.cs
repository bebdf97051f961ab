/*
 * Runs the backup side of one DB2 log sync over an accepted TcpClient. The constructor starts a
 * thread that watches the task state, then reads the first message. A start request clears old .ql
 * files, stops the DB2 service, replies, and enters a loop that receives files and delete
 * requests. Received QL chunks and deletes are added to the shared taskList as type|name strings,
 * and one background worker, guarded by isAlive, merges each chunk into its target log at the
 * offset in its header. A stop from the main side or from the task state drains the whole queue,
 * resets the flags and starts DB2 again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Data.OracleClient;
using System.ServiceProcess;
using ProcessConfig;
using ExecuteIni;

namespace TelveNor
{
    /// <summary>
    /// 备机端任务类
    /// </summary>
    public class DB2BackSynchro_back
    {
        /// <summary>
        /// 本机监听端口TcpClient
        /// </summary>
        private TcpClient tc;
        /// <summary>
        /// 文件基本操作方法类
        /// </summary>
        private SendFileOp sfo;
        /// <summary>
        /// 协议处理类，封装和解释协议文件
        /// </summary>
        private ProtocolHandler ph;
        /// <summary>
        /// 向主机发送消息包含的有关属性和方法
        /// </summary>
        private SuccessArgs successArgs;
        /// <summary>
        /// 向主机发送消息包含的有关属性和方法
        /// </summary>
        private ErrorArgs errorArgs;
        /// <summary>
        /// 公共类
        /// </summary>
        private PublicClass pc;
        /// <summary>
        /// 任务是否结束
        /// </summary>
        private bool isAlive = false;
        /// <summary>
        /// 是否有断网或QL文件数是否大于50个情况
        /// </summary>
        private bool isBrokenNetwork = false;
        /// <summary>
        /// 文件队列中文件合数最大值，默认50
        /// </summary>
        private int taskListCount = 50;
        /// <summary>
        /// 线程是否启动
        /// </summary>
        private bool isThreadStart = false;
        /// <summary>
        /// 全备是否完成
        /// </summary>
        private bool isFullBackupComplete = false;
        /// <summary>
        /// 备机端任务是否手动停止
        /// </summary>
        private bool isStopTask = false;
        /// <summary>
        /// 是否程序停止
        /// </summary>
        private bool isStop = false;
        /// <summary>
        /// 第一个包中要拼合的源文件路径
        /// </summary>
        private string soursPath;
        /// <summary>
        /// 最后拼出文件的存放目录
        /// </summary>
        private string targetDir;
        /// <summary>
        /// DB2服务名
        /// </summary>
        private string db2ServerName;
        /// <summary>
        /// 客户TPMS编号
        /// </summary>
        private string currentid;
        /// <summary>
        /// 存放QL文件的目录
        /// </summary>
        private string backQlDir;
        /// <summary>
        /// 主任务中QL文件载体队列
        /// </summary>
        private Queue<string> taskList;
        /// <summary>
        /// 程序是否停止
        /// </summary>
        public bool IsStop
        {
            get
            {
                return isStop;
            }
            set
            {
                isStop = value;
            }
        }
        /// <summary>
        /// 构造函数，完成逻辑对象实始化工作
        /// </summary>
        /// <param name="tc"></param>
        /// <param name="currentid"></param>
        /// <param name="taskList"></param>
        public DB2BackSynchro_back(TcpClient tc, string currentid, ref Queue<string> taskList, ReadIni readIni)
        {
            // The constructor blocks: after starting the taskState thread, it calls readProtocol
            // on the calling thread, which does not return until the receive loop ends.
            this.tc = tc;
            this.currentid = currentid;
            pc = new PublicClass();
            sfo = new SendFileOp();
            ph = new ProtocolHandler(ref pc, currentid);
            this.taskList = taskList;
            successArgs = new SuccessArgs();
            errorArgs = new ErrorArgs();
            // Index 0 of the split config is used as the DB2 service name and index 1 as the
            // source log directory, whose prefix getSaveFilePath strips from incoming file names.
            string[] dbConfig = pc.getSplit(readIni.Master.SourceData);
            //源文件目录
            soursPath = dbConfig[1];     //源数据目录：C:\Program Files\IBM\SQLLIB\DB2\NODE0000\SQL00001\SQLOGDIR
            targetDir = readIni.Remote.TargetPath;   //「要存放文件的绝对路径」 
            db2ServerName = dbConfig[0];
            this.currentid = currentid;
            // Received .ql files wait in this per-client folder under targetDir until the worker
            // merges and deletes them.
            backQlDir = Path.Combine(targetDir, pc.getTempDir(currentid, MachineType.back));
            pc.wlog.updateState(string.Format("{0}已连接至本机{1}。", tc.Client.RemoteEndPoint, tc.Client.LocalEndPoint), currentid);
            Thread t = new Thread(taskState);
            t.IsBackground = true;
            t.Start();
            readProtocol();
        }

        /// <summary>
        /// 接收协议解释处理
        /// </summary>
        private void readProtocol()
        {
            InitConfig ic = null;
            try
            {
                // A receive failure zeroes taskListCount and returns before any task starts.
                ic = ph.receiveProtocol(tc,10000);
            }
            catch (Exception ex)
            {
                taskListCount = 0;
                pc.wlog.updateState("读取协议时出错：" + ex.ToString(), currentid);
                return;
            }
            // A start message begins a new sync, and leftover .ql files are deleted first so they
            // are not merged again. Any other first message is handed to the receive loop as
            // already read.
            if (ic.Title == TitleType.DB2BackSynchroStart)     //清除存放QL文件的临时文件夹
            {
                DirectoryInfo di = new DirectoryInfo(backQlDir);
                if (di.Exists)
                {
                    FileInfo[] fis = di.GetFiles("*.ql");
                    foreach (FileInfo fi in fis)
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception ex)
                        {
                            pc.wlog.updateState(string.Format("删除冗余QL文件失败：{0}", ex.ToString()), currentid);
                            // Deletion stops at the first failure; the remaining files are left in
                            // place and the task still starts.
                            break;
                        }
                    }
                }
                workStart(ic);
            }
            else//接收QL文件
            {
                // isConnErr true tells receiveQlFile that ic has already been read, so its first
                // pass handles ic instead of reading a new message.
                receiveQlFile(ic, true);
            }
        }

        private void taskState()
        {
            isStopTask = false;
            // Polls the shared task state every 2 seconds and leaves the loop only once the task
            // is marked stopped.
            while (pc.getTaskState(currentid))
            {
                Thread.Sleep(2000);
            }
            // isStopTask makes mergeFile give up instead of retrying while the stop drains the
            // queue.
            isStopTask = true;
            pc.wlog.updateState("收到终止任务指令......", currentid);
            stopTask_new();
        }

        private void stopTask_new()
        {
            pc.wlog.updateState("等待队列中的QL文件拼合完成......", currentid);
            // Setting taskListCount to 0 makes disposeTask drain the whole queue instead of
            // holding 50 entries back.
            isBrokenNetwork = true;
            taskListCount = 0;
            // A worker is started only when none is running. isThreadStart is cleared first so the
            // wait below can tell when the new worker has begun.
            if (!isAlive)
            {
                isThreadStart = false;
                startDisposeTask();
            }
            // Busy-waits in 30 ms steps until a worker has started and finished. If a worker was
            // already running, isThreadStart is still true from its start, so only isAlive is
            // awaited.
            while (true)
            {
                Thread.Sleep(30);
                if (!isAlive && isThreadStart)
                {
                    break;
                }
            }
            #region 恢复慨备任务参数状态
            // Defaults are restored so a later start message begins with the 50-entry hold-back
            // and with the full backup not yet seen.
            isBrokenNetwork = false;
            taskListCount = 50;
            isFullBackupComplete = false;
            #endregion 恢复慨备任务参数状态
            pc.wlog.updateState("DB2同步任务已停止。准备开启DB2服务......", currentid);
            // The DB2 service is started again only after every queued task has been processed.
            setDB2DBServer(db2ServerName, true);
        }

        /// <summary>
        /// 恢复DB2服务
        /// </summary>
        /// <param name="ic"></param>
        private void workStart(InitConfig ic)
        {
            string oStr = string.Empty;
            // The DB2 service is stopped before any log is applied. The reply is Sccess (belonging
            // to DB2BackSynchroStart) or Error, and the receive loop runs in either case.
            if (setDB2DBServer(db2ServerName, false))
            {
                successArgs.Title = TitleType.Sccess;
                successArgs.Belong = TitleType.DB2BackSynchroStart;
                successArgs.Text = string.Empty;
                InitConfig ic1 = new InitConfig(successArgs);
                oStr = ic1.ToString();
            }
            else
            {
                errorArgs.Title = TitleType.Error;
                errorArgs.Text = string.Format("备机{0}关闭DB2服务操作失败。", tc.Client.LocalEndPoint);
                InitConfig ic1 = new InitConfig(errorArgs);
                oStr = ic1.ToString();
            }
            try
            {
                // A send failure is only logged.
                ph.sendProtocol(tc, oStr);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(ex.ToString(), currentid);
            }
            // Passing ic as null with isConnErr false makes the loop read its first message
            // itself.
            receiveQlFile(null, false);
        }

        /// <summary>
        /// 关闭或开启DB2服务
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="bol"></param>
        private bool setDB2DBServer(string dbName, bool bol)
        {
            string str = string.Empty;
            if (bol)
            {
                str = "开启";
            }
            else
            {
                str = "关闭";
            }
            pc.wlog.updateState(string.Format("正在{0}{1}服务......", str, dbName), currentid);
            try
            {
                // Only a service in the opposite settled state is changed; one already in the
                // wanted state, or pending, is left alone and still reported as done.
                // WaitForStatus is called without a timeout, so this can block until the state is
                // reached.
                ServiceController sc = new ServiceController(dbName);
                if (bol)
                {
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                else
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                  
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown service name, is logged and reported as false.
                pc.wlog.updateState(string.Format("错误：{0}", ex.ToString()), currentid);
                return false;
            }
            pc.wlog.updateState(string.Format("{0}服务已{1}。", dbName, str), currentid);
            return true;
        }

        /// <summary>
        /// 接收源数据定时器拷贝产生的QL文件
        /// </summary>
        private void receiveQlFile(InitConfig ic, bool isConnErr)
        {
            string errStr = string.Empty;
            while (true)
            {
                if (!isConnErr)
                {
                    try
                    {
                        // Any receive failure ends the loop and this task without restarting DB2.
                        ic = ph.receiveProtocol(tc,10000);
                    }
                    catch (Exception ex)
                    {
                        pc.wlog.updateState("receiveQlFile出错：" + ex.ToString(), currentid);
                        return;
                    }
                }
                if (ic.Title == TitleType.SendFile)     //文件传输
                {
                    #region 文件传输
                    // The first file whose attribute is BackSynchro sets isFullBackupComplete;
                    // files received before it are written without being queued.
                    if (!isFullBackupComplete)
                    {
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            pc.wlog.updateState("全备完成，准备接收QL文件......", currentid);
                            isFullBackupComplete = true;
                        }
                    }
                    //文件流方式接收
                    errStr = string.Empty;
                    // The file body follows the header on the same stream, and ReceiveFile writes
                    // it under targetDir.
                    sfo.ReceiveFile(tc, tc.GetStream(), ref errStr, targetDir);//文件流方式接收
                    if (!errStr.Equals(string.Empty))
                    {
                        pc.wlog.updateState("错误：" + errStr,currentid);
                        // A connection-read failure ends the loop without a reply; any other
                        // receive error is answered with Error and the loop continues.
                        if (errStr.Contains("无法从传输连接中读取数据"))
                            return;
                        sendReceiveResult(TitleType.Error, TitleType.SendFile);
                    }
                    else
                    {
                        // Only BackSynchro files are queued for merging, as Ql|name using just the
                        // file name, which disposeTask resolves inside backQlDir. Other files are
                        // left as received.
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            //allot QL应答
                            string targetFileName = Path.GetFileName(ic.TargetPath);
                            string task = SystemWatcherInfo.Ql + "|" + targetFileName;//根据QL文件的类型创建任务对象并添加到任务队列中
                            lock (taskList)
                            {
                                taskList.Enqueue(task);
                            }
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath), currentid);
                            // A worker is started only if none is active; a running worker sees
                            // the new entry on its next loop check.
                            if (!isAlive)
                            {
                                startDisposeTask();
                            }
                        }
                        else
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath), currentid);
                        sendReceiveResult(TitleType.Sccess, TitleType.SendFile);
                    }
                    #endregion 文件传输
                }
                else if (ic.Title == TitleType.Delete)
                {
                    // Delete requests are queued rather than carried out here, so they run in
                    // order with the pending merges.
                    string taskEl = SystemWatcherInfo.Delete + "|" + ic.TargetPath;//根据QL文件的类型创建任务对象并添加到任务队列中
                    lock (taskList)
                    {
                        taskList.Enqueue(taskEl);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.Delete);
                }
                else if (ic.Title == TitleType.StopTask && ic.TaskName == TitleType.DB2BackSynchroStart)//终止备机任务----断网或QL拼合
                {
                    #region 收到主发来的终止任务协议----暂停备机端任务
                    pc.wlog.updateState("等待队列中的QL文件拼合完成......", currentid);
                    // As in stopTask_new, the queue is drained fully. The stop mode sets
                    // isBrokenNetwork, which lets disposeTask consult verifyOrcl once 50 or fewer
                    // entries remain.
                    taskListCount = 0;
                    if (ic.StopTaskMode == StopTaskModeType.Normal)
                    {
                        isBrokenNetwork = false;
                    }
                    else
                    {
                        isBrokenNetwork = true;
                    }
                    //任务处理方法为空闲或已停止时，才把QL文件队列清空并启动任务处理方法
                    if (!isAlive)
                    {
                        isThreadStart = false;
                        startDisposeTask();
                    }
                    while (true)
                    {
                        Thread.Sleep(30);
                        if (!isAlive && isThreadStart)
                        {
                            break;
                        }
                    }
                    #region 恢复慨备任务参数状态
                    isBrokenNetwork = false;
                    taskListCount = 50;
                    isFullBackupComplete = false;
                    #endregion 恢复慨备任务参数状态
                    pc.wlog.updateState("DB2同步任务已停止。准备开启DB2服务......", currentid);
                    setDB2DBServer(db2ServerName, true);
                    // After the stop the loop exits, which ends handling of this connection.
                    break;
                    #endregion 收到主发来的终止任务协议----暂停备机端任务
                }
                // Only the first pass may reuse the message passed in; unrecognized titles fall
                // through to here, and the next message is read.
                isConnErr = false;
            }
        }

        /// <summary>
        /// 文件传输操作反馈
        /// </summary>
        /// <param name="res"></param>
        /// <param name="belong"></param>
        private void sendReceiveResult(TitleType res, TitleType belong)
        {
            // successArgs is reused for both outcomes, and only Title differs between a success
            // and an error reply.
            successArgs.Title = res;
            successArgs.Belong = belong;
            successArgs.Text = string.Empty;
            InitConfig ic1 = new InitConfig(successArgs);
            string oStr = ic1.ToString();
            try
            {
                ph.sendProtocol(tc, oStr);
            }
            catch (Exception ex)
            {
                // A failed reply zeroes taskListCount so the worker drains everything still
                // queued.
                taskListCount = 0;
                pc.wlog.updateState(ex.ToString(), currentid);
            }
        }

        /// <summary>
        /// 启动处理任务的线程
        /// </summary>
        private void startDisposeTask()
        {
            // Each call starts a new background thread; disposeTask itself makes sure only one of
            // them does the work.
            Thread t = new Thread(disposeTask);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 处理任务类
        /// </summary>
        private void disposeTask()
        {
            // isThreadStart is set before the isAlive check, so a waiting stop is released even
            // when this thread exits because another worker is already running.
            isThreadStart = true;
            lock (taskList)
            {
                // Checking and setting isAlive under the taskList lock keeps at most one worker
                // draining the queue.
                if (isAlive)
                {
                    return;
                }
                isAlive = true;
            }
            // Entries are taken only while more than taskListCount remain, so normally the newest
            // 50 are held back; with 53 queued and a limit of 50, three are processed. A limit of
            // 0 drains the queue, and IsStop ends the loop early.
            while (taskList.Count > taskListCount && !isStop)
            {
                string task = string.Empty;
                lock (taskList)
                {
                    task = taskList.Dequeue();
                }
                // Entries have the form type|name; for Renamed, the name part holds old^new.
                string[] tasks = task.Split('|');       // 类型|文件名
                SystemWatcherInfo sw = pc.getSystemWatcherInfo(tasks[0]);
                if (sw.Equals(SystemWatcherInfo.Ql))    //QL文件拼合
                {
                    string path = path = Path.Combine(backQlDir, tasks[1]);
                    // With isBrokenNetwork set and 50 or fewer entries left, a true result from
                    // verifyOrcl ends draining before this file is merged, and the dequeued entry
                    // is not put back.
                    if (isBrokenNetwork && (taskList.Count <= 50))
                    {
                        if (verifyOrcl(path))
                        {
                            break;
                        }
                    }
                    pc.wlog.updateState(string.Format("开始拼合文件：{0}......", path),currentid);
                    mergeFile(path);
                    pc.wlog.updateState(string.Format("文件：{0}拼合完成。", path),currentid);
                    // The .ql file is deleted after mergeFile returns, whether or not the merge
                    // wrote anything.
                    pc.delFile(path);
                }
                else if (sw.Equals(SystemWatcherInfo.Delete))   //删除冗余文件
                {
                    string path = Path.Combine(targetDir, tasks[1]);
                    // A path that resolves outside targetDir, for example through ..\ segments, is
                    // logged and skipped.
                    if (!isUnderDir(targetDir, path))
                    {
                        pc.wlog.updateState(string.Format("文件路径{0}不在目标目录中，已忽略。", tasks[1]), currentid);
                        continue;
                    }
                    pc.delFile(path);
                }
                else if (sw.Equals(SystemWatcherInfo.Renamed))  //重命名文件
                {
                    string[] path = tasks[1].Split('^');
                    string oldPath = Path.Combine(targetDir, path[0]);
                    string newPath = Path.Combine(targetDir, path[1]);
                    if (!isUnderDir(targetDir, oldPath) || !isUnderDir(targetDir, newPath))
                    {
                        pc.wlog.updateState(string.Format("文件路径{0}不在目标目录中，已忽略。", tasks[1]), currentid);
                        continue;
                    }
                    pc.rename(oldPath, newPath);
                }
            }//end while
            // The flag is cleared without the lock; a later received file or a stop starts a new
            // worker.
            isAlive = false;
        }

        /// <summary>
        /// 读取QL文件头信息：包括QL文件大小，数据块的起始偏移量，数据块的长度，写入时偏移目标位置
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string[] readHeader(string path)
        {
            // Only the first 300 bytes are read, so the header text must fit within them.
            byte[] headerBuffer = new byte[300];
            int length = 0;
            string arrayStr = string.Empty;
            string[] arrayInfo = new string[4];
            try
            {
                using (StreamReader readFileSR = new StreamReader(path))
                {
                    length = readFileSR.BaseStream.Read(headerBuffer, 0, headerBuffer.Length);
                }
            }
            catch (IOException)
            {
                //文件已不存在（所在目录已删除）时不再重试
                if (!File.Exists(path)) return null;
                // An IOException while the file still exists, such as a lock, is retried every 5
                // ms with no limit on attempts.
                Thread.Sleep(5);
                return readHeader(path);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader:" + ex.ToString(), currentid);
                return null;
            }
            // The header is GB2312 text of the form fileName:…length:…offset:…content:…, and
            // splitting on those markers gives the source file name, the data length and the write
            // offset.
            arrayStr = Encoding.GetEncoding("GB2312").GetString(headerBuffer, 0, length);
            string[] headStr = arrayStr.Split(new string[] { "length:" }, StringSplitOptions.RemoveEmptyEntries);
            string fileName = headStr[0].Replace("fileName:", string.Empty);
            string[] headStr2 = headStr[1].Split(new string[] { "offset:" }, StringSplitOptions.RemoveEmptyEntries);
            string dataLength = headStr2[0];
            string[] headStr3 = headStr2[1].Split(new string[] { "content:" }, StringSplitOptions.RemoveEmptyEntries);
            string writeOffset = headStr3[0];
            FileInfo fi = new FileInfo(path);
            long contentIndex = 0;
            try
            {
                // The data block sits at the end of the file, so its start is the file size minus
                // the data length; a 1300-byte file with length 1000 starts at byte 300. If
                // parsing fails, contentIndex stays 0 and the error is only logged.
                contentIndex = fi.Length - long.Parse(dataLength);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader(取得contentIndex内容索引位置时出错):" + ex.ToString(), currentid);
            }
            arrayInfo[0] = fileName;
            arrayInfo[1] = dataLength;
            arrayInfo[2] = writeOffset;
            arrayInfo[3] = contentIndex.ToString();
            return arrayInfo;
        }

        /// <summary>
        /// 文件拼合器
        /// </summary>
        /// <param name="qlPath"></param>
        private void mergeFile(string qlPath)
        {
            try
            {
                string[] headerInfo = readHeader(qlPath);
                if (null == headerInfo)
                {
                    return;
                }
                string fileName = headerInfo[0];
                long dataLength = long.Parse(headerInfo[1]);
                long writeOffset = long.Parse(headerInfo[2]);
                // int.Parse throws for values above Int32.MaxValue; that is not an IOException, so
                // the merge ends without a retry.
                int contentIndex = int.Parse(headerInfo[3]);
                string saveFilePath = getSaveFilePath(fileName);
                if (null == saveFilePath)
                {
                    return;
                }
                // The buffer holds the whole data block, so the copy in writeFile normally takes a
                // single read.
                byte[] fileBuffer = new byte[dataLength];
                using (FileStream readFs = new FileStream(qlPath, FileMode.Open, FileAccess.Read))
                {
                    readFs.Seek(contentIndex, SeekOrigin.Begin);
                    writeFile(readFs, writeOffset, dataLength, fileBuffer, saveFilePath);
                } 
            }
            catch (Exception ex)
            {
                if (isStop || isStopTask)
                {
                    return;
                }
                pc.wlog.updateState(string.Format("文件{0}在执行拼合操作时出错：{1}。准备重新拼合......",qlPath,ex.ToString()), currentid);
                // Only IOExceptions other than a missing file or directory are retried, after 20
                // ms and without a limit; a stop request ends the retries.
                if (!(ex is IOException) || ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    return;
                }
                Thread.Sleep(20);
                mergeFile(qlPath);
            }
        }

        /// <summary>
        /// 文件写入
        /// </summary>
        /// <param name="sourceFs"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="fileBuffer"></param>
        /// <param name="saveFilePath"></param>
        private void writeFile(FileStream sourceFs, long offset, long length, byte[] fileBuffer, string saveFilePath)
        {
            long readSum = 0;
            int sumLength = 0;
            try
            {
                // OpenOrCreate keeps existing content, so the block overwrites only its own byte
                // range starting at offset. The file grows only when the block runs past its
                // current end.
                using (FileStream writeFs = new FileStream(saveFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    writeFs.Seek(offset, SeekOrigin.Begin);
                    // Copies until length bytes have been written or the source returns no more
                    // data.
                    while (readSum < length)
                    {
                        sumLength = sourceFs.Read(fileBuffer, 0, fileBuffer.Length);
                        if (sumLength <= 0)
                        {
                            break;
                        }
                        writeFs.Write(fileBuffer, 0, sumLength);
                        readSum += sumLength;
                    }
                }
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.ToString(),currentid);
                // The error is logged here and rethrown so mergeFile can decide whether to retry.
                throw ex;
            }
        }

        /// <summary>
        /// 读取文件拼合后的保存路径
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns></returns>
        private string lastMergeFileName = string.Empty;
        private string getSaveFilePath(string fileFullPath)
        {    //文件在源数据目录中的绝对路径：C:\Program Files\IBM\SQLLIB\DB2\NODE0000\SQL00001\SQLOGDIR\S000000.LOG
            //文件在源数据目录中的绝对路径：C:\Program Files\IBM\SQLLIB\DB2\NODE0000\SQL00001\SQLOGDIR\archivelogs\S0000506.LOG
            //源文件目录：C:\Program Files\IBM\SQLLIB\DB2\NODE0000\SQL00001\SQLOGDIR
            //生成的目标文件保存目录：E:\bakmac
            //目标文件名：E:\bakmac\archivelogs\S0000506.LOG
            string prefix = soursPath.TrimEnd(new char[1] { '\\' });
            // The prefix is removed by its length, so fileFullPath is expected to start with
            // soursPath; for example, prefix D:\logs and D:\logs\arc\S1.LOG give arc\S1.LOG, which
            // is saved at targetDir\arc\S1.LOG.
            string dir = fileFullPath.Remove(0, prefix.Length).TrimStart(new char[1] { '\\' }); ;       //获取不包含文件名的路径：archivelogs\S0000506.LOG
            string saveFilePath = Path.Combine(targetDir, dir);//构造目标文件绝对路径
            // A target outside targetDir gives null, and mergeFile then skips the file.
            if (!isUnderDir(targetDir, saveFilePath))
            {
                pc.wlog.updateState(string.Format("文件路径{0}不在目标目录中，已忽略。", fileFullPath), currentid);
                return null;
            }
            FileInfo fi = new FileInfo(saveFilePath);
            // Missing parent folders are created. A failure here is only logged and shows up
            // later, when the file is opened for writing.
            createdir(fi.Directory);     //创建文件夹
            lastMergeFileName = fi.Name;
            return saveFilePath;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="dirInfo"></param>
        private void createdir(DirectoryInfo dirInfo)
        {
            if (!dirInfo.Exists)
            {
                try
                {
                    dirInfo.Create();
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState("TelveNor_OrclBackSynchro_back_createdir:" + ex.ToString(),currentid);
                }

            }
        }
        private bool verifyOrcl(string qlPath)
        {
            return false;
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool isUnderDir(string baseDir, string path)
        {
            try
            {
                // The base is made absolute and given exactly one trailing separator, so E:\bak
                // does not match E:\bak2\x; an empty base means the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // The comparison ignores case, as Windows paths do. A malformed path makes
                // GetFullPath throw and is treated as outside.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
