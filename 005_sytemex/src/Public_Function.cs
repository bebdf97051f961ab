/*
 * Sends and reads text frames on a TCP connection, encoding and decoding them as UTF-32.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Data;
using System.Windows.Forms;

public class Public_Function
{
    #region //获取NetWorkStream文件头
    public string get_NS_str(NetworkStream NS, int int_size)
    {
        byte[] array_shuff = new byte[int_size];
        int bytecount;

        // A single Read call supplies the whole string: up to int_size bytes are taken, and only
        // the bytes actually received are decoded.
        bytecount = NS.Read(array_shuff, 0, int_size);     //接收第一次传递的表目录和文件名
        byte[] array_libs_file = new byte[bytecount];

        Array.Copy(array_shuff, 0, array_libs_file, 0, bytecount);

        string str = System.Text.Encoding.UTF32.GetString(array_libs_file);
        return str;
    }
    #endregion

    #region //发送文件头
    public void Send_tcpc_Client(TcpClient tcpc_Client, int int_size, string Send_Content)
    {
        byte[] sent = new byte[int_size];
        sent = System.Text.Encoding.UTF32.GetBytes(Send_Content);
        if (tcpc_Client.Client.Connected)
        {
            tcpc_Client.Client.Send(sent);    //发送控制命令
        }
    }
    #endregion
}
