/*
 * Client side of a request and acknowledge TCP exchange: each of the six request methods opens a
 * new TcpClient to remoteip and port, sends title_info through Public_Function.Send_tcpc_Client,
 * then blocks on a one-byte acknowledgement. After that, Get_REG and Send_TXT_Info read one reply
 * string, Set_REG and Send_Test return fixed results, Start_Send reads a stream of strings into
 * shared static lists, and Send_dbs_file sends a file name, size and contents with an
 * acknowledgement after each. Exceptions, including a non-numeric port, are caught: string methods
 * return "no", Start_Send logs, Send_dbs_file logs and returns false.
 */
using System;

using System.Windows.Forms;
using System.Data;
using System.Net.Sockets;
using System.ServiceProcess;
using System.IO;

using System.Runtime.CompilerServices;

using System.Collections;


public class Tran_Client
{
    //缓冲区大小
    const int buff_size = 10000;
    /// <summary>
    /// Supplies the send and string-read framing used by every request method.
    /// </summary>
    Public_Function buff_process = new Public_Function();

    

    //发送数据
    byte[] buff_back = new byte[1];

    public Tran_Client()
    {
        


    }

   

    /// <summary>
    /// Returns the server's reply string, or "no" on any failure; the reply is read only after the
    /// one-byte acknowledgement has been consumed.
    /// </summary>
    public string Get_REG(string remoteip,string port,string title_info)
    {
        try
        {
            string back_str = "no";
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }

            //获得服务器端是否已经接收
            //接收服务器发送的数据
            byte[] buffn = new byte[1];
            ns.Read(buffn, 0, 1);
            string str;
            str = buff_process.get_NS_str(ns, buff_size);
            back_str = str;
            
            client.Close();
            return back_str;

        }
        catch (System.Exception ex)
        {
            return "no";
       
       
        }
    }



    /// <summary>
    /// Reports "yes" as soon as the acknowledgement byte arrives; no reply text is read.
    /// </summary>
    public string Set_REG(string remoteip, string port, string title_info)
    {
        try
        {
            string back_str = "no";
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }

            //获得服务器端是否已经接收
            //接收服务器发送的数据
            byte[] buffn = new byte[1];
            ns.Read(buffn, 0, 1);

            back_str = "yes";

            client.Close();
            return back_str;


        }
        catch (System.Exception ex)
        {
            return "no";


        }
    }

    /// <summary>
    /// Same exchange as Set_REG but returns "ok".
    /// </summary>
    public string Send_Test(string remoteip, string port, string title_info)
    {
    

        try
        {
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }

           

            //获得服务器端是否已经接收
            //接收服务器发送的数据
            byte[] buffn = new byte[1];
            ns.Read(buffn, 0, 1);

            client.Close();
            return "ok";


        }
        catch (System.Exception ex)
        {
            return "no";
            
            
        }
    }


    /// <summary>
    /// Static, so every Tran_Client instance shares these lists; Start_Send clears and refills
    /// both.
    /// </summary>
    public static ArrayList info_list = new ArrayList();
    
    public static ArrayList Driver_info_list = new ArrayList();
    public string Send_TXT_Info(string remoteip, string port, string title_info)
    {
        try
        {
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }

            
            byte[] buffn = new byte[1];
            ns.Read(buffn, 0, 1);
            
            string path_str;
            path_str = buff_process.get_NS_str(ns, buff_size);

            client.Close();
            return path_str;
        }
        catch (System.Exception ex)
        {
            return "no";
        }
    }

    /// <summary>
    /// Reads strings until one containing [*end*], answering each other string with one byte before
    /// the next read; an exception leaves whatever was read so far in the lists.
    /// </summary>
    public  void Start_Send(string remoteip, string port, string title_info)
    {
        try
        {


            // info_list is cleared before connecting but Driver_info_list only after the first
            // acknowledgement, so a failed connection empties info_list yet keeps
            // Driver_info_list's earlier contents.
            info_list.Clear();
            

            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }


            //获得服务器端是否已经接收
            //接收服务器发送的数据
            byte[] buffn = new byte[1];
            ns.Read(buffn, 0, 1);
            Driver_info_list.Clear();
            while (true)
            {
                string path_str;
                path_str = buff_process.get_NS_str(ns, buff_size);

                if (path_str.IndexOf("[*end*]") >= 0)
                {
                    break;
                }
                client.Client.Send(buffn);
                // The marker must sit after position 0: for abc[type]x, info_list gets abc and
                // Driver_info_list the full string, while a string starting with [type] goes whole
                // into info_list only.
                if (path_str.IndexOf("[type]") > 0)
                {
                    info_list.Add(path_str.Substring(0, path_str.IndexOf("[type]")));
                    Driver_info_list.Add(path_str);
                }
                else
                {
                    info_list.Add(path_str);
                }
            }

            client.Close();

            
        }
        catch (Exception ex)
        {
            SyncController.write_log(ex.Message.ToString());
        
        }
    }
   
   


    //发送数据库备份文件给服务器
    public Boolean Send_dbs_file(string path, string dbs_file, string remoteip, string port, string title_info)
    {
        // Sends header, file name, size as decimal text, then raw bytes, waiting on a one-byte
        // acknowledgement into buff_back after each step; true is returned only if every step
        // finishes without an exception.
        Boolean back_flag;
        back_flag = false;
        try
        {
            TcpClient client = new TcpClient();
            client.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));
            NetworkStream ns = client.GetStream();

            //发送第1个信息 表头信息 发送命令号
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, title_info);
            }

            //获得服务器端是否已经接收
            //接收服务器发送的数据
            ns.Read(buff_back, 0, 1);

            //打开文件
            FileStream dbs_fs = new FileStream(path, FileMode.Open, FileAccess.Read);

            BinaryReader dbs_read = new BinaryReader(dbs_fs);
            dbs_read.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

            //发送第1个信息 将文件名发送
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, dbs_file.ToString().Trim());
            }
            ns.Read(buff_back, 0, 1);


            //发送第2个信息 文件大小
            Int64 pp_size;
            pp_size = dbs_fs.Length;
            if (client.Client.Connected)
            {
                buff_process.Send_tcpc_Client(client, buff_size, pp_size.ToString().Trim());
            }
            ns.Read(buff_back, 0, 1);


            //发送文件
            //每次向服务器发送一个缓冲区大小
            int read_num = buff_size;
            byte[] buffer = new byte[buff_size];
            if (Convert.ToInt64(pp_size.ToString().Trim()) > 0)
            {
                // Reads in 10000-byte chunks until a read returns fewer: a 25000-byte file goes as
                // 10000, 10000 and 5000, while a 20000-byte file needs a third read of 0 bytes to
                // end the loop.
                while (read_num >= buff_size)
                {
                    read_num = dbs_read.Read(buffer, 0, buffer.Length);
                    byte[] buff_surplus = new byte[read_num];
                    Array.Copy(buffer, 0, buff_surplus, 0, read_num);
                    if (client.Client.Connected)
                    {
                        client.Client.Send(buff_surplus);
                    }

                }
                // The final acknowledgement is awaited only for a non-empty file; a zero-length
                // file sends no data bytes.
                ns.Read(buff_back, 0, 1);
            }


            dbs_fs.Close();
            dbs_read.Close();
            client.Close();
            back_flag = true;
        }
        catch (Exception ex)
        {
            back_flag = false;
            SyncController.write_log("软件警告信息(不影响软件使用):" + ex.Message.ToString());
            
            
            
        }
        return back_flag;
    }

}
