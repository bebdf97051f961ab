/*
 * Moves files over TCP with two framings and, for the ql_index stream, files each received piece
 * into a checkpoint restore folder that is recorded in an index file. The first
 * SendFile/ReceiveFile pair sends the destination name and the length as UTF-32 text blocks of
 * buff_size bytes, and each step waits for a one-byte acknowledgement. The second pair sends a
 * 12-byte header ("file" plus an 8-byte length) and then the content. On the ql path, ReceiveFile
 * reads the embedded file name and offset with QlFile, and InitVarByIndexFile or
 * CreateIndexByCheckPoint choose the restore folder. That folder, the dbf flag and the last index
 * line are instance fields, so one instance must handle a whole receive sequence; ctlFiles is
 * static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Net;
using DatabaseBackup.Utilities;

namespace DatabaseBackup.Transmission
{
    class SendFileOp
    {
        //文件字节数组大小
        private const int buff_size = 10000;
        /// <summary>
        /// Helper for text messages, used by Send_Info, Get_Ret_Info and the first ReceiveFile.
        /// </summary>
        private Public_Function buff_process = new Public_Function();
        /// <summary>
        /// Directory prefix of the target path up to and including "ql_index"; restore folders and
        /// the index file sit under it.
        /// </summary>
        private string _indexFilePath = string.Empty;
        /// <summary>
        /// Full path of ql_index.index, with one line per checkpoint restore folder.
        /// </summary>
        private string _indexFile = string.Empty;
        /// <summary>
        /// Name of the current restore folder. Null or empty means none has been chosen yet, so the
        /// next ql receive reads or creates the index.
        /// </summary>
        private string _restorePoint = string.Empty;
        /// <summary>
        /// True when the previous ql piece was a dbf file, so consecutive dbf pieces share one
        /// checkpoint instead of each opening a new one.
        /// </summary>
        private bool _preIsDbf = false;
        /// <summary>
        /// Last index line written or read, including its CRLF, so the same entry is not appended
        /// twice in a row.
        /// </summary>
        private string _lastIndex = string.Empty;

        /// <summary>
        /// ctlFiles存储当前CheckPoint文件名
        /// 在发送一次checkpoint后，重置ctlFiles中的value
        /// Key:文件名 + 写入offset
        /// Value:最新生成文件名
        /// eg:
        /// Key->"ql_index.ctl180104 193237"
        /// Value-> "ctl180104 193238"
        /// </summary>
        public static Dictionary<string, string> ctlFiles = new Dictionary<string, string>();

        /// <summary>
        /// Connects to the remote port, which must parse as Int32. Never returns null: on failure,
        /// error gets the message and stack trace and the returned client is unconnected, so
        /// callers must check Connected or error.
        /// </summary>
        public TcpClient ConnectNet(string remoteip, string port, ref string error)
        {
            TcpClient remoteclient = new TcpClient();
            try
            {
                remoteclient.Client.Connect(remoteip, Convert.ToInt32(port));
                return remoteclient;
            }
            catch (Exception xe)
            {
                error = xe.Message + " " + xe.StackTrace;
            }
            return remoteclient;
        }

        /// <summary>
        /// Works like the other ConnectNet but first binds the socket to the given local port on
        /// every local address; a Bind failure, such as a port already in use, is reported through
        /// error.
        /// </summary>
        public TcpClient ConnectNet(string remoteip, string port, string localport, ref string error)
        {

            TcpClient remoteclient = new TcpClient();
            try
            {
                IPAddress _ipAddress = IPAddress.Any;
                string lport = localport;
                IPEndPoint bindLp = new IPEndPoint(_ipAddress, Convert.ToInt32(lport));
                remoteclient.Client.Bind(bindLp);
                remoteclient.Client.Connect(remoteip, Convert.ToInt32(port));
                return remoteclient;
            }
            catch (Exception xe)
            {
                error = xe.Message + " " + xe.StackTrace;
            }
           return remoteclient;
            
        }


        /// <summary>
        /// Returns true only when the socket reports connected and the helper send does not throw;
        /// a disconnected socket gives false with an error text and nothing is sent.
        /// </summary>
        public bool Send_Info(TcpClient tcpc, string title_info, ref string error)
        {
            bool flag = false;
            try
            {
                if (tcpc.Client.Connected)
                {
                    NetworkStream networkStream = tcpc.GetStream();
                    buff_process.Send_tcpc_Client(tcpc, buff_size, title_info);

                    flag = true;
                }
                else
                {
                    error = "网络中断中...";
                }
            }
            catch (Exception xe)
            {
                error = xe.Message + " " + xe.StackTrace;
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Request and reply: sends content, then blocks until the helper reads a reply string from
        /// the stream. On any exception it returns an empty string and fills error.
        /// </summary>
        public string Get_Ret_Info(TcpClient tcpc, string content, ref string error)
        {
            string ret = "";
            try
            {
                NetworkStream networkStream = tcpc.GetStream();
                buff_process.Send_tcpc_Client(tcpc, buff_size,content);
                ret = buff_process.get_NS_str(networkStream, buff_size);
            }
            catch (Exception xe)
            {
                error = xe.Message + " " + xe.StackTrace;
            }
            return ret;
        }

        /// <summary>
        /// Sender side of the text-framed transfer, paired with the first ReceiveFile. It waits for
        /// an ack, sends the name, waits, sends the length, waits, sends the content, and waits for
        /// a final ack only when the length is above zero. Name and length are UTF-32 bytes
        /// zero-padded to a buff_size block, so a name of 2500 characters fills the block and a
        /// longer one makes Array.Copy throw. Exceptions set error and are rethrown, so false is
        /// never returned.
        /// </summary>
        public bool SendFile(TcpClient Tclient, NetworkStream Nstream, string SourceFile, string DesFile, ref string error)
        {
            bool flag = false;
            FileStream fs = null;
            BinaryReader br = null;

            try
            {
                fs = new FileStream(SourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Each one-byte read blocks until the receiver's ack arrives; the byte's value is
                // ignored.
                Nstream.Read(buff_back, 0, 1);
                byte[] buff = new byte[buff_size];
                br = new BinaryReader(fs);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                long filelen = fs.Length;
                if (Tclient.Client.Connected)
                {
                    byte[] send_bytes = new byte[buff_size];
                    var ccode = System.Text.Encoding.UTF32.GetBytes(DesFile);
                    Array.Copy(ccode, send_bytes, ccode.Length);
                    Tclient.Client.Send(send_bytes);
                }
                Nstream.Read(buff_back, 0, 1);
                if (Tclient.Client.Connected)
                {
                    byte[] send_bytes = new byte[buff_size];
                    // The length goes as decimal text: 25000 is five characters, or 20 UTF-32
                    // bytes, inside a 10000-byte block.
                    var ccode = System.Text.Encoding.UTF32.GetBytes(filelen.ToString().Trim());
                    Array.Copy(ccode, send_bytes, ccode.Length);
                    Tclient.Client.Send(send_bytes);
                }
                Nstream.Read(buff_back, 0, 1);
                long ll = 0;
                if (filelen > 0)
                {
                    while (ll < filelen)
                    {
                        // Chunks are at most buff_size bytes. inBytes cuts the last chunk to its
                        // real length so no leftover bytes from the previous chunk are sent; 25000
                        // bytes go as 10000, 10000 and 5000.
                        int readLen = br.Read(buff, 0, buff.Length);
                        var inBytes = new byte[readLen];
                        Array.Copy(buff, 0, inBytes, 0, readLen);
                        if (Tclient.Client.Connected)
                            Tclient.Client.Send(inBytes);
                        ll += readLen;
                    }
                    // Zero-length files skip this wait because the receiver sends no final ack for
                    // them.
                    Nstream.Read(buff_back, 0, 1);
                }

                flag = true;
            }
            catch (Exception xe)
            {
                error = xe.Message + " " + xe.StackTrace;
                flag = false;
                throw;
            }
            finally
            {
                if (br != null)
                    br.Close();
                if (fs != null)
                    fs.Close();
            }
            return flag;
        }

        /// <summary>
        /// Receiver side of the text-framed transfer. A one-byte zero send tells the sender to
        /// continue: before the name, after the name, after the length, and after the content when
        /// the length is positive. The received name is the full local path to write, and it is
        /// accepted only when it lies inside targetDir.
        /// </summary>
        public bool ReceiveFile(TcpClient Tclient, NetworkStream Nstream, ref string error, string targetDir)
        {
            bool flag = false;
            FileStream fs = null;
            BinaryWriter bw = null;
            try
            {
                byte[] send_bytes = new byte[1];
                Tclient.Client.Send(send_bytes);
                string des_file = buff_process.get_NS_str(Nstream, buff_size);
                Tclient.Client.Send(send_bytes);
                // Both paths have backslashes changed to the platform separator and are made
                // absolute, with relative paths resolved against the current directory. targetDir
                // gets exactly one trailing separator, so D:\backup2\x is not taken as inside
                // D:\backup. Case is ignored.
                if (!Path.GetFullPath(des_file.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(Path.GetFullPath(targetDir.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new IOException(string.Format("路径{0}不在目标目录内。", des_file));
                if (File.Exists(des_file))
                    File.Delete(des_file);
                var desdir = Path.GetDirectoryName(des_file);
                if (!Directory.Exists(desdir))
                    Directory.CreateDirectory(desdir);
                // CreateNew throws if the file already exists; the delete above removes any
                // existing file first.
                fs = new FileStream(des_file, FileMode.CreateNew, FileAccess.Write);
                bw = new BinaryWriter(fs);
                string filelen = buff_process.get_NS_str(Nstream, buff_size);
                Tclient.Client.Send(send_bytes);
                byte[] buff = new byte[buff_size];
                long i_recv = 0;
                byte[] getzhlen = new byte[400];
                // Convert.ToInt64 throws on a non-numeric length text; the catch fills error and
                // rethrows.
                if (Convert.ToInt64(filelen.ToString().Trim()) > 0)
                {
                    long l_filelen = Convert.ToInt64(filelen);

                    do
                    {
                        // Reads up to buff_size bytes at a time until at least the announced
                        // length is written. A zero read means the peer closed before the end.
                        int rec_bytes = Nstream.Read(buff, 0, buff_size);
                        if (rec_bytes == 0)
                            throw new IOException(@"连接已关闭");
                        bw.Write(buff, 0, rec_bytes);
                        i_recv = i_recv + rec_bytes;
                    } while (i_recv < Convert.ToInt64(filelen));
                    Tclient.Client.Send(send_bytes);
                }
                fs.Flush();
                flag = true;
            }
            catch (Exception xe)
            {
                error = xe.Message + xe.StackTrace;
                flag = false;
                throw;
            }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (fs != null)
                    fs.Close();
            }
            return flag;
        }

        /// <summary>
        /// One-byte scratch for acks read by both SendFile overloads.
        /// </summary>
        private byte[] buff_back = new byte[1];

        //检查标志，如果检查标志不对，则退出
        private byte[] sendFileHead = Encoding.ASCII.GetBytes("file");
        /// <summary>
        /// True when buffer starts with the ASCII bytes of "file"; a shorter buffer gives false.
        /// </summary>
        public bool CheckHead(byte[] buffer)
        {
            if (buffer.Length < sendFileHead.Length)
                return false;
            for (int i = 0; i < sendFileHead.Length; i++)
            {
                if (buffer[i] != sendFileHead[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sender side of the header-framed transfer, paired with the second ReceiveFile and with
        /// SampleReceiveFile. After the receiver's first ack it sends the 12-byte header, "file"
        /// plus the length as 8 BitConverter bytes, together with as much content as fits in the
        /// same buff_size buffer, then the rest in chunks. Exceptions are not caught.
        /// </summary>
        public bool SendFile(TcpClient Tclient, string SourceFile, string DesFile)
        {
            bool flag = false;
            NetworkStream Nstream = Tclient.GetStream();
            using (FileStream fs = new FileStream(SourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Nstream.Read(buff_back, 0, 1);
                byte[] buff;
                buff = new byte[buff_size];
                Array.Copy(sendFileHead, buff, sendFileHead.Length);

                BinaryReader br = new BinaryReader(fs);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                long filelen = fs.Length;

                // An empty file is sent as the 12-byte header alone. The method returns without
                // waiting, because the receiver sends no ack for a zero length.
                if (filelen == 0)
                {
                    Array.Copy(BitConverter.GetBytes(filelen), 0, buff, 4, 8);
                    Tclient.Client.Send(buff, 12, SocketFlags.None);
                    return true;
                }

                //复制文件长度
                var lenbyte = BitConverter.GetBytes(filelen);
                Array.Copy(lenbyte, 0, buff, 4, lenbyte.Length);
                long ll = 0;//发送总长度
                //首包为12字节头加文件内容
                int n = br.Read(buff, lenbyte.Length + 4, buff.Length - lenbyte.Length - 4);
                Tclient.Client.Send(buff, n + 12, SocketFlags.None);
                ll += n;
                // For example, 25000 bytes go as 12+9988, then 10000, then 5012, and ll counts
                // 9988, 19988, 25000. ll grows by what Socket.Send reports, and the same buffer is
                // reused for each read.
                while (ll < filelen)
                {
                    var fileContents = br.Read(buff, 0, buff.Length);
                    var x = Tclient.Client.Send(buff, fileContents, SocketFlags.None);
                    ll += x;
                }
                // Blocks for the receiver's final ack, so the next transfer cannot start before
                // this file is written.
                Nstream.Read(buff_back, 0, 1);
            }
            flag = true;
            return flag;

        }

        /// <summary>
        /// Receiver for the header-framed transfer. It sends "o" to start, deletes any file at
        /// fileName, reads the header and at least the first min(length, 400) content bytes, may
        /// redirect fileName into a restore folder when isQlFile is set, then writes the buffered
        /// bytes and reads the rest. After the content it sends "o" again only when the length is
        /// positive.
        /// </summary>
        public bool ReceiveFile(TcpClient Tclient, string fileName, bool isQlFile)
        {
            bool flag = false;
            FileStream fs = null;
            BinaryWriter bw = null;
            NetworkStream networkStream = Tclient.GetStream();
            byte[] send_bytes = Encoding.ASCII.GetBytes("o");
            Tclient.Client.Send(send_bytes);
            if (File.Exists(fileName))
                File.Delete(fileName);
            byte[] bufferI = new byte[buff_size];
            long bufferLength = 0;

            #region check head
            int l_get = 0;
            // A Read may return fewer bytes than requested, so this loops until the header is
            // complete; l_get can end above 12 if more data has already arrived.
            while (l_get < 12)
            {
                var i_get = networkStream.Read(bufferI, l_get, bufferI.Length - l_get);
                if (i_get == 0)
                    throw new IOException(@"连接已关闭");
                l_get += i_get;
            }
            if (!CheckHead(bufferI))
                throw new Exception(@"错误的文件接收");

            // The length is in header bytes 4 to 11, in BitConverter byte order, as the second
            // SendFile writes it.
            long l_filelen = BitConverter.ToInt64(bufferI, 4);
            // Buffers enough content for QlFile to parse: 400 bytes when the file is larger,
            // otherwise the whole file. A length of 100 gives 112 bytes in total; a length of 5000
            // gives 412.
            long l_len = (l_filelen > 400 ? 412 : l_filelen + 12);
            while (l_get < l_len)
            {
                var i_get = networkStream.Read(bufferI, l_get, bufferI.Length - l_get);
                if (i_get == 0)
                    throw new IOException(@"连接已关闭");
                l_get += i_get;

            }

            byte[] getzhlen = new byte[400];
            #endregion
            #region filetype is qlfile
            if (isQlFile)
            {
                var indexnum = fileName.LastIndexOf(@"ql_index");
                // indexnum + 8 keeps the prefix through the eight characters of "ql_index".
                _indexFilePath = fileName.Substring(0, indexnum + 8);
                _indexFile = Path.Combine(_indexFilePath, @"ql_index.index");
                // A missing ql_index directory means a fresh target. Restore state and the shared
                // ctlFiles are reset, and _preIsDbf is set so the first dbf piece does not open a
                // second checkpoint.
                if (!Directory.Exists(_indexFilePath))
                {
                    Directory.CreateDirectory(_indexFilePath);
                    _restorePoint = null;
                    ctlFiles.Clear();
                    _preIsDbf = true;
                }
                // Copies up to 400 content bytes after the header for QlFile; fewer are copied
                // when the file is shorter.
                Array.Copy(bufferI, 12, getzhlen, 0, (l_get - 12 > 400 ? 400 : l_get - 12));
               
                // The name and offset embedded in the piece, not fileName, decide the dbf handling
                // and the ctlFiles key.
                QlFile ql = new QlFile(getzhlen);

                var getfn = ql.GetfileName();
                var getOffset = ql.Getoffset();
               
                var curFileName = StringUtilities.ExtractFilename(getfn);
                var curFileExtension = StringUtilities.ExtractExtension(getfn);
                //first time, _restorePoint is null,create index file to restore
                if (String.IsNullOrEmpty(_restorePoint))
                {
                    
                    // No restore folder has been chosen yet. If the index file exists, state
                    // resumes from its last entry; otherwise the folder comes from fileName's own
                    // directory and is appended to a new index.
                    if (File.Exists(_indexFile))
                    {
                        InitVarByIndexFile(fileName);
                    }
                    else
                    {
                        CreateIndexByCheckPoint(ref fileName);

                    }
                    

                }

                //文件类型为dbf，说明已经到了checkpoint点，此时需要重置变量,同时建立索引文件

                if (("dbf") == curFileExtension.ToLower())
                {
                    // A dbf piece marks a checkpoint, so the map of ctl targets is emptied. The
                    // first dbf after non-dbf pieces opens a new restore folder from fileName's
                    // directory; consecutive dbf pieces go into the current folder.
                    ctlFiles.Clear();
                    //let it write to checkpoint file
                    //不存在进行checkpoint
                    if (!_preIsDbf)
                    {
                        
                        CreateIndexByCheckPoint(ref fileName);

                    }
                    else
                    {
                        var restorePath = Path.Combine(_indexFilePath, _restorePoint);
                        fileName = Path.Combine(restorePath,StringUtilities.ExtractFilename(fileName));

                    }
                    _preIsDbf = true;
                }
                else
                {
                    //check point result related variable
                    var fileKey = curFileName + getOffset;
                    // The key is the embedded file name followed by its offset. A repeated key
                    // reuses the stored target path, so the piece is written over that file
                    // instead of a new one.
                    var containPre = ctlFiles.ContainsKey(fileKey);
                    if(!String.IsNullOrEmpty(_restorePoint))
                    fileName = Path.Combine(_indexFilePath, _restorePoint +@"\"+StringUtilities.ExtractFilename(fileName));
                    
                   if(!containPre)
                        ctlFiles.Add(fileKey, fileName);
                   else
                        fileName = ctlFiles[fileKey];
                    // Any non-dbf piece ends a run of dbf pieces, so the next dbf starts a new
                    // checkpoint.
                    _preIsDbf = false;
                }
                
                
            }

            #endregion

            // Creates the directory of the target, which may have been redirected, when it is
            // missing.
            var filedir = Path.GetDirectoryName(fileName);
            if (filedir != null && !Directory.Exists(filedir))
                Directory.CreateDirectory(filedir);
            using (fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete))
            {
                bw = new BinaryWriter(fs);
                // Writes the content already buffered, capped at the file length. If 10000 bytes
                // were buffered for a 25000-byte file, 9988 are written; for a 100-byte file, 100.
                int buffer_size0 = (l_filelen > l_get - 12 ? l_get - 12 : (int)l_filelen);
                bw.Write(bufferI, 12, buffer_size0);
                bufferLength += buffer_size0;
                int i_recv = 0;
                if (l_filelen > 0)
                {
                    while (bufferLength < l_filelen)
                    {
                        // Each read asks for at most the bytes still missing, so it never consumes
                        // data past this file.
                        i_recv = (l_filelen - bufferLength) > buff_size ? buff_size : (int)(l_filelen - bufferLength);
                        int rec_bytes = networkStream.Read(bufferI, 0, i_recv);
                        if (rec_bytes == 0)
                            throw new IOException(@"连接已关闭");


                        bw.Write(bufferI, 0, rec_bytes);
                        bufferLength += rec_bytes;
                    }
                    // The final ack is sent only for non-empty files, matching the sender, which
                    // waits for it only then.
                    Tclient.Client.Send(send_bytes);


                }


                fs.Flush();
            }



            flag = true;

            return flag;

        }

        /// <summary>
        /// Uses the same header framing and acks as ReceiveFile but writes straight to fileName
        /// with no ql redirection. The file's directory must already exist, and isQlFile is not
        /// read.
        /// </summary>
        public bool SampleReceiveFile(TcpClient Tclient, string fileName, bool isQlFile)
        {
            bool flag = false;
            FileStream fs = null;
            BinaryWriter bw = null;
            NetworkStream networkStream = Tclient.GetStream();
            byte[] send_bytes = Encoding.ASCII.GetBytes("o");
            Tclient.Client.Send(send_bytes);

            if (File.Exists(fileName))
                File.Delete(fileName);
            byte[] bufferI = new byte[buff_size];
            long bufferLength = 0;

            #region check head
            int l_get = 0;
            while (l_get < 12)
            {
                var i_get = networkStream.Read(bufferI, l_get, bufferI.Length - l_get);
                if (i_get == 0)
                    throw new IOException(@"连接已关闭");
                l_get += i_get;
            }

            if (!CheckHead(bufferI))
                throw new Exception(@"错误的文件接收");

            long l_filelen = BitConverter.ToInt64(bufferI, 4);
            long l_len = (l_filelen > 400 ? 412 : l_filelen + 12);
            while (l_get < l_len)
            {
                var i_get = networkStream.Read(bufferI, l_get, bufferI.Length - l_get);
                if (i_get == 0)
                    throw new IOException(@"连接已关闭");
                l_get += i_get;
            }

            #endregion

            // Because of the delete above, OpenOrCreate starts a new file at fileName.
            using (fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete))
            {
                bw = new BinaryWriter(fs);
                int buffer_size0 = (l_filelen > l_get - 12 ? l_get - 12 : (int)l_filelen);
                bw.Write(bufferI, 12, buffer_size0);
                bufferLength += buffer_size0;
                int i_recv = 0;
                if (l_filelen > 0)
                {
                    while (bufferLength < l_filelen)
                    {
                        i_recv = (l_filelen - bufferLength) > buff_size ? buff_size : (int)(l_filelen - bufferLength);
                        int rec_bytes = networkStream.Read(bufferI, 0, i_recv);
                        if (rec_bytes == 0)
                            throw new IOException(@"连接已关闭");


                        bw.Write(bufferI, 0, rec_bytes);
                        bufferLength += rec_bytes;
                    }
                    Tclient.Client.Send(send_bytes);


                }

                fs.Flush();
            }

            flag = true;
            return flag;

        }


        #region sql checkpoint processing
        /// <summary>
        /// Restores checkpoint state from the index file. The line that ReadAnyLine returns for the
        /// file's length is split on "[*1sp1*]", and its second field becomes the current restore
        /// folder, in the form CreateIndexByCheckPoint writes. It then sets _preIsDbf from the
        /// contents of that restore folder.
        /// </summary>
        private void InitVarByIndexFile(string fileName)
        {
            using (var fsi = new FileStream(_indexFile, FileMode.Open, FileAccess.Read))
            {
                
                FileIndexUtil fiu = new FileIndexUtil(fsi);
                string lastIndexStr = fiu.ReadAnyLine(fsi.Length);
                // Stored with its CRLF so CreateIndexByCheckPoint sees an equal line and does not
                // append the same folder again.
                _lastIndex = lastIndexStr + "\r\n";
                string[] lastIndex = lastIndexStr.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                string restoreFolder = lastIndex[1];
                string restoreFolderPath = Path.Combine(_indexFilePath, restoreFolder);
                string file = StringUtilities.ExtractFilename(fileName);
                string filePath = Path.Combine(restoreFolderPath, file);
                _restorePoint = restoreFolder;
                // If the incoming file already exists in the restore folder, it counts as part of
                // the dbf run.
                if (File.Exists(filePath))
                {
                    _preIsDbf = true;
                }
                else
                {
                    //文件名转换成整数
                    string fileNoext = Path.GetFileNameWithoutExtension(file);
                    string ext = Path.GetExtension(file);
                    // File names here must be integers, or Convert.ToInt32 throws.
                    int fileInt = Convert.ToInt32(fileNoext);
                    string existedFile = null;
                    // Looks downward for the nearest lower-numbered file with the same extension:
                    // for 105 it tries 104, 103 and so on down to 0, and stops at the first that
                    // exists.
                    if (Directory.GetFiles(Path.Combine(_indexFilePath, restoreFolder)).Length > 0)
                        while (fileInt > 0)//找到比此文件小一个的文件,获取文件类型,获取方法：打开该文件的第一个文件名，获取文件类型
                        {
                            string temFile = Path.Combine(restoreFolderPath, (--fileInt) + ext);

                            if (File.Exists(temFile))
                            {
                                existedFile = temFile;
                                break;
                            }
                        }
                    if (!String.IsNullOrEmpty(existedFile))
                    {
                        using (var fs = new FileStream(existedFile, FileMode.Open, FileAccess.Read))
                        {
                            // The found file's own embedded name decides the flag: a dbf extension
                            // means the previous piece was dbf. If no file is found, _preIsDbf
                            // keeps its value.
                            QlFile ql = new QlFile(fs);
                            var getfn = ql.GetfileName();
                            var curFileExtension = StringUtilities.ExtractExtension(getfn);
                            if (("dbf") == curFileExtension.ToLower())
                                _preIsDbf = true;
                            else
                                _preIsDbf = false;

                        }

                    }

                }

            }
          
        }

        /// <summary>
        /// fileName is checkpoint file path
        /// </summary>
        /// <param name="fileName"></param>
        private void CreateIndexByCheckPoint(ref string fileName)
        {
           
            // The restore folder is the last directory of fileName's own path, with trailing
            // backslashes trimmed. fileName is then rewritten to the same file name under
            // _indexFilePath plus that folder.
            string path = StringUtilities.ExtractPath(fileName);
            path = StringUtilities.RTrimText(path, "\\");
            //current restore folder
            _restorePoint = Path.GetFileName(path);
            string directory = Path.Combine(_indexFilePath, _restorePoint);
            fileName = Path.Combine(directory, StringUtilities.ExtractFilename(fileName));
            
            //time string
            string timeStr = _restorePoint.Split('_')[1];

            // The folder name must have a second '_'-separated part in the exact form
            // yyyyMMddHHmmss, or the Split index or ParseExact throws. It is written to the index
            // line as yyyy-MM-dd HH:mm:ss.
            string strDate = DateTime.ParseExact(timeStr, @"yyyyMMddHHmmss", System.Globalization.CultureInfo.CreateSpecificCulture("zh-CN")).ToString(@"yyyy-MM-dd HH:mm:ss");

            string curIndex = strDate + "[*1sp1*]" + _restorePoint + "\r\n";

            // Appends only when the line differs from the last one, so calling this twice for the
            // same folder, as the first-time and dbf paths can, leaves a single entry.
            if(_lastIndex != curIndex)
            {
                File.AppendAllText(_indexFile, curIndex);
                _lastIndex = curIndex;
            }

        }

        #endregion

    }
}
