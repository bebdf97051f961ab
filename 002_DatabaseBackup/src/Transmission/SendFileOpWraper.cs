/*
 * Wraps one TCP connection that carries two kinds of traffic between backup peers. The first is
 * fixed-size frames holding a BinaryFormatter-serialized SendData, each answered by a one-byte
 * reply. The second is file bodies framed by a 12-byte header ("file" plus an Int64 length), with
 * a one-byte handshake before and after the body. A sender's SendAnyData, SendInfo or
 * SampleSendFile must be matched on the other end by ReceiveInfo or ReceiveToSendData and one of
 * the file-receive methods, in the same order. During backup, Ql files are redirected into
 * restore-point folders under a ql_index directory, using per-instance fields and static state
 * shared by every instance.
 */
#region using directives

using System;
using System.Diagnostics.CodeAnalysis;
using DatabaseBackup.LogClass;
using DatabaseBackup.TaskExecute;
using DatabaseBackup.Utilities;
using Oracle.DataAccess.Client;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using DatabaseBackup.TaskClass;

#endregion

namespace DatabaseBackup.Transmission
{
    public class SendFileOpWraper : IDisposable
    {
        /// <summary>
        /// 65536 bytes. It is the size of every file-transfer buffer and the TCP send and receive
        /// buffer size set on each connection.
        /// </summary>
        private const int MaxTcpBuf = UInt16.MaxValue + 1;

        /// <summary>
        /// Passed with _keepAliveInterval to SetKeepAlive whenever a connection is configured.
        /// Changing the properties afterwards has no effect on an already configured socket.
        /// </summary>
        private uint _keepAliveTime = 30000; //Timeout value, in milliseconds. The default value is 30 seconds.
        private uint _keepAliveInterval = 3000;

        private TcpClient _tcpClientNet;
        /// <summary>
        /// Milliseconds to wait for the one-byte reply or an incoming frame before treating the
        /// exchange as failed.
        /// </summary>
        private int _timeOut = 60000;
        /// <summary>
        /// Size of every serialized SendData frame. Both peers must use the same value, because the
        /// full buffer is always sent zero-padded, and ReceiveToSendData reads exactly the
        /// requested count.
        /// </summary>
        private int _bufferSize = 10000;

        private string _error = string.Empty;
        /// <summary>
        /// Captured after each configuration but not read anywhere in this class.
        /// </summary>
        private EndPoint remoteEP;
        /// <summary>
        /// Shared serializer whose binder accepts only SendData, SendDataType and Cmd, so any other
        /// type in an incoming frame fails deserialization.
        /// </summary>
        private readonly BinaryFormatter _bf = new BinaryFormatter { Binder = new SendDataBinder() };
        private readonly ILog _log;
        /// <summary>
        /// Reset by ReConnect and set by ConnectCallback's finally block. This is what lets
        /// ReConnect block until the asynchronous connect has finished.
        /// </summary>
        private readonly EventWaitHandle connectDone = new ManualResetEvent(false);
        /// <summary>
        /// One-byte acknowledgement, value 1, written to the peer. SendAnyData and SendInfo also
        /// pass it as the target of their BeginReceive, so it holds whatever byte the peer replied
        /// with.
        /// </summary>
        private byte[] replyBytes = {1};
        /// <summary>
        /// Scratch buffer for the two acknowledgement bytes that SendFile reads before and after a
        /// file body.
        /// </summary>
        private byte[] buff_back = new byte[1];
        /// <summary>
        /// Four ASCII bytes that open every file header. CheckHead compares against them.
        /// </summary>
        private byte[] sendFileHead = Encoding.ASCII.GetBytes("file");

        /// <summary>
        /// Directory ending in "ql_index" that is derived from the current file name. _indexFile is
        /// the ql_index.index file inside it.
        /// </summary>
        private string _indexFilePath = string.Empty;
        private string _indexFile = string.Empty;
        /// <summary>
        /// Name of the checkpoint folder (under _indexFilePath) that incoming Ql files are
        /// currently redirected into. Null or empty means it must be loaded from the index file or
        /// created.
        /// </summary>
        private string _restorePoint = string.Empty;
        /// <summary>
        /// Whether the previous Oracle Ql record was a data file. A data file arriving after a
        /// non-data record starts a new checkpoint.
        /// </summary>
        private bool _preIsDbf = false;
        /// <summary>
        /// Last checkpoint line written or read, including its trailing CRLF. It stops
        /// CreateIndexByCheckPoint from appending the same line twice.
        /// </summary>
        private string _lastIndex = string.Empty;

        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        public int BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        public UInt32 KeepAliveInterval
        {
            get { return _keepAliveInterval; }
            set { _keepAliveInterval = value; }
        }

        public UInt32 KeepAliveTime
        {
            get { return _keepAliveTime; }
            set { _keepAliveTime = value; }
        }

        private NetworkStream _networkStream;
        private readonly string _ip;
        private readonly string _port;

        public TcpClient TcpClientNet
        {
            get { return _tcpClientNet; }
            set { _tcpClientNet = value; }
        }

        /// <summary>
        /// Connects immediately through Connect. A bad port string or a refused connection
        /// propagates as an exception, so no half-built instance is returned.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Performance", "CA1807:AvoidUnnecessaryStringCreation")]
        public SendFileOpWraper(string ip, string port, ILog log)
        {
            _log = log;
            _ip = ip;
            _port = port;

            Connect();
        }

        /// <summary>
        /// Adopts an already connected client, for example one returned by a listener. The remote
        /// endpoint's address and port are stored so that NewConnect can later dial that same peer.
        /// A disconnected client is rejected with SocketException.
        /// </summary>
        public SendFileOpWraper(TcpClient tcpClientNet, ILog log)
        {
            // A null client fails here with NullReferenceException before anything is assigned.
            if (!tcpClientNet.Connected) throw new SocketException();
            _log = log;
            // Disables Nagle so that the small acknowledgement bytes and frames leave immediately
            // instead of waiting to be coalesced.
            tcpClientNet.Client.NoDelay = true;
            _tcpClientNet = tcpClientNet;

            IPEndPoint roteClient = (IPEndPoint) tcpClientNet.Client.RemoteEndPoint;
            _port = roteClient.Port.ToString(CultureInfo.InvariantCulture);
            _ip = roteClient.Address.ToString();
            _networkStream = tcpClientNet.GetStream();
            _tcpClientNet.Client.SetKeepAlive(_keepAliveTime, _keepAliveInterval);

            _tcpClientNet.ReceiveBufferSize = MaxTcpBuf;
            _tcpClientNet.SendBufferSize = MaxTcpBuf;
            remoteEP = _tcpClientNet.Client.RemoteEndPoint;
        }

        /// <summary>
        /// Builds a new client from _ip and _port and applies the same socket settings as the
        /// adopting constructor. ConnectNet connects synchronously, so a failure throws out of here
        /// rather than leaving Connected false.
        /// </summary>
        public void Connect()
        {
            _tcpClientNet = ConnectNet(_ip, _port, ref _error);
            _tcpClientNet.Client.NoDelay = true;
            if (_tcpClientNet.Connected)
            {
                _tcpClientNet.Client.SetKeepAlive(_keepAliveTime, _keepAliveInterval);
                _networkStream = _tcpClientNet.GetStream();

                _tcpClientNet.ReceiveBufferSize = MaxTcpBuf;
                _tcpClientNet.SendBufferSize = MaxTcpBuf;
                remoteEP = _tcpClientNet.Client.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Same as Dispose. It closes the stream and then the client.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Sends one padded SendData frame and waits up to _timeOut for the one-byte reply. For
        /// Files and Ql types it then streams the file through SendFile, even if the reply timed
        /// out and the connection was replaced. For other types it returns whether the reply
        /// arrived. A SocketException is logged, stored in Error and followed by a reconnect, and
        /// the method returns false.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public bool SendAnyData(SendData sendData)
        {
            var result = false;
            var sendBuffer = new byte[_bufferSize];
            var tempBuffer = CreateProtocol(sendData);
            // If the serialized data is longer than _bufferSize, Array.Copy throws
            // ArgumentException. This happens outside the try, so the exception reaches the
            // caller.
            Array.Copy(tempBuffer, sendBuffer, tempBuffer.Length);
            try
            {
                // Send tcp message
                var Send_done = _tcpClientNet.Client.Send(sendBuffer);
                // readay to receive separated paragraphs
                var ar = _tcpClientNet.Client.BeginReceive(replyBytes, 0, replyBytes.Length, SocketFlags.None,
                    ReceiveCallback, _tcpClientNet.Client);
                // waiting for end 
                ar.AsyncWaitHandle.WaitOne(_timeOut, false);
                // A reply that did not arrive within _timeOut causes the connection to be replaced
                // before any file is sent.
                if (!ar.IsCompleted)
                {
                    NewConnect(ref _tcpClientNet, sendData.CurrentID);
                }
                // SendFile first waits for the receiver's start byte. The receiver must therefore
                // already be inside one of the file-receive methods.
                if (sendData.Types == SendDataType.Files || sendData.Types == SendDataType.Ql)
                {
                    result = SendFile(sendData.Source, sendData.Desc);
                }
                else
                {
                    result = ar.IsCompleted;
                }
            }
            catch (SocketException exp)
            {
                if (_log != null) _log.LogWrite(sendData.CurrentID, exp.ToString());
                _error = exp.ToString();
                NewConnect(ref _tcpClientNet, sendData.CurrentID);
            }
            return result;
        }

        /// <summary>
        /// Streams a file without first sending a SendData frame. It sends nothing and returns
        /// false unless the type is Files or Ql and FileUtilities.CheckFileUsing returns false for
        /// the source path. A null argument throws ArgumentNullException.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public bool SampleSendFile(SendData sendData)
        {
            if (sendData == null) throw new ArgumentNullException("sendData");

            var result = false;

            if (sendData.Types == SendDataType.Files || sendData.Types == SendDataType.Ql)
            {
                long t;
                if (!FileUtilities.CheckFileUsing(sendData.Source, out t))
                {
                    result = SendFile(sendData.Source, sendData.Desc);
                }
            }
            return result;
        }

        /// <summary>
        /// Completion for the one-byte and frame receives. Any error from EndReceive is swallowed,
        /// so callers learn of failure only through IsCompleted and their own timeouts.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            Socket s = (Socket) ar.AsyncState;
            try
            {
                s.EndReceive(ar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same frame exchange as SendAnyData without the file step. It reconnects first if the
        /// client reports itself disconnected. The result is true only when the reply byte arrives
        /// within _timeOut; a timeout is logged and followed by a reconnect.
        /// </summary>
        public bool SendInfo(SendData sendData)
        {
            var result = false;
            var asyncBuffer = new byte[_bufferSize];
            var tempBuffer = CreateProtocol(sendData);
            Array.Copy(tempBuffer, asyncBuffer, tempBuffer.Length);
            try
            {
                if (!TcpClientNet.Connected) NewConnect(ref _tcpClientNet, sendData.CurrentID);
                var Send_done = _tcpClientNet.Client.Send(asyncBuffer);
                var ar = _tcpClientNet.Client.BeginReceive(replyBytes, 0, replyBytes.Length, SocketFlags.None,
                    ReceiveCallback,
                    _tcpClientNet.Client);
                ar.AsyncWaitHandle.WaitOne(_timeOut, false);
                result = ar.IsCompleted;
                if (!result)
                {
                    if (_log != null) _log.LogWrite(sendData.CurrentID, "接收数据超时，已过期  " + GetType());
                    NewConnect(ref _tcpClientNet, sendData.CurrentID);
                }
            }
            catch (SocketException exp)
            {
                if (_log != null) _log.LogWrite(sendData.CurrentID, exp.ToString());
                NewConnect(ref _tcpClientNet, sendData.CurrentID);
            }
            return result;
        }

        /// <summary>
        /// Restore-side receive: Ql bodies are written at the offset their header names, optionally
        /// into restoreNewPath.
        /// </summary>
        public bool ReceiveFileToRestore(string fileName, bool isQlFile, string restoreNewPath)
        {
            var result = ReceiveFileUseRestore(fileName, isQlFile, restoreNewPath);
            return result;
        }

        /// <summary>
        /// Backup-side receive: Ql files are redirected into the current restore-point folder
        /// according to the database type.
        /// </summary>
        public bool ReceiveFileToBackup(string fileName, bool isQlFile, string sid, DataType dataType)
        {
            var result = ReceiveFileUseBackup(fileName, isQlFile, sid, dataType);
            return result;
        }

        /// <summary>
        /// Serializes through the binder-restricted formatter. The returned array is exactly the
        /// serialized length, without padding.
        /// </summary>
        private byte[] CreateProtocol(SendData sendData)
        {
            var ms = new MemoryStream();
            _bf.Serialize(ms, sendData);
            var tempBuffer = ms.ToArray();
            return tempBuffer;
        }

        /// <summary>
        /// Opens a fresh connection to the stored _ip and _port and assigns it through the ref
        /// parameter, which callers pass as _tcpClientNet. It then writes a 10000-byte greeting:
        /// bytes 0–159 hold the 40-character padded marker in UTF-32 (4 bytes per char), and the
        /// UTF-32 bytes of "f" plus taskId follow from offset 160, with zero padding after. Any
        /// exception, including a taskId too long for the buffer, is only logged.
        /// </summary>
        private void NewConnect(ref TcpClient tcpClient, string taskId)
        {
            try
            {
                // With no existing client, nothing is reconnected and the caller keeps the null.
                if (tcpClient == null) return;
                var clientHost = new IPEndPoint(IPAddress.Parse(_ip), Convert.ToInt32(_port));
                tcpClient = new TcpClient();
                tcpClient.Connect(clientHost);
                _networkStream = tcpClient.GetStream();
                var reMsg = new byte[10000];
                var oracleByte = Encoding.UTF32.GetBytes("oraclebackupconnect".PadRight(40, ' '));
                Array.Copy(oracleByte, reMsg, oracleByte.Length);
                var oracleTaskByte = Encoding.UTF32.GetBytes("f" + taskId);
                Array.Copy(oracleTaskByte, 0, reMsg, oracleByte.Length, oracleTaskByte.Length);
                tcpClient.GetStream().Write(reMsg, 0, reMsg.Length);
            }
            catch (Exception exp)
            {
                if (_log != null) _log.LogWrite(null, exp.ToString());
            }
        }

        /// <summary>
        /// Polls each mode with a 50-microsecond timeout and reports the raw socket flags through
        /// the ref parameters. It returns false only when one of the socket calls threw.
        /// </summary>
        public bool checkSocket(ref Socket m_Socket, ref bool isConnected, ref bool isRead, ref bool isWrite,
            ref bool isError, ref int avalSize)
        {
            bool result = true;
            try
            {
                isConnected = m_Socket.Connected;
                isRead = m_Socket.Poll(50, SelectMode.SelectRead);
                avalSize = m_Socket.Available;
                isWrite = m_Socket.Poll(50, SelectMode.SelectWrite);
                isError = m_Socket.Poll(50, SelectMode.SelectError);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reports a live connection. It is false if polling failed, the socket is not connected,
        /// an error is pending, or the socket is readable with zero bytes available, which is how a
        /// peer's orderly close shows up under Poll.
        /// </summary>
        public bool CheckConnect(Socket socket)
        {
            var result = true;
            var isConnect = false;
            var isRead = false;
            var isWrite = false;
            var isError = false;
            var availSize = 0;
            result = checkSocket(ref socket, ref isConnect, ref isRead, ref isWrite, ref isError, ref availSize);
            if (!result || !isConnect || isError || (isRead && availSize == 0)) return false;

            return true;
        }

        /// <summary>
        /// Reconnects the existing socket inside tcpClient and reports the socket's Connected state
        /// afterwards. The wait on connectDone has no timeout, so this call blocks until
        /// ConnectCallback runs. If BeginConnect throws synchronously, the wait is skipped and the
        /// exception's error code decides what happens next.
        /// </summary>
        public bool ReConnect(TcpClient tcpClient, string ip, int port)
        {
            var client = tcpClient.Client;
            try
            {
                connectDone.Reset();
                // Connect to the remote endpoint.
                IAsyncResult results = client.BeginConnect(ip, port, ConnectCallback, client);

                connectDone.WaitOne();
            }
            catch (SocketException expWhiletry)
            {
                // in use
                if (expWhiletry.ErrorCode == 10056)
                {
                    try
                    {
                        SocketAsyncEventArgs e = new SocketAsyncEventArgs();
                        e.DisconnectReuseSocket = true;
                        client.DisconnectAsync(e);
                    }
                    catch
                    {
                    }
                }
                    // unable to connect to specific port
                else if (expWhiletry.ErrorCode == 10061)
                {
                }
                else if (expWhiletry.ErrorCode == 10060)
                {
                }
                else
                {
                    // For error codes other than the three handled above, it pauses one second
                    // before reporting the result.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch
            {
            }
            if (client.Connected)
            {
                //连接成功
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finishes the asynchronous connect started by ReConnect. Whatever happens, the finally
        /// block signals connectDone so that ReConnect cannot wait forever on this callback.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            // Retrieve the socket from the state object.
            Socket client = (Socket) ar.AsyncState;

            try
            {
                // Complete the connection.
                client.EndConnect(ar);
            }
#pragma warning disable 168
            catch (SocketException socketExp)
            {
                // For this error code it enables address reuse and binds the socket to the remote
                // endpoint. An exception from these calls still leaves through the finally block
                // that sets connectDone.
                if (socketExp.ErrorCode == 10048)
                {
                    client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.Bind(client.RemoteEndPoint);
                }
            }
#pragma warning restore 168
            catch
            {
            }
            finally
            {
                // Signal that the connection has been made.
                connectDone.Set();
            }
        }
#pragma warning disable 168
        /// <summary>
        /// Waits up to _timeOut for one receive into a _bufferSize buffer. On completion it sends
        /// the reply byte and then deserializes a SendData from the start of the buffer. It returns
        /// null on timeout or on any exception, including a frame that arrived only partly in that
        /// single receive.
        /// </summary>
        public SendData ReceiveInfo()
        {
            SendData sendData = null;
            try
            {
                var receiveBuffer = new byte[_bufferSize];
                var ar = _tcpClientNet.Client.BeginReceive(receiveBuffer, 0, _bufferSize, SocketFlags.None,
                    ReceiveCallback, TcpClientNet.Client);
                var timeout = ar.AsyncWaitHandle.WaitOne(_timeOut,
                    false);
                // WaitOne returns true when the receive completed in time, despite the variable's
                // name.
                if (timeout)
                {
                    _tcpClientNet.Client.Send(replyBytes);
                    var ms = new MemoryStream(receiveBuffer);
                    var bf = new BinaryFormatter { Binder = new SendDataBinder() };
                    sendData = (SendData) bf.Deserialize(ms);
                }
            }
            catch
            {
            }
            return sendData;
        }
#pragma warning restore 168

        /// <summary>
        /// Blocking counterpart of ReceiveInfo. It reads exactly wantSize bytes, which must equal
        /// the sender's frame size (BufferSize, 10000 by default), then deserializes and
        /// acknowledges. If the stream ends early it throws instead of returning null, and no
        /// acknowledgement is sent.
        /// </summary>
        public SendData ReceiveToSendData(int wantSize)
        {
            SendData sendData = null;
            var receiveBuffer = new byte[wantSize];
            var receiveTotalLength = 0;
            receiveTotalLength = _networkStream.Read(receiveBuffer, 0, receiveBuffer.Length);
            while (receiveTotalLength < wantSize)
            {
                var haveReadLength = _networkStream.Read(receiveBuffer, receiveTotalLength,
                    wantSize - receiveTotalLength);
                // A zero-byte read means the peer closed the connection, so the loop stops to
                // avoid spinning.
                if (haveReadLength == 0)
                {
                    break;
                }
                receiveTotalLength += haveReadLength;
            }

            if (receiveTotalLength == wantSize)
            {
                using (var ms1 = new MemoryStream(receiveBuffer))
                {
                    sendData = (SendData) _bf.Deserialize(ms1);
                }
                _networkStream.Write(replyBytes, 0, replyBytes.Length);
            }
            else throw new Exception("网络断开或接收数据错误");

            return sendData;
        }

        /// <summary>
        /// Reads until wantSize bytes are in receiveBuffer or the stream ends, then always writes
        /// the reply byte. It returns the count actually read, which is below wantSize only when
        /// the peer closed. Bytes still pending on the socket before or after the reply are logged.
        /// </summary>
        public int ReceiveBytes(byte[] receiveBuffer, int wantSize)
        {
            var receiveStream = _networkStream;
            int haveReadLength = 0;
            haveReadLength = receiveStream.Read(receiveBuffer, 0, wantSize);
            while (haveReadLength < wantSize)
            {
                var len = receiveStream.Read(receiveBuffer, haveReadLength, wantSize - haveReadLength);
                if (len == 0)
                {
                    break;
                }
                haveReadLength += len;
            }
            if (TcpClientNet.Available != 0)
                LogManager.GetInstance().LogWrite(null, "tcp未读取1:" + TcpClientNet.Available);
            receiveStream.Write(replyBytes, 0, replyBytes.Length);
            if (TcpClientNet.Available != 0)
                LogManager.GetInstance().LogWrite(null, "tcp未读取2:" + TcpClientNet.Available);
            return haveReadLength;
        }

        /// <summary>
        /// Connects synchronously and returns the client. The error parameter is never written. A
        /// refused connection throws SocketException and a non-numeric port throws FormatException.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public TcpClient ConnectNet(string remoteip, string port, ref string error)
        {
            var clientNet = new TcpClient();
            clientNet.Client.Connect(remoteip, Convert.ToInt32(port));
            return clientNet;
        }

        /// <summary>
        /// True when the buffer starts with the four bytes of sendFileHead. A buffer shorter than
        /// four bytes is rejected.
        /// </summary>
        private bool CheckHead(byte[] head)
        {
            if (head.Length < sendFileHead.Length) return false;
            for (var i = 0; i < sendFileHead.Length; i++)
            {
                if (head[i] != sendFileHead[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Wire order: wait for the receiver's start byte, send the 12-byte header ("file" plus the
        /// file length as a little-endian-on-x86 Int64 from BitConverter) together with the first
        /// file bytes, send the rest in chunks of up to 65536 bytes, then wait for the receiver's
        /// final byte. It returns true whenever no exception is thrown.
        /// </summary>
        private bool SendFile(string SourceFile, string DesFile) // SourceFile:本地资源文件名  DesFile:目标资源文件名
        {
            bool result;
            FileStream sendFileStream = null;
            BinaryReader sendBinaryReader = null;
            NetworkStream wangLuo = _tcpClientNet.GetStream();
            // FileShare.ReadWrite lets the file be opened while another process still writes to
            // it. The length is taken once, so later growth is not sent.
            sendFileStream = new FileStream(SourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            try
            {
                wangLuo.Read(buff_back, 0, 1);
                var sendTotalBytes = new byte[MaxTcpBuf];
                Array.Copy(sendFileHead, sendTotalBytes, sendFileHead.Length);
                sendBinaryReader = new BinaryReader(sendFileStream);
                sendBinaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
                var fileLen = sendFileStream.Length;
                var headbyte = BitConverter.GetBytes(fileLen);
                Array.Copy(headbyte, 0, sendTotalBytes, 4, headbyte.Length);
                long sendLen = 0;
                // The first chunk fills the buffer after the 12 header bytes. For example, a
                // 100-byte file sends 112 bytes here and skips the loop; a 100000-byte file sends
                // 65524 bytes of content first.
                var l = sendBinaryReader.Read(sendTotalBytes, headbyte.Length + 4, sendTotalBytes.Length - headbyte.Length - 4); //目的是进行首次资源情况信息的发送
                _tcpClientNet.Client.Send(sendTotalBytes, l + 12, SocketFlags.None);
                sendLen += l;

                while (sendLen < fileLen) //通过检查发送总长度和发送文件总长度的大小关系来决定循环。
                {
                    var lenSend = sendBinaryReader.Read(sendTotalBytes, 0, sendTotalBytes.Length);
                    var _lenSend = _tcpClientNet.Client.Send(sendTotalBytes, lenSend, SocketFlags.None);
                    sendLen += _lenSend;
                }
                wangLuo.Read(buff_back, 0, 1);
            }
            finally
            {
                sendFileStream.Dispose();
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Setter lowercases, and comparisons in the Ql handling use lowercased extensions, so
        /// matching is case-insensitive. Assigning null throws NullReferenceException.
        /// </summary>
        public string DbfExtention
        {
            get { return dbfExtention; }
            set { dbfExtention = value.ToLower(); }
        }

        public string CtlExtention
        {
            get { return ctlExtention; }
            set { ctlExtention = value.ToLower(); }
        }

        private string dbfExtention = "dbf";
        private string ctlExtention = "ctl";
        /// <summary>
        /// Static, so it is shared by every instance and thread. It maps a control-file name plus
        /// offset to the path the first such record was written to.
        /// </summary>
        public static Dictionary<string, string> ctlFiles = new Dictionary<string, string>();

        /// <summary>
        /// Backup receive. It sends the start byte, deletes any existing file at the given path,
        /// reads at least the 12-byte header and checks its "file" prefix. For Ql files it buffers
        /// up to 400 more bytes so that the Oracle or SQL Server handler can parse the Ql header
        /// and possibly rewrite the destination path. It then writes the full body and sends the
        /// final byte. Closed connections and bad headers throw.
        /// </summary>
        private bool ReceiveFileUseBackup(string fileName, bool isQlFile, string sid, DataType dataType)
        {
            bool result;

            FileStream receiveFStream = null;
            BinaryWriter receiveBWriter = null;
            NetworkStream wangLuo = _tcpClientNet.GetStream();
            _tcpClientNet.Client.Send(replyBytes); //发送签名 开始传送文件
            if (File.Exists(fileName)) File.Delete(fileName); //删除文件
            var receiveTotalBytes = new byte[MaxTcpBuf];
            long receiveLen = 0;
            var receiveTotalLen = 0;
            int receivedByte = 0;
            // One read may return more than 12 bytes, so any extra body bytes already in the
            // buffer are written first below.
            while (receiveTotalLen < 12)
            {
                receivedByte = wangLuo.Read(receiveTotalBytes, receiveTotalLen,
                    receiveTotalBytes.Length - receiveTotalLen);
                if (receivedByte == 0) throw new IOException("连接已关闭");
                receiveTotalLen += receivedByte;
            }

            //检查头文件
            if (!CheckHead(receiveTotalBytes)) throw new Exception("错误的文件接收");
            var fileLength = BitConverter.ToInt64(receiveTotalBytes, 4);

            if (isQlFile)
            {
                // Buffers the first min(fileLength, 400) body bytes after the header. For example,
                // a 50-byte body needs 62 bytes in total, and anything larger needs 412.
                long startIndex = fileLength > 400 ? 412 : fileLength + 12;
                while (receiveTotalLen < startIndex)
                {
                    receivedByte = wangLuo.Read(receiveTotalBytes, receiveTotalLen,
                        receiveTotalBytes.Length - receiveTotalLen);
                    if (receivedByte == 0) throw new IOException("连接已关闭");
                    receiveTotalLen += receivedByte;
                }

                if (dataType == DataType.Oracle) ProcessOracleQl(ref fileName, receiveTotalLen, receiveTotalBytes);
                else if (dataType == DataType.SqlServer)
                    ProcessSqlServerQl(ref fileName, receiveTotalLen, receiveTotalBytes, fileLength);
            }

            string tempPath = Path.GetDirectoryName(fileName);
            if (tempPath != null && !Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath); //创建目录

            // OpenOrCreate does not truncate. The original path was deleted above, but a path
            // rewritten by the Ql handling may already exist, and it is then overwritten from its
            // start.
            using (receiveFStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete))
            {
                receiveBWriter = new BinaryWriter(receiveFStream);
                // Writes the body bytes that arrived with the header, capped at fileLength. With
                // 412 bytes received for a 100000-byte file, 400 are written here and the loop
                // fetches the remaining 99600 in reads of up to 65536 bytes.
                var pLen = fileLength > receiveTotalLen - 12
                    ? receiveTotalLen - 12
                    : (int) fileLength;
                receiveBWriter.Write(receiveTotalBytes, 12, pLen);
                receiveLen += pLen;

                var readLength = 0;
                if (fileLength > 0)
                {
                    while (receiveLen < fileLength) //通过检查发送总长度和发送文件总长度的大小关系来决定循环。
                    {
                        readLength = fileLength - receiveLen > MaxTcpBuf
                            ? MaxTcpBuf
                            : (int) (fileLength - receiveLen);
                        var recievedLen = wangLuo.Read(receiveTotalBytes, 0, readLength);
                        if (recievedLen == 0) throw new IOException("连接已关闭");
                        receiveBWriter.Write(receiveTotalBytes, 0, recievedLen);
                        receiveLen += recievedLen;
                    }
                }
                _tcpClientNet.Client.Send(replyBytes); //空文件也回应
                receiveBWriter.Flush();
                receiveFStream.Flush();
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Places SQL Server Ql files. After an 8192-byte ldf record is followed immediately by an
        /// 8192-byte mdf record, the next file starts a new checkpoint from its own folder and
        /// keeps its path. Every other file is redirected into the current restore-point folder,
        /// after that point has been loaded from the index or created if unknown. The pairing is
        /// tracked in static flags, so it spans instances.
        /// </summary>
        private void ProcessSqlServerQl(ref string fileName, int readTotalLen, byte[] tempBuffer, long fileLength)
        {
            #region 适配ql_index应还原的点
            var lastSpPath = fileName.LastIndexOf("ql_index");
            // The prefix runs through the end of the last "ql_index" in the path; 8 is that word's
            // length.
            _indexFilePath = fileName.Substring(0, lastSpPath + 8);
            _indexFile = Path.Combine(_indexFilePath, "ql_index.index");

            if (!Directory.Exists(_indexFilePath))
            {
                Directory.CreateDirectory(_indexFilePath);
                _restorePoint = null;
            }

            if (lastIs8192MDF && lastIs8192LDF)
            {
                CreateIndexByCheckPoint(fileName);
                lastIs8192LDF = false;
                lastIs8192MDF = false;
            }
            else
            {
                if (string.IsNullOrEmpty(_restorePoint))
                {
                    if (File.Exists(_indexFile))
                    {
                        InitVarByIndexFile(fileName);
                    }
                    else
                    {
                        CreateIndexByCheckPoint(fileName);
                    }
                }
                // Only bodies of 8193 to 8999 bytes are parsed as Ql headers. Any other size
                // clears both flags, breaking an ldf/mdf pair.
                if (fileLength > 8192 && fileLength < 9000)
                {
                    byte[] contentPart;
                    contentPart = new byte[400];

                    Array.Copy(tempBuffer, 12, contentPart, 0, readTotalLen > 412 ? 400 : readTotalLen - 12);
                    var qlFile = new QlFile(contentPart);
                    var tempfilename = qlFile.GetfileName();
                    var offset = qlFile.Getoffset();
                    var length = qlFile.Getlength();

                    var singleFilename = StringUtilities.ExtractFilename(tempfilename);
                    var extension = StringUtilities.ExtractExtension(tempfilename);
                    // An mdf record keeps the pair going only when the previous record was an
                    // 8192-byte ldf. Any other record clears both flags before the ldf check below
                    // can set the ldf flag again.
                    if ("mdf" == extension.ToLower() && length == 8192 && lastIs8192LDF)
                    {
                        lastIs8192MDF = true;
                    }
                    else
                    {
                        lastIs8192LDF = false;
                        lastIs8192MDF = false;
                    }
                    if ("ldf" == extension.ToLower() && length == 8192)
                        lastIs8192LDF = true;
                }
                else
                {
                    lastIs8192LDF = false;
                    lastIs8192MDF = false;
                }

                var preFolder = Path.Combine(_indexFilePath, _restorePoint);
                fileName = Path.Combine(preFolder, StringUtilities.ExtractFilename(fileName));
            }

            #endregion
        }

        /// <summary>
        /// Places Oracle Ql files. A data-file record following a non-data record starts a new
        /// checkpoint from its own folder. Consecutive data files are redirected into the current
        /// restore-point folder. Non-data records go into that folder too, and control-file records
        /// with the same name and offset are routed to the path of their first occurrence.
        /// </summary>
        private void ProcessOracleQl(ref string fileName, int readTotalLen, byte[] tempBuffer)
        {
            #region 适配ql_index应还原的点

            var lastSpPath = fileName.LastIndexOf("ql_index");
            _indexFilePath = fileName.Substring(0, lastSpPath + 8);
            _indexFile = Path.Combine(_indexFilePath, "ql_index.index");

            // A newly created ql_index directory resets the restore point and the shared ctlFiles
            // map, and marks the previous record as a data file. The first data file therefore
            // joins a checkpoint instead of starting one.
            if (!Directory.Exists(_indexFilePath))
            {
                Directory.CreateDirectory(_indexFilePath);
                _restorePoint = null;
                ctlFiles.Clear();
                _preIsDbf = true;
            }

            byte[] contentPart;
            contentPart = new byte[400];

            // Copies up to 400 header bytes. With a shorter body, the rest of contentPart stays
            // zero.
            Array.Copy(tempBuffer, 12, contentPart, 0, readTotalLen > 412 ? 400 : readTotalLen - 12);
            var qlFile = new QlFile(contentPart);
            var tempfilename = qlFile.GetfileName();
            var offset = qlFile.Getoffset();

            var singleFilename = StringUtilities.ExtractFilename(tempfilename);
            var extension = StringUtilities.ExtractExtension(tempfilename);

            if (string.IsNullOrEmpty(_restorePoint))
            {
                if (File.Exists(_indexFile))
                {
                    InitVarByIndexFile(fileName);
                }
                else
                {
                    CreateIndexByCheckPoint(fileName);
                }
            }

            if (dbfExtention == extension.ToLower())
            {
                // Each data file clears the control-file map, so deduplication only applies among
                // control files after the latest data file.
                ctlFiles.Clear(); //新的一次备份
                if (!_preIsDbf)
                {
                    CreateIndexByCheckPoint(fileName);
                }
                else
                {
                    var preFolder = Path.Combine(_indexFilePath, _restorePoint);
                    fileName = Path.Combine(preFolder, StringUtilities.ExtractFilename(fileName));
                }
                _preIsDbf = true;
            }
            else
            {
                // Non-data records keep their own path when no restore point is known.
                if (!string.IsNullOrEmpty(_restorePoint))
                    fileName = Path.Combine(_indexFilePath,
                        _restorePoint + "\\" + StringUtilities.ExtractFilename(fileName));
                if (ctlExtention == extension.ToLower())
                {
                    // Key is name plus offset. A repeat of the same key reuses the stored path, so
                    // its bytes overwrite the first copy.
                    var key = singleFilename + offset;
                    var hadValue = ctlFiles.ContainsKey(key);
                    if (!hadValue) ctlFiles.Add(key, fileName);
                    else
                        fileName = ctlFiles[key];
                }
                _preIsDbf = false;
            }

            #endregion
        }

        /**
         * 不会抽取 ql的文件，并且 不会判断
        **/
        public bool SampleReceiveFile(string fileName, bool isQlFile)
        {
            bool result;

            FileStream receiveFStream = null;
            BinaryWriter receiveBWriter = null;
            NetworkStream wangLuo = _tcpClientNet.GetStream();
            _tcpClientNet.Client.Send(replyBytes); //发送签名 开始传送文件
            if (File.Exists(fileName)) File.Delete(fileName); //删除文件
            var receiveTotalBytes = new byte[MaxTcpBuf];
            long receiveLen = 0;
            var receiveTotalLen = 0;
            int receivedByte = 0;
            while (receiveTotalLen < 12)
            {
                receivedByte = wangLuo.Read(receiveTotalBytes, receiveTotalLen,
                    receiveTotalBytes.Length - receiveTotalLen);
                if (receivedByte == 0) throw new IOException("连接已关闭");
                receiveTotalLen += receivedByte;
            }

            var fileLength = BitConverter.ToInt64(receiveTotalBytes, 4);

            var tempPath = Path.GetDirectoryName(fileName);
            if (tempPath != null && !Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
            //创建目录

            using (receiveFStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete))
            {
                receiveBWriter = new BinaryWriter(receiveFStream);
                var pLen = fileLength > receiveTotalLen - 12
                    ? receiveTotalLen - 12
                    : (int) fileLength;
                receiveBWriter.Write(receiveTotalBytes, 12, pLen);
                receiveLen += pLen;

                int readLength = 0;
                if (fileLength > 0)
                {
                    while (receiveLen < fileLength) //通过检查发送总长度和发送文件总长度的大小关系来决定循环。
                    {
                        readLength = fileLength - receiveLen > MaxTcpBuf
                            ? MaxTcpBuf
                            : (int) (fileLength - receiveLen);
                        var recievedLen = wangLuo.Read(receiveTotalBytes, 0, readLength);
                        if (recievedLen == 0) throw new IOException("连接已关闭");
                        receiveBWriter.Write(receiveTotalBytes, 0, recievedLen);
                        receiveLen += recievedLen;
                    }
                }
                _tcpClientNet.Client.Send(replyBytes); //空文件也回应
                receiveBWriter.Flush();
                receiveFStream.Flush();
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Restore receive. For Ql files the header bytes choose the destination file (the Ql
        /// header's own name, or that name under restoreNewPath), the write offset and where
        /// content starts in the body. Only the content part is written, at that offset, into a
        /// file that is not truncated. Non-Ql files are written whole from position 0.
        /// </summary>
        private bool ReceiveFileUseRestore(string fileName, bool isQlFile, string restoreNewPath)
        {
            bool result;

            FileStream receiveFStream = null;
            BinaryWriter receiveBWriter = null;
            var wangLuo = _tcpClientNet.GetStream();
            _tcpClientNet.Client.Send(replyBytes); //发送签名 开始传送文件
            // Deletion uses the caller's path. A Ql destination taken from the header is not
            // deleted, and the slice is written into it.
            if (File.Exists(fileName)) File.Delete(fileName); //删除文件
            var receiveTotalBytes = new byte[MaxTcpBuf];
            long receiveLen = 0;
            var receiveTotalLen = 0;
            int receivedByte = 0;
            while (receiveTotalLen < 12)
            {
                receivedByte = wangLuo.Read(receiveTotalBytes, receiveTotalLen,
                    receiveTotalBytes.Length - receiveTotalLen);
                if (receivedByte == 0) throw new IOException("连接已关闭");
                receiveTotalLen += receivedByte;
            }

            //检查头文件
            if (!CheckHead(receiveTotalBytes)) throw new Exception("错误的文件接收");
            var fileLength = BitConverter.ToInt64(receiveTotalBytes, 4);
            long offset = 0;
            int contentIndex = 0;

            if (isQlFile)
            {
                long startIndex = fileLength > 400 ? 412 : fileLength + 12;
                while (receiveTotalLen < startIndex)
                {
                    receivedByte = wangLuo.Read(receiveTotalBytes, receiveTotalLen,
                        receiveTotalBytes.Length - receiveTotalLen);
                    if (receivedByte == 0) throw new IOException("连接已关闭");
                    receiveTotalLen += receivedByte;
                }

                var contentPart = new byte[400];
                Array.Copy(receiveTotalBytes, 12, contentPart, 0, startIndex - 12);
                var qlFile = new QlFile(contentPart);
                
                if (!String.IsNullOrEmpty(restoreNewPath))
                {
                    var tempfilename = qlFile.GetfileName();
                    fileName = Path.Combine(restoreNewPath, StringUtilities.ExtractFilename(tempfilename));
                }
                else
                    fileName = qlFile.GetfileName();
                
                offset = qlFile.Getoffset();
                contentIndex = qlFile.GetcontentStartIndex();
                // Only the content after the Ql header is counted. For example, a 10000-byte body
                // with content starting at 300 gives 9700 bytes to write.
                fileLength = fileLength - contentIndex;
            }

            var tempPath = StringUtilities.ExtractPath(fileName);
            if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
            //创建目录

            using (
                receiveFStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                receiveBWriter = new BinaryWriter(receiveFStream);
                var stream = receiveBWriter.BaseStream;
                stream.Position = offset;
                // Skips the Ql header bytes already buffered. With 412 bytes received and
                // contentIndex 300, it writes 100 bytes here and reads the other 9600 in the loop.
                var pLen = fileLength > receiveTotalLen - contentIndex - 12
                    ? receiveTotalLen - contentIndex - 12
                    : (int) fileLength;
                receiveBWriter.Write(receiveTotalBytes, contentIndex + 12, pLen);
                receiveLen += pLen;

                int readLength = 0;
                if (fileLength > 0)
                {
                    while (receiveLen < fileLength) //通过检查发送总长度和发送文件总长度的大小关系来决定循环。
                    {
                        readLength = fileLength - receiveLen > MaxTcpBuf
                            ? MaxTcpBuf
                            : (int) (fileLength - receiveLen);
                        var recievedLen = wangLuo.Read(receiveTotalBytes, 0, readLength);
                        if (recievedLen == 0) throw new IOException("连接已关闭");
                        receiveBWriter.Write(receiveTotalBytes, 0, recievedLen);
                        receiveLen += recievedLen;
                    }
                }
                _tcpClientNet.Client.Send(replyBytes); //空文件也回应
                receiveFStream.Flush();
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Restores checkpoint state from ql_index.index when there is no restore point in memory.
        /// The returned line is taken as the latest checkpoint, and its second "[*1sp1*]" field
        /// becomes _restorePoint. If the incoming file already exists in that folder, the previous
        /// record counts as a data file. Otherwise the nearest lower-numbered sibling decides
        /// _preIsDbf and can set the static ldf flag.
        /// </summary>
        private void InitVarByIndexFile(string fileName)
        {
            #region 如果文件已经存在，则重新初使化ctlFiles和_restorePoint，_preIsDbf

            string lastIndex; //获取最后一个检查点
            FileIndexUtil util;
            using (FileStream readIndexFile = new FileStream(_indexFile, FileMode.Open, FileAccess.Read))
            {
                util = new FileIndexUtil(readIndexFile);
                lastIndex = util.ReadAnyLine(readIndexFile.Length);

                // An empty index leaves all state unchanged. Callers then redirect into a folder
                // named by a null or empty restore point.
                if (string.IsNullOrEmpty(lastIndex)) return;
            }
            _lastIndex = lastIndex + "\r\n";
            string[] splitedCheckPointInfo = lastIndex.Split(new[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            var lastPoint = splitedCheckPointInfo[1];
            var savePath = Path.Combine(_indexFilePath, lastPoint);
            string filePath = Path.Combine(savePath, StringUtilities.ExtractFilename(fileName));
            _restorePoint = lastPoint;
            if (File.Exists(filePath))
            {
                _preIsDbf = true;
            }
            else
            {
                string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string extensionStr = Path.GetExtension(filePath);
                // This branch requires numeric file names, because Convert.ToInt32 throws
                // otherwise. For 15.ql it tries 14.ql, 13.ql and so on down to 0.ql and stops at
                // the first one that exists.
                int orderNo = Convert.ToInt32(filenameWithoutExtension);
                string partFile = null;
                if (Directory.GetFiles(Path.Combine(_indexFilePath, lastPoint)).Length > 0)
                    while (orderNo > 0)
                    {
                        string tempPath = Path.Combine(savePath, (--orderNo) + extensionStr);
                        if (File.Exists(tempPath))
                        {
                            partFile = tempPath;
                            break;
                        }
                    }
                if (!string.IsNullOrEmpty(partFile))
                {
                    var streamFile = new FileStream(partFile, FileMode.Open, FileAccess.Read);
                    try
                    {
                        var qlFile = new QlFile(streamFile);
                        var filename = qlFile.GetfileName();
                        var ext = StringUtilities.ExtractExtension(filename);
                        if (dbfExtention == ext.ToLower()) _preIsDbf = true;
                        else _preIsDbf = false;

                        if ("ldf" == ext.ToLower() && qlFile.Getlength() == 8192)
                        {
                            lastIs8192LDF = true;
                        }
                    }
                    finally
                    {
                        streamFile.Dispose();
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Makes the folder containing fileName the current restore point. It appends "yyyy-MM-dd
        /// HH:mm:ss[*1sp1*]folder" plus CRLF to the index file, unless that exact line was the last
        /// one read or written. The folder name's second '_'-separated part must be exactly 14
        /// digits in yyyyMMddHHmmss form; otherwise Split indexing or ParseExact throws.
        /// </summary>
        private void CreateIndexByCheckPoint(string fileName)
        {
            var point = StringUtilities.ExtractPath(fileName);
            point = StringUtilities.RTrimText(point, Path.DirectorySeparatorChar.ToString());
            _restorePoint = Path.GetFileName(point);
            //将检查点写入记录文件
            string fileNam = _restorePoint.Split('_')[1];

            IFormatProvider culture = CultureInfo.CreateSpecificCulture("zh-CN");
            var checkDate = DateTime.ParseExact(fileNam, "yyyyMMddHHmmss", culture)
                                    .ToString("yyyy-MM-dd HH:mm:ss");

            var checkPoint = checkDate + "[*1sp1*]" + _restorePoint + "\r\n";
            if (_lastIndex != checkPoint)
            {
                File.AppendAllText(_indexFile, checkPoint);
                _lastIndex = checkPoint;
            }
        }

        /// <summary>
        /// Appends a "[*1sp1*]name[*2sp2*]length" entry to the checkpoint index. If the index path
        /// is not yet known, it is derived from the first field of sourceData through an older
        /// "&lt;field&gt;_index.index" file in targetPath. The index file must already exist and
        /// hold at least 2 bytes, or the open or the seek throws.
        /// </summary>
        public void BackupFileGrow(string fileName, string fileLength, string sourceData, string targetPath)
        {
            if (string.IsNullOrEmpty(_indexFile))
            {
                string[] splitedCheckPointInfo = sourceData.Split(new[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                var backupTime = splitedCheckPointInfo[0];
                var indexFileName = backupTime + "_index.index";
                var oldQlIndex = Path.Combine(targetPath, indexFileName);
                // When that older index is missing, _indexFile stays empty and opening it below
                // throws.
                if (File.Exists(oldQlIndex))
                {
                    using (var oldQlReadStream = new FileStream(oldQlIndex, FileMode.Open, FileAccess.Read))
                    {
                        FileIndexUtil qlIndex = new FileIndexUtil(oldQlReadStream);

                        var fileInfo = qlIndex.ReadAnyLine(oldQlReadStream.Length);
                        var restorePoint = fileInfo.Split(new[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries)[1];

                        _indexFilePath = Path.Combine(targetPath, restorePoint + "\\ql_index");
                        _indexFile = Path.Combine(_indexFilePath, "ql_index.index");
                    }
                }
            }

            using (var qlWriteFile = new FileStream(_indexFile, FileMode.Open, FileAccess.ReadWrite))
            {
                var writeSwt = new StreamWriter(qlWriteFile) { NewLine = "\r\n" };

                //写入数据
                //-2指从文件末尾向前移动 2 个字节
                qlWriteFile.Seek(-2, SeekOrigin.End);
                var sample = new byte[2];
                qlWriteFile.Read(sample, 0, 2);
                // A trailing CRLF is overwritten, so the entry extends the last line. "t[*1sp1*]p"
                // plus CRLF becomes "t[*1sp1*]p[*1sp1*]a.ql[*2sp2*]123" plus CRLF. Otherwise the
                // entry is written after the two bytes just read.
                if (sample[0] == '\r' && sample[1] == '\n')
                {
                    qlWriteFile.Seek(-2, SeekOrigin.End);
                    //在这个数据文件的尾部写入如下内容  
                    writeSwt.WriteLine("{0}{1}{2}{3}", "[*1sp1*]" , fileName, "[*2sp2*]", fileLength);
                }
                else
                {
                    //在这个数据文件的尾部写入如下内容  
                    writeSwt.WriteLine("{0}{1}{2}{3}", "[*1sp1*]", fileName, "[*2sp2*]", fileLength);
                }

                //添加显式 Flush，确保没有东西留在文件流中
                writeSwt.Flush();
            }
        }

        /// <summary>
        /// Closes the stream before the client. Both checks allow repeated calls, and later sends
        /// or receives on this instance fail.
        /// </summary>
        public void Dispose()
        {
            if (_networkStream != null)
            {
                _networkStream.Close();
            }
            if (_tcpClientNet != null)
            {
                _tcpClientNet.Close();
            }
        }

        /// <summary>
        /// Static pairing state for SQL Server Ql files, shared by every instance.
        /// InitVarByIndexFile can also set the ldf flag.
        /// </summary>
        static bool lastIs8192LDF = false;
        static bool lastIs8192MDF = false;

        /// <summary>
        /// Limits BinaryFormatter to the three listed types, matched by full name and simple
        /// assembly name. Every other type, including any type nested inside SendData that is not
        /// listed, throws SerializationException carrying the type name.
        /// </summary>
        private sealed class SendDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (var type in new[] { typeof(SendData), typeof(SendDataType), typeof(Cmd) })
                {
                    if (type.FullName == typeName && type.Assembly.GetName().Name == new System.Reflection.AssemblyName(assemblyName).Name) return type;
                }
                throw new SerializationException(typeName);
            }
        }
    }
}
