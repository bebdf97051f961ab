using System;
using System.Text;
using System.Net.Sockets;

public class Public_Function//公共函数模块
{
    public Public_Function()
    { }

    /// <summary>
    /// 公共读取网络中信息
    /// </summary>
    /// <param name="NS">网络流</param>
    /// <param name="int_size">接受大小</param>
    /// <returns>接受到的字符串</returns>
    public String get_NS_str(NetworkStream NS,int int_size)
    {
        byte[] buffer = new byte[int_size];
        // Read may return fewer than int_size bytes, and returns 0 once the peer closes, giving an
        // empty string.
        int iNOB = NS.Read(buffer, 0, int_size);
        byte[] received = new byte[iNOB];
        // Only the bytes actually read are decoded, so the unused buffer tail never becomes NUL
        // characters.
        Array.Copy(buffer, 0, received, 0, iNOB);
        // UTF-32 takes four bytes per character, so 8 bytes decode to 2 characters.
        string my_String = Encoding.UTF32.GetString(received);

        return my_String;
    }

    /// <summary>
    /// 公共向服务器发送字符串
    /// </summary>
    /// <param name="tcpc_Client">服务器连接</param>
    /// <param name="int_size">发送的字符串大小</param>
    /// <param name="Send_Content">发送内容</param>
    public void Send_tcpc_Client(TcpClient tcpc_Client,int int_size, string Send_Content)
    {
        //Set a variable to hold our data
        byte[] data = new byte[int_size];
        //Write data to the variable
        data = Encoding.UTF32.GetBytes(Send_Content);
        //Send data to server
        if (tcpc_Client.Client.Connected)
            tcpc_Client.Client.Send(data);



    }
}
