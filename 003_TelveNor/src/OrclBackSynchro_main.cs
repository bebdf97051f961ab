/*
 * Runs the master side of a backup synchronisation task. It connects to the configured backup
 * machines and sends each one a start request, keeping only those that reply Sccess. It then
 * copies every configured source file or directory to them as a full backup. After that it watches
 * the local temporary directory for new .ql files: the watcher callback queues their names, and a
 * single worker thread sends each file to every accepted backup and then deletes it. A background
 * thread polls the task state every two seconds and tears everything down once that state turns
 * false. The lists, the queue and the isAlive flag are shared by the constructing, watcher and
 * worker threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ExecuteIni;
using ProcessConfig;
using PublicCoreDriver;
using System.Data;

namespace TelveNor
{
    public class OrclBackSynchro_main
    {
        /// <summary>
        /// Every backup connection opened by connRemote; repeatConnect puts a reconnected client at
        /// the old client's index, or drops the entry when reconnecting fails.
        /// </summary>
        List<TcpClient> tcList;
        /// <summary>
        /// Holds only the backups that answered the start request with Sccess. Full
        /// backup, change-log forwarding and the stop request go only to these.
        /// </summary>
        List<TcpClient> sccessTcList;               //成功添加至备机的列表
        OracleBackSynchroStartArgs oracleBackSynchroStartArgs;
        SendFileOp sfo;
        ProtocolHandler ph;
        PublicClass pc;
        System.Threading.Thread threadSource;
        /// <summary>
        /// File names, not full paths, queued by the watcher callback and drained by disposeTask;
        /// the lock on this queue also guards changes to isAlive.
        /// </summary>
        Queue<string> taskList;
        SendFileArgs sendFile;
        FileSystemWatcher qlFsw;
        Par par;
        /// <summary>
        /// True while a disposeTask worker runs, and also held true during the full backup, so
        /// watcher events only queue names and start no worker; both stop methods wait for it to
        /// fall.
        /// </summary>
        bool isAlive = false;
        /// <summary>
        /// Set by taskState when the task state turns false; sendAll, findFile and disposeTask
        /// check it between files so they end early.
        /// </summary>
        bool isStopTask = false;
        /// <summary>
        /// The constructor runs the whole start sequence, so the task is live once it returns,
        /// unless workStart returned early because no backup connected or accepted.
        /// </summary>
        public OrclBackSynchro_main(string currentid, ReadIni readIni)
        {
            pc = new PublicClass();
            par = new Par();
            initPar(currentid, readIni);
            tcList = new List<TcpClient>();
            ph = new ProtocolHandler(ref pc,currentid);
            if (!Directory.Exists(par.Master.masterTempDir))
            {
                Directory.CreateDirectory(par.Master.masterTempDir);
            }
            workStart();
        }

        private void initPar(string currentid, ReadIni readIni)
        {
            par.Task.Currentid = currentid;

            par.Master.MasterIP = readIni.Master.MasterIP;
            par.Master.MasterHostName = readIni.Master.MasterHostName;
            // Element 0 of the split setting is taken as the service name and element 1 as the
            // source data, so a setting with fewer than two parts throws here.
            string[] st = pc.getSplit(readIni.Master.SourceData);
            par.Master.SourceData = st[1];
            par.Master.OracleServiceName = st[0];
            par.Master.User = readIni.Master.User;
            par.Master.Pwd = readIni.Master.Pwd;
            par.Master.OraclePort = readIni.Master.OraclePort;

            // One temporary directory serves both as the watched .ql directory and as the place
            // locked files are copied to before a full backup.
            string tempDir = pc.getTempDir(currentid, MachineType.main);
            par.Master.masterQlDir = tempDir;
            par.Master.masterTempDir = tempDir;

            par.Remote.BackUpIP = readIni.Remote.BackUpIP;
            par.Remote.BackUpPort = readIni.Remote.BackUpPort;
            par.Remote.BackupHostName = readIni.Remote.BackUpIP;
            par.Remote.TargetPath = readIni.Remote.TargetPath;
            // Change-log files are sent to this directory: the back-side temporary directory name
            // joined under the remote target path.
            par.Remote.backQlDir = Path.Combine(par.Remote.TargetPath,  pc.getTempDir(currentid, MachineType.back));
        }

        /// <summary>
        /// Returns false and logs the message when the connection helper reports a non-empty error
        /// string; tcList is handed to the helper by ref and is what workStart iterates next.
        /// </summary>
        private Boolean connRemote()
        {
            ConnectClass cc = new ConnectClass(ref pc,ref tcList);
            string errStr = string.Empty;
            errStr = cc.workStart(par.Task.Currentid, par.Remote.BackUpIP, par.Remote.BackUpPort,string.Empty, ref errStr);
            if (!errStr.Equals(string.Empty))
            {
                pc.wlog.updateState("连接备机时出错：" + errStr, par.Task.Currentid);
                errStr = string.Empty;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 任务状态监控
        /// </summary>
        private void taskState()
        {
            // Runs on a background thread and blocks, polling every 2 seconds, until getTaskState
            // reports false. It then sets isStopTask so loops in progress stop between files, and
            // calls stopTask_new to tear down.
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
        /// Sequence: connect, send the start request to each connection and collect Sccess replies.
        /// If any backup accepted, it starts the watcher, the change-log driver and the state
        /// monitor, runs the full backup, and finally starts a worker for .ql files queued in the
        /// meantime.
        /// </summary>
        private void workStart()
        {
            Boolean boolVal;
            boolVal = connRemote();
            if (!boolVal)
            {
                return;
            }
            Thread.Sleep(10);
            oracleBackSynchroStartArgs = new OracleBackSynchroStartArgs();
            sfo = new SendFileOp();
            taskList = new Queue<string>();
            sccessTcList = new List<TcpClient>();
            int i = 0;
            oracleBackSynchroStartArgs.Title = TitleType.OracleBackSynchroStart;
            InitConfig ic = new InitConfig(oracleBackSynchroStartArgs);
            string str = ic.ToString();
            // When a send fails and reconnecting also fails, repeatConnect removes tcList[i], so
            // i-- makes the loop revisit the same index, which now holds the next connection.
            // Example: with three clients and the second unreachable, i goes 1, back to 0, then to
            // 1 again, which is now the former third.
            for (i = 0; i < tcList.Count; i++)
            {
                try
                {
                    ph.sendProtocol(tcList[i], str);
                }
                catch
                {
                    TcpClient upTc = repeatConnect(tcList[i]);
                    if (upTc == null)
                    {
                        i--;
                        continue;
                    }
                    ph.sendProtocol(upTc, str);
                }

                // On a successful reconnect, repeatConnect has stored the new client in tcList, so
                // the reply is read from tcList[i].
                readProtocol(tcList[i]);
            }

            if (sccessTcList.Count > 0)
            {
                qlFsw = new FileSystemWatcher();
                // isAlive is set before the watcher is enabled, so .ql files created during the
                // full backup are only queued; the worker started after sendAll drains them.
                isAlive = true;
                boolVal = setSystemWatcher(qlFsw, par.Master.masterQlDir);
                // On watcher failure the start sequence ends here, before the driver is started.
                if (boolVal == false)
                {
                    return;
                }
                //启动驱动
                boolVal = pc.startQlDrive(par.Master.masterQlDir, par.Master.SourceData);

                // isAlive is cleared first because stopTask_new waits for it to fall before
                // clearing the queue and closing connections.
                if (boolVal == false)
                {
                    isAlive = false;
                    stopTask_new();
                    return;
                }
                threadSource = new Thread(new ThreadStart(taskState));
                threadSource.IsBackground = true;
                threadSource.Start();

                // sendAll runs on the constructing thread, so the constructor does not return
                // until the full backup has finished or been stopped.
                sendAll();
                isAlive = false;

                // Started after isAlive is cleared, so this worker can claim the flag and send
                // whatever accumulated in the queue during the full backup.
                threadSource = new Thread(new ThreadStart(disposeTask));
                threadSource.IsBackground = true;
                threadSource.Start();
                pc.wlog.updateState("Oracle同步任务已开启。", par.Task.Currentid);
            }
        }
        /// <summary>
        /// 全备操作
        /// </summary>
        private void sendAll()
        {
            pc.wlog.updateState("开始执行全备任务。", par.Task.Currentid);
            // Source and target settings are split the same way and paired by index: the i-th
            // source goes to the i-th target path. A missing target throws in the indexer below,
            // which logs and ends the full backup.
            string[] sourceArray = pc.getSplit(par.Master.SourceData);
            string[] targetArray = pc.getSplit(par.Remote.TargetPath);
            GetResult gr;
            for (int i = 0; i < sourceArray.Length; i++)
            {
                if (isStopTask)
                {
                    return;
                }
                // A source that is not an existing file is treated as a directory and walked
                // recursively.
                Boolean isFile = File.Exists(sourceArray[i]);
                for (int j = 0; j < sccessTcList.Count; j++)
                {
                    TcpClient upTc = sccessTcList[j];
                    String tp = string.Empty;
                    try
                    {
                        tp = targetArray[i];
                    }
                    catch (Exception ex)
                    {
                        pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                        return;
                    }

                    if (isFile)
                    {
                        //文件
                        gr = sendFileStart(ref upTc, sourceArray[i], tp,  SendFileAttribute.AllBack);
                    }
                    else
                    {
                        //目录
                        gr=findFile(ref upTc, sourceArray[i], tp, sourceArray[i]);
                    }
                    // disconnect is returned only when reconnecting failed and repeatConnect
                    // removed that backup, so the next backup now sits at index j and j-- makes
                    // the loop send this source to it. When the removed backup was the last one, j
                    // equals Count and the loop ends.
                    if (gr == GetResult.disconnect && j < sccessTcList.Count)
                    {
                        j--;
                        continue;
                    }
                }
                
            }
            pc.wlog.updateState("全备任务执行完成。", par.Task.Currentid);
        }

        /// <summary>
        /// Sends one file to one backup: it announces the transfer with a SendFile request carrying
        /// the attribute and target path, streams the bytes, then reads the reply. Returns sccess,
        /// err, or disconnect when reconnecting fails. tc is passed by ref so callers see a
        /// reconnected client. Transfer errors, Error replies and aborted connections retry by
        /// calling this method again with the same arguments.
        /// </summary>
        private GetResult sendFileStart(ref TcpClient tc, string sourcePath, string targetPath, SendFileAttribute attribute)
        {
            string errStr = string.Empty;
            string fileName = getFileName(sourcePath);
            // The target is the target directory plus the source's own file name. Example: source
            // C:\data\a.dbf with target D:\bak gives D:\bak\a.dbf.
            string newTargetPath = Path.Combine(targetPath, fileName);
            string tempFilePath = string.Empty;
            if (attribute == SendFileAttribute.AllBack)//全备
            {
                // Only full-backup files are checked for being in use. A locked file is copied
                // under its own name into the temporary directory, and that copy is sent instead
                // and deleted after a successful send.
                if (pc.IsFileInUse(sourcePath))//文件被占用
                {
                    pc.wlog.updateState(string.Format("{0}文件被占用，准备拷贝到临时目录{1}......",sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                    string name = Path.GetFileName(sourcePath);
                    tempFilePath = Path.Combine(par.Master.masterTempDir, name);
                    bool boolVal = QYMLIDLL_USE.copyf(sourcePath, tempFilePath, "COPY_KEY_PLACEHOLDER");
                    if (boolVal == false)
                    {
                        pc.wlog.updateState(string.Format("{0}占用，准备拷贝到临时目录{1}失败。", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                        return GetResult.err;
                    }
                    pc.wlog.updateState(string.Format("{0}已拷贝到临时目录，准备向{1}传输文件......", sourcePath, tc.Client.RemoteEndPoint), par.Task.Currentid);
                    //传源文件为临时目录文件
                    sourcePath = tempFilePath;
                }
            }
            
            sendFile.Title = ProcessConfig.TitleType.SendFile;
            sendFile.Attribute = attribute.ToString();
            //newTargetPath为备机文件存放地址
            sendFile.TargetPath = newTargetPath;

            //初始化InitConfig
            InitConfig icSendFile = new InitConfig(sendFile);
            try
            {
                //发送准备传输协议
                ph.sendProtocol(tc, icSendFile.ToString());
            }
            catch
            {
                // After a successful reconnect the request is resent on the new client, and tc is
                // updated so the stream below comes from it.
                TcpClient upTc = repeatConnect(tc);
                if (upTc == null)
                {
                    return GetResult.disconnect;
                }
                ph.sendProtocol(upTc, icSendFile.ToString());
                tc = upTc;
            }

            NetworkStream networkStream;
            try
            {
                networkStream = tc.GetStream();
            }
            catch (Exception ex)
            {
                // Only the connection-aborted message, matched on its localized text, leads to a
                // reconnect and a full restart of this send; any other error gives err.
                if (ex.ToString().Contains("中止了一个已建立的连接"))
                {
                    TcpClient upTc = repeatConnect(tc);
                    if (upTc == null)
                    {
                        return GetResult.disconnect;
                    }
                    tc = upTc;
                    pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
                return GetResult.err;
            }

            pc.wlog.updateState(string.Format("开始向{0}传输文件{1}", tc.Client.RemoteEndPoint,  sourcePath, sourcePath), par.Task.Currentid);
            //返回errStr为string.Empty时，则发送没有出错
            sfo.SendFile(tc, networkStream, sourcePath, newTargetPath, ref errStr);

            // A non-empty errStr from SendFile means the transfer failed.
            if (!errStr.Equals(string.Empty))
            {
                pc.wlog.updateState(string.Format("发出文件{0}至{1}时出错：{2}", sourcePath, tc.Client.RemoteEndPoint, errStr), par.Task.Currentid);

                if (errStr.Contains("中止了一个已建立的连接"))
                {
                    TcpClient upTc = repeatConnect(tc);
                    if (upTc == null)
                    {
                        return GetResult.disconnect;
                    }
                    tc = upTc;
                    pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
                else
                {
                    // For other errors, a source that is still in use gives err; otherwise the
                    // whole send starts again.
                    if (pc.IsFileInUse(sourcePath)) return GetResult.err;
                    pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                    return sendFileStart(ref tc, sourcePath, targetPath, attribute);
                }
            }
            //定义协议对象，接收传输文件错误返回的协议信息
            InitConfig ic = getReceiveInitConfig(tc, 200);
            if (ic == null)
            {
                return GetResult.err;
            }

            if (ic.Title == TitleType.Error)
            {
                pc.wlog.updateState(string.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                return sendFileStart(ref tc, sourcePath, targetPath, attribute);
            }
            pc.wlog.updateState(string.Format("TO:{0}:{1}已发出。", tc.Client.RemoteEndPoint, sourcePath), par.Task.Currentid);

            // tempFilePath is non-empty only when a locked file was copied; a failed delete is
            // logged and does not change the result.
            if (!tempFilePath.Equals(string.Empty))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState(string.Format("删除临时目录文件{0}时出错：{1}", tempFilePath, ex.Message), par.Task.Currentid);
                }
            }

            return GetResult.sccess;
        }
        /// <summary>
        /// 接收协议
        /// </summary>
        /// <returns></returns>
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
                    TcpClient upTc = repeatConnect(tc);
                    if (upTc == null)
                    {
                        return null;
                    }
                    tc = upTc;
                    return getReceiveInitConfig(tc, 200);
                }
                else
                {
                    pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                    return null;
                }
            }
            return ic;
        }

        /// <summary>
        /// 断开重发
        /// </summary>
        /// <param name="tc"></param>
        private TcpClient repeatConnect(TcpClient tc)
        {
            int index = -1;
            int indexOfSuccessIp = -1;
            ConnectClass cc = new ConnectClass(ref pc,ref tcList);
            TcpClient upTc = cc.repeatConnect(ref tc);
            index = tcList.IndexOf(tc);
            indexOfSuccessIp = sccessTcList.IndexOf(tc);
            if (upTc == null)
            {
                tcList.RemoveAt(index);
                if (indexOfSuccessIp > -1)
                {
                    sccessTcList.RemoveAt(indexOfSuccessIp);
                }
                pc.wlog.updateState(string.Format("连接备机{0}超时，放弃连接偿试，继续执行其它备机的任务......", tc.Client.RemoteEndPoint), par.Task.Currentid);
            }
            else
            {
                tcList[index] = upTc;
                if (indexOfSuccessIp > -1)
                {
                    sccessTcList[indexOfSuccessIp] = upTc;
                }
            }
            return upTc;
        }
        /// <summary>
        /// 查找文件
        /// </summary>
        private GetResult findFile(ref TcpClient tc, string sourceDirPath, string targetPath, string oldSourceDirPath)
        {
            DirectoryInfo fdir = new DirectoryInfo(sourceDirPath);
            FileInfo[] file;
            GetResult rtn = GetResult.sccess;
            try
            {
                file = fdir.GetFiles();
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(string.Format("获取目录{0}的文件列表时出错：{1}", sourceDirPath, ex.ToString()), par.Task.Currentid);
                return GetResult.err;
            }
            foreach (FileInfo f in file)
            {
                if (isStopTask)
                {
                    return rtn;
                }

                string directoryParentName = f.DirectoryName.TrimEnd('\\');
                // The root prefix is cut from the file's directory by length, and leading
                // separators are trimmed so Path.Combine does not treat the remainder as a rooted
                // path.
                String shortName = directoryParentName.Remove(0, oldSourceDirPath.TrimEnd('\\').Length);
                string newTargePath = Path.Combine(targetPath, shortName.TrimStart('\\', '/'));

                //文件处理
                rtn=sendFileStart(ref tc, f.FullName, newTargePath, SendFileAttribute.AllBack);

                // A disconnect ends the walk at once because the backup behind tc has been
                // dropped; an err on one file does not stop the remaining files.
                if (rtn == GetResult.disconnect)
                {
                    return GetResult.disconnect;
                }
            }
            //子目录处理
            DirectoryInfo[] subdir = fdir.GetDirectories();
            foreach (DirectoryInfo d in subdir)
            {
                rtn = findFile(ref tc, d.FullName, targetPath, oldSourceDirPath);
                if (rtn == GetResult.disconnect)
                {
                    break;
                }
            }
            return rtn;
        }

        /// <summary>
        /// 从完整路径获得文件名
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string getFileName(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Name;
        }
        /// <summary>
        /// 读取备机启动结果
        /// </summary>
        /// <param name="tc"></param>
        private void readProtocol(TcpClient tc)
        {
            pc.wlog.updateState(string.Format("等待备机{0}返回执行结果......", tc.Client.RemoteEndPoint), par.Task.Currentid);
            InitConfig ic = getReceiveInitConfig(tc, 200);
            if (ic == null)
            {
                return;
            }
            if (ic.Title == TitleType.Sccess)
            {
                sccessTcList.Add(tc);
            }
            else
            {
                pc.wlog.updateState(string.Format("收到{0}返回的关闭Oricle服务执行结果：错误：{1}",tc.Client.RemoteEndPoint, ic.Text), par.Task.Currentid);
            }
        }

        /// <summary>
        /// 初始化QL文件监控
        /// </summary>
        private bool setSystemWatcher(FileSystemWatcher qlFsw, string localQlDir)
        {
            try
            {
                //检测ql文件生成目录，不存在则创建
                if (!Directory.Exists(localQlDir))
                {
                    Directory.CreateDirectory(localQlDir);
                }
                //指定被监控的路径
                qlFsw.Path = localQlDir;
                //指定监控的是文件名
                qlFsw.NotifyFilter = NotifyFilters.FileName;
                //指定监控文件的格式
                qlFsw.Filter = "*.ql";
                //添加合适的事件处理程序
                qlFsw.Created += new FileSystemEventHandler(qlSystemWatcher_EventHandle);
                //设置合适的缓冲区,以避免丢失事件  
                qlFsw.InternalBufferSize = 10000;
                qlFsw.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误：" + ex.Message, par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 监控到QL文件生成时，执行备份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void qlSystemWatcher_EventHandle(object sender, FileSystemEventArgs e)
        {
            lock (taskList) taskList.Enqueue(e.Name);//将该任务加入队列
            if (!isAlive)
            {
                //开启一个线程，专门处理队列中的任务
                threadSource = new Thread(new ThreadStart(disposeTask));
                threadSource.IsBackground = true;
                threadSource.Start();
            }
        }

        /// <summary>
        /// 处理任务队列中的任务
        /// </summary>
        private void disposeTask()
        {
            // Claims the worker role under the queue lock; a caller that finds isAlive already set
            // returns, so only one worker drains the queue at a time.
            lock (taskList)
            {
                if (isAlive)
                {
                    return;
                }
                isAlive = true;
            }
            while (taskList.Count > 0)//任务队列内有任务
            {
                if (isStopTask)
                {
                    break;
                }
                //从任务队列中获取第一个任务名

                string dir;
                lock (taskList)
                {
                    dir = Path.Combine(par.Master.masterQlDir, taskList.Dequeue());
                }

                // Only .ql names are processed; any other name is dropped once dequeued.
                if (!Path.GetExtension(dir).Equals(".ql") || dir.Equals(string.Empty))
                {
                    continue;
                }
                // Each .ql file goes to every accepted backup's .ql directory; when a backup is
                // dropped, the same j-- rule as in sendAll applies.
                for (int j = 0; j < sccessTcList.Count; j++)
                {
                    // Spins without sleeping until IsFileInUse reports false for the file.
                    while (pc.IsFileInUse(dir))//文件被占用
                    {
                    }

                    TcpClient tc = sccessTcList[j];
                    GetResult rtn = sendFileStart(ref tc, dir, par.Remote.backQlDir, SendFileAttribute.BackSynchro);
                    if (rtn == GetResult.disconnect && j < sccessTcList.Count)
                    {
                        j--;
                        continue;
                    }
                }
                try
                {
                    // The local .ql file is deleted after the loop over backups, whatever the send
                    // results were; a failed delete is logged.
                    File.Delete(dir);
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState(string.Format("错误：删除{0}失败：{1}", dir, ex.Message), par.Task.Currentid);
                }
            }
            // After releasing the role the queue is checked again; otherwise a name queued after
            // the loop ended, while isAlive was still true, would wait for the next watcher event.
            lock (taskList) isAlive = false;
            if (taskList.Count > 0 && !isStopTask) disposeTask();
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        private void closeTcpClient()
        {
            // Closes every connection, including those that never replied Sccess, then empties
            // both lists.
            foreach (TcpClient tc in tcList)
            {
                tc.Close();
            }
            sccessTcList.Clear();
            tcList.Clear();
            if (tcList.Count > 0)
            {
                pc.wlog.updateState("有多个连接:"+tcList.Count.ToString(), par.Task.Currentid);
            }
            tcList.Clear();
        }
        /// <summary>
        /// 停止任务
        /// </summary>
        private void stopTask_new()
        {
            pc.wlog.updateState("正在终止Oracle同步任务......", par.Task.Currentid);
            pc.stopQlDrive(par.Master.masterQlDir, par.Master.SourceData);
            if (qlFsw != null)
            {
                qlFsw.EnableRaisingEvents = false;
            }
            while (isAlive) Thread.Sleep(100);
            taskList.Clear();
            closeTcpClient();
            pc.wlog.updateState("主机Oracle同步任务已终止。", par.Task.Currentid);
        }

        /// <summary>
        /// Public stop path: stops the driver and the watcher, lets the worker finish every queued
        /// .ql file, then sends StopTask to each accepted backup and reads its reply. Connections
        /// are left open.
        /// </summary>
        public void stopTask()
        {
            pc.wlog.updateState("正在终止Oracle同步任务......", par.Task.Currentid);
            pc.stopQlDrive(par.Master.masterQlDir, par.Master.SourceData);
            if (qlFsw != null)
            {
                qlFsw.EnableRaisingEvents = false;
            }
            pc.wlog.updateState("QL文件监控已停止，等待QL文件传送完毕......", par.Task.Currentid);
            // The queue length is taken before draining: more than one pending file selects the
            // Exception stop mode, otherwise Normal is used. Example: 3 queued names give
            // Exception, while 1 or 0 give Normal.
            int taskCount = taskList.Count;
            while (true)
            {
                // Polls every 20 ms until the queue is empty and no worker holds isAlive.
                if (taskList.Count == 0 && !isAlive)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(20);
                }
            }


            //终止协议(队列中任务多于一个时断点停止，否则直接终止任务)
            StopTaskArgs stopTaskArgs=new StopTaskArgs();
            stopTaskArgs.Title = TitleType.StopTask;
            stopTaskArgs.TaskName=TitleType.OracleBackSynchroStart;
            if (taskCount > 1)
            {
                stopTaskArgs.StopTaskMode = StopTaskModeType.Exception;
            }
            else
            {
                stopTaskArgs.StopTaskMode = StopTaskModeType.Normal;
            }

            //初始化InitConfig
            InitConfig ic = new InitConfig(stopTaskArgs);
            for (Int32 i = 0; i < sccessTcList.Count; i++)
            {
                try
                {
                    ph.sendProtocol(sccessTcList[i], ic.ToString());
                }
                catch
                {
                    // Same index rule as in workStart: when a backup is dropped, the next one
                    // shifts into slot i.
                    TcpClient upTc = repeatConnect(sccessTcList[i]);
                    if (upTc == null)//断点续传重发不成功，放弃连接该备机，开始其它备机的传输任务
                    {
                        i--;
                        continue;
                    }
                    ph.sendProtocol(upTc, ic.ToString());
                }
                pc.wlog.updateState(string.Format("等待备机{0}返回执行结果......", sccessTcList[i].Client.RemoteEndPoint), par.Task.Currentid);
                InitConfig icResult = getReceiveInitConfig(sccessTcList[i], 200);
                // A failed reply read ends the method, so the remaining backups get no stop
                // request.
                if (icResult == null)
                {
                    return;
                }
                // Only a Sccess reply that belongs to StopTask is logged as stopped; other replies
                // pass without a log entry.
                if (icResult.Title == TitleType.Sccess && icResult.Belong == TitleType.StopTask)
                {
                    pc.wlog.updateState(string.Format("备机{0} Oracle同步任务已停止。",sccessTcList[i].Client.RemoteEndPoint), par.Task.Currentid);
                }
            }
        }
    }
}
