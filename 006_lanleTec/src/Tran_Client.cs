/*
 * Acts as a TCP client that sends text requests and files to a server, using a one-byte reply from
 * the server as an acknowledgement between steps. Most methods open a new connection, send a
 * request through the Public_Function helper, block on a one-byte read, then either read a reply
 * string or stream file bytes and close. Others take a TcpClient that the caller already connected
 * with ConnectNet. Start_Send fills two static lists that every instance shares, so later reads of
 * those lists see the most recent call.
 */
using System;
using System.Collections;
using System.Net.Sockets;	
using System.IO;			
using System.Windows.Forms;	
using System.Text;
/// <summary>
/// Each instance owns its own helper and its own one-byte acknowledgement buffer, while the two
/// result lists are static and shared.
/// </summary>
public class Tran_Client
{
    public Tran_Client()
	{
	}
    #region 数据传输专区
    /// <summary>
    /// Holds the display part of every line that the most recent Start_Send call received. It is
    /// cleared at the start of each call.
    /// </summary>
    public static ArrayList info_list = new ArrayList();
    /// <summary>
    /// Holds the complete lines, still carrying their "[type]" marker, that the most recent
    /// Start_Send call received.
    /// </summary>
    public static ArrayList Driver_info_list = new ArrayList();
    private Public_Function buff_process = new Public_Function();
    /// <summary>
    /// Passed to the helper as the buffer size for every send and read, and also used as the chunk
    /// size for file transfers.
    /// </summary>
    const int buff_size = 10000;
    /// <summary>
    /// Receives each one-byte acknowledgement in SendFile and Send_dbs_file, which only wait for it
    /// and never inspect its value.
    /// </summary>
    byte[] buff_back = new byte[1];
    #region 关联服务器
    /// <summary>
    /// 开启与TCP Server连接
    /// </summary>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <returns>连接结果</returns>
    public TcpClient  ConnectNet(string remoteip, string port)//连接服务器
    {
         // On a failed connect the exception is swallowed, so callers get back an unconnected
         // client and should check Connected before using it.
         TcpClient Client = new TcpClient();
        try
        {
         Client.Client.Connect(remoteip, System.Convert.ToInt32(port));
        }
        catch { }
        return Client;
    }
    /// <summary>
    /// TCP发生操作请求
    /// </summary>
    /// <param name="tcpc">TCP对象</param>
    /// <param name="title_info">请求信息</param>
    public void Send_Info(TcpClient tcpc,string title_info)
    {
        try
        {
        // Nothing is sent when the socket is not connected, and any exception during the send is
        // ignored.
        if (tcpc.Client.Connected)
        {
            NetworkStream Nstream = tcpc.GetStream();            
               buff_process.Send_tcpc_Client(tcpc,buff_size,title_info);         
        }
        }
        catch (Exception e){ }
    }
    /// <summary>
    /// TCP发生获取信息请求并返回获得到的信息
    /// </summary>
    /// <param name="tcpc">TCP对象</param>
    /// <param name="title_info">信息请求</param>
    /// <returns>返回获得的信息</returns>
    public string Get_Info(TcpClient tcpc, string title_info)
    {
        // "-1" is returned both when the socket is not connected and when the send or the read
        // throws.
        string info="-1";
        try
        {
        if (tcpc.Client.Connected)
        {
            NetworkStream Nstream = tcpc.GetStream();
                buff_process.Send_tcpc_Client(tcpc,buff_size,title_info);
                // The reply is read right after the send, with no acknowledgement byte in between,
                // unlike the methods that open their own connection.
                string get_info = buff_process.get_NS_str(Nstream, buff_size);
                info = get_info;
        }
        return info;
        }
        catch(Exception e){ return info; }
    }
    /// <summary>
    /// TCP发送请求返回数据
    /// </summary>
    /// <param name="tcpc">通信连接</param>
    /// <param name="content">请求内容</param>
    /// <param name="error">错误返回</param>
    public string Get_Ret_Info(TcpClient tcpc, string content, ref string error)
    {
        // On failure this stays empty, and the ref parameter receives the exception message
        // followed by its stack trace.
        string info = "";
        try
        {
            NetworkStream Nstream = tcpc.GetStream();
            buff_process.Send_tcpc_Client(tcpc, buff_size, content);
            info = buff_process.get_NS_str(Nstream, buff_size);
        }
        catch (Exception e) { error = e.Message + " " + e.StackTrace; }
        return info;
    }
    /// <summary>
    /// TCP发送文件
    /// </summary>
    /// <param name="Tclient">TCP对象</param>
    /// <param name="SourceFile">源文件</param>
    /// <param name="DesFile">目的文件</param>
    public string SendFile(TcpClient Tclient, NetworkStream Nstream, string SourceFile, string DesFile)
    { 
        // Returns "true" once the whole sequence finishes, or the exception message if any step
        // throws.
        string info="false";
        try
        {
        // The server acknowledges before the file name is sent, so the caller must already have
        // sent a request that makes the server respond with this byte.
        Nstream.Read(buff_back, 0, 1);
        byte[] FileBuff = new byte[buff_size];
        FileStream FileStreamObj = new FileStream(SourceFile, FileMode.Open, FileAccess.Read);
        BinaryReader FileReader = new BinaryReader(FileStreamObj);
        FileReader.BaseStream.Seek(0, SeekOrigin.Begin);
        long leng = FileStreamObj.Length;
        if (Tclient.Client.Connected)
         {
           byte[] send_filename_buff = new byte[buff_size];
           // The destination name is sent as raw UTF-32 text, four bytes per character, so "a.txt"
           // goes out as 20 bytes with no length prefix.
           send_filename_buff = System.Text.Encoding.UTF32.GetBytes(DesFile);
           Tclient.Client.Send(send_filename_buff);
         }
        Nstream.Read(buff_back, 0, 1);
        if (Tclient.Client.Connected)
        {
            byte[] send_fileleng_buff = new byte[buff_size];
            // The length is sent as UTF-32 decimal text, so a 25000-byte file is sent as the
            // string "25000".
            send_fileleng_buff = System.Text.Encoding.UTF32.GetBytes(leng.ToString().Trim());
            Tclient.Client.Send(send_fileleng_buff);
        }
        // After this third acknowledgement the server expects the raw file bytes.
        Nstream.Read(buff_back, 0, 1);
        ///传输文件
        int len = 0;
        long sum = 0;
        if (leng>0)
        {
            // The loop stops once the bytes read add up to the file length. For example, 25000
            // bytes go out as chunks of 10000, 10000 and 5000.
            while (sum < leng)
            {
                len = FileReader.Read(FileBuff, 0, FileBuff.Length);
                byte[] temp = new byte[len];
                Array.Copy(FileBuff , temp , len);
                if (Tclient.Client.Connected)
                {
                    Tclient.Client.Send(temp);
                }
                sum += len;
            }                      
            // A final acknowledgement is awaited only when data was sent. For an empty file, no
            // bytes and no last acknowledgement follow the length.
            Nstream.Read(buff_back, 0, 1);
        }                
        FileReader.Close();
        FileStreamObj.Close();  
        info = "true";
        }
        catch (Exception e) { info = e.Message; }

        return info; 
    }
    /// <summary>
    /// 获取通用信息
    /// </summary>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="title_info">请求信息</param>
    /// <returns>返回请求的信息</returns>
    public string Get_REG(string remoteip, string port, string title_info)//获取注册信息
    {
        try
        {
            // "no" is also returned when the port string is not numeric or the connect fails,
            // because both throw into the catch.
            string info = "no";
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            byte[] back = new byte[1];
            // The server sends one acknowledgement byte before its reply string, and the two are
            // read in that order.
            Nstream.Read(back, 0, 1);
            string regdb = buff_process.get_NS_str(Nstream, buff_size);
            info = regdb;
            client.Close();
            return info;
        }
        catch (Exception ex) { return "no"; }
    }
    /// <summary>
    /// 发送信息
    /// </summary>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="title_info">信息</param>
    /// <returns>传输结果</returns>
    public string Set_REG(string remoteip,string port,string title_info)//设置注册信息
    {
        try
        {
            // "yes" means only that the acknowledgement byte arrived after the request, not that
            // the server accepted the content.
            string info = "no";
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {                
                    buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            byte[] back = new byte[1];
            Nstream.Read(back, 0, 1);
            info = "yes";
            client.Close();
            return info;
        }
        catch (Exception ex) { return "no"; }
    }
    /// <summary>
    /// 发生测试命令
    /// </summary>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="title_info">测试命令</param>
    /// <returns>传输结果</returns>
    public string Send_Test(string remoteip,string port,string title_info)
    {
        try
        {
            // The same connect, send and wait-for-acknowledgement sequence is used here, with "ok"
            // returned on success.
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            byte[] back = new byte[1];
            Nstream.Read(back, 0, 1);
            client.Close();
            return "ok";
        }
        catch (Exception ex) { return "no"; }
    }
    /// <summary>
    /// 发送请求并获取TXT和VBS文件个数
    /// </summary>
    public string Send_TXT_Info(string remoteip, string port, string title_info)
    {
        try
        {
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            byte[] back = new byte[1];
            // The string read after the acknowledgement is returned as it is, and the caller
            // parses it.
            Nstream.Read(back, 0, 1);
            string get_info = buff_process.get_NS_str(Nstream, buff_size);
            client.Close();
            return get_info;
        }
        catch (Exception ex) { return "no"; }
    }
    /// <summary>
    /// 发送请求并获取驱动器信息
    /// </summary>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="title_info">请求信息</param>
    public void Start_Send(string remoteip, string port, string title_info)
    {
        try
        {
            info_list.Clear();
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            byte[] back = new byte[1];
            Nstream.Read(back, 0, 1);
            Driver_info_list.Clear();
            // The server sends one string per read until a string containing "[*end*]" ends the
            // list.
            while (1==1)
            {
                string get_info = buff_process.get_NS_str(Nstream, buff_size);
                if (get_info.IndexOf("[*end*]") >= 0)
                {
                    // The one-byte buffer is sent back so the server knows the end marker was
                    // received.
                    client.Client.Send(back);
                    break;
                }
                else
                {
                    // An index greater than zero keeps lines that start with "[type]" out of the
                    // split. For example, "D:[type]3" adds "D:" to info_list and the full line to
                    // Driver_info_list.
                    if (get_info.IndexOf("[type]") > 0)
                    {
                        info_list.Add(get_info.Substring(0, get_info.IndexOf("[type]")));
                        Driver_info_list.Add(get_info);
                    }
                    else
                    {
                        info_list.Add(get_info);
                    }
                }
            }
            client.Close();
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so callers cannot tell a failed transfer from
            // an empty list.
            cnn.write_log(ex.Message.ToString());
        }
    }
    /// <summary>
    ///  发送dbs数据备份文件
    /// </summary>
    /// <param name="path">发送路径</param>
    /// <param name="dbs_file">发送文件</param>
    /// <param name="remoteip">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="title_info">发送信息</param>
    /// <returns>发送结果</returns>
    public bool Send_dbs_file(string path,string dbs_file, string remoteip,string port,string title_info)
    {
        bool ck=false;
        try
        {
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, System.Convert.ToInt32(System.Convert.ToInt32(port)));
            NetworkStream Nstream = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,title_info);
            }
            // The request title is acknowledged before the file name and the length are sent
            // through the helper, each followed by its own acknowledgement.
            Nstream.Read(buff_back, 0, 1);
             
            FileStream FileStreamObj = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader FileReader = new BinaryReader(FileStreamObj);
            FileReader.BaseStream.Seek(0, SeekOrigin.Begin);

            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,dbs_file.ToString().Trim());
            }
            Nstream.Read(buff_back, 0, 1);
            long leng = FileStreamObj.Length;
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client,buff_size,leng.ToString().Trim());
            }
            Nstream.Read(buff_back, 0, 1);

            int len = buff_size;
            byte[] FileBuff = new byte[buff_size];
            if (Convert.ToInt64(leng.ToString().Trim()) > 0)
            {
                // The loop ends on the first read that returns fewer than buff_size bytes. For
                // example, 25000 bytes are read as 10000, 10000 and 5000, while exactly 20000
                // bytes take a third read that returns 0 and sends an empty chunk.
                while (len >= buff_size)
                {

                    len = FileReader.Read(FileBuff, 0, FileBuff.Length);
                    byte[] temp = new byte[len];
                    Array.Copy(FileBuff, temp, len);
                    if (client.Client.Connected)
                    {
                        int te = temp.Length;
                        client.Client.Send(temp);
                    }
                }
                // As in SendFile, the closing acknowledgement is awaited only for a non-empty
                // file.
                Nstream.Read(buff_back, 0, 1);
            }
            FileStreamObj.Close();
            FileReader.Close();
            client.Close();
            // The result becomes true only after every step and the closing of the file and the
            // connection have completed without an exception.
            ck = true;
        }
        catch (Exception ex) 
        {
            ck = false;
            // The error is logged with a prefix saying the warning does not affect use of the
            // software, and the method returns false.
            cnn.write_log("安全管理平台警告信息(不影响软件使用):"+ex.Message.ToString()); 
        }
        return ck;
    }
    #endregion
}
#endregion
