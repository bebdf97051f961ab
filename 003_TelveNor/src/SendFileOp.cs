/*
 * Moves text messages and whole files over TCP connections, using a lock-step handshake in which
 * each side waits for a one-byte acknowledgement before the next step. ConnectNet opens the
 * connection. Send_Info and Get_Ret_Info pass text through the helper held in buff_process.
 * SendFile and ReceiveFile mirror each other: the receiver first sends a start byte, then the
 * sender sends the destination name, the decimal length and the file bytes. After each of these
 * the sender waits for one acknowledgement byte. For an empty file the data step and its final
 * acknowledgement are skipped on both sides.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;

namespace TelveNor
{
    public class SendFileOp
    {
        /// <summary>
        /// Largest chunk read from a file or the network in one call, and the size limit passed to
        /// the text helper.
        /// </summary>
        private const int buff_size = 10000;
        private Public_Function buff_process = new Public_Function();

        /// <summary>
        /// One-byte scratch buffer for acknowledgements; only the arrival of the byte matters, and
        /// its value is ignored.
        /// </summary>
        private Byte[] buff_back = new byte[1];
        /// <summary>
        /// 获取远程通信链接
        /// </summary>
        /// <param name="remoteip">远程IP</param>
        /// <param name="port">端口</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public TcpClient ConnectNet(string remoteip, string port, ref string error)
        {
            // The client is created outside the try, so it is returned even when connecting fails;
            // callers must check error to tell success from failure.
            TcpClient myclient = new TcpClient();
            try
            {
                myclient.Client.Connect(remoteip, Convert.ToInt32(port));
            }
            catch (Exception er)
            {
                // error is only written on failure and never cleared, so it keeps any earlier text
                // the caller passed in.
                error = er.Message + " " + er.StackTrace;
            }
            return myclient;
        }
        /// <summary>
        /// 获取远程通信链接
        /// </summary>
        /// <param name="remoteip">远程IP</param>
        /// <param name="port">端口</param>
        /// <param name="localport">本地端口</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public TcpClient ConnectNet(string remoteip, string port, string localport, ref string error)
        {
            TcpClient myclient = new TcpClient();
            try
            {
                // Binding has to happen before Connect, because the outgoing connection then uses
                // this local port on every local interface.
                myclient.Client.Bind(new  IPEndPoint(IPAddress.Any,  Convert.ToInt32(localport)));//绑定本地端口
                myclient.Client.Connect(remoteip, Convert.ToInt32(port));
            }
            catch (Exception er)
            {
                error = er.Message + " " + er.StackTrace;
            }
            return myclient;
        }
        /// <summary>
        /// 发送info信息
        /// </summary>
        /// <param name="tcpc">发送的链接</param>
        /// <param name="title_info">发送的信息内容</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public bool Send_Info(System.Net.Sockets.TcpClient tcpc, string title_info, ref string error)
        {
            bool Flag_SendInfo = false;
            try
            {
                // Connected reflects the socket state as of its last operation, so it is checked
                // here instead of being probed.
                if (tcpc.Client.Connected)
                {
                    NetworkStream Nstream = tcpc.GetStream();
                    buff_process.Send_tcpc_Client(tcpc, buff_size, title_info);
                    // Becomes true only when the socket was connected and the helper call did not
                    // throw.
                    Flag_SendInfo = true;
                }
                else
                {
                    error = "网络中断中...";
                }
            }
            catch (Exception er)
            {
                error = er.Message + " " + er.StackTrace;
                Flag_SendInfo = false;
            }
            return Flag_SendInfo;
        }
        public string Get_Ret_Info(TcpClient tcpc, string content, ref string error)
        {
            string Flag_Return = "";
            try
            {
                NetworkStream Nstream = tcpc.GetStream();
                // Sends the request and then reads the reply on the same stream, so the peer must
                // answer each request with exactly one reply; on any exception an empty string is
                // returned.
                buff_process.Send_tcpc_Client(tcpc, buff_size, content);
                Flag_Return = buff_process.get_NS_str(Nstream, buff_size);
            }
            catch (Exception er)
            {
                error = er.Message + " " + er.StackTrace;
            }
            return Flag_Return;
        }
        /// <summary>
        /// 对文件进行发送文件
        /// </summary>
        /// <param name="Tclient">连接</param>
        /// <param name="Nstream">传输数据流</param>
        /// <param name="SourceFile">源文件路径</param>
        /// <param name="DesFile">目的文件</param>
        /// <param name="error">错误信息</param>
        /// <returns>是否正确处理</returns>
        public bool SendFile(TcpClient Tclient, NetworkStream Nstream, string SourceFile, string DesFile, ref string error)
        {
            bool flag_SendFile = false;
            FileStream fileStream = null;
            BinaryReader binaryStream = null;
            try
            {
                // Blocks until the receiver sends its start byte, which ReceiveFile does first of
                // all.
                Nstream.Read(buff_back, 0, 1);
                Byte[] buff_send = new byte[buff_size];
                fileStream = new FileStream(SourceFile, FileMode.Open, FileAccess.Read);
                //将文件信息放于文件流中
                binaryStream = new BinaryReader(fileStream);
                //强制将阅读位置放到流之头
                binaryStream.BaseStream.Seek(0, SeekOrigin.Begin);
                //读取文件的大小信息,为后续循环做准备
                long sendBufferSize = fileStream.Length;


                //先把文件名发过去

                if (Tclient.Client.Connected)
                {
                    buff_send = new byte[buff_size];
                    // The name is encoded as UTF-32, four bytes per character, so the peer has to
                    // decode it the same way.
                    Byte[] send_content = System.Text.Encoding.UTF32.GetBytes(DesFile);
                    Tclient.Client.Send(send_content);
                }
                // The acknowledgement keeps the name and the length from arriving in the same read
                // on the peer.
                Nstream.Read(buff_back, 0, 1);

                //1   发送buffer大小 即文件有多大
                if (Tclient.Client.Connected)
                {
                    buff_send = new byte[buff_size];
                    // The length is sent as decimal text, for example 25000 bytes becomes "25000",
                    // which is 20 bytes in UTF-32.
                    Byte[] send_content = System.Text.Encoding.UTF32.GetBytes(sendBufferSize.ToString().Trim());
                    Tclient.Client.Send(send_content);
                }
                Nstream.Read(buff_back, 0, 1);

                long sentBytes;//发送了多少
                //2  判断程序是否发送文件数据
                sentBytes = 0;
                if (sendBufferSize > 0)
                {
                    // For a 25000-byte file with 10000-byte chunks, the reads return 10000, 10000
                    // and 5000, and sentBytes reaches 25000 after three sends.
                    while (sentBytes < sendBufferSize)
                    {
                        //读取文件数据
                        int lenFile = binaryStream.Read(buff_send, 0, buff_send.Length);
                        //lenFile为实际长度
                        Byte[] send_content = new byte[lenFile];
                        // The last chunk is usually shorter, so only the bytes actually read are
                        // copied out, which avoids sending stale data from the end of the buffer.
                        Array.Copy(buff_send, 0, send_content, 0, lenFile);
                        //发送文件流
                        if (Tclient.Client.Connected)
                            Tclient.Client.Send(send_content);
                        sentBytes = sentBytes + lenFile;
                    }
                    // Waits until the receiver confirms it has counted every byte; this
                    // acknowledgement exists only when the file is not empty, matching the
                    // receiver.
                    Nstream.Read(buff_back, 0, 1);
                }
                flag_SendFile = true;
            }
            catch (Exception er)
            {
                error = er.Message + " " + er.StackTrace;
                flag_SendFile = false;
            }
            finally
            {
                if (binaryStream != null)
                    binaryStream.Close();
                if (fileStream != null)
                    fileStream.Close();
            }
            return flag_SendFile;
        }
        /// <summary>
        /// ReceiveFile接收文件
        /// </summary>
        /// <param name="Tclient">连接</param>
        /// <param name="Nstream">传输数据流</param>
        /// <param name="error">错误信息</param>
        /// <returns>是否正确处理</returns>
        public bool ReceiveFile(TcpClient Tclient, NetworkStream Nstream, ref string error, string targetDir = null)
        {
            bool Flag_ReceiveFile = false;
            BinaryWriter binaryStream = null;
            FileStream fileStream = null;
            try
            {
                Byte[] sendBytes = new byte[1];
                // The start byte that releases the sender's first wait.
                Tclient.Client.Send(sendBytes);
                //1> 先获取文件名
                string FileName = buff_process.get_NS_str(Nstream, buff_size);
                Tclient.Client.Send(sendBytes);
                // Both paths are made absolute and a separator is added to the target, so with
                // target C:\in, C:\in\a.txt passes but C:\inbox\a.txt fails; case is ignored and
                // backslashes become the platform separator.
                if (targetDir != null && !Path.GetFullPath(FileName.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(Path.GetFullPath(targetDir.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new IOException(string.Format("路径{0}不在目标目录内。", FileName));
                //判断存在文件,直接删除原文件
                if (File.Exists(FileName))
                    File.Delete(FileName);
                string Dir = Path.GetDirectoryName(FileName);
                if (!Directory.Exists(Dir))
                    Directory.CreateDirectory(Dir);
                fileStream = new FileStream(FileName, FileMode.CreateNew, FileAccess.Write);
                binaryStream = new BinaryWriter(fileStream);
                string length;
                
                //2> 获取文件大小信息
                length = buff_process.get_NS_str(Nstream, buff_size);
                Tclient.Client.Send(sendBytes);


                Byte[] receivedBytes = new byte[buff_size];
                long Csize = 0;
                Byte[] data = new byte[400];
                //开始接收数据
                if (Convert.ToInt64(length.ToString().Trim()) > 0)
                {
                    do
                    {
                        int Csend = Nstream.Read(receivedBytes, 0, buff_size); //接受返回的结果
                        // A zero-byte read means the peer closed the connection, so the loop would
                        // otherwise never reach the expected length.
                        if (Csend == 0)
                            throw new IOException("无法从传输连接中读取数据: 远程主机已关闭连接。");
                        binaryStream.Write(receivedBytes, 0, Csend);
                        Csize += Csend;
                    } while (Csize < Convert.ToInt64(length));
                    // The final acknowledgement tells the sender that all the data arrived, which
                    // lets SendFile return.
                    Tclient.Client.Send(sendBytes);
                }
                fileStream.Flush();
                Flag_ReceiveFile = true;
            }
            catch (Exception er)
            {
                // Unlike the other methods, this error text holds only the message, without the
                // stack trace.
                error = er.Message;
                Flag_ReceiveFile = false;
            }
            finally
            {
                if (binaryStream != null)
                    binaryStream.Close();
                if (fileStream != null)
                    fileStream.Close();
            }

            return Flag_ReceiveFile;
        }
    }
}
