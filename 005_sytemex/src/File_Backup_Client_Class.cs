/*
 * Sends either a local file or a single message to a remote peer over TCP, in a fixed order of
 * steps where each step waits for the peer to reply. send_file_info first sends a UTF-32 header
 * whose path is rewritten by replace_str_lt. Only when that header, with the [file_backup] tag
 * removed, reads noset does it go on to send the destination name, the file length as text, and
 * then the raw bytes in 10000-byte pieces. After each stage it reads one reply byte from the
 * server. send_del_file_info sends one message through Public_Function and waits for one reply
 * byte, and both methods log any exception through SyncController instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Management;

public class File_Backup_Client_Class
{
    //定義發送、收取檔案時每次callback讀取的byte數
    const int buff_size = 10000;
    //定義檔案總大小
    private long m_totalSize = 1;
    //獲得來源檔案
    private string myDbname = "";
    //目的檔名
    private string m_desFileName = "";

    //檔案存取Buffer
    private byte[] m_buff = new byte[buff_size];
    private Public_Function buff_process = new Public_Function();
    public File_Backup_Client_Class()
    {
    }

   //發送檔案
    public void send_file_info(string filename, string remoteip, string port, string titleinfo,string filename_m_date,ArrayList resouce_path_lt,string remotepath)
    {
        try
        {
            TcpClient clientSocket = new TcpClient();
            clientSocket.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));

            NetworkStream serverStream = clientSocket.GetStream();
            //define begin
            if (clientSocket.Client.Connected)
            {
                byte[] outBuffer = new byte[buff_size];
                // The header is the title with its matching source-path prefix swapped for
                // remotepath, and it comes back fully lowercased.
                string remotepath_replace = replace_str_lt(titleinfo.Trim(), resouce_path_lt, remotepath);
                outBuffer = Encoding.UTF32.GetBytes(remotepath_replace);
                clientSocket.Client.Send(outBuffer);
            }
            byte[] inStream = new byte[1];
            // Blocks until the server returns one byte; that byte is never inspected, so it only
            // paces the exchange.
            serverStream.Read(inStream, 0, 1);
            if (titleinfo.Trim().Replace("[file_backup]", "").Trim() == "noset")
            {
                myDbname = filename.Trim();
                FileStream fileStream = new FileStream(myDbname, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(fileStream);
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                m_totalSize = fileStream.Length;

                //記錄目前已讀取檔案的byte數
                int buffLength = buff_size;
                long allNumsOfBuff = 0;

                if (clientSocket.Client.Connected)
                {
                    //傳送檔案的路徑檔名
                    byte[] outBuffer = new byte[buff_size];
                    // The destination file name gets the same prefix rewrite and lowercasing as
                    // the header.
                    string destfilename_info = replace_str_lt(filename_m_date, resouce_path_lt, remotepath);
                    outBuffer = Encoding.UTF32.GetBytes(destfilename_info);
                    clientSocket.Client.Send(outBuffer);
                }

                //防止來源檔案沒有被刪除時收取檔案資訊
                serverStream.Read(inStream, 0, 1);

                //傳送檔案總長度
                if (clientSocket.Client.Connected)
                {
                    byte[] outBuffer = new byte[buff_size];
                    // The length travels as decimal text, so 25000 becomes five characters, which
                    // is 20 bytes in UTF-32.
                    outBuffer = Encoding.UTF32.GetBytes(m_totalSize.ToString().Trim());
                    clientSocket.Client.Send(outBuffer);
                }
                serverStream.Read(inStream, 0, 1);

                // A zero-length file skips both the chunk loop and the reply read that follows it.
                if (Convert.ToInt64(m_totalSize.ToString().Trim()) > 0)
                {
                    //開始傳送檔案
                    while (buffLength >= buff_size)
                    {
                        //m_buff 存取的byte陣列(檔案)
                        buffLength = reader.Read(m_buff, 0, m_buff.Length);

                        //建置一個實際讀取到的檔案資嬝讣ㄥ腀傳送陣列
                        byte[] outBuffer = new byte[buffLength];
                        // Only the bytes actually read are copied out, so the last, shorter chunk
                        // is sent without stale data from m_buff. The loop starts with buffLength
                        // equal to buff_size and stops after the first read shorter than 10000: a
                        // 25000-byte file goes out as 10000, 10000 and 5000 bytes, while a
                        // 20000-byte file ends with a zero-byte read that is sent as an empty
                        // array.
                        Array.Copy(m_buff, 0, outBuffer, 0, buffLength);

                        if (clientSocket.Client.Connected)
                        {
                            clientSocket.Client.Send(outBuffer);
                            allNumsOfBuff++;
                        }
                    }  //while...
                    //防止來源檔案沒有被刪除時收取檔案資訊
                    serverStream.Read(inStream, 0, 1);
                }

                fileStream.Close();
                reader.Close();
            }
            clientSocket.Close();


            //define end
        }
        catch (System.Exception ex)
        {
            SyncController.write_log(ex.Message.ToString());
        }
    }
    /// <summary>
    /// Lowercases source and applies the list entries in order until one of them changes the
    /// length. For example, c:\data\a.txt with the entry C:\Data and newstr D:\Bak gives
    /// d:\bak\a.txt.
    /// </summary>
    public string replace_str_lt(string source,ArrayList oldstr_lt,string newstr)
    {
        string result_f = "";
        source = source.ToLower();
        string source_current = source;
        for (int i=0;i< oldstr_lt.Count;i++)
        {
            source = source.Replace(oldstr_lt[i].ToString().Trim().ToLower(), newstr.ToLower());
            // The length is compared with the original lowercased text, so an entry whose
            // replacement has the same length does not stop the loop.
            if(source_current.Length != source.Length)
            {
                break;
            }
        }
        result_f = source;
        return result_f;

    }


    //發送刪除檔案資訊
    public void send_del_file_info(string remoteip, string port, string titleinfo)
    {
        try
        {
            TcpClient clientSocket = new TcpClient();

            clientSocket.Client.Connect(remoteip, Convert.ToInt32(Convert.ToInt32(port)));

            NetworkStream serverStream = clientSocket.GetStream();

            if (clientSocket.Client.Connected)
            {
                // Sending the message is left to Public_Function, with buff_size passed along.
                buff_process.Send_tcpc_Client(clientSocket, buff_size, titleinfo);
            }
            byte[] inStream = new byte[1];
            serverStream.Read(inStream, 0, 1);
            clientSocket.Close();
        }
        catch (System.Exception ex)
        {
            SyncController.write_log(ex.Message.ToString());
        }
    }
}
