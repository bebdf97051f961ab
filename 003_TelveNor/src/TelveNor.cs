/*
 * Runs the backup side of a SQL Server file synchronisation. Over one TcpClient it receives
 * protocol messages and stops the local mssqlserver service when a task starts. It stores incoming
 * QL files and turns them, along with delete, rename and length commands, into "kind|args" strings
 * on a shared queue. A background disposeTask thread drains that queue and merges each QL file's
 * content into the mirrored data file under the target folder, normally leaving the last 50
 * entries queued until a stop lowers the threshold to zero. A second thread polls the task state
 * every two seconds and runs the stop sequence, which waits for the drain and restarts the SQL
 * service. PublicClass supplies logging, path splitting, QL driver registration and file helpers;
 * the remaining classes hold task, master and backup parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Data.OracleClient;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using ProcessConfig;
using ExecuteIni;
using PublicCoreDriver;
namespace TelveNor
{
    #region 备机

    /// <summary>
    /// Handles one connection from the main machine for the life of a task. The constructor does
    /// not return until the protocol loop ends. Two background threads (task-state polling and
    /// queue draining) share its flags.
    /// </summary>
    public class SQLlBackSynchro_back
    {
        #region 变量
        private TcpClient tc;
        private SendFileOp sfo;
        /// <summary>
        /// True while a disposeTask thread is draining the queue. It is tested and set under the
        /// taskList lock, so at most one drain runs, and it is cleared when that drain's loop ends.
        /// </summary>
        private bool isAlive = false;
        /// <summary>
        /// When true during a drain, each QL file in the last 50 or fewer queued entries is checked
        /// with verifySQL, and the drain may stop early. Set by stopTask_new and by a StopTask
        /// whose mode is not Normal.
        /// </summary>
        private Boolean isBrokenNetwork = false;
        /// <summary>
        /// Drain threshold: disposeTask dequeues only while more than this many entries are queued.
        /// At 50 with 53 queued, three are processed and 50 stay. The stop paths and any send or
        /// first-read failure set it to 0 so everything is drained.
        /// </summary>
        private int taskListCount = 50;
        /// <summary>
        /// Queue shared with the caller, which passes it by ref; every Enqueue and Dequeue here
        /// locks on it. Entries look like "Ql|name", "Delete|path", "Renamed|old^new" or
        /// "Length|path^size".
        /// </summary>
        private Queue<string> taskList;
        /// <summary>
        /// Set by each disposeTask on entry. The stop paths clear it before starting a drain and
        /// then wait until isAlive is false and this is true, so they cannot finish before the new
        /// thread has run.
        /// </summary>
        private Boolean isThreadStart = false;
        private Boolean isFullBackupComplete = false;        //数据部分的全备操作是否已完成
        private ProtocolHandler ph;
        private SuccessArgs successArgs;
        private ErrorArgs errorArgs;
        PublicClass pc;
        private string soursPath;                 //源目录
        private string targetDir;                //目标目录
        /// <summary>
        /// Task id used for task-state checks, the QL folder name and every log entry.
        /// </summary>
        private string currentid;
        /// <summary>
        /// Folder where disposeTask looks up the QL file names taken from the queue.
        /// </summary>
        private string backQlDir;
        /// <summary>
        /// Set by taskState once the task is reported as not running; it makes mergeFile return
        /// quietly instead of retrying.
        /// </summary>
        private Boolean isStopTask = false;     //任务是否已停止
        /// <summary>
        /// External stop flag exposed through IsStop. It ends the drain loop before the next entry
        /// and, like isStopTask, suppresses merge retries.
        /// </summary>
        private Boolean isStop = false;
        
        private string lastMergeFileName = string.Empty;        //拼合到一半的数据文件
        /// <summary>
        /// Number of consecutive QL files seen by verifySQL that pass its .mdf/.ldf and length
        /// test; any other file resets it.
        /// </summary>
        private int vNum = 0;

        public bool IsStop
        {
            get { return isStop; }
            set { isStop = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Derives the paths, logs the peer, starts the task-state thread and then runs
        /// readProtocol on the calling thread, so construction blocks until the protocol loop
        /// returns.
        /// </summary>
        public SQLlBackSynchro_back(TcpClient tc, string currentid, ref Queue<string> taskList,ReadIni readIni)
        {
            this.tc = tc;
            this.currentid = currentid;
            pc = new PublicClass();
            sfo = new SendFileOp();
            ph = new ProtocolHandler(ref pc,currentid);
            this.taskList = taskList;
            successArgs = new SuccessArgs();
            errorArgs = new ErrorArgs();

            // The second non-empty segment after getSplit is the source root that getSaveFilePath
            // strips; with fewer than two segments this line throws.
            string[] arrSour = pc.getSplit(readIni.Master.SourceData);
            this.soursPath = arrSour[1];
            this.targetDir = readIni.Remote.TargetPath;

            this.currentid = currentid;
            this.backQlDir = Path.Combine(targetDir, pc.getTempDir(currentid, MachineType.back));
            pc.wlog.updateState(string.Format("{0}已连接至本机{1}。", tc.Client.RemoteEndPoint, tc.Client.LocalEndPoint),currentid);
            
            // Polling starts before any message is read, so a task stopped elsewhere runs
            // stopTask_new even while this thread is blocked in readProtocol.
            Thread thgetState = new Thread(new ThreadStart(taskState));
            thgetState.IsBackground = true;
            thgetState.Start();

            readProtocol();  //继续处理其它任务
            
        }
        #endregion

        #region 对象功能
        /// <summary>
        /// Reads the first message, passing 10000 as the timeout argument. A start message clears
        /// leftover .ql files and goes through workStart. Any other message is handed to
        /// receiveQlFile with isConnErr true, so it is processed before the next read.
        /// </summary>
        private void readProtocol()
        {
            InitConfig ic = null;
            try
            {
                ic = ph.receiveProtocol(tc, 10000);
            }
            catch (Exception ex)
            {
                // After a failed first read the threshold is 0, so any later drain empties the
                // queue completely.
                taskListCount = 0;
                pc.wlog.updateState("读取协议时出错：" + ex.ToString(),currentid);
                return;
            }
            if (ic.Title == TitleType.SQLBackSynchroStart)
            {
                DirectoryInfo diN = new DirectoryInfo(this.backQlDir);
                if (diN.Exists)
                {
                    FileInfo[] fiN = diN.GetFiles("*.ql");
                    foreach (FileInfo fiTemp in fiN)
                    {
                        try
                        {
                            fiTemp.Delete();
                        }
                        catch (Exception ep)
                        {
                            pc.wlog.updateState(string.Format("删除冗余QL文件失败：{0}", ep.ToString()), currentid);
                            // The first file that cannot be deleted stops the cleanup; the
                            // remaining .ql files stay and workStart still runs.
                            break;
                        }
                    }
                }
                workStart(ic);
            }
            else
            {
                receiveQlFile(ic,true);
            }
        }

        /// <summary>
        /// Polls getTaskState every 2000 ms. getTaskState also returns false when it gets error
        /// text, so a failed check stops the task too. The stop runs on this polling thread while
        /// the receive loop may still be active.
        /// </summary>
        private void taskState()
        {
            isStopTask = false;
            while(pc.getTaskState(currentid))
            {
                Thread.Sleep(2000);
            }
            this.isStopTask = true;
            pc.wlog.updateState("收到终止任务指令......",currentid);
            stopTask_new();
        }

        /// <summary>
        /// Runs the same wait-and-restart sequence as a StopTask message, but always with
        /// isBrokenNetwork true. The tail of the queue therefore goes through verifySQL, and the
        /// drain may end early.
        /// </summary>
        private void stopTask_new()
        {
            pc.wlog.updateState("等待队列中的QL文件拼合完成......",currentid);
            this.isBrokenNetwork = true;
            taskListCount = 0;
            // If a drain is already running, lowering taskListCount to 0 lets it continue to the
            // end; otherwise a new drain is started.
            if (!isAlive)
            {
                isThreadStart = false;
                startDisposeTask();
            }
            // Waits in 30 ms steps until a drain has started and finished. If the drain ended
            // early through verifySQL, the entries behind it stay queued.
            do
            {
                Thread.Sleep(30);
            }
            while (!(!isAlive && isThreadStart));
            // Restores the defaults, so a later start message begins with a fresh full-backup
            // phase and the 50-entry threshold.
            this.isBrokenNetwork = false;
            taskListCount = 50;
            isFullBackupComplete = false;
            pc.wlog.updateState(string.Format("SQL同步任务已停止。准备开启SQL服务......"),currentid);
            setSQLDBServer(true);   //开启服务
        }

        /// <summary>
        /// Stops SQL Server first, then replies Sccess or Error. The receive loop is entered in
        /// both cases, so a failed service stop does not end the session.
        /// </summary>
        private void workStart(InitConfig ic)
        {
            string sendStr = string.Empty;
            if(setSQLDBServer(false))   //关闭服务
            {
                successArgs.Title = TitleType.Sccess;
                successArgs.Belong = TitleType.SQLBackSynchroStart;
                successArgs.Text = string.Empty;
                InitConfig successIc = new InitConfig(successArgs);
                sendStr = successIc.ToString();
            }
            else
            {
                errorArgs.Title = TitleType.Error;
                errorArgs.Text = string.Format("备机{0}关闭SQL服务操作失败。",tc.Client.LocalEndPoint);
                InitConfig errorIc = new InitConfig(errorArgs);
                sendStr = errorIc.ToString();
            }
            try
            {
                ph.sendProtocol(tc, sendStr);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(ex.ToString(),currentid);
            }
            // ic is passed as null because, with isConnErr false, the loop reads the first message
            // itself.
            receiveQlFile(null,false);
            
        }

        /// <summary>
        /// true starts and false stops the Windows service named mssqlserver. Nothing is done if
        /// the service is already in the wanted state or in a pending state. WaitForStatus has no
        /// timeout here, so the call blocks until the state is reached. Any exception is logged and
        /// returns false.
        /// </summary>
        private bool setSQLDBServer(bool bol)
        {
            string s = string.Empty;
            if (bol)
            {
                s = "开启";
            }
            else
            {
                s = "关闭";
            }
            pc.wlog.updateState(string.Format("正在{0}SQL服务......",s),currentid);
            try
            {
                ServiceController sc = new ServiceController("mssqlserver");   //windows服务名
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
                pc.wlog.updateState(string.Format("错误：{0}",ex.ToString()),currentid);
                return false;
            }

            pc.wlog.updateState(string.Format("SQL服务已{0}。",s),currentid);
            return true;
        }

        /// <summary>
        /// Message loop. isConnErr true means ic already holds a message, so the first read is
        /// skipped; it is cleared at the end of every pass. Each handled message is acknowledged
        /// once it is queued, not once it is merged. The loop ends on a read failure, a lost
        /// connection during a file transfer, or a StopTask for the SQL task. Other titles are
        /// ignored.
        /// </summary>
        private void receiveQlFile(InitConfig ic, bool isConnErr)
        {
            string errTxt = string.Empty;
            while (true)
            {
                if (!isConnErr)
                {
                    try
                    {
                        ic = ph.receiveProtocol(tc, 10000);
                    }
                    catch (Exception ex)
                    {
                        pc.wlog.updateState("receiveQlFile出错：" + ex.ToString(),currentid);
                        return;
                    }
                }
                if (ic.Title == TitleType.SendFile)
                {
                    // The first file with the BackSynchro attribute marks the end of the full
                    // backup.
                    if (!isFullBackupComplete)
                    {
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            pc.wlog.updateState("全备完成，准备接收QL文件......",currentid);
                            isFullBackupComplete = true;
                        }
                    }
                    errTxt = string.Empty;
                    // ReceiveFile reports failures through errTxt instead of an exception, so
                    // errTxt is cleared before each call.
                    sfo.ReceiveFile(tc, tc.GetStream(), ref errTxt, targetDir);
                   

                    if (!errTxt.Equals(string.Empty))
                    {

                        pc.wlog.updateState("错误：" + errTxt,currentid);
                        // A read failure on the connection ends the loop without sending a reply.
                        // Other receive errors are answered with Error, and the loop continues.
                        if (errTxt.Contains("无法从传输连接中读取数据"))
                        {
                            return;
                        }
                        sendReceiveResult(TitleType.Error, TitleType.SendFile);
                       
                    }
                    else
                    {
                        // Files with any other attribute are stored by ReceiveFile and only
                        // acknowledged; they are not queued for merging.
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            // Only the file name is queued; disposeTask later combines it with
                            // backQlDir.
                            string fileName = Path.GetFileName(ic.TargetPath);   //QL文件的文件名
                            string str = string.Format("{0}|{1}", SystemWatcherInfo.Ql, fileName);// 在QL文件路径前面加入
                            lock (taskList)
                            {
                                taskList.Enqueue(str);
                            }
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath),currentid);
                            // A drain is started after every queued entry when none is running,
                            // but it does nothing while the queue holds 50 or fewer entries.
                            if (!isAlive)
                            {
                                startDisposeTask();
                            }
                        }
                        else
                        {
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath),currentid);
                        }
                        sendReceiveResult(TitleType.Sccess, TitleType.SendFile);
                    }
                }
                else if (ic.Title == TitleType.Delete)
                {
                    // The path is queued as received and is checked against targetDir only when
                    // the drain reaches it.
                    string str = string.Format("{0}|{1}", SystemWatcherInfo.Delete, ic.TargetPath);
                    lock (taskList)
                    {
                        taskList.Enqueue(str);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.Delete);
                }
                else if (ic.Title == TitleType.Rename)
                {
                    // Old path and new name are joined with ^, and disposeTask splits on every ^,
                    // so a ^ inside either part would shift the fields.
                    string str = string.Format("{0}|{1}^{2}",SystemWatcherInfo.Renamed, ic.OldPath, ic.NewName);
                    lock (taskList)
                    {
                        taskList.Enqueue(str);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.Rename);
                }
                else if (ic.Title == TitleType.FileLength)
                {
                    string str = string.Format("{0}|{1}^{2}",SystemWatcherInfo.Length, ic.FilePath, ic.Length);
                    lock (taskList)
                    {
                        taskList.Enqueue(str);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.FileLength);
                }
                else if (ic.Title == TitleType.StopTask)
                {
                    // A StopTask for another task name is ignored, and the loop reads on.
                    if (ic.TaskName == TitleType.SQLBackSynchroStart)
                    {
                        pc.wlog.updateState("等待队列中的QL文件拼合完成......",currentid);
                        taskListCount = 0;
                        // Normal mode drains every queued entry; any other mode turns on the
                        // verifySQL check for the tail of the queue.
                        if (ic.StopTaskMode == StopTaskModeType.Normal)
                        {
                            this.isBrokenNetwork = false;
                        }
                        else
                        {
                            this.isBrokenNetwork = true;
                        }
                        if (!isAlive)
                        {
                            isThreadStart = false;
                            startDisposeTask();
                        }
                        do
                        {
                            Thread.Sleep(30);
                        }
                        while (!(!isAlive && isThreadStart));

                        this.isBrokenNetwork = false;
                        taskListCount = 50;
                        isFullBackupComplete = false;
                        pc.wlog.updateState(string.Format("SQL同步任务已停止。准备开启SQL服务......"),currentid);
                        setSQLDBServer(true);   //开启服务
                        return;
                    }
                }
                isConnErr = false;
            }
        }

        /// <summary>
        /// Reuses the shared successArgs object for both outcomes, with res as the title. If the
        /// send fails, the threshold drops to 0 so queued work is fully drained, but the receive
        /// loop itself goes on to its next read.
        /// </summary>
        private void sendReceiveResult(TitleType res, TitleType belong)
        {
            successArgs.Title = res;
            successArgs.Belong = belong;
            successArgs.Text = string.Empty;
            InitConfig ic = new InitConfig(successArgs);
            string s = ic.ToString();            
            try
            {
                ph.sendProtocol(tc, s);
            }
            catch (Exception ex)
            {
                taskListCount = 0;
                pc.wlog.updateState(ex.ToString(),currentid);
            }
        }

        private void startDisposeTask()
        {
            Thread th = new Thread(new ThreadStart(disposeTask));
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Single drain worker. isThreadStart is set before the isAlive test, so a waiting stop
        /// path sees that a thread ran even when this one exits at once because another drain is
        /// active.
        /// </summary>
        private void disposeTask()
        {
            isThreadStart = true;
            lock (taskList)
            {
                if (isAlive)
                {
                    return;
                }
                else
                {
                    isAlive = true;
                }
            }
            // Dequeues one entry per pass while more than taskListCount remain and IsStop is
            // false. An entry whose prefix maps to none is dequeued and dropped.
            while(!(taskList.Count <= taskListCount) && !isStop)
            {
                string strNow = string.Empty;
                lock (taskList)
                {
                    strNow = taskList.Dequeue();
                }
                string[] arr = strNow.Split('|');
                SystemWatcherInfo sysInfo = pc.getSystemWatcherInfo(arr[0]);
                if (sysInfo.Equals(SystemWatcherInfo.Ql))
                {
                    string qlPath = qlPath = Path.Combine(backQlDir, arr[1]);
                    // During a broken-network stop, once 50 or fewer entries remain, each QL file
                    // goes through verifySQL. A true result ends the drain and leaves this file
                    // and the rest of the queue untouched.
                    if (isBrokenNetwork && taskList.Count <= 50)      //此时是终端断开，队列没有全部拼合
                    {
                        if (verifySQL(qlPath))
                        {
                            break;

                        }
                    }
                    pc.wlog.updateState(string.Format("开始拼合文件：{0}......", qlPath),currentid);
                    mergeFile(qlPath);                    //此时是终端正常或大于50拼合接收文件
                    pc.wlog.updateState(string.Format("文件：{0}拼合完成。", qlPath),currentid);
                    // The QL file is deleted even if mergeFile gave up after logging an error.
                    pc.delFile(qlPath);
                }
                else if (sysInfo.Equals(SystemWatcherInfo.Delete))
                {
                    // Path.Combine returns the second argument when it is rooted, so an absolute
                    // path from the main machine is used as is and must then pass
                    // isInsideTargetDir.
                    string delPath = Path.Combine(targetDir, arr[1]);
                    if (!isInsideTargetDir(delPath))
                    {
                        pc.wlog.updateState(string.Format("路径{0}不在目标目录内，已跳过。", arr[1]), currentid);
                        continue;
                    }
                    pc.delFile(delPath);
                }
                else if (sysInfo.Equals(SystemWatcherInfo.Renamed))
                {
                    string[] temArr = arr[1].Split('^');

                      string oldPath = Path.Combine(targetDir, temArr[0]);
                      string newPath = Path.Combine(targetDir, temArr[1]);
                      if (!isInsideTargetDir(oldPath) || !isInsideTargetDir(newPath))
                      {
                          pc.wlog.updateState(string.Format("路径{0}不在目标目录内，已跳过。", arr[1]), currentid);
                          continue;
                      }
                      pc.rename(oldPath, newPath);
                }
                else if (sysInfo.Equals(SystemWatcherInfo.Length))
                {
                    // The size text is parsed only in setFileLength, which logs a value that is
                    // not a number.
                    string[] temArr = arr[1].Split('^');
                    string filePath = Path.Combine(targetDir, temArr[0]);
                    if (!isInsideTargetDir(filePath))
                    {
                        pc.wlog.updateState(string.Format("路径{0}不在目标目录内，已跳过。", temArr[0]), currentid);
                        continue;
                    }
                    string strSetLength = temArr[1];
                    setFileLength(filePath, strSetLength);
                }
            }
            isAlive = false;
        }

        /// <summary>
        /// Only grows files: a requested size not larger than the current one leaves the file
        /// alone. Otherwise one zero byte is written at size-1. For example, a 100-byte file with
        /// size 150 gets a byte at position 149 and ends up 150 bytes long. A missing file or a bad
        /// number is logged and returns false.
        /// </summary>
        private Boolean setFileLength(string filePath,string fileLengthStr)
        {
            try
            {
                long fileLength = long.Parse(fileLengthStr);
                FileInfo fi = new FileInfo(filePath);
                long locFileLength = fi.Length;
                if (fileLength <= locFileLength)
                {
                    return true;
                }
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    fs.Seek(fileLength - 1, SeekOrigin.Begin);
                    fs.WriteByte(0);
                }
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(string.Format("设置文件{0}的长度时出错：{1}",filePath,ex.Message),currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A QL file starts with a GB2312 text header of the form
        /// fileName:&lt;path&gt;length:&lt;n&gt;offset:&lt;n&gt;content: and ends with n content
        /// bytes. Only the first 300 bytes are read, so the header must fit in them. Returns {name,
        /// n, offset, start}, where start is the file size minus n; for a 1300-byte file with
        /// length:1000, content begins at 300.
        /// </summary>
        private string[] readHeader(string path)
        {
            byte[] buffer = new byte[300];
            int length = 0;
            string strHeader = string.Empty;

            string[] strArrHead = new string[4];
            try
            {
                // The reader is used only for its underlying stream; the bytes are decoded after
                // it is closed.
                using (StreamReader sr = new StreamReader(path))
                {
                    length = sr.BaseStream.Read(buffer, 0, buffer.Length);
                    
                }

            }
            catch (IOException)
            {
                //文件已不存在（所在目录已删除）时不再重试
                if (!File.Exists(path)) return null;
                // While the file still exists, IO errors retry after 5 ms with no limit on
                // attempts.
                Thread.Sleep(5);
                return readHeader(path);
            }
            catch(Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader:" + ex.ToString(),currentid);
                return null;
            }
            
            strHeader = System.Text.Encoding.GetEncoding("GB2312").GetString(buffer, 0, length);
            // The splitting sits outside any try block, so a header missing one of the markers
            // throws IndexOutOfRangeException to the caller.
            string[] tempArray = strHeader.Split(new string[1] { "length:" }, StringSplitOptions.RemoveEmptyEntries);
            string fileName = tempArray[0].Replace("fileName:", string.Empty);
            tempArray = tempArray[1].Split(new string[1] { "offset:" }, StringSplitOptions.RemoveEmptyEntries);
            string strLength = tempArray[0];
            tempArray = tempArray[1].Split(new string[1] { "content:" }, StringSplitOptions.RemoveEmptyEntries);
            string strOffset = tempArray[0];

            FileInfo fi = new FileInfo(path);
            long contentIndex = 0;
            try
            {
                // If the length text is not a number, the error is logged and contentIndex stays
                // 0; mergeFile's own long.Parse of the same text then throws.
                contentIndex = fi.Length - long.Parse(strLength);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader(取得contentIndex内容索引位置时出错):" + ex.ToString(),currentid);
            }

            strArrHead[0] = fileName;
            strArrHead[1] = strLength;
            strArrHead[2] = strOffset;
            strArrHead[3] = contentIndex.ToString();


            return strArrHead;
        }

        /// <summary>
        /// Copies a QL file's content into the mirrored data file at the header's offset. On
        /// failure it returns silently during a stop. It retries after 20 ms, with no limit, only
        /// for IO errors other than a missing file or folder. Every other error is logged, and the
        /// merge is dropped.
        /// </summary>
        private void mergeFile(string qlPath)
        {
            try
            {
                string[] header = readHeader(qlPath);

                if (header == null)
                {
                    return;
                }

                string fileFullPath = header[0];
                long fileLength = long.Parse(header[1]);
                long offset = long.Parse(header[2]);
                int contentIndex = int.Parse(header[3]);

                string saveFilePath = getSaveFilePath(fileFullPath);
                if (saveFilePath == null)
                {
                    pc.wlog.updateState(string.Format("文件{0}的目标路径{1}不在目标目录内，已跳过。", qlPath, fileFullPath), currentid);
                    return;
                }
                // The buffer is sized to the whole content length, so writeFile usually copies the
                // content in a single read.
                byte[] fileBuffer = new byte[fileLength];



                using (FileStream fs = new FileStream(qlPath, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(contentIndex, SeekOrigin.Begin);
                    writeFile(fs, offset, fileLength, fileBuffer, saveFilePath);
                }
            }

            catch (Exception ex)
            {
                if (isStop || isStopTask)
                {
                    return;
                }
                pc.wlog.updateState(string.Format("文件{0}在执行拼合操作时出错：{1}。准备重新拼合......", qlPath,ex.ToString()),currentid);
                if (!(ex is IOException) || ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    return;
                }
                System.Threading.Thread.Sleep(20);
                mergeFile(qlPath);

            }

        }

        /// <summary>
        /// Writes into the target without truncating it: bytes outside offset..offset+length keep
        /// their old values, and writing past the end extends the file. Copying stops once at least
        /// length bytes are written or the QL file ends. Errors are logged and rethrown so
        /// mergeFile can decide on a retry.
        /// </summary>
        private void writeFile(FileStream sourceFs, long offset, long length, byte[] fileBuffer,string saveFilePath)
        {
            long sumReadLength = 0;
            int readLength = 0;
            try
            {
                using (FileStream fs = new FileStream(saveFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    while (sumReadLength < length)
                    {
                        readLength = sourceFs.Read(fileBuffer, 0, fileBuffer.Length);
                        if (readLength <= 0)
                        {
                            break;
                        }
                        fs.Write(fileBuffer, 0, readLength);
                        sumReadLength += readLength;
                    }
                }
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.ToString(),currentid);
                throw ex;
            }
        }

        /// <summary>
        /// Cuts off as many leading characters as the trimmed source root has, by length only. With
        /// root D:\data\ and D:\data\db\a.mdf, the root trims to D:\data (7 characters), leaving
        /// db\a.mdf, which maps to targetDir\db\a.mdf. A result outside targetDir gives null. A
        /// path shorter than the root throws.
        /// </summary>
        private string getSaveFilePath(string fileFullPath)
        {
            string soursDir = this.soursPath.TrimEnd('\\');
            string tempDir = fileFullPath.Remove(0, soursDir.Length);
            tempDir = tempDir.TrimStart('\\');
            string path = Path.Combine(targetDir, tempDir);
            if (!isInsideTargetDir(path))
            {
                return null;
            }
            FileInfo fi = new FileInfo(path);
            createdir(fi.Directory);
            // Folder creation and this name update happen for every caller, including verifySQL.
            lastMergeFileName = fi.Name;
            return path;
        }

        /// <summary>
        /// Compares fully normalised paths, so .. segments are resolved before the check. The base
        /// gets a trailing separator so that D:\target2 does not count as inside D:\target. Case is
        /// ignored, an empty targetDir means the current folder, and any exception counts as
        /// outside.
        /// </summary>
        private bool isInsideTargetDir(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Failures are only logged, so a folder that cannot be created surfaces later when the
        /// target file is opened.
        /// </summary>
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
                    pc.wlog.updateState ("TelveNor_OrclBackSynchro_back_createdir:" + ex.ToString(),currentid);
                }
            }
        }

        /// <summary>
        /// Returns true only for a QL header whose target is an .mdf or .ldf file and whose content
        /// length text is exactly "1892", and only when the previous checked file also matched. Any
        /// other file resets the count; a null header or an error leaves the count unchanged.
        /// </summary>
        private Boolean verifySQL(string qlPath)
        {
            try
            {
                string[] header = readHeader(qlPath);

                if (header == null)
                {
                    return false;
                }

                string fileFullPath = header[0];
                string strLength = header[1];
                string savePath = getSaveFilePath(fileFullPath);
                if (savePath == null)
                {
                    return false;
                }
                FileInfo fi = new FileInfo(savePath);
                string ext = fi.Extension.ToLower();

                if ((ext.Equals(".ldf") || ext.Equals(".mdf")) && strLength.Equals("1892"))
                {
                    vNum++;
                    // Three matching files in a row give false, true, true.
                    if (vNum >= 2)
                    {
                        return true;
                    }
                    return false;
                }
                vNum = 0;
                return false;
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(ex.ToString(),currentid);
                return false;
            }
        }
        #endregion
    }

    #endregion
}
namespace TelveNor.Properties
{
    // 在属性(例如“属性”页)中由 Microsoft Visual Studio 自动生成的强类型资源类。
    // 前面的代码可通过使用 ResGen 以编程方式开发。
    // Visual Studio 生成或编辑资源，请使用 /str 选项。
    // 使用: resgen /str <xml class file 的输出目录> <资源目录>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources
    {

        /// <summary>
        /// Created on first access to ResourceManager and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Builds the manager for TelveNor.Properties.Resources in this assembly the first time it
        /// is needed.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelveNor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Settable culture kept alongside the manager; nothing in this class reads it.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
namespace TelveNor
{
    /// <summary>
    /// Helper used by the sync class. Each instance has its own log writer and task-state checker,
    /// and it keeps the task id set by getTempDir for its log entries.
    /// </summary>
    public class PublicClass
    {
        private TaskStateClass taskState;
        private string currentid;
        /// <summary>
        /// Also stores currentid for later log calls. For the main machine it returns an absolute
        /// folder under the application base directory. For any other type it returns only the
        /// relative name, for example OrclSync_7 for id 7, which the caller combines with its
        /// target folder.
        /// </summary>
        public string getTempDir(string currentid, MachineType mt)
        {
            this.currentid = currentid;
            string strTempDir = "OrclSync_" + currentid;
            if (mt.Equals(MachineType.main))
            {
               return  Path.Combine(AppDomain.CurrentDomain.BaseDirectory,strTempDir); 
            }
            else
            {
                return strTempDir;
            }

        }
        public WriteLog wlog;
        public PublicClass()
        {
            taskState = new TaskStateClass();
            wlog = new WriteLog();
            currentid = string.Empty;
        }
        /// <summary>
        /// 启动驱动器，LocalQlDir用以保存QL文件，sourcePath源目录
        /// </summary>
        public Boolean startQlDrive(string localQlDir, string sourcePath)
        {
            // Every segment of sourcePath is monitored, each paired with the same QL save folder.
            // PathCount grows by the number of segments before Update applies the lists.
            string[] arr = getSplit(sourcePath);
            try
            {
                DirectoryInfo di = new DirectoryInfo(localQlDir);
                if (!di.Exists)
                {
                    di.Create();
                }
                FileInfo[] fis = di.GetFiles();            //在启动前先清空目录下所有以".ql"为扩展名的文件
                foreach (FileInfo fi in fis)
                {
                    // The extension comparison is case-sensitive, so a file ending in .QL is kept.
                    if (Path.GetExtension(fi.FullName).Equals(".ql"))
                    {
                        fi.Delete();
                    }
                }
                // Normalised to one trailing backslash; stopQlDrive uses perfectPath to produce
                // the same form so the entries match.
                localQlDir = localQlDir.TrimEnd('\\') + "\\";
                foreach (string str in arr)
                {
                    PublicDriverClass.MonitorPath.Add(str.TrimEnd('\\'));
                    PublicDriverClass.SavePath.Add(localQlDir);
                }
                PublicDriverClass.PathCount += arr.Length;
                PublicDriverClass.Update();     			//	驱动的开启
            }
            catch (Exception ex)
            {
                wlog.updateState(string.Format("开启QL驱动出错{0}(监控目录:{1},ql保存目录:{2}):", ex.Message, arr[0], localQlDir),currentid);

                return false;
            }
            wlog.updateState("驱动已开启。",currentid);
            return true;
        }
        /// <summary>
        /// 停止驱动器
        /// </summary>
        public Boolean stopQlDrive(string localQlDir, string sourcePath)
        {
            // Mirrors startQlDrive: removes one monitored path and one save-folder entry per
            // segment and lowers PathCount by the same count before Update. The QL folder and its
            // files are left as they are.
            string[] arr = getSplit(sourcePath);
            localQlDir = perfectPath(localQlDir);
            try
            {
                foreach (string str in arr)
                {
                    PublicDriverClass.MonitorPath.Remove(str.TrimEnd('\\'));
                    PublicDriverClass.SavePath.Remove(localQlDir);
                }
                PublicDriverClass.PathCount -= arr.Length;
                PublicDriverClass.Update();
            }
            catch (Exception ex)
            {
                wlog.updateState(string.Format("关闭QL驱动时出错{0}:", ex.Message),currentid);
                return false;
            }
            wlog.updateState("QL驱动已关闭。",currentid);
            return true;
        }

        /// <summary>
        /// Collapses any trailing backslashes to one, so C:\ql and C:\ql\\ both give C:\ql\.
        /// </summary>
        public string perfectPath(string path)
        {
            return path.TrimEnd('\\') + "\\";
        }

        /// <summary>
        /// Tries an exclusive read open. Any failure, including a missing file, returns true after
        /// a 10 ms pause. A successful open is closed at once.
        /// </summary>
        public Boolean IsFileInUse(string fileName)
        {
            Boolean inUse = true;

            FileStream fs = null;
            try
            {

                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);

                inUse = false;
            }
            catch
            {
                System.Threading.Thread.Sleep(10);
            }
            finally
            {
                if (fs != null) fs.Close();

            }

            return inUse;             //True   文件被锁定;false    其他原因
        }

        /// <summary>
        /// Treats any error text from TaskRunCheck as not running, which makes the polling thread
        /// stop the task.
        /// </summary>
        public Boolean getTaskState(string currentid)
        {
            string err = string.Empty;
            bool b =  taskState.TaskRunCheck(currentid, ref err);
            if (err != string.Empty)
            {
                return false;
            }
            return b;
        }
        /// <summary>
        /// Empty segments are dropped, so positions shift: a[*1sp1*][*1sp1*]b yields two entries, a
        /// and b.
        /// </summary>
        public string[] getSplit(string str)
        {
            return str.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Parses the prefixes the receive loop writes. Unknown text yields none, which the drain
        /// discards.
        /// </summary>
        public SystemWatcherInfo getSystemWatcherInfo(string str)
        {
            switch (str)
            {
                case "Ql":
                    return SystemWatcherInfo.Ql;
                case "Delete":
                    return SystemWatcherInfo.Delete;
                case "Renamed":
                    return SystemWatcherInfo.Renamed;
                case "Length":
                    return SystemWatcherInfo.Length;
                default:
                    return SystemWatcherInfo.none;
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so the drain carries on with the next entry.
        /// </summary>
        public void delFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                wlog.updateState(string.Format("删除文件{0}时出错：{1}", filePath, ex.ToString()),currentid);
            }
        }

        /// <summary>
        /// On failure, the move is retried every 10 ms with no limit for as long as the source
        /// exists and the destination does not. Otherwise it gives up after logging.
        /// </summary>
        public void rename(string oldPath, string newPath)
        {
            try
            {
                File.Move(oldPath, newPath);
            }
             catch (Exception ex)
             {
                 wlog.updateState(string.Format("重命名文件{0}时出错：{1}", oldPath, ex.ToString()),currentid);
                 if (!File.Exists(oldPath) || File.Exists(newPath))
                 {
                     return;
                 }
                 System.Threading.Thread.Sleep(10);
                 rename(oldPath, newPath);
             }
         }
    }
    /// <summary>
    /// Plain fields describing a task; nothing here validates them.
    /// </summary>
    public class TaskArgs
    {
        public string Currentid;
        public string Tasktype;
        public string Datatype;
    }

    //主机参数
    public class MasterArgs
    {

        public string MasterIP;
        public string MasterPort;
        public string MasterHostName;
        public string SourceData;
        public string User;
        public string Pwd;
        public string OracleServiceName;
        public string OraclePort;
        public string SQLDatabase;
        public string Instance;
        public string masterQlDir;
        public string masterTempDir;
    }

    //备机参数
    public class RemoteArgs
    {
        public string BackUpIP;
        public string BackUpIPlist;
        public string BackUpPort;
        public string BackupHostName;
        public string TargetPath;
        public string backQlDir;
    }
    //灾难参数
    public class Par
    {
        private TaskArgs taskArgs;
        private MasterArgs masterArgs;
        private RemoteArgs remoteArgs;


        /// <summary>
        /// Creates all three parameter groups, so Task, Master and Remote are non-null unless Task
        /// is replaced.
        /// </summary>
        public Par()
        {
            taskArgs = new TaskArgs();
            masterArgs = new MasterArgs();
            remoteArgs = new RemoteArgs();
        }

        public TaskArgs Task
        {
            get
            {
                return taskArgs;
            }
            set
            {
                taskArgs = value;
            }
        }

        /// <summary>
        /// Get-only, but the fields of the returned object can still be set.
        /// </summary>
        public MasterArgs Master
        {
            get
            {
                return masterArgs;
            }
        }

        public RemoteArgs Remote
        {
            get
            {
                return remoteArgs;
            }
        }

    }
}
