using System;
using System.Text;
using System.Text;
using System.Net.Sockets;

namespace DatabaseBackup.Transmission
{
    public class Public_Function
    {
        public string get_NS_str(NetworkStream NS, int int_size)
        {
            byte[] read = ReceiveBytes(NS, int_size);
            // Each character takes four bytes in UTF-32, so int_size should be a multiple of 4.
            // Unfilled trailing bytes decode as NUL characters and are trimmed off.
            string Trim_str = Encoding.UTF32.GetString(read);
            // A one-element char array defaults to '\0', so TrimEnd strips only trailing NULs.
            char[] removetext = new char[1];
            return Trim_str.TrimEnd(removetext);
        }
        public void Send_tcpc_Client(TcpClient tcpc_Client, int int_size, string Send_Content)
        {
            Byte[] toSend = new Byte[int_size];
            Byte[] sendMessage = System.Text.Encoding.UTF32.GetBytes(Send_Content);
            if (!tcpc_Client.Client.Connected) return;
            // The string's UTF-32 bytes are sent as-is, without padding to int_size, so a reader
            // expecting a fixed size of int_size may block or merge messages.
            tcpc_Client.Client.Send(sendMessage);
        }

        private byte[] ReceiveBytes(NetworkStream networkStream, Int32 wantSize)
        {
            Byte[] bytes = new Byte[wantSize];
            Int32 read = 0;
            read = networkStream.Read(bytes, 0, bytes.Length);
            // Read may return fewer bytes than asked, so it loops until wantSize bytes arrive or
            // the peer closes, in which case it returns 0 and the rest of the buffer stays zero.
            while (read < wantSize)
            {
                Int32 curRead = networkStream.Read(bytes, read, wantSize - read);
                if (curRead == 0)
                    break;
                read += curRead;
            }
            return bytes;
        }
    }
}
