using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using ProcessConfig;

namespace TelveNor
{
    /// <summary>
    /// DB2备份同步的主机端（与 DB2BackSynchro_back 对应）
    /// </summary>
    public class DB2BackSynchro_main
    {
        #region 变量
        //需要连接的备机列表
        private List<TcpClient> tcList;
        //连接备机成功的TcpClient
        private List<TcpClient> sccessTcList;
        private DB2BackSynchroStartArgs db2BackSynchroStartArgs;
        private SendFileOp sfo;
        private ProtocolHandler ph;
        private PublicClass pc;
        private Thread threadSource;
        //子线程队列
        private Queue<string> taskList;
        //发送文件的协议参数
        private SendFileArgs sendFile;
        private FileSystemWatcher qlFsw;
        //DB2日志目录监听
        private FileSystemWatcher db2Fsw;
        private Par par;
        private DeleteArgs delete;
        private bool isAlive = false;
        //任务是否已停止
        private bool isStopTask = false;
        #endregion

        #region 主体
        /// <summary>
        /// 构造函数内完成连接、启动协议、全备，并开启队列处理
        /// </summary>
        public DB2BackSynchro_main(string currentid, ExecuteIni.ReadIni readIni)
        {
            pc = new PublicClass();
            par = new Par();
            initPar(currentid, readIni);
            tcList = new List<TcpClient>();
            ph = new ProtocolHandler(ref pc, currentid);
            if (!Directory.Exists(par.Master.masterTempDir))
            {
                Directory.CreateDirectory(par.Master.masterTempDir);
            }
            workStart();
        }

        /// <summary>
        /// 初始化配制参数
        /// </summary>
        private void initPar(string currentid, ExecuteIni.ReadIni readIni)
        {
            par.Task.Currentid = currentid;
            par.Master.MasterIP = readIni.Master.MasterIP;
            //SourceData：DB2服务名[*1sp1*]日志目录
            string[] temp = pc.getSplit(readIni.Master.SourceData);
            par.Master.SourceData = temp[1];
            string tempDir = pc.getTempDir(currentid, MachineType.main);
            par.Master.masterQlDir = tempDir;
            par.Master.masterTempDir = tempDir;

            par.Remote.BackUpIP = readIni.Remote.BackUpIP;
            par.Remote.BackUpPort = readIni.Remote.BackUpPort;
            par.Remote.TargetPath = readIni.Remote.TargetPath;
            par.Remote.backQlDir = Path.Combine(par.Remote.TargetPath, pc.getTempDir(currentid, MachineType.back));
        }

        /// <summary>
        /// 连接备机
        /// </summary>
        private bool connRemote()
        {
            ConnectClass cc = new ConnectClass(ref pc, ref tcList);
            string msg = String.Empty;
            msg = cc.workStart(par.Task.Currentid, par.Remote.BackUpIP, par.Remote.BackUpPort, String.Empty, ref msg);
            if (!msg.Equals(String.Empty))
            {
                pc.wlog.updateState("连接备机时出错：" + msg, par.Task.Currentid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 任务状态监控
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
            if (!connRemote())
            {
                return;
            }
            Thread.Sleep(10);
            db2BackSynchroStartArgs = new DB2BackSynchroStartArgs();
            sfo = new SendFileOp();
            this.taskList = new Queue<string>();
            this.sccessTcList = new List<TcpClient>();
            db2BackSynchroStartArgs.Title = TitleType.DB2BackSynchroStart;
            InitConfig init = new InitConfig(db2BackSynchroStartArgs);
            string str = init.ToString();
            for (int i = 0; i < tcList.Count; i++)
            {
                try
                {
                    ph.sendProtocol(tcList[i], str);
                }
                catch
                {
                    TcpClient tc = repeatConnect(tcList[i]);
                    if (tc == null)
                    {
                        i--;
                        continue;
                    }
                    ph.sendProtocol(tc, str);
                }
                readProtocol(tcList[i]);
            }

            if (sccessTcList.Count > 0)
            {
                qlFsw = new FileSystemWatcher();
                db2Fsw = new FileSystemWatcher();
                //全备期间只入队列，不开启处理线程
                isAlive = true;
                if (!(setSystemWatcher(qlFsw, par.Master.masterQlDir) && setDB2SystemWatch(db2Fsw, par.Master.SourceData)))
                {
                    qlFsw.EnableRaisingEvents = false;
                    closeTcpClient();
                    return;
                }
                if (!pc.startQlDrive(par.Master.masterQlDir, par.Master.SourceData))
                {
                    isAlive = false;
                    stopTask_new();
                    return;
                }
                threadSource = new Thread(taskState);
                threadSource.IsBackground = true;
                threadSource.Start();

                //开始执行全备
                sendAll();
                isAlive = false;
                threadSource = new Thread(disposeTask);
                threadSource.IsBackground = true;
                threadSource.Start();

                pc.wlog.updateState("DB2同步任务已开启。", par.Task.Currentid);
            }
        }

        /// <summary>
        /// 开始执行全备
        /// </summary>
        private void sendAll()
        {
            pc.wlog.updateState("开始执行全备任务。", par.Task.Currentid);
            string[] s_sourceDatas = pc.getSplit(par.Master.SourceData);
            string[] b_targetDatas = pc.getSplit(par.Remote.TargetPath);
            GetResult gr;
            for (int m = 0; m < s_sourceDatas.Length; m++)
            {
                if (isStopTask)
                {
                    return;
                }
                bool isFile = File.Exists(s_sourceDatas[m]);
                for (int i = 0; i < sccessTcList.Count; i++)
                {
                    TcpClient tc = sccessTcList[i];
                    string backPath = string.Empty;
                    try
                    {
                        backPath = b_targetDatas[m];
                    }
                    catch (Exception e)
                    {
                        pc.wlog.updateState(e.ToString(), par.Task.Currentid);
                        return;
                    }
                    if (isFile)
                    {
                        gr = sendFileStart(ref tc, s_sourceDatas[m], backPath, SendFileAttribute.AllBack);
                    }
                    else
                    {
                        gr = findFile(ref tc, s_sourceDatas[m], backPath, s_sourceDatas[m]);
                    }
                    if (gr == GetResult.disconnect && i < sccessTcList.Count)
                    {
                        i--;
                    }
                }
            }
            pc.wlog.updateState("全备任务执行完成。", par.Task.Currentid);
        }

        /// <summary>
        /// 向备机发送文件
        /// </summary>
        private GetResult sendFileStart(ref TcpClient tc, string sourcePath, string targetPath, SendFileAttribute attribute)
        {
            string errStr = String.Empty;
            string name = getFileName(sourcePath);
            string tempFilePath = String.Empty;
            //全备时被占用的文件要拷贝到临时目录
            if (attribute == SendFileAttribute.AllBack && pc.IsFileInUse(sourcePath))
            {
                pc.wlog.updateState(String.Format("{0}文件被占用，准备拷贝到临时目录{1}......", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                tempFilePath = Path.Combine(par.Master.masterTempDir, Path.GetFileName(sourcePath));
                if (!QYMLIDLL_USE.copyf(sourcePath, tempFilePath, "COPY_KEY_PLACEHOLDER"))
                {
                    pc.wlog.updateState(String.Format("{0}占用，准备拷贝到临时目录{1}失败。", sourcePath, par.Master.masterTempDir), par.Task.Currentid);
                    return GetResult.err;
                }
                sourcePath = tempFilePath;
            }

            sendFile.Title = TitleType.SendFile;
            sendFile.Attribute = attribute.ToString();
            string fullTargetPath = Path.Combine(targetPath, name);
            sendFile.TargetPath = fullTargetPath;
            InitConfig ic = new InitConfig(sendFile);
            try
            {
                ph.sendProtocol(tc, ic.ToString());
            }
            catch
            {
                TcpClient repeatTc = repeatConnect(tc);
                if (repeatTc == null)
                {
                    return GetResult.disconnect;
                }
                ph.sendProtocol(repeatTc, ic.ToString());
                tc = repeatTc;
            }

            pc.wlog.updateState(String.Format("开始向{0}传输文件{1}", tc.Client.RemoteEndPoint, sourcePath), par.Task.Currentid);
            sfo.SendFile(tc, tc.GetStream(), sourcePath, fullTargetPath, ref errStr);
            if (!errStr.Equals(String.Empty))
            {
                pc.wlog.updateState(String.Format("发出文件{0}至{1}时出错：{2}", sourcePath, tc.Client.RemoteEndPoint, errStr), par.Task.Currentid);
                return GetResult.err;
            }
            InitConfig config = getReceiveInitConfig(tc, 200);
            if (config == null)
            {
                return GetResult.err;
            }
            //备机接收出错时重发
            if (config.Title == TitleType.Error)
            {
                pc.wlog.updateState(String.Format("重发文件{0}", sourcePath), par.Task.Currentid);
                return sendFileStart(ref tc, sourcePath, targetPath, attribute);
            }
            pc.wlog.updateState(String.Format("TO:{0}:{1}已发出。", tc.Client.RemoteEndPoint, sourcePath), par.Task.Currentid);

            if (!tempFilePath.Equals(String.Empty))
            {
                pc.delFile(tempFilePath);
            }
            return GetResult.sccess;
        }

        /// <summary>
        /// 接收备机返回的协议
        /// </summary>
        private InitConfig getReceiveInitConfig(TcpClient tc, int buffLength)
        {
            try
            {
                return ph.receiveProtocol(tc, buffLength);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState(ex.ToString(), par.Task.Currentid);
                return null;
            }
        }

        /// <summary>
        /// 重连备机，成功时替换两个列表中的连接，失败时从列表中移除
        /// </summary>
        private TcpClient repeatConnect(TcpClient tc)
        {
            ConnectClass cc = new ConnectClass(ref pc, ref tcList);
            TcpClient _tc = cc.repeatConnect(ref tc);
            int j = tcList.IndexOf(tc);
            int jp = sccessTcList.IndexOf(tc);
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
                string subPath = file.DirectoryName.TrimEnd('\\').Remove(0, oldSourceDirPath.TrimEnd('\\').Length);
                gr = sendFileStart(ref tc, file.FullName, Path.Combine(targetPath, subPath.TrimStart('\\', '/')), SendFileAttribute.AllBack);
                if (gr == GetResult.disconnect)
                {
                    return GetResult.disconnect;
                }
            }
            foreach (DirectoryInfo dir in sdir.GetDirectories())
            {
                gr = findFile(ref tc, dir.FullName, targetPath, oldSourceDirPath);
                if (gr == GetResult.disconnect)
                {
                    break;
                }
            }
            return gr;
        }

        private string getFileName(string filePath)
        {
            return new FileInfo(filePath).Name;
        }

        /// <summary>
        /// 读取备机关闭DB2服务的结果
        /// </summary>
        private void readProtocol(TcpClient tc)
        {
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
                pc.wlog.updateState(String.Format("收到{0}返回的关闭DB2服务执行结果：错误：{1}", tc.Client.RemoteEndPoint, config.Text), par.Task.Currentid);
            }
        }

        /// <summary>
        /// 监控QL文件生成目录
        /// </summary>
        private bool setSystemWatcher(FileSystemWatcher qlFsw, string localQlDir)
        {
            try
            {
                if (!Directory.Exists(localQlDir))
                {
                    Directory.CreateDirectory(localQlDir);
                }
                qlFsw.Path = localQlDir;
                qlFsw.NotifyFilter = NotifyFilters.FileName;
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
        /// 监控DB2日志目录的删除事件（备机只处理删除）
        /// </summary>
        private bool setDB2SystemWatch(FileSystemWatcher fsw, string sourcePath)
        {
            try
            {
                fsw.Path = sourcePath;
                fsw.NotifyFilter = NotifyFilters.FileName;
                fsw.IncludeSubdirectories = true;
                fsw.Filter = "*.*";
                fsw.InternalBufferSize = 10000;
                fsw.Deleted += new FileSystemEventHandler(DB2SystemWatcher_Deleted);
                fsw.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                pc.wlog.updateState("错误：" + e.ToString(), par.Task.Currentid);
                return false;
            }
            return true;
        }

        private void qlSystemWatcher_EventHandle(object sender, FileSystemEventArgs e)
        {
            addTask(string.Format("{0}|{1}", SystemWatcherInfo.Ql, e.Name));
        }

        private void DB2SystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            addTask(string.Format("{0}|{1}", SystemWatcherInfo.Delete, e.Name));
        }

        /// <summary>
        /// 任务入队列，处理线程空闲时开启
        /// </summary>
        private void addTask(string str)
        {
            lock (taskList)
            {
                taskList.Enqueue(str);
            }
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
            lock (taskList)
            {
                if (isAlive) return;
                isAlive = true;
            }
            while (taskList.Count > 0)
            {
                if (isStopTask)
                {
                    break;
                }
                string[] taskArray;
                lock (taskList)
                {
                    taskArray = taskList.Dequeue().Split('|');
                }
                SystemWatcherInfo swi = pc.getSystemWatcherInfo(taskArray[0]);
                if (swi.Equals(SystemWatcherInfo.Ql))
                {
                    string srcPath = Path.Combine(par.Master.masterQlDir, taskArray[1]);
                    if (!Path.GetExtension(srcPath).Equals(".ql"))
                    {
                        continue;
                    }
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tc = sccessTcList[i];
                        //等待QL文件写完
                        while (pc.IsFileInUse(srcPath))
                        {
                        }
                        GetResult gr = sendFileStart(ref tc, srcPath, par.Remote.backQlDir, SendFileAttribute.BackSynchro);
                        if (gr == GetResult.disconnect && i < sccessTcList.Count)
                        {
                            i--;
                        }
                    }
                    pc.delFile(srcPath);
                }
                else if (swi.Equals(SystemWatcherInfo.Delete))
                {
                    delete.Title = TitleType.Delete;
                    delete.DeleteMod = DeleteModeType.File;
                    delete.TargetPath = taskArray[1];
                    string str = new InitConfig(delete).ToString();
                    for (int i = 0; i < sccessTcList.Count; i++)
                    {
                        TcpClient tc = sccessTcList[i];
                        try
                        {
                            ph.sendProtocol(tc, str);
                        }
                        catch
                        {
                            tc = repeatConnect(tc);
                            if (tc == null)
                            {
                                i--;
                                continue;
                            }
                            ph.sendProtocol(tc, str);
                        }
                        getReceiveInitConfig(tc, 200);
                    }
                }
            }
            lock (taskList) isAlive = false;
            if (taskList.Count > 0 && !isStopTask) disposeTask();
        }

        /// <summary>
        /// 关闭Tcp连接
        /// </summary>
        private void closeTcpClient()
        {
            foreach (TcpClient tc in tcList)
            {
                tc.Close();
            }
            sccessTcList.Clear();
            tcList.Clear();
        }

        /// <summary>
        /// 终止任务
        /// </summary>
        private void stopTask_new()
        {
            pc.wlog.updateState("正在终止DB2同步任务......", par.Task.Currentid);
            pc.stopQlDrive(par.Master.masterQlDir, par.Master.SourceData);
            if (qlFsw != null)
            {
                qlFsw.EnableRaisingEvents = false;
            }
            if (db2Fsw != null)
            {
                db2Fsw.EnableRaisingEvents = false;
            }
            while (isAlive) Thread.Sleep(100);
            taskList.Clear();
            closeTcpClient();
            pc.wlog.updateState("主机DB2同步任务已终止。", par.Task.Currentid);
        }
        #endregion
    }
}
