/*
 * Handles the requests a remote control client sends to this host over TCP. Most public methods
 * take a TcpClient and the request text, work on the file system, services, network settings, SQL
 * Server or task configuration, and answer with one string through buff_process.Send_tcpc_Client.
 * Per-engine task state lives in TaskStateClass: YqListProcess writes the request state and
 * YqState writes the run state. Settings are read from "<TaskconfigFilePath><name>.ini", and
 * ServerSync and ServerSyncJg pick a local or a remote backup/restore worker from its Datatype,
 * Tasktype and IntervalPattern keys. SQL Server file mappings are shared through the static tables
 * SqlServerSyncDbFile.DataBaseHt and .ht, so RequestCreateSQLServerDB or RequestmssqlReg must run
 * before RequestAttachSQLServerDB or ExecDbSql can find any database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using LogProcessCenterClass;
using wrtof;
using FileSync;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Data.Common;
using System.Data;
using System.Data.OleDb;
using PublicCoreDriver;
using lanleTec;

 

    /// <summary>
    /// 公共操作类
    /// </summary>
    public  class PublicServerClass
    {
        public static  ArrayList YqList = new ArrayList();
        public static Hashtable QlHtable = new Hashtable();
        /// <summary>
        /// Copied from TaskStateClass.TaskconfigFilePath when the type is initialised. Every config
        /// path in this class is this prefix plus the trimmed engine name plus ".ini", with no
        /// separator added, so the prefix is expected to end with a directory separator.
        /// </summary>
        public static String TaskconfigFilePath = TaskStateClass.TaskconfigFilePath;
        /// <summary>
        /// Native entry point, reached only through _GetFileHandle. What Op_Acess and OsCode mean
        /// is defined by the native library, not here.
        /// </summary>
        [DllImport("OPFWR.dll", EntryPoint = "GetFileHandle")]
        static extern IntPtr GetFileHandle(string FileName, int Op_Acess, int OsCode);
        /// <summary>
        /// Reply channel shared by all handlers. Every answer goes through Send_tcpc_Client(client,
        /// 10000, text), and ReceiveFile reads the incoming path and length strings through
        /// get_NS_str.
        /// </summary>
        private Public_Function buff_process = new Public_Function();
        /// <summary>
        /// Instance-level access to per-engine state. The request state is written by YqListProcess
        /// and read by GetYqState; the run state is written by YqState.
        /// </summary>
        private TaskStateClass TaskState = new TaskStateClass();
        /// <summary>
        /// Performs the file and directory sync operations decoded by RequestFileSync and
        /// RequestDirSync.
        /// </summary>
        private FileOpClass fo = new FileOpClass();
        /// <summary>
        /// Assigned only in ChangeTo. iObj holds the EnableStatic input parameters for the current
        /// adapter and oObj keeps the result of the last invocation.
        /// </summary>
        private ManagementBaseObject iObj = null, oObj = null;
        /// <summary>
        /// Adapter instances enumerated by ChangeTo, refreshed on every call.
        /// </summary>
        private ManagementObjectCollection moc;
        private ManagementClass mc;
        public PublicServerClass()
        {
        }
        /// <summary>
        /// 控制云启服务器工作状态
        /// </summary>
        public void ControlPlatServerWork()
        {
        }

        #region---文件读取相关系列操作
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="Op_Acess"></param>
        /// <param name="OsCode"></param>
        /// <returns></returns>
        public static IntPtr _GetFileHandle(string FileName, int Op_Acess, int OsCode)
        {
            // Pure pass-through, so callers outside this class can reach the private extern
            // declaration.
            return GetFileHandle(FileName, Op_Acess, OsCode);
        }

        #endregion

        //发送日志内容到请求客户端
        public void SendLogToRequestServer(TcpClient Tclient, NetworkStream Nstream, String Yqname)
        {
            // Registers the client in the static list owned by LogProcessCenterClass and sends no
            // reply, so the connection stays open for whatever that class later writes to it.
            LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Add(Tclient);

        }

        #region --请求客户端相关

        /// <summary>
        /// 设置云启请求状态
        /// </summary>
        /// <param name="Yqname">工作进程名</param>
        /// <param name="_State">待写入的工作状态内容</param>
        public void RequestYqStateServer(String Yqname, String _State)
        {
            // The request state is recorded before any running worker is stopped. Anything polling
            // the state therefore already sees the new value when Stop runs.
            YqListProcess(Yqname, _State);
            //停止运行中的数据库备份任务(DatabaseBackup)
            DatabaseBackup.TaskExecute.Base.TaskExecuteBase invoker = DatabaseBackup.TaskExecute.TaskExecuteManager.GetInvoker(Yqname.Trim());
            // Only a trimmed "stop" stops a worker, and only if TaskExecuteManager has an invoker
            // under the trimmed name. Any other state, such as "start", just records the request.
            if (_State.Trim() == "stop" && invoker != null)
                invoker.Stop();
        }
        /// <summary>
        /// 云启操作列表
        /// </summary>
        /// <param name="Yqname">云启管理名</param>
        /// <param name="state">状态：stop---start----end</param>
        public void YqListProcess(String Yqname, String state)
        {
            // The request state is what ServerSync and the other dispatchers set to "start" before
            // launching a worker, and what RequestYqStateServer sets to "stop".
            TaskState.SetTaskRequestState(Yqname, state);
        }
        /// <summary>
        /// 设置云启运行状态
        /// </summary>
        /// <param name="Yqname"></param>
        /// <param name="state"></param>
        public void YqState(String Yqname, String state)
        {
            // Records the run flag; the dispatchers in this class write "t" when a worker starts
            // and "f" when a DatabaseBackup task is stopped.
            TaskState.SetTaskRunState(Yqname, state);
        }
        /// <summary>
        /// 得到yqname的状态
        /// </summary>
        /// <param name="Yqname"></param>
        /// <returns></returns>
        public String GetYqState(String Yqname)
        {
            // The local exists only to supply the ref argument; only the method's return value is
            // handed back to the caller.
            string state = "";
            return TaskState.GetTaskRequestState(Yqname, ref state); ;
        }
        /// <summary>
        /// 【云启控制管理服务器端】往请求客户端发送信号，告知云启服务器端为开启状态
        /// </summary> 
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void SendSigToRequestServer(TcpClient Tclient, NetworkStream Nstream)
        {
            // Replies "true" only while the socket still reports connected. Otherwise nothing is
            // sent and the caller gets no answer.
            if (Tclient.Client.Connected)
                buff_process.Send_tcpc_Client(Tclient, 10000, "true");

        }
        /// <summary>
        /// 往请求客户端发送本机主机名
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void SendHostName(TcpClient Tclient, NetworkStream Nstream)
        {
            if (Tclient.Client.Connected)
            {
                // Sends the machine name from Dns.GetHostName, not an address; getiplist sends the
                // addresses.
                buff_process.Send_tcpc_Client(Tclient, 10000, System.Net.Dns.GetHostName());
            }
        }
        /// <summary>
        /// 取sqlserver数据库列表集
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void SendSQLServerDbList(TcpClient Tclient, NetworkStream Nstream, String TitleInfo)
        {
            if (Tclient.Client.Connected)
            {
                // The first 41 characters of the request are skipped and the rest is parsed as
                // "server[*1sp1*]instance[dbuser]user[dbpwd]password", with the instance part
                // optional.
                String titleInfor = TitleInfo.Substring(41).Trim();
                // Everything before "[dbuser]" is the server spec. A request without "[dbuser]"
                // makes IndexOf return -1 and Substring throw, and no reply is sent.
                String Dbserver = titleInfor.Substring(0, titleInfor.IndexOf("[dbuser]"));
                // Empty pieces are dropped, so "host[*1sp1*]" yields a single element and the
                // default instance is used.
                string[] arr = Dbserver.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                //获取master库表
                string ReAdmin = titleInfor.Substring(titleInfor.IndexOf("[dbuser]") + 8, titleInfor.IndexOf("[dbpwd]") - titleInfor.IndexOf("[dbuser]") - 8);
                string ReAdmin_pwd = titleInfor.Substring(titleInfor.IndexOf("[dbpwd]") + 7);
                string DS = arr[0].Trim();
                // With two pieces the data source becomes "host\instance". Any further pieces are
                // ignored.
                if (arr.Length == 2)
                {
                    DS = DS + "\\" + arr[1].Trim();
                }
                SQLServerDBClass sd = new SQLServerDBClass();
                // The database list comes back from SQLServerDBClass as one string and is
                // forwarded unchanged.
                string dbstr = sd.GetSQLServerDBList(DS, ReAdmin, ReAdmin_pwd);
                buff_process.Send_tcpc_Client(Tclient, 10000, dbstr);
            }

        }
        /// <summary>
        /// 申请当前备份集合的索引文件
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        /// <param name="_titleContent"></param>
        public void RequestBakIndexTxt(TcpClient Tclient, NetworkStream Nstream, String _titleContent)
        {

            // The request text is used directly as the path of the backup index file.
            if (Tclient.Client.Connected)
            {
                string str = "";
                // A missing file yields an empty reply rather than an error, so the client cannot
                // tell a missing file from an empty one.
                if (File.Exists(_titleContent))
                {
                    str = File.ReadAllText(_titleContent);
                }
                buff_process.Send_tcpc_Client(Tclient, 10000, str);

            }
        }
        ///申请增量备份集的个数
        public void RequestBakIncrSaveCount(TcpClient Tclient, NetworkStream Nstream, String _titleContent)
        {
            if (Tclient.Client.Connected)
            {
                string str = "";
                if (Directory.Exists(_titleContent))
                {
                    // Counts only the files directly in the folder, not subfolders. A missing
                    // folder yields "", which differs from "0" for an empty folder.
                    str = Directory.GetFiles(_titleContent).Length.ToString();
                }
                buff_process.Send_tcpc_Client(Tclient, 10000, str);

            }
        }
        /// <summary>
        /// 删除指定目录下特定格式的文件
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        /// <param name="_titleContent"></param>
        public void RequestDelDirFiles(TcpClient Tclient, NetworkStream Nstream, String _titleContent)
        {
            if (Tclient.Client.Connected)
            {
                // Request format is "folder[*1sp1*]pattern", where the pattern is a file-system
                // wildcard such as "*.bak".
                string[] strcont = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                // With fewer than two fields, or a folder that does not exist, nothing is deleted,
                // but the client still gets "true".
                if (strcont.Length > 1)
                {
                    if (Directory.Exists(strcont[0].Trim()))
                    {
                        // The wildcard search covers only the top level of the folder.
                        string[] files = Directory.GetFiles(strcont[0].Trim(), strcont[1].Trim());
                        for (int i = 0; i < files.Length; i++)
                        {
                            try
                            {
                                // A file that cannot be deleted (locked, read-only, no rights) is
                                // skipped silently and the loop continues.
                                File.Delete(files[i].Trim());
                            }
                            catch
                            {
                            }
                        }
                        // Subfolders matching the same pattern are removed with all their
                        // contents; failures are ignored as for files.
                        string[] dirs = Directory.GetDirectories(strcont[0].Trim(), strcont[1].Trim());
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            try
                            {
                                Directory.Delete(dirs[i].Trim(), true);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // The reply does not reflect how many items were actually removed.
                buff_process.Send_tcpc_Client(Tclient, 10000, "true");

            }
        }
        /// <summary>
        /// 在服务器端发送数据库structure of files到请求客户端
        /// </summary>
        /// <param name="Tclient">接收到的连接</param>
        /// <param name="Nstream">传输流</param>
        public void SendSQLServerDbFiles(TcpClient Tclient, NetworkStream Nstream, String TitleInfo)
        {
            if (Tclient.Client.Connected)
            {
                // The same 41-character header skip as SendSQLServerDbList.
                String titleInfor = TitleInfo.Substring(41).Trim();
                // Split with None keeps empty fields, so positions stay fixed. Five fields are
                // required: server, instance, user, password, target path. For
                // "h[*1sp1*][*1sp1*]u[*1sp1*]p[*1sp1*]D:\t", the instance is "" and the target
                // path is "D:\t". Fewer fields throw IndexOutOfRangeException before any reply.
                string[] arr = titleInfor.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.None);
                string Dbserver = arr[0].Trim();
                string dbName = arr[1].Trim();
                string ssAdmin = arr[2].Trim();
                string ssPwd = arr[3].Trim();
                string FTP_files_path = arr[4].Trim();
                //获取matser库表
                string ReSQLServer = Dbserver;
                // An empty instance field means the server name alone is used as the data source.
                if (dbName.Trim() != "")
                    ReSQLServer = ReSQLServer + "\\" + dbName.Trim();
                
                SQLServerDBClass sd = new SQLServerDBClass();
                // The list entries are joined below exactly as SQLServerDBClass returns them.
                ArrayList dbfiles = sd.GetSQLServerDbFiles(ReSQLServer, ssAdmin, ssPwd, FTP_files_path);
                string ss = "";
                // Each entry is followed by a separator, so three files produce
                // "a[*1sp1*]b[*1sp1*]c[*1sp1*]", with a trailing separator the client must
                // tolerate.
                for (int i = 0; i < dbfiles.Count; i++)
                {
                    ss = ss + dbfiles[i].ToString() + "[*1sp1*]";
                }
                // An empty list is sent as "-1", so the client never receives an empty string from
                // this request.
                if (ss.Trim() == "")
                    ss = "-1";
                buff_process.Send_tcpc_Client(Tclient, 10000, ss);



            }
        }
        /// <summary>
        /// 在服务器端发送驱动器信息列表到请求客户端
        /// </summary>
        /// <param name="Tclient">接收到的连接</param>
        /// <param name="Nstream">传输流</param>
        public void SendDriverList(TcpClient Tclient, NetworkStream Nstream)
        {
            // Roots come as strings such as "C:\". The reply is the kept roots joined with '*',
            // with a trailing '*'.
            string[] drivers = Directory.GetLogicalDrives();
            string ldriv = "";
            for (int i = 0; i < drivers.Length; i++)
            {
                DriveInfo dri = new DriveInfo(drivers[i].ToString().Trim());
                // A drive is left out when its upper-cased root string contains "A" or when its
                // DriveType name contains "cdrom".
                if (drivers[i].ToString().Trim().ToUpper().IndexOf("A") >= 0 || dri.DriveType.ToString().ToLower().Trim().IndexOf("cdrom") >= 0)
                {
                    continue;
                }
                ldriv = ldriv + drivers[i].ToString().Trim() + '*';
            }
            // The reply is sent without checking Connected, unlike most handlers here.
            buff_process.Send_tcpc_Client(Tclient, 10000, ldriv);
        }
        /// <summary>
        /// 在服务器端发送目录的子目录列表到请求客户端
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        /// <param name="path"></param>
        public void SendDirList(TcpClient Tclient, NetworkStream Nstream, String path)
        {
            String dirstr = "";
            string istr = path;
            // Not wrapped in try, so an invalid or inaccessible path throws to the caller and no
            // reply is sent.
            string[] dirs = Directory.GetDirectories(istr);
            for (int i = 0; i < dirs.Length; i++)
            {

                string dirname = dirs[i].ToString().Trim();
                try
                {
                    // Marks a folder that has any child folder or file, so the client can show it
                    // as expandable without another request. For "C:\data" holding one file, the
                    // entry becomes "C:\data[exists_dir_o]".
                    if (Directory.GetDirectories(dirname).Length > 0 || Directory.GetFiles(dirname).Length > 0)
                    {
                        dirname = dirname + "[exists_dir_o]";
                    }
                }
                catch
                {
                }
                // A folder whose contents cannot be listed because of access errors is still sent,
                // just without the marker.
                dirstr = dirstr + dirname + "*";
            }
            buff_process.Send_tcpc_Client(Tclient, 10000, @dirstr);
        }
        /// <summary>
        /// 发送服务列表到请求客户端
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void SendServiceList(TcpClient Tclient, NetworkStream Nstream)
        {
            // Lists every installed service by ServiceName (not display name), joined with '*'
            // with a trailing '*'.
            ServiceController[] sies = ServiceController.GetServices();
            String servstr = "";
            for (int i = 0; i < sies.Length; i++)
            {
                ServiceController si = sies[i];
                servstr = servstr + si.ServiceName + "*";

            }
            buff_process.Send_tcpc_Client(Tclient, 10000, servstr);
        }

        /// <summary>
        /// 发送驱动目录下的文件列表到客户端
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        /// <param name="TitleInfo"></param>
        public void SendFilesList(TcpClient Tclient, NetworkStream Nstream, String TitleInfo)
        {
            String path = TitleInfo.Trim();
            // Lists files directly in the trimmed path, with full paths, joined with '*'. An
            // invalid path throws to the caller without a reply.
            string[] files = Directory.GetFiles(path);
            String dirstr = "";
            for (int i = 0; i < files.Length; i++)
            {
                dirstr = dirstr + files[i].ToString().Trim() + "*";
            }
            buff_process.Send_tcpc_Client(Tclient, 10000, dirstr);
        }
        /// <summary>
        /// 发送应用程序目录
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void SendAppPath(TcpClient Tclient, NetworkStream Nstream)
        {
            // Sends the folder the executable was started from, the same base that RequestDeleteYq
            // and ChangeTo use.
            if (Tclient.Client.Connected)
                buff_process.Send_tcpc_Client(Tclient, 10000, Application.StartupPath);
        }

        #endregion
        /// <summary>
        /// 格式化标题信息
        /// </summary>
        /// <param name="_Title"></param>
        /// <param name="_TitleContent"></param>
        /// <returns></returns>
        public String FormatTitleInfo(String _Title, String _TitleContent)
        {
            // A title longer than 40 characters is rejected by returning "-1" instead of a header.
            string buffs = "-1";
            if (_Title.Length <= 40)
            {
                buffs = _Title;
                int len = buffs.Length;
                // Pads the title with spaces to exactly 40 characters and appends the content
                // directly. "abc" with content "x" becomes "abc", 37 spaces, then "x", 41
                // characters in all.
                for (int i = len; i < 40; i++)
                {
                    buffs = buffs + " ";
                }
                buffs = buffs + _TitleContent;
            }
            return buffs;

        }

        #region---
        /// <summary>
        /// 接收文件
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public void ReceiveFile(TcpClient Tclient, NetworkStream Nstream)
        {
            // A one-byte token serves as the acknowledgement at each step. The order is ack, read
            // path, ack, read length, ack, data, and a final ack, matching the reads done in
            // SendFile.
            byte[] buf = new byte[1];
            Tclient.Client.Send(buf);
            // The destination path comes from the peer and is used as given.
            string filepath = buff_process.get_NS_str(Nstream, 10000);
            Tclient.Client.Send(buf);
            // An existing file is removed first so the CreateNew open below cannot fail on it.
            if (File.Exists(filepath))
                File.Delete(filepath);
            //  创建文件夹
            string path = Path.GetDirectoryName(filepath);
            // Missing parent folders are created so the sender can name any depth of destination
            // path.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            FileStream fs = new FileStream(filepath, FileMode.CreateNew, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            bool request = true;
            // The length arrives as text. A non-numeric value makes Convert.ToInt64 throw, leaving
            // the file created and the stream open.
            string filelength = buff_process.get_NS_str(Nstream, 10000);
            Tclient.Client.Send(buf);
            byte[] filebyte = new byte[10000];
            int readcount = 10000;
            long sumcount = 0;
            byte[] recbuff = new byte[400];
            int xhbuf = 0;
            // For a zero length the file stays empty and no final ack is sent; SendFile likewise
            // skips its last read when the length is 0.
            if (Convert.ToInt64(filelength.ToString().Trim()) > 0)
            {
                while (request)
                {
                    // Reads at most 10000 bytes per call. Fewer may arrive, so the running total,
                    // not the chunk count, decides when to stop.
                    readcount = Nstream.Read(filebyte, 0, 10000);
                    //发送端断开，停止接收
                    request = readcount > 0;
                    bw.Write(filebyte, 0, readcount);
                    sumcount = sumcount + readcount;
                    // Stops once at least the announced number of bytes has been written. Reading
                    // past the length is possible only if the peer sends more in the same read.
                    if (sumcount >= Convert.ToInt64(filelength))
                    {
                        break;
                    }
                }
                // The completion ack is sent only when the connection stayed up, and it tells the
                // sender the whole file arrived.
                if (request)
                    Tclient.Client.Send(buf);
            }
            // Flushing before closing the writer makes sure all buffered bytes reach the file.
            fs.Flush();
            bw.Close();
            fs.Close();

        }
        /// <summary>
        /// 发送文件
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Nstream"></param>
        public string SendFile(TcpClient Tclient, NetworkStream Nstream, String SourceFile, String DesFile)
        {
            // Returns "true" on success, or the exception message if any step throws, such as a
            // missing source file or a socket failure.
            string re = "false";
            try
            {
                byte[] buf = new byte[1];
                // Waits for the receiver's first one-byte ack before sending anything, mirroring
                // the first Send in ReceiveFile.
                Nstream.Read(buf, 0, 1);
                byte[] fs = new byte[10000];
                FileStream fl = new FileStream(SourceFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fl);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                Int64 sfilelength = fl.Length;
                if (Tclient.Client.Connected)
                {
                    byte[] name = new byte[10000];
                    // The destination name is sent as UTF-32 bytes in a single Send. The receiver
                    // must decode it the same way.
                    name = System.Text.Encoding.UTF32.GetBytes(DesFile);
                    Tclient.Client.Send(name);
                }
                Nstream.Read(buf, 0, 1);
                if (Tclient.Client.Connected)
                {
                    byte[] len = new byte[10000];
                    // The length is sent as decimal text in UTF-32. A 1234-byte file is sent as
                    // the four characters "1234", 16 bytes.
                    len = System.Text.Encoding.UTF32.GetBytes(sfilelength.ToString().Trim());
                    Tclient.Client.Send(len);
                }
                Nstream.Read(buf, 0, 1);
                int readcount = 0;
                Int64 sumcount = 0;
                // An empty file sends no data and does not wait for the final ack, matching
                // ReceiveFile.
                if (sfilelength > 0)
                {
                    while (sumcount < sfilelength)
                    {
                        // Each pass reads up to 10000 bytes and copies exactly the bytes read into
                        // a right-sized array, so a short last chunk does not send stale buffer
                        // content.
                        readcount = br.Read(fs, 0, fs.Length);
                        byte[] tmp = new byte[readcount];
                        Array.Copy(fs, 0, tmp, 0, readcount);
                        if (Tclient.Client.Connected)
                        {
                            // If the connection drops, the chunk is skipped but the total still
                            // advances, so the loop still ends once the whole file has been read.
                            Tclient.Client.Send(tmp);
                        }
                        sumcount = sumcount + readcount;
                    }
                    // Blocks until the receiver confirms it has read the announced length.
                    Nstream.Read(buf, 0, 1);
                }
                br.Close();
                fl.Close();
                re = "true";
            }
            catch (Exception e)
            {
                re = e.Message;
            }
            return re;
        }

        #endregion

        #region---被控制端云启引擎同步操作(数据备份，数据还原)
        /// <summary>
        /// 本地同步操作
        /// </summary>
        /// <param name="Yqname">云启名</param>
        public void ServerSync(String Yqname)
        {
            //设置工作状态
            String Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", TaskconfigFilePath + Yqname.Trim() + ".ini");
            // All three keys come from the same "<TaskconfigFilePath><name>.ini" file. Datatype
            // and IntervalPattern are trimmed before comparison; Tasktype is compared as read.
            String Datatype = IniFile.LyIniReadValue("Task", "Datatype", TaskconfigFilePath + Yqname.Trim() + ".ini");
            //设有时间周期(IntervalPattern)的备份、恢复任务为定时备份
            String IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", TaskconfigFilePath + Yqname.Trim() + ".ini");
            //oracle/mysql/db2 双机同步(TelveNor)，备机端由主机的 DataSync 命令启动
            if ((Datatype.Trim() == "oracle" || Datatype.Trim() == "mysql" || Datatype.Trim() == "db2") && Tasktype == "1")
            {
                // Each branch sets the request state to "start" before building its worker. Backup
                // branches also set the run state to "t"; most restore branches set only the
                // request state.
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                // The worker is created without being kept; whatever it does is started by its
                // constructor.
                new TelveNor.MasterClass(Yqname.Trim());
            }
            //sqlserver 定时备份、时间点恢复
            if (Datatype.Trim() == "mssql" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                // Interval-driven SQL Server backups go to SQLServerBackUpClass, and the variants
                // without an interval use SQLServerBackup further down.
                SQLServerBackUpClass sb = new SQLServerBackUpClass(Yqname.Trim());
                sb.BackUpWork();
            }
            if (Datatype.Trim() == "mssql" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                // The interval-driven restore does not set the run state.
                SQLServerBkRestoreClass sr = new SQLServerBkRestoreClass(Yqname.Trim());
                sr.BackUpWork();
            }
            //oracle 定时备份、时间点恢复
            if (Datatype.Trim() == "oracle" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                OracleBackUpClass ob = new OracleBackUpClass(Yqname.Trim());
                ob.BackUpWork();
            }
            if (Datatype.Trim() == "oracle" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                OracleBackUpRestoreClass orc = new OracleBackUpRestoreClass(Yqname.Trim());
                orc.BackUpWork();
            }
            //其他数据类型及不设时间周期的 oracle 数据库备份、恢复(DatabaseBackup)，备份服务器端由 oraclebackupconnect 命令启动
            if (Datatype.Trim() != "" && Datatype.Trim() != "mssql" && Datatype.Trim() != "file" && (Datatype.Trim() != "oracle" || IntervalPattern.Trim() == "") && (Tasktype == "2" || Tasktype == "3"))
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                DatabaseBackup.TaskExecute.Invoker.TaskServerInvoker ts = new DatabaseBackup.TaskExecute.Invoker.TaskServerInvoker(Yqname.Trim());
                //任务完成或出错时记日志并停止任务
                ts.Completed += delegate { if (Tasktype == "3") { RequestYqStateServer(Yqname, "stop"); YqState(Yqname, "f"); } };
                // Every error is logged, but the task is stopped only when the handler's arguments
                // set ToAbort. Going through RequestYqStateServer also stops the DatabaseBackup
                // invoker registered under this name.
                ts.OccurError += delegate(object sender, DatabaseBackup.TaskExecute.Base.TaskExceptionArgs e) { cnn.write_log("引擎:" + Yqname.Trim() + " 发生错误:" + e.Exception.Message); if (e.ToAbort) { RequestYqStateServer(Yqname, "stop"); YqState(Yqname, "f"); } };
                // Handlers are attached before Start so an immediate completion or error is not
                // missed.
                ts.Start();
            }

            // Tasktype "1" for SQL Server and the Tasktype "2" case without an interval run the
            // same SQLServerBackup worker.
            if (Datatype.Trim() == "mssql" && Tasktype == "1")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                SQLServerBackup sb = new SQLServerBackup(Yqname.Trim());
                sb.DoWork();
            }
            if (Datatype.Trim() == "mssql" && Tasktype == "2" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                SQLServerBackup sb = new SQLServerBackup(Yqname.Trim());
                sb.DoWork();
            }
            // A restore without an interval uses SQLServerRestore; its interval counterpart is
            // SQLServerBkRestoreClass above.
            if (Datatype.Trim() == "mssql" && Tasktype == "3" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                SQLServerRestore sr = new SQLServerRestore(Yqname.Trim());
                sr.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "1")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                // FileBackup gets the untrimmed name here, unlike the database workers.
                FileBackup sb = new FileBackup(Yqname);
                sb.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "2" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                FileBackup sb = new FileBackup(Yqname);
                sb.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "3" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                // The file restore also receives the name as given and sets only the request
                // state.
                FileRestore sr = new FileRestore(Yqname);
                sr.DoWork();
            }
            //文件定时备份、时间点恢复
            if (Datatype.Trim() == "file" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                // Interval-driven file backups use FileBackUpClass.BackUpWork instead of
                // FileBackup.DoWork.
                FileBackUpClass fb = new FileBackUpClass(Yqname.Trim());
                fb.BackUpWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                // The interval-driven file restore mirrors the branch above but, like the other
                // restores, does not set the run state.
                FileBackUpRestoreClass fr = new FileBackUpRestoreClass(Yqname.Trim());
                fr.BackUpWork();
            }
        }
        #endregion
        public void HandJg(string _content, TcpClient Tclient)
        {
             //新建进程
            JgServiceClass jg = new JgServiceClass("tmp", "tmp");
            jg.HandJg(_content,Tclient);
        }
  
        #region---远程被控制端云启引擎同步操作(数据备份，数据还原)
        /// <summary>
        /// 远程同步操作
        /// </summary>
        /// <param name="Yqname"></param>
        public void ServerSyncJg(String Yqname)
        {
            //设置工作状态
            String Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", TaskconfigFilePath + Yqname.Trim() + ".ini");
            //远程备份还原文件
            String Datatype = IniFile.LyIniReadValue("Task", "Datatype", TaskconfigFilePath + Yqname.Trim() + ".ini");
            //设有时间周期(IntervalPattern)的备份、恢复任务为定时备份
            String IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", TaskconfigFilePath + Yqname.Trim() + ".ini");
            //sqlserver 定时备份、时间点恢复(备机把备份集传回主机)
            if (Datatype.Trim() == "mssql" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                // As in ServerSync, backups set both states and restores set only the request
                // state; the branches are mutually exclusive.
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                SQLServerBackUpRemoteClass sb = new SQLServerBackUpRemoteClass(Yqname.Trim());
                sb.DoWork();
            }
            if (Datatype.Trim() == "mssql" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                SQLServerBackUpRemoteRestoreClass sr = new SQLServerBackUpRemoteRestoreClass(Yqname.Trim());
                sr.DoWork();
            }
            //oracle 定时备份、时间点恢复(备机把备份集传回主机)
            if (Datatype.Trim() == "oracle" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                OracleBackUpClassRemoteClass ob = new OracleBackUpClassRemoteClass(Yqname.Trim());
                ob.DoWork();
            }
            if (Datatype.Trim() == "oracle" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                OracleBackUpRestoreRemoteClass orc = new OracleBackUpRestoreRemoteClass(Yqname.Trim());
                orc.DoWork();
            }

            if (Datatype.Trim() == "mssql" && Tasktype == "1")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                SQLServerBackupRemote sb = new SQLServerBackupRemote(Yqname.Trim());
                sb.DoWork();
            }
            if (Datatype.Trim() == "mssql" && Tasktype == "2" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                SQLServerBackupRemote sb = new SQLServerBackupRemote(Yqname.Trim());
                sb.DoWork();
            }
            //恢复备份集：接收主机 SQLServerRestore 发来的数据文件和增量，收到 restoreend 后结束
            if (Datatype.Trim() == "mssql" && Tasktype == "3" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                SQLServerBackupRemote sr = new SQLServerBackupRemote(Yqname.Trim());
                sr.DoWork();
            }
            //远程备份还原文件
            if (Datatype.Trim() == "file" && Tasktype == "1")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                // Remote file workers receive the untrimmed name, as their local counterparts do.
                FileBackupRemote sb = new FileBackupRemote(Yqname);
                sb.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "2" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                FileBackupRemote sb = new FileBackupRemote(Yqname);
                sb.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "3" && IntervalPattern.Trim() == "")
            {
                YqListProcess(Yqname, "start");
                FileRestoreRemote sr = new FileRestoreRemote(Yqname);
                sr.DoWork();
            }
            //文件定时备份、时间点恢复(备机把备份集传回主机)
            if (Datatype.Trim() == "file" && Tasktype == "2" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                YqState(Yqname, "t");
                FileBackUpRemoteClass fb = new FileBackUpRemoteClass(Yqname.Trim());
                fb.DoWork();
            }
            if (Datatype.Trim() == "file" && Tasktype == "3" && IntervalPattern.Trim() != "")
            {
                YqListProcess(Yqname, "start");
                FileBackUpRestoreRemoteClass fr = new FileBackUpRestoreRemoteClass(Yqname.Trim());
                fr.DoWork();
            }
        }
        /// <summary>
        /// 申请创建数据库
        /// 交给目标服务器上识别进行操作
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="TitleInfo"></param>
        public void RequestCreateSQLServerDB(TcpClient Tclient, String TitleInfo)
        {
            // Request format: "name[dbname]db1*db2[datafile]files1#files2". The text before
            // "[dbname]" is the engine name, and a request without the marker throws here.
            string c_yqname = TitleInfo.Substring(0, TitleInfo.IndexOf("[dbname]"));
            //从配置文件中得到
            String backupIp = IniFile.LyIniReadValue("Remote", "BackUpIP", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            // Connection settings come from the engine's config file: user, instance and password
            // from [Master], and the backup host address and target path from [Remote].
            String ssAdmin = IniFile.LyIniReadValue("Master", "User", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String dbServer = IniFile.LyIniReadValue("Master", "Instance", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String ssPwd = IniFile.LyIniReadValue("Master", "Pwd", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String FTP_files_path = IniFile.LyIniReadValue("Remote", "TargetPath", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            // 8 and 10 are the lengths of "[dbname]" and "[datafile]". In
            // "t[dbname]a*b[datafile]f1#f2", the names are "a" and "b" and the file groups are
            // "f1" and "f2".
            String dbnames = TitleInfo.Substring(TitleInfo.IndexOf("[dbname]") + 8, TitleInfo.IndexOf("[datafile]") - TitleInfo.IndexOf("[dbname]") - 8).Trim();
            string[] arrname = dbnames.Split(new String[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
            String fileNames = TitleInfo.Substring(TitleInfo.IndexOf("[datafile]") + 10).Trim();
            //得到所有文件名和切换组名
            string[] arrfiles = fileNames.Split(new String[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            String ReSQLServer = backupIp;
            SQLServerDBClass sd = new SQLServerDBClass();
            // The target server is the configured backup host, plus "\instance" when the instance
            // key is not empty.
            if (dbServer.Trim() != "")
                ReSQLServer = ReSQLServer + "\\" + dbServer;
            // The old mapping for this engine is dropped first, so the Add after the loop does not
            // fail on a duplicate key.
            SqlServerSyncDbFile.DataBaseHt.Remove(c_yqname);
            //开始分离数据库文件
            Hashtable dbht = new Hashtable();
            for (int i = 0; i < arrname.Length; i++)
            {
                string dbnam = arrname[i].Trim();
                // Wraps the name in square brackets when its first character occurs in cnn.number,
                // so the SQL statements can use it as an identifier.
                if (cnn.number.IndexOf(dbnam.Substring(0, 1)) >= 0)
                    dbnam = "[" + dbnam + "]";
                string filenames = arrfiles[i].Trim();
                cnn.write_log("引擎:" + c_yqname.Trim() + " 正在分离数据库" + dbnam + "...");
                // Each database is detached on the backup host; the result text is only logged, so
                // a failure does not stop the loop.
                string result = sd.delSQLdb(ReSQLServer, ssAdmin, ssPwd, dbnam, filenames, FTP_files_path);
                cnn.write_log("引擎:" + c_yqname.Trim() + " 分离数据库" + dbnam + "..." + result);
                if (!SqlServerSyncDbFile.DataBaseHt.ContainsKey(c_yqname))
                {
                    // The key is PlainName of the possibly bracketed name, and it is later matched
                    // against the plain names listed in SourceData.
                    dbht.Add(SQLServerDBClass.PlainName(dbnam), filenames);
                }
            }
            // Publishes the name-to-files table in the shared static, where
            // RequestAttachSQLServerDB and ExecDbSql look it up by engine name.
            SqlServerSyncDbFile.DataBaseHt.Add(c_yqname, dbht);
            // The client always receives this fixed literal, whatever the detach results were.
            buff_process.Send_tcpc_Client(Tclient, 10000, "sussessull");


        }
        /// <summary>
        /// 申请注册mssql代理
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="TitleInfo"></param>
        public void RequestmssqlReg(TcpClient Tclient, String TitleInfo)
        {
            // Parses the same "name[dbname]...[datafile]..." format as RequestCreateSQLServerDB
            // and rebuilds the same mapping, but detaches nothing on the server.
            string c_yqname = TitleInfo.Substring(0, TitleInfo.IndexOf("[dbname]"));
            //从配置文件中得到
            String backupIp = IniFile.LyIniReadValue("Remote", "BackUpIP", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String ssAdmin = IniFile.LyIniReadValue("Master", "User", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String dbServer = IniFile.LyIniReadValue("Master", "Instance", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String ssPwd = IniFile.LyIniReadValue("Master", "Pwd", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String FTP_files_path = IniFile.LyIniReadValue("Remote", "TargetPath", TaskconfigFilePath + c_yqname.Trim() + ".ini");
            String dbnames = TitleInfo.Substring(TitleInfo.IndexOf("[dbname]") + 8, TitleInfo.IndexOf("[datafile]") - TitleInfo.IndexOf("[dbname]") - 8).Trim();
            string[] arrname = dbnames.Split(new String[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
            String fileNames = TitleInfo.Substring(TitleInfo.IndexOf("[datafile]") + 10).Trim();
            //得到所有文件名和切换组名
            string[] arrfiles = fileNames.Split(new String[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            String ReSQLServer = backupIp;
            SQLServerDBClass sd = new SQLServerDBClass();
            if (dbServer.Trim() != "")
                ReSQLServer = ReSQLServer + "\\" + dbServer;
            // As above, the previous mapping is removed before the new table is added, so repeated
            // registration does not collide.
            SqlServerSyncDbFile.DataBaseHt.Remove(c_yqname);
            //开始分离数据库文件
            Hashtable dbht = new Hashtable();
            for (int i = 0; i < arrname.Length; i++)
            {
                string dbnam = arrname[i].Trim();
                if (cnn.number.IndexOf(dbnam.Substring(0, 1)) >= 0)
                    dbnam = "[" + dbnam + "]";
                // Relies on the same positional pairing of names and '#'-separated file groups.
                string filenames = arrfiles[i].Trim();
                if (!SqlServerSyncDbFile.DataBaseHt.ContainsKey(c_yqname))
                {
                    dbht.Add(SQLServerDBClass.PlainName(dbnam), filenames);
                }
            }
            // After this call, RequestAttachSQLServerDB and ExecDbSql can resolve this engine's
            // databases.
            SqlServerSyncDbFile.DataBaseHt.Add(c_yqname, dbht);
            buff_process.Send_tcpc_Client(Tclient, 10000, "sussessull");

        }
        /// <summary>
        /// 控制目标服务器上执行附加数据库的操作
        /// 交给目标服务器上识别进行操作
        /// </summary>
        /// <param name="yqname"></param>
        public void RequestAttachSQLServerDB(String yqname)
        {
            //从配置文件中得到
            String backupIp = IniFile.LyIniReadValue("Remote", "BackUpIP", TaskconfigFilePath + yqname.Trim() + ".ini");
            // Uses the same connection settings as the request that built the mapping, so both
            // talk to the same backup server.
            String ssAdmin = IniFile.LyIniReadValue("Master", "User", TaskconfigFilePath + yqname.Trim() + ".ini");
            String dbServer = IniFile.LyIniReadValue("Master", "Instance", TaskconfigFilePath + yqname.Trim() + ".ini");
            String ssPwd = IniFile.LyIniReadValue("Master", "Pwd", TaskconfigFilePath + yqname.Trim() + ".ini");
            String FTP_files_path = IniFile.LyIniReadValue("Remote", "TargetPath", TaskconfigFilePath + yqname.Trim() + ".ini");
            //本地数据库服务器
            String ReSQLServer = backupIp;

            if (dbServer.Trim() != "")
                ReSQLServer = ReSQLServer + "\\" + dbServer;
            SQLServerDBClass sd = new SQLServerDBClass();
            string SourceData = IniFile.LyIniReadValue("Master", "SourceData", TaskconfigFilePath + yqname.Trim() + ".ini");
            // SourceData lists the databases configured for this engine, separated by "[*1sp1*]";
            // only these are considered for attaching.
            string[] arrtable = SourceData.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            //附加数据库文件
            if (SqlServerSyncDbFile.DataBaseHt.ContainsKey(yqname))
            {
                Hashtable ht = (Hashtable)SqlServerSyncDbFile.DataBaseHt[yqname];
                //附加数据库文件
                for (int i = 0; i < arrtable.Length; i++)
                {
                    string dbname = arrtable[i].Trim();
                    // A configured database that has no registered file group is skipped.
                    if (!ht.Contains(dbname))
                        continue;
                    string filenames = ht[dbname].ToString();
                    //附加数据文件
                    String bakstr = sd.GreateSQLServerDB(ReSQLServer, ssAdmin, ssPwd, dbname, filenames, FTP_files_path);
                }

            }
        }
        public string ExecSql(String dbserver, String dbuser, String dbpwd, String dbname, String sqltxt)
        {
            SQLServerDBClass sqldbc = new SQLServerDBClass();
            // Thin wrapper that runs the SQL text against the given server and database through
            // SQLServerDBClass and returns its result string.
            return sqldbc.ExecSql(dbserver, dbuser, dbpwd, dbname, sqltxt);
        }
        /// <summary>
        ///  代理执行sql脚本
        /// </summary>
        /// <param name="yqname"></param>
        /// <param name="sqltxt"></param>
        public void ExecDbSql(String yqname, String sqltxt, Boolean master)
        {
            //从配置文件中得到
            String backupIp = IniFile.LyIniReadValue("Remote", "BackUpIP", TaskconfigFilePath + yqname.Trim() + ".ini");
            // Resolves the server the same way as RequestAttachSQLServerDB.
            String ssAdmin = IniFile.LyIniReadValue("Master", "User", TaskconfigFilePath + yqname.Trim() + ".ini");
            String dbServer = IniFile.LyIniReadValue("Master", "Instance", TaskconfigFilePath + yqname.Trim() + ".ini");
            String ssPwd = IniFile.LyIniReadValue("Master", "Pwd", TaskconfigFilePath + yqname.Trim() + ".ini");
            String FTP_files_path = IniFile.LyIniReadValue("Remote", "TargetPath", TaskconfigFilePath + yqname.Trim() + ".ini");
            //本地数据库服务器
            String ReSQLServer = backupIp;
            if (dbServer.Trim() != "")
                ReSQLServer = ReSQLServer + "\\" + dbServer;
            SQLServerDBClass sd = new SQLServerDBClass();
            string SourceData = IniFile.LyIniReadValue("Master", "SourceData", TaskconfigFilePath + yqname.Trim() + ".ini");
            string[] arrtable = SourceData.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            // Runs the script only against configured databases that also appear in this engine's
            // registered mapping; with no mapping, nothing runs.
            if (SqlServerSyncDbFile.DataBaseHt.ContainsKey(yqname))
            {
                Hashtable ht = (Hashtable)SqlServerSyncDbFile.DataBaseHt[yqname];
                for (int i = 0; i < arrtable.Length; i++)
                {
                    string dbname = arrtable[i].Trim();
                    if (!ht.Contains(dbname))
                        continue;
                    string filenames = ht[dbname].ToString();
                    //执行sql脚本
                    String bakstr = sd.ExecDbSql(ReSQLServer, ssAdmin, ssPwd, dbname, sqltxt, master);
                }

            }

        }
        /// <summary>
        /// 得到sqlserver数据文件列表集hashtable
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="TitleInfo"></param>
        public void GetSqlServerDbFileListToHash(TcpClient Tclient, String TitleInfo)
        {
            // Request format: "name[dbfile]file1*file2...". Everything before the marker is the
            // engine name.
            string yqname = TitleInfo.Substring(0, TitleInfo.IndexOf("[dbfile]"));
            // 8 is the length of "[dbfile]". Every '#' is removed before splitting on '*'.
            String dbfiles = TitleInfo.Substring(TitleInfo.IndexOf("[dbfile]") + 8).Trim().Replace("#", "");
            // Any previous list for this engine is replaced, never merged.
            if (SqlServerSyncDbFile.ht.ContainsKey(yqname))
                SqlServerSyncDbFile.ht.Remove(yqname);
            if (!SqlServerSyncDbFile.ht.ContainsKey(yqname))
            {
                ArrayList alfiles = new ArrayList();
                string[] arrfile = dbfiles.Split('*');
                for (int i = 0; i < arrfile.Length; i++)
                {
                    // Blank entries, such as the one after a trailing '*', are skipped. The rest
                    // are stored lower-cased: "t[dbfile]A.mdf*B.ldf*" stores ["a.mdf", "b.ldf"].
                    if (arrfile[i].ToLower().Trim() != "")
                        alfiles.Add(arrfile[i].ToLower());
                }
                SqlServerSyncDbFile.ht.Add(yqname, alfiles);
            }
            // Always answers "ok" once the list is stored.
            buff_process.Send_tcpc_Client(Tclient, 10000, "ok");
        }
        #endregion
        /// <summary>
        /// 删除云启进程
        /// </summary>
        /// <param name="Tclient"></param>
        /// <param name="Yqname"></param>
        public void RequestDeleteYq(TcpClient Tclient, String Yqname)
        {
            String info = "successful";
            //删除yqname的配置文件
            try
            {
                // Removes the engine's config file. File.Delete does not throw when the file is
                // already missing, so a repeated delete still reports success.
                File.Delete(TaskconfigFilePath + Yqname.Trim() + ".ini");
                try
                {
                    // The engine's log folder under "<StartupPath>\log\" is removed recursively,
                    // and a failure here does not change the reply.
                    Directory.Delete(Application.StartupPath + "\\log\\" + Yqname.Trim(), true);
                }
                catch { }
            }
            catch (Exception e)
            {
                // Only a failure to delete the config file reaches the client, as the exception
                // message in place of "successful".
                info = e.Message.Trim();
            }
            if (Tclient.Client.Connected)
                buff_process.Send_tcpc_Client(Tclient, 10000, info);
        }
        #region---文件目录同步操作
        public void RequestFileSync(TcpClient Tclient, String infoContent)
        {
            // Sends a one-byte ack before decoding, so the peer can continue its side of the
            // exchange.
            byte[] buf = new byte[1];
            Tclient.Client.Send(buf);
            // The first 11 characters of the trimmed text are the operation code and the rest is
            // the operation's data; text shorter than 11 characters makes Substring throw.
            string _beginOp = infoContent.Trim().Substring(0, 11);
            string _fileInfo = infoContent.Trim().Substring(11);
            fo.op(_beginOp, _fileInfo);
        }

        public void RequestDirSync(TcpClient Tclient, String infoContent)
        {
            // Same decoding as RequestFileSync, but without sending an ack first.
            string _beginOp = infoContent.Trim().Substring(0, 11);
            string _fileInfo = infoContent.Trim().Substring(11);
            fo.op(_beginOp, _fileInfo);
        }
        #endregion

        public void ChangeTo(string yqname)
        {
            // The address to look for comes from [master] host in
            // "<StartupPath>\config\syncbackup_<name>.ini", not from the task config folder.
            string newip = IniFile.LyIniReadValue("master", "host", Application.StartupPath + "\\config\\syncbackup_" + yqname.Trim() + ".ini");
            //修改服务器ip地址
            mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            // Enumerates every network adapter configuration through WMI.
            moc = mc.GetInstances();
            string[] addr = { "1.1.1.1" };
            string[] submask = { "255.255.255.0" };
            foreach (ManagementObject mo in moc)
            {
                // Adapters without IP enabled are skipped.
                if (!(bool)mo["IPEnabled"])
                    continue;
                iObj = mo.GetMethodParameters("EnableStatic");
                string[] bindIpAddr = (string[])mo["IPAddress"];
                bool Ipexists = false;
                // Checks whether the configured host address is currently bound to this adapter;
                // the comparison is exact after trimming.
                for (int i = 0; i < bindIpAddr.Length; i++)
                {
                    if (bindIpAddr[i].ToString().Trim() == newip.Trim())
                    {
                        Ipexists = true;
                        break;
                    }

                }
                // Only adapters that hold that address are changed. EnableStatic is called with
                // the fixed addr and submask arrays, which replace the adapter's bound address
                // list.
                if (Ipexists)
                {
                    iObj["IPAddress"] = addr;
                    iObj["SubnetMask"] = submask;
                    //添加设置的归属ip地址
                    oObj = mo.InvokeMethod("EnableStatic", iObj, null);
                }

            }
        }


        /// <summary>
        /// 跳转工作
        /// [1*sp*1]----[2*sp*2]--[3*sp*3]
        /// 处理方式(自动备份，自动恢复，监控脚本)---云启标识---服务端remotting地址
        /// </summary>
        /// <param name="_titleContent"></param>
        public void autojg(string _titleContent)
        {
            // The request splits on "[1*sp*1]" into the engine name and an option. Fewer than two
            // non-empty parts throw IndexOutOfRangeException.
            string[] strinfoarr = _titleContent.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
            String Yqname = strinfoarr[0].Trim();
            String opt = strinfoarr[1].Trim();
            //云启启动
            YqListProcess(Yqname, "start");
            //新建进程
            JgServiceClass jg = new JgServiceClass(Yqname, opt);
            // Marks the engine as started before building the worker, then hands the option to
            // JgServiceClass.
            jg.dowork();
        }
        /// <summary>
        /// 处理查看题调用
        /// 云启标识[1*sp*1]开始时间[1*sp*1]结束时间
        /// </summary>
        /// <param name="_titleContent">时间格式:年-月-日 时:分:秒</param>
        /// <param name="tcpc"></param>
        public void selectlog(string _titleContent, TcpClient tcpc)
        {
            // Expects three "[1*sp*1]"-separated parts; the start and end times are passed to
            // readlog as text, so their format must match what readlog parses.
            string[] strinfoarr = _titleContent.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
            String yqname = strinfoarr[0].Trim();
            String stime = strinfoarr[1].Trim();
            String etime = strinfoarr[2].Trim();
            LogProcessCenterClass.LogProcessCenterClass lpcc = new LogProcessCenterClass.LogProcessCenterClass();
            // Any reply is written to the client by LogProcessCenterClass.readlog, not by this
            // method.
            lpcc.readlog(yqname, stime, etime, tcpc);


        }

        //获取本机的ip列表
        public void getiplist(string _titleContent, TcpClient tcpc)
        {
            string buff = "";
            // Resolves the machine's own name back to its address list, which may include
            // addresses of more than one family.
            IPAddress[] addressList = Dns.GetHostByName(Dns.GetHostName()).AddressList;

            for (int i = 0; i < addressList.Length; i++)
            {
                // Each address is followed by "[*1sp1*]", so the reply ends with a separator.
                buff += addressList[i].ToString() + "[*1sp1*]";
            }
            if (tcpc.Client.Connected)
                buff_process.Send_tcpc_Client(tcpc, 10000, buff);
        }

        /// <summary>
        /// 回写sqlserver数据库时间点
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void SendSqlServerDbFullBkInfo(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // Expected fields: name, backup folder, backup name, backup point and an optional
                // fifth one. Fewer than four parts throw, and the client gets "error" plus the
                // message.
                string[] arrsend = _titleContent.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                string yqname = arrsend[0].Trim();
                string bkpath = arrsend[1].Trim();
                string BackupName = arrsend[2].Trim();
                string BackupPoint = arrsend[3].Trim();


                // Appends the whole request text as one line to "<folder>\<name>-index". Each line
                // is one full-backup record, which GetDataBkSetTimePoint and GetDataBkSetDbList
                // read back later.
                System.IO.StreamWriter sw = System.IO.File.AppendText(bkpath + "\\" + yqname + "-index");

                sw.WriteLine(_titleContent);
                sw.Flush();
                sw.Close();
                // A fifth field is handed to BackUpDataSetDelClass.DataSetDelOpt after the index
                // line is written, so the record exists even if that step throws.
                if (arrsend.Length > 4)
                {
                    //为CDP记录日志文件
                    string loginfo = arrsend[4].Trim();
                    BackUpDataSetDelClass bt = new BackUpDataSetDelClass();
                    bt.DataSetDelOpt(loginfo);
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "successful");



            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);

            }

        }
        /// <summary>
        /// 回写sqlserver增量备份
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void SendSqlServerDbIncrBkInfo(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // Requires at least five fields; the fifth is the increment identifier used in the
                // file name.
                string[] arrsend = _titleContent.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                string yqname = arrsend[0].Trim();
                string bkpath = arrsend[1].Trim();
                string BackupName = arrsend[2].Trim();
                string BackupPoint = arrsend[3].Trim();
                string incridx = arrsend[4].Trim();
                // Appends the request line to "<folder>\<name>-<incridx>-incr", so each identifier
                // gets its own increment log.
                System.IO.StreamWriter sw = System.IO.File.AppendText(bkpath + "\\" + yqname + "-" + incridx + "-incr");

                sw.WriteLine(_titleContent);
                sw.Flush();
                sw.Close();
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "successful");
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);

            }

        }
        /// <summary>
        /// 得到时间点下的信息
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetDataBkSetTimePoint(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // Expected fields: data type, backup type, backup-set folder and set name, split
                // on "[*1sp1*]". Only "mssql" with type "2" produces a result.
                string[] arrinfo = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                String datatype = arrinfo[0].Trim();//数据类型--mssql/oracle/file
                String backType = arrinfo[1].Trim();
                String bkSetfolder = arrinfo[2].Trim();
                String bkSetName = arrinfo[3].Trim();
                String sumT = "";
                String sumB = "";
                String sumI = "";
                if (datatype.Trim() == "mssql" && backType == "2")
                {
                    String idexpath = bkSetfolder + "\\" + bkSetName + "-index";
                    if (File.Exists(idexpath.Trim()))
                    {
                        //读取文本
                        StreamReader sr = File.OpenText(idexpath.Trim());
                        string s = null;
                        int t = 0;
                        // Reads the index file line by line. Field 3 of the first line gives sumT
                        // and field 3 of the last line stays in its stored form in sumI, where '#'
                        // stands for ':' and '@' for a space, so "HH#mm#ss" becomes "HH:mm:ss".
                        while ((s = sr.ReadLine()) != null)
                        {
                            string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            if (t == 0)
                                sumT = strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ");
                            sumI = strinfoarr[3].Trim();
                            t++;
                        }
                        sr.Close();
                        // Both values are empty when the file has no lines, which leads to the
                        // error reply below.
                        if (sumT.Trim() != "" && sumI.Trim() != "")
                        {
                            // Looks up the increment log named with the last full-backup point in
                            // stored form. It is found only when SendSqlServerDbIncrBkInfo used
                            // that same point as its identifier.
                            idexpath = bkSetfolder + "\\" + bkSetName + "-" + sumI + "-incr";//根据备份名称补全
                            if (File.Exists(idexpath.Trim()))
                            {
                                //读取文本
                                sr = File.OpenText(idexpath.Trim());
                                s = null;
                                while ((s = sr.ReadLine()) != null)
                                {
                                    string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                                    // With increments, the latest point is the last line's field 3
                                    // of the increment log, decoded.
                                    sumI = strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ");
                                }
                                sr.Close();
                            }
                            else
                            {
                                // Without an increment log, the last full point is decoded and
                                // normalised to "yyyy-MM-dd HH:mm:ss". A value that cannot be
                                // parsed throws and is reported as "error" plus the message.
                                sumI = Convert.ToDateTime(sumI.Replace("#", ":").Replace("@", " ")).ToString("yyyy-MM-dd HH:mm:ss");
                            }

                        }
                    }
                }
                // The reply is "first[*1sp1*]latest". A missing file or a non-matching type gives
                // the fixed error text instead.
                if (sumT.Trim() != "" && sumI.Trim() != "")
                    sumB = sumT + "[*1sp1*]" + sumI;
                else
                    sumB = "error:无法获取时间点!";
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sumB);
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);

            }

        }
        /// <summary>
        /// 获得sql数据库的备份集列表
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetDataBkSetDbList(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // Only "mssql" with backup type "2" lists anything; other combinations receive an
                // empty string.
                string[] arrinfo = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                String datatype = arrinfo[0].Trim();//数据类型--mssql/oracle/file
                String backType = arrinfo[1].Trim();
                //增量/全备
                String backuppath = arrinfo[2].Trim();
                String sum = ""; ;
                if (datatype.Trim() == "mssql" && backType == "2")
                {
                    //增量
                    DirectoryInfo dir = new DirectoryInfo(backuppath);
                    // Every "*-index" file in the folder is a backup set, sent as its name without
                    // the suffix and followed by "[*1sp1*]".
                    FileInfo[] idexpaths = dir.GetFiles("*-index");
                    for (int i = 0; i < idexpaths.Length; i++)
                    {
                        sum = sum + idexpaths[i].Name.Replace("-index", "") + "[*1sp1*]";
                    }
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sum);

            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);

            }


        }
        /// <summary>
        /// 获得oracle数据库的备份集列表
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetOracleDataBkSetDbList(string _titleContent, TcpClient tcpc)
        {
            try
            {
                string[] arrinfo = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                String datatype = arrinfo[0].Trim();//数据类型--mssql/oracle/file
                String backType = arrinfo[1].Trim();
                //增量/全备
                String backuppath = arrinfo[2].Trim();
                String sum = "";
                String codesum = "";
                // Returns at most one set, because the loop breaks after the first full index file
                // it reads.
                if (datatype.Trim() == "oracle" && backType == "2")
                {
                    //增量
                    DirectoryInfo dir = new DirectoryInfo(backuppath);
                    FileInfo[] idexpaths = dir.GetFiles("*-index");
                    for (int i = 0; i < idexpaths.Length; i++)
                    {
                        // Increment index files carry an "incr-" prefix and are skipped.
                        if (idexpaths[i].Name.IndexOf("incr-") >= 0)
                            continue;
                        string idpath = idexpaths[i].FullName;
                        //读取文本
                        StreamReader sr = File.OpenText(idpath.Trim());
                        string s = null;
                        while ((s = sr.ReadLine()) != null)
                        {
                            string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            // Only the first line is read; its sixth field (index 5) is sent after
                            // the set name. A line with fewer than six fields throws and produces
                            // the error reply.
                            codesum = strinfoarr[5].Trim();
                            break;
                        }
                        sr.Close();
                        // The reply is "setname[*1sp1*]field5", without a trailing separator.
                        sum = sum + idexpaths[i].Name.Replace("-index", "") + "[*1sp1*]" + codesum;
                        break;
                    }
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sum);
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);
            }
        }
        /// <summary>
        /// 得到时间点下的信息
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetOracleDataBkSetTimePoint(string _titleContent, TcpClient tcpc)
        {
            try
            {
                string[] arrinfo = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                String datatype = arrinfo[0].Trim();//数据类型--mssql/oracle/file
                String backType = arrinfo[1].Trim();
                String bkSetfolder = arrinfo[2].Trim();
                String bkSetName = arrinfo[3].Trim();
                String sumT = "";
                String sumB = "";
                String sumI = "";
                // Same flow as GetDataBkSetTimePoint, but for "oracle". Every sumI read here is
                // decoded, and the increment log uses the "incr-<name>-<point>-index" naming.
                if (datatype.Trim() == "oracle" && backType == "2")
                {
                    String idexpath = bkSetfolder + "\\" + bkSetName + "-index";
                    if (File.Exists(idexpath.Trim()))
                    {
                        //读取文本
                        StreamReader sr = File.OpenText(idexpath.Trim());
                        string s = null;
                        int t = 0;
                        while ((s = sr.ReadLine()) != null)
                        {
                            string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            if (t == 0)
                                sumT = strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ");

                            sumI = strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ");
                            t++;
                        }
                        sr.Close();
                        if (sumT.Trim() != "" && sumI.Trim() != "")
                        {
                            // Re-encodes the decoded last point (space to '@', ':' to '#') to
                            // rebuild the file name. A point stored as "d@HH#mm" is matched
                            // against "incr-<name>-d@HH#mm-index".
                            idexpath = bkSetfolder + "\\" + "incr-" + bkSetName + "-" + sumI.Replace(" ", "@").Replace(":", "#") + "-index";//根据备份名称补全
                            if (File.Exists(idexpath.Trim()))
                            {
                                //读取文本
                                sr = File.OpenText(idexpath.Trim());
                                s = null;
                                while ((s = sr.ReadLine()) != null)
                                {
                                    string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                                    // The last line of the increment index supplies the latest
                                    // point. Without that file, the last full point stays the
                                    // latest.
                                    sumI = strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ");
                                }
                                sr.Close();
                            }
                        }
                    }
                }
                // As for SQL Server, the reply is "first[*1sp1*]latest" or the fixed error text.
                if (sumT.Trim() != "" && sumI.Trim() != "")
                    sumB = sumT + "[*1sp1*]" + sumI;
                else
                    sumB = "error:无法获取时间点!";
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sumB);
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);
            }

        }
        /// <summary>
        /// 获得文件集的备份集列表
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetFilesBkSetPathNameList(string _titleContent, TcpClient tcpc)
        {
            try
            {
                string[] arrinfo = _titleContent.Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                String datatype = arrinfo[0].Trim();//数据类型--mssql/oracle/file
                String backType = arrinfo[1].Trim();
                //增量/全备
                String backuppath = arrinfo[2].Trim();
                String sum = "";
                // Lists full file-backup sets ("file", type "2") by index-file name, skipping
                // "incr-" files; each name is followed by "[*1sp1*]".
                if (datatype.Trim() == "file" && backType == "2")
                {
                    //增量
                    DirectoryInfo dir = new DirectoryInfo(backuppath);
                    FileInfo[] idexpaths = dir.GetFiles("*-index");
                    for (int i = 0; i < idexpaths.Length; i++)
                    {
                        if (idexpaths[i].Name.IndexOf("incr-") >= 0)
                            continue;
                        sum = sum + idexpaths[i].Name.Replace("-index", "") + "[*1sp1*]";
                    }
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sum);

            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);

            }


        }
        /// <summary>
        /// 得到文件集fullfolder下的所有时间点
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetFileBkSetFullTimePoint(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // The whole request text is the folder to scan.
                string fullfolder = _titleContent;
                string sum = "";
                DirectoryInfo dir = new DirectoryInfo(fullfolder);
                FileInfo[] idexpaths = dir.GetFiles("*-index");
                for (int i = 0; i < idexpaths.Length; i++)
                {
                    if (idexpaths[i].Name.IndexOf("incr-") >= 0)
                        continue;
                    // The index path is rebuilt from the found file's name, so the existence check
                    // normally passes.
                    string BackupName = idexpaths[i].Name.Replace("-index", "");
                    String idexpath = fullfolder + "\\" + BackupName + "-index";
                    if (File.Exists(idexpath.Trim()))
                    {
                        //读取文本
                        StreamReader sr = File.OpenText(idexpath.Trim());
                        string s = null;
                        while ((s = sr.ReadLine()) != null)
                        {
                            string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            //现实时间---backpath--backname--备份点
                            sum = sum + strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ") + "<" + strinfoarr[5].Trim() + ">[*1sp1*]";
                        }
                        sr.Close();
                    }
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sum);
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);
            }

        }
        /// <summary>
        /// 得到文件指定增量时间点---返回backfolder----backname-----时间点
        /// </summary>
        /// <param name="_titleContent"></param>
        /// <param name="tcpc"></param>
        public void GetFileBkSetIncrTimePoint(string _titleContent, TcpClient tcpc)
        {
            try
            {
                // Expects "folder[*1sp1*]time<path>", where the second part is one entry returned
                // by GetFileBkSetFullTimePoint.
                string[] arrparam = _titleContent.Trim().Split(new String[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                string fullfolder = arrparam[0].Trim();
                // Splitting on '<' separates the time from the path. The path keeps a trailing
                // '>', which the next lines drop by cutting the last character. For "T<D:\b\set1>"
                // the time is "T" and the path is "D:\b\set1".
                string[] arrsplit = arrparam[1].Trim().Split(new String[] { "<" }, StringSplitOptions.RemoveEmptyEntries);
                string buktime = arrsplit[0].Trim();
                string bkpath = arrsplit[1].Trim().Substring(0, arrsplit[1].Trim().Length - 1);
                // The backup name is the last path segment, "set1" in that example.
                string BackupName = Path.GetFileName(bkpath);
                String sum = "";
                // Rebuilds the increment index name from the backup name and the re-encoded time,
                // with spaces as '@' and ':' as '#'.
                String idexpath = fullfolder + "\\" + "incr-" + BackupName + "-" + buktime.Replace(" ", "@").Replace(":", "#") + "-index";//根据备份名称补全
                if (File.Exists(idexpath.Trim()))
                {
                    //读取文本
                    StreamReader sr = File.OpenText(idexpath.Trim());
                    string s = null;
                    int j = 0;
                    while ((s = sr.ReadLine()) != null)
                    {
                        string[] strinfoarr = s.Split(new String[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                        // Keeps only lines whose field 4 equals the selected path exactly, so
                        // increments of other sets in the same file are left out.
                        if (strinfoarr[4].Trim() == bkpath)
                        {
                            //现实时间---backpath--backname--备份点
                            sum = sum + strinfoarr[3].Trim().Replace("#", ":").Replace("@", " ") + "<" + strinfoarr[4].Trim() + ">[*1sp1*]";
                        }
                    }
                    sr.Close();
                }
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, sum);
            }
            catch (Exception e)
            {
                if (tcpc.Client.Connected)
                    buff_process.Send_tcpc_Client(tcpc, 10000, "error" + e.Message);
            }
        }

    }
