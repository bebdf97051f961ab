/*
 * Runs the standby end of a MySQL sync session over one TCP connection. The constructor starts a
 * watcher thread and then blocks reading protocol messages. A start message clears leftover .ql
 * files, stops the local MySQL service and sends a reply. After that, received files and delete or
 * rename commands become "type|argument" strings in the shared taskList queue, which a background
 * disposeTask thread drains. Each .ql file holds a text header and a content block, and the
 * content is written at the header's offset into the matching file under targetDir. A stop
 * message, or the task state turning off, drains the queue, waits for the worker and restarts
 * MySQL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;

using ExecuteIni;
using ProcessConfig;


namespace TelveNor
{
    /// <summary>
    /// The constructor does not return until the message loop started by readProtocol ends, so one
    /// instance serves one connection for its whole life.
    /// </summary>
    public class MySqlBackSynchro_back
    {
        private TcpClient tc;
        private SendFileOp sfo;
        private ProtocolHandler ph;
        private SuccessArgs successArgs;
        private ErrorArgs errorArgs;
        private PublicClass pc;
        private string soursPath;
        private string targetDir;
        private string mySQLServerName;
        private string currentid;
        private string backQlDir;
        /// <summary>
        /// The queue is shared with the caller by reference. Dequeue and Enqueue calls are made
        /// under lock(taskList). Entries are "Ql|fileName", "Delete|path" or
        /// "Renamed|oldPath^newName".
        /// </summary>
        private Queue<string> taskList;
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
        /// True while a disposeTask worker is draining the queue. It is set under the queue lock,
        /// so only one worker passes that check at a time.
        /// </summary>
        private bool isAlive = false;
        /// <summary>
        /// Set during a stop. When 50 or fewer tasks remain, it makes each .ql task call verifyOrcl
        /// before merging.
        /// </summary>
        private bool isBrokenNetwork = false;
        /// <summary>
        /// The worker dequeues only while the queue holds more than this many entries, so normally
        /// the newest 50 tasks stay queued. The stop paths and the receive and send error paths set
        /// it to 0 so that everything is drained.
        /// </summary>
        private int taskListCount = 50;
        /// <summary>
        /// Set by each worker as it begins. The stop paths clear it before starting a worker, then
        /// wait until it is true and isAlive is false, meaning a worker has started and finished.
        /// </summary>
        private bool isThreadStart = false;
        /// <summary>
        /// Becomes true at the first SendFile carrying the BackSynchro attribute, and is reset on
        /// stop.
        /// </summary>
        private bool isFullBackupComplete = false;
        /// <summary>
        /// Set by taskState once the task is switched off, so that mergeFile gives up retrying.
        /// </summary>
        private bool isStopTask = false;
        private bool isStop = false;
        private string lastMergeFileName = string.Empty;

        public MySqlBackSynchro_back(TcpClient tc, string currentid, ref Queue<string> taskList, ReadIni readIni)
        {
            this.tc = tc;
            this.currentid = currentid;
            pc = new PublicClass();
            sfo = new SendFileOp();
            ph = new ProtocolHandler(ref pc, currentid);
            this.taskList = taskList;
            successArgs = new SuccessArgs();
            errorArgs = new ErrorArgs();
            // Element 0 of the split value is used as the Windows service name to stop and start.
            // Element 1 is the source root that is stripped from each .ql header file name.
            string[] sourceData = pc.getSplit(readIni.Master.SourceData);
            soursPath = sourceData[1];
            targetDir = readIni.Remote.TargetPath;
            mySQLServerName = sourceData[0];
            this.currentid = currentid;
            // Received .ql files are looked up here for merging and are cleared from here when a
            // new start arrives.
            backQlDir = Path.Combine(targetDir, pc.getTempDir(currentid, MachineType.back));
            pc.wlog.updateState(string.Format("{0}已连接至本机{1}。", tc.Client.RemoteEndPoint, tc.Client.LocalEndPoint), currentid);
            // The watcher thread must start before readProtocol, because readProtocol blocks this
            // constructor for the rest of the session.
            Thread taskThread = new Thread(taskState);
            taskThread.IsBackground = true;
            taskThread.Start();
            readProtocol();
        }

        /// <summary>
        /// The first message decides the mode. MySQLBackSynchroStart leads to cleanup and
        /// workStart. Any other message is passed to receiveQlFile with isConnErr true, so it is
        /// handled before a new message is read.
        /// </summary>
        private void readProtocol()
        {
            InitConfig recieveIC = null;
            try
            {
                recieveIC = ph.receiveProtocol(tc, 10000);
            }
            catch (Exception ex)
            {
                // A zero threshold lets any running worker drain the whole queue instead of
                // holding back the last 50 tasks.
                taskListCount = 0;
                pc.wlog.updateState("读取协议时出错：" + ex.ToString(), currentid);
                return;
            }
            if (recieveIC.Title == TitleType.MySQLBackSynchroStart)
            {
                DirectoryInfo backQlDirInfo = new DirectoryInfo(backQlDir);
                if (backQlDirInfo.Exists)
                {
                    // The first delete that fails is logged and ends the cleanup, leaving the
                    // remaining .ql files in place.
                    FileInfo[] qlFiles = backQlDirInfo.GetFiles("*.ql");
                    foreach (FileInfo qlFile in qlFiles)
                    {
                        try
                        {
                            qlFile.Delete();
                        }
                        catch (Exception ex)
                        {
                            pc.wlog.updateState(string.Format("删除冗余QL文件失败：{0}", ex.ToString()), currentid);
                            break;
                        }
                    }
                }
                workStart(recieveIC);
            }
            else
            {
                receiveQlFile(recieveIC, true);
            }
        }

        /// <summary>
        /// Polls getTaskState every 2 seconds. When it returns false, the method sets isStopTask
        /// and runs the same drain-and-restart sequence as a StopTask message, always in
        /// broken-network mode.
        /// </summary>
        private void taskState()
        {
            isStopTask = false;
            while (pc.getTaskState(currentid))
            {
                Thread.Sleep(2000);
            }
            isStopTask = true;
            pc.wlog.updateState("收到终止任务指令......", currentid);
            stopTask_new();
        }

        private void stopTask_new()
        {
            pc.wlog.updateState("等待队列中的QL文件拼合完成......", currentid);
            isBrokenNetwork = true;
            taskListCount = 0;
            // If no worker is running, one is started to drain the remaining queue. isThreadStart
            // is cleared first so that the wait below cannot end before that worker has begun.
            if (!isAlive)
            {
                isThreadStart = false;
                startDisposeTask();
            }
            // Polls every 30 ms until some worker has started and is no longer alive. If a worker
            // was already running, its earlier isThreadStart value counts.
            while (true)
            {
                Thread.Sleep(30);
                if (!(isAlive || !isThreadStart))
                {
                    break;
                }
            }
            // Restores the defaults so a later session again holds back 50 tasks and waits for a
            // fresh full backup.
            isBrokenNetwork = false;
            taskListCount = 50;
            isFullBackupComplete = false;
            pc.wlog.updateState("MySql同步任务已停止。准备开启MySql服务......", currentid);
            setMySQLDBServer(mySQLServerName, true);
        }

        /// <summary>
        /// Whether stopping MySQL works or fails, one reply is sent: Sccess with Belong set to
        /// MySQLBackSynchroStart, or Error. The receive loop then starts either way. A failed send
        /// is only logged.
        /// </summary>
        private void workStart(InitConfig ic)
        {
            string toSendStr = string.Empty;
            if (setMySQLDBServer(mySQLServerName, false))
            {
                successArgs.Title = TitleType.Sccess;
                successArgs.Belong = TitleType.MySQLBackSynchroStart;
                successArgs.Text = string.Empty;
                InitConfig sendIC = new InitConfig(successArgs);
                toSendStr = sendIC.ToString();
            }
            else
            {
                errorArgs.Title = TitleType.Error;
                errorArgs.Text = string.Format("备机{0}关闭MySQL服务操作失败。", tc.Client.LocalEndPoint);
                InitConfig sendIC = new InitConfig(errorArgs);
                toSendStr = sendIC.ToString();
            }
            try
            {
                ph.sendProtocol(tc, toSendStr);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(ex.ToString(), currentid);
            }
            receiveQlFile(null, false);
        }

        /// <summary>
        /// When bol is true the service is started, and when it is false the service is stopped.
        /// Action is taken only when the status is exactly the opposite; for example, a service in
        /// StartPending is left alone and the method still returns true. WaitForStatus is called
        /// without a timeout, so it blocks until the state is reached. Any exception, such as an
        /// unknown service name, returns false.
        /// </summary>
        private bool setMySQLDBServer(string dbName, bool bol)
        {
            string operation = string.Empty;
            if (bol)
            {
                operation = "开启";
            }
            else
            {
                operation = "关闭";
            }
            pc.wlog.updateState(string.Format("正在{0}{1}服务......", operation, dbName), currentid);
            try
            {
                ServiceController service = new ServiceController(dbName);
                if (bol)
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                else
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(string.Format("错误：{0}", ex.ToString()), currentid);
                return false;
            }
            pc.wlog.updateState(string.Format("{0}服务已{1}。", dbName, operation), currentid);
            return true;
        }

        /// <summary>
        /// Handles one message per pass. The loop returns on a receive error or a connection read
        /// failure, and breaks after a StopTask. Messages with other titles get no reply and are
        /// skipped.
        /// </summary>
        private void receiveQlFile(InitConfig ic, bool isConnErr)
        {
            string saveFilePath = string.Empty;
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
                        pc.wlog.updateState("receiveQlFile出错：" + ex.ToString(), currentid);
                        return;
                    }
                }
                if (ic.Title == TitleType.SendFile)
                {
                    if (!isFullBackupComplete)
                    {
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            pc.wlog.updateState("全备完成，准备接收QL文件......", currentid);
                            isFullBackupComplete = true;
                        }
                    }
                    saveFilePath = string.Empty;
                    // ReceiveFile reports failure by putting message text into saveFilePath, so an
                    // empty string means the file arrived.
                    sfo.ReceiveFile(tc, tc.GetStream(), ref saveFilePath, targetDir);
                    if (!saveFilePath.Equals(string.Empty))
                    {
                        pc.wlog.updateState("错误：" + saveFilePath, currentid);
                        // A connection read failure ends the loop without a reply. Other receive
                        // errors are answered with Error, and the loop continues.
                        if (saveFilePath.Contains("无法从传输连接中读取数据"))
                        {
                            return;
                        }
                        else
                        {
                            sendReceiveResult(TitleType.Error, TitleType.SendFile);
                        }
                    }
                    else
                    {
                        // Only BackSynchro files are queued for merging, and only by file name;
                        // the worker looks them up under backQlDir. Other files are just
                        // acknowledged.
                        if (ic.Attribute.Equals(SendFileAttribute.BackSynchro.ToString()))
                        {
                            string qlFileName = Path.GetFileName(ic.TargetPath);
                            string task = string.Format("{0}|{1}", SystemWatcherInfo.Ql, qlFileName);
                            lock (taskList)
                            {
                                taskList.Enqueue(task);
                            }
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath), currentid);
                            // isAlive is read here without the lock, but disposeTask checks it
                            // again under the lock, so a second worker exits at once. Example:
                            // when the 51st .ql task makes the count 51, which is more than 50,
                            // the worker merges the oldest file and stops at 50. Merging therefore
                            // stays 50 tasks behind.
                            if (!isAlive)
                            {
                                startDisposeTask();
                            }
                        }
                        else
                        {
                            pc.wlog.updateState(string.Format("文件{0}接收完成。", ic.TargetPath), currentid);
                        }
                        sendReceiveResult(TitleType.Sccess, TitleType.SendFile);
                    }
                }
                else if (ic.Title == TitleType.Delete)
                {
                    // The path is stored as received. The worker resolves it against targetDir and
                    // checks it before deleting.
                    string task = string.Format("{0}|{1}", SystemWatcherInfo.Delete, ic.TargetPath);
                    lock (taskList)
                    {
                        taskList.Enqueue(task);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.Delete);
                }
                else if (ic.Title == TitleType.Rename)
                {
                    // The old path and the new name are joined with '^'. The worker splits on '^'
                    // and combines both parts with targetDir.
                    string task = string.Format("{0}|{1}^{2}", SystemWatcherInfo.Renamed, ic.OldPath, ic.NewName);
                    lock (taskList)
                    {
                        taskList.Enqueue(task);
                    }
                    if (!isAlive)
                    {
                        startDisposeTask();
                    }
                    sendReceiveResult(TitleType.Sccess, TitleType.Rename);
                }
                else if (ic.Title == TitleType.StopTask && ic.TaskName == TitleType.MySQLBackSynchroStart)
                {
                    pc.wlog.updateState("等待队列中的QL文件拼合完成......", currentid);
                    taskListCount = 0;
                    // Normal mode drains without the broken-network check, and any other mode
                    // turns it on. The steps that follow match stopTask_new.
                    if (ic.StopTaskMode == StopTaskModeType.Normal)
                    {
                        isBrokenNetwork = false;
                    }
                    else
                    {
                        isBrokenNetwork = true;
                    }
                    if (!isAlive)
                    {
                        isThreadStart = false;
                        startDisposeTask();
                    }
                    while (true)
                    {
                        Thread.Sleep(30);
                        if (!(isAlive || !isThreadStart))
                        {
                            break;
                        }
                    }
                    isBrokenNetwork = false;
                    taskListCount = 50;
                    isFullBackupComplete = false;
                    pc.wlog.updateState("MySQL同步任务已停止。准备开启MySQL服务......", currentid);
                    setMySQLDBServer(mySQLServerName, true);
                    // The session ends here, after the queue is drained and MySQL has been asked
                    // to start again.
                    break;
                }
                // Only the first pass can reuse the message passed in; later passes always read a
                // new message.
                isConnErr = false;
            }
        }

        /// <summary>
        /// Both success and error replies reuse the shared successArgs, and Belong names the
        /// request being answered. A send failure sets the threshold to 0 so that a running worker
        /// drains everything.
        /// </summary>
        private void sendReceiveResult(TitleType res, TitleType belong)
        {
            successArgs.Title = res;
            successArgs.Belong = belong;
            successArgs.Text = string.Empty;
            InitConfig sendApplyIC = new InitConfig(successArgs);
            string sendApplyStr = sendApplyIC.ToString();
            try
            {
                ph.sendProtocol(tc, sendApplyStr);
            }
            catch (Exception ex)
            {
                taskListCount = 0;
                pc.wlog.updateState(ex.ToString(), currentid);
            }
        }

        private void startDisposeTask()
        {
            // A new background thread is created on every call; disposeTask itself keeps extra
            // workers from running.
            Thread taskThread = new Thread(disposeTask);
            taskThread.IsBackground = true;
            taskThread.Start();
        }

        private void disposeTask()
        {
            // Set before the isAlive check, so the stop waits see a started worker even if this
            // one exits at once.
            isThreadStart = true;
            lock (taskList)
            {
                if (isAlive)
                {
                    return;
                }
                isAlive = true;
            }
            // Example: with a threshold of 50 and 53 queued tasks, the three oldest are processed
            // and 50 remain. When isStop is set, the loop also ends.
            while (taskList.Count > taskListCount && !isStop)
            {
                string currentTask = string.Empty;
                lock (taskList)
                {
                    currentTask = taskList.Dequeue();
                }
                string[] currentTaskArray = currentTask.Split('|');
                SystemWatcherInfo watcherInfo = pc.getSystemWatcherInfo(currentTaskArray[0]);
                if (watcherInfo.Equals(SystemWatcherInfo.Ql))
                {
                    string qlPath = Path.Combine(backQlDir, currentTaskArray[1]);
                    if (isBrokenNetwork && taskList.Count <= 50)
                    {
                        if (verifyOrcl(qlPath))
                        {
                            break;
                        }
                    }
                    pc.wlog.updateState(string.Format("开始拼合文件：{0}......", qlPath), currentid);
                    mergeFile(qlPath);
                    pc.wlog.updateState(string.Format("文件：{0}拼合完成。", qlPath), currentid);
                    // The .ql file is deleted once mergeFile returns, including when mergeFile
                    // gave up after logging.
                    pc.delFile(qlPath);
                }
                else if (watcherInfo.Equals(SystemWatcherInfo.Delete))
                {
                    string deleteFilePath = Path.Combine(targetDir, currentTaskArray[1]);
                    // Paths that resolve outside targetDir, for example through "..", are logged
                    // and skipped.
                    if (!isUnderTargetDir(deleteFilePath))
                    {
                        pc.wlog.updateState(string.Format("错误：路径{0}不在目标目录内。", currentTaskArray[1]), currentid);
                        continue;
                    }
                    pc.delFile(deleteFilePath);
                }
                else if (watcherInfo.Equals(SystemWatcherInfo.Renamed))
                {
                    string[] taskArray = currentTaskArray[1].Split('^');
                    string oldPath = Path.Combine(targetDir, taskArray[0]);
                    string newPath = Path.Combine(targetDir, taskArray[1]);
                    if (!isUnderTargetDir(oldPath) || !isUnderTargetDir(newPath))
                    {
                        pc.wlog.updateState(string.Format("错误：路径{0}不在目标目录内。", currentTaskArray[1]), currentid);
                        continue;
                    }
                    pc.rename(oldPath, newPath);
                }
            }
            isAlive = false;
        }

        /// <summary>
        /// Reads the first 300 bytes as GB2312 text in the form
        /// "fileName:…length:…offset:…content:", so the header must fit in 300 bytes. It returns
        /// the file name, data length, target offset and content start. The content start is the
        /// file size minus the data length; for example, a 1300-byte file with length:1000 has its
        /// content starting at byte 300. An IOException is retried every 5 ms while the file still
        /// exists.
        /// </summary>
        private string[] readHeader(string path)
        {
            byte[] inputBytes = new Byte[300];
            int length = 0;
            string inputStr = string.Empty;
            string[] returnArray = new string[4];
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    length = sr.BaseStream.Read(inputBytes, 0, inputBytes.Length);
                }
            }
            catch (IOException)
            {
                //文件已不存在（所在目录已删除）时不再重试
                if (!File.Exists(path)) return null;
                Thread.Sleep(5);
                return readHeader(path);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader:" + ex.ToString(), currentid);
                return null;
            }
            inputStr = System.Text.Encoding.GetEncoding("GB2312").GetString(inputBytes, 0, length);
            string[] tempArray1 = inputStr.Split(new string[] { "length:" }, StringSplitOptions.RemoveEmptyEntries);
            string fileName = tempArray1[0].Replace("fileName:", string.Empty);
            string[] tempArray2 = tempArray1[1].Split(new string[] { "offset:" }, StringSplitOptions.RemoveEmptyEntries);
            string dataLength = tempArray2[0];
            string[] tempArray3 = tempArray2[1].Split(new string[] { "content:" }, StringSplitOptions.RemoveEmptyEntries);
            string contentOffset = tempArray3[0];
            FileInfo fileInfo = new FileInfo(path);
            long contentIndex = 0;
            try
            {
                // If parsing fails, the error is logged and the content start stays 0.
                contentIndex = fileInfo.Length - long.Parse(dataLength);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("TelveNor_OrclBackSynchro_back_readHeader(取得contentIndex内容索引位置时出错):" + ex.ToString(), currentid);
            }
            returnArray[0] = fileName;
            returnArray[1] = dataLength;
            returnArray[2] = contentOffset;
            returnArray[3] = contentIndex.ToString();
            return returnArray;
        }

        /// <summary>
        /// Reads the header, maps the name to a target path, seeks to the content and writes it at
        /// the header offset. A plain IOException is retried every 20 ms unless a stop flag is set.
        /// Missing files and directories, other exceptions, a null header and a rejected path all
        /// end the merge after logging.
        /// </summary>
        private void mergeFile(string qlPath)
        {
            while (true)
            {
                try
                {
                    string[] getHeader = readHeader(qlPath);
                    if (getHeader == null)
                    {
                        return;
                    }
                    string fileName = getHeader[0];
                    long dataLength = long.Parse(getHeader[1]);
                    long contentOffset = long.Parse(getHeader[2]);
                    int contentIndex = int.Parse(getHeader[3]);
                    string saveFilePath = getSaveFilePath(fileName);
                    if (saveFilePath == null)
                    {
                        return;
                    }
                    // The buffer is sized to the whole data length, so one Read can copy all of
                    // it. A length of 0 gives an empty buffer, and writeFile then writes nothing.
                    byte[] contentBuffer = new byte[dataLength];
                    using (FileStream fs = new FileStream(qlPath, FileMode.Open, FileAccess.Read))
                    {
                        fs.Seek(contentIndex, SeekOrigin.Begin);
                        writeFile(fs, contentOffset, dataLength, contentBuffer, saveFilePath);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    if (isStop || isStopTask)
                    {
                        return;
                    }
                    pc.wlog.updateState(string.Format("文件{0}在执行拼合操作时出错：{1}。准备重新拼合......", qlPath, ex.ToString()), currentid);
                    if (!(ex is IOException) || ex is FileNotFoundException || ex is DirectoryNotFoundException)
                    {
                        return;
                    }
                    Thread.Sleep(20);
                    continue;
                }
            }
        }

        /// <summary>
        /// OpenOrCreate does not truncate the target, so bytes outside offset..offset+length stay
        /// as they were. Copying stops at the length or at the end of the source. Errors are logged
        /// and rethrown so that mergeFile can decide whether to retry.
        /// </summary>
        private void writeFile(FileStream sourceFs, long offset, long length, byte[] fileBuffer, string saveFilePath)
        {
            long tempOffset = 0;
            int readLength = 0;
            try
            {
                using (FileStream fs = new FileStream(saveFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    while (tempOffset < length)
                    {
                        readLength = sourceFs.Read(fileBuffer, 0, fileBuffer.Length);
                        if (readLength <= 0)
                        {
                            break;
                        }
                        fs.Write(fileBuffer, 0, readLength);
                        tempOffset += readLength;
                    }
                }
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.ToString(), currentid);
                throw ex;
            }
        }

        private string getSaveFilePath(string fileFullPath)
        {
            string soureRootPath = soursPath.TrimEnd('\\');
            // Removes as many leading characters as the source root has, without comparing them.
            // Example: root "D:\data\" and name "D:\data\db\t.ibd" give "db\t.ibd", which becomes
            // targetDir\db\t.ibd.
            string relativePath = fileFullPath.Remove(0, soureRootPath.Length).TrimStart('\\');
            string destPath = Path.Combine(targetDir, relativePath);
            if (!isUnderTargetDir(destPath))
            {
                pc.wlog.updateState(string.Format("错误：路径{0}不在目标目录内。", fileFullPath), currentid);
                return null;
            }
            FileInfo destInfo = new FileInfo(destPath);
            // Creates the parent directory before writing. lastMergeFileName gets only the file
            // name part.
            createdir(destInfo.Directory);
            lastMergeFileName = destInfo.Name;
            return destPath;
        }

        private bool isUnderTargetDir(string path)
        {
            try
            {
                // Both paths are normalized, so ".." segments are resolved. The trailing separator
                // keeps a sibling such as "tgt2" from matching "tgt", and a path equal to the root
                // itself fails. An empty targetDir means the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // The comparison ignores case. Any exception from path handling counts as outside.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A failure is only logged; opening the target file in writeFile will then throw, and
        /// mergeFile handles that.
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
                    pc.wlog.updateState("TelveNor_OrclBackSynchro_back_createdir:" + ex.ToString(), currentid);
                }
            }
        }

        private bool verifyOrcl(string qlPath)
        {
            return false;
        }
    }
}
