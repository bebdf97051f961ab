/*
 * Restores SQL Server databases on this machine from backup files sent by a remote peer over TCP.
 * Db_sync_restore sends a command string. For each backup it then reads a header naming the file
 * and its logical data and log names, a size line and the raw bytes, and answers each step with a
 * one-byte acknowledgement. Each received file is written under the local restore folder, restored
 * through the local class with its data and log files moved into that folder, and then deleted.
 * Paths from the peer are checked with IsInsideFolder, and any exception is logged before the
 * method returns.
 */
using System;
using System.Net.Sockets;
using System.IO; 
using System.Windows.Forms;


    public class Db_Sync_Client_Class
    {
        //发送文件头定义
        private const int buff_size = 10000;         //通信包头长度
        /// <summary>
        /// Status text shared by every instance, set while a restore runs and again after the loop
        /// ends.
        /// </summary>
        public static string hf_msg = "";
        //定义全局变量
        private long m_totalSize = 1;
        private string myDbname = "";
        private string m_desFileName = "";
        private byte[] m_buff = new byte[buff_size];
        Public_Function get_or_send = new Public_Function();
        //发送基本命令
        //1.发送恢复本地数据库备份文件[titleinfo]

        public Db_Sync_Client_Class()
        { }

        #region 恢复数据库
        public void Db_sync_restore(string remoteip,string port ,string titleinfo)
        {
            try
            {
                // Everything after the 12-character tag "[local_path]" is the restore folder, e.g.
                // "...[local_path]D:\bak\" gives "D:\bak\".
                string local_path = titleinfo.Substring(titleinfo.IndexOf("[local_path]") + 12);
               //创建对象
                TcpClient TcClient = new TcpClient();       //使用无参构造函数创建TcpClient类的一个新实例

                TcClient.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));

                NetworkStream NS = TcClient.GetStream();       //获取通信数据流

                if (TcClient.Client.Connected)
                {
                    get_or_send.Send_tcpc_Client(TcClient, buff_size, titleinfo);
                }

                byte[] and;
                //循坏接收内容
                and = new byte[1];
                // The first byte from the peer is kept in and, and sent back as the
                // acknowledgement after each header, size line and file body.
                NS.Read(and, 0, 1);               //开始循环读取网络流堆栈
                while (true)
                {
                    string bfr = get_or_send.get_NS_str(NS, buff_size);
                    if (bfr.IndexOf("[*end*]") >= 0)  //客户端所有文件均发送完毕后中断循坏,exit loop
                        break;


                    TcClient.Client.Send(and);                 //发送恢复


                    hf_msg = "正在恢复...";

                    //---------------------------------------------------------

                    string _path = bfr.Substring(0, bfr.IndexOf("[mdf]"));
                    // The header layout is path[mdf]dataName[ldf]logName, and 5 is the length of
                    // each tag; "D:\bak\sales.bk[mdf]sales_Data[ldf]sales_Log" yields
                    // "D:\bak\sales.bk", "sales_Data" and "sales_Log".
                    string MDF = bfr.Substring(bfr.IndexOf("[mdf]") + 5, bfr.IndexOf("[ldf]") - bfr.IndexOf("[mdf]") - 5);
                    string LDF = bfr.Substring(bfr.IndexOf("[ldf]") + 5);

                    // A header whose path, or whose .mdf or .ldf target, resolves outside the
                    // restore folder (for example through "..") stops the restore before anything
                    // is written.
                    if (!IsInsideFolder(_path, local_path))
                        throw new InvalidDataException("Path outside the restore folder: " + _path);
                    if (!IsInsideFolder(local_path + MDF + ".mdf", local_path) || !IsInsideFolder(local_path + LDF + ".ldf", local_path))
                        throw new InvalidDataException("Data file outside the restore folder: " + MDF + ", " + LDF);

                    // CreateNew throws if the file still exists, so a leftover copy is deleted
                    // first; if that delete fails, the CreateNew call throws and the error is
                    // logged.
                    if (File.Exists(_path)) try { File.Delete(_path); }catch{}
                    FileStream fs_rec_stream = new FileStream(_path, FileMode.CreateNew, FileAccess.Write);
                    BinaryWriter bw = new BinaryWriter(fs_rec_stream);

                    string list_size = get_or_send.get_NS_str(NS, buff_size);                //开始循环
                    TcClient.Client.Send(and);

                    int bytecount = buff_size;
                    byte[] sharebuff = new byte[buff_size];              //接收缓冲
                    int seek = 0;

                    // The size line must parse as a number; a size of zero or less skips both the
                    // read loop and the final acknowledgement.
                    if (Convert.ToInt64(list_size.ToString().Trim()) > 0)
                    {
                        do
                        {
                            bytecount = NS.Read(sharebuff, 0, buff_size);            //获取文件内容
                            // Read returns 0 when the peer closes the connection, which ends the
                            // copy early.
                            if (bytecount <= 0)
                                break;
                            bw.Write(sharebuff, 0, bytecount);
                            seek = seek + bytecount;
                        }
                        while (seek < Convert.ToInt64(list_size));
                        TcClient.Client.Send(and);
                    }
                    fs_rec_stream.Flush();
                    bw.Close();
                    fs_rec_stream.Close();


                    // The database name is the lower-cased path with the folder and ".bk" removed:
                    // "D:\bak\Sales.bk" becomes "sales".
                    string myDbname = _path.ToLower().Trim().Replace(local_path.ToLower().Trim(), "").Replace(".bk", "");

                    local restoreDb = new local();
                    try
                    {
                        // Creates a procedure in master that kills every session on the named
                        // database; once the procedure exists, the CREATE fails and the error is
                        // ignored.
                        restoreDb.ExecuteMasterNonQuery("CREATE PROC killspid(@dbname varchar(20)) AS BEGIN DECLARE @temp varchar(1000) DECLARE @spid int DECLARE getspid CURSOR FOR SELECT spid FROM sysprocesses WHERE dbid=db_id(@dbname) OPEN getspid FETCH next FROM getspid INTO @spid WHILE @@fetch_status = 0 BEGIN SET @temp = 'kill     ' + rtrim(@spid) EXEC (@temp) FETCH next FROM getspid INTO @spid END CLOSE getspid DEALLOCATE getspid END"); 
                    }
                    catch
                    {
                    }

                    // Quotes are doubled for the string literal and closing brackets for the
                    // identifier, so o'brien is passed as 'o''brien' and [o'brien].
                    string dbLiteral = myDbname.Replace("'", "''");
                    string dbIdentifier = "[" + myDbname.Replace("]", "]]") + "]";
                    // killspid runs in the same batch just before RESTORE, and the MOVE clauses
                    // place the files in the restore folder as dataName.mdf and logName.ldf.
                    restoreDb.ExecuteMasterNonQuery("use master exec     killspid     '" + dbLiteral + "'" +
                               " RESTORE DATABASE " + dbIdentifier +
                               "  FROM DISK = '" + _path.Replace("'", "''") + "' with move '" + MDF.Replace("'", "''") + "' to '" + (local_path + MDF).Replace("'", "''") + ".mdf',move '" + LDF.Replace("'", "''") + "' to '" + (local_path + LDF).Replace("'", "''") + ".ldf'");


                    try { File.Delete(_path); }
                    catch { }
                }

                TcClient.Close();            //客户端断开连接
                hf_msg = "恢复成功!";
                MessageBox.Show("恢复成功!");


            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()); 
            }

        }
        #endregion

        /// <summary>
        /// Resolves both paths to full form and compares prefixes without case. The added trailing
        /// separator keeps "D:\bak2\x" from matching the folder "D:\bak", and an empty folder
        /// stands for the current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

    }
