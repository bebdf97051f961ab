/*
 * Exchanges UTF-32 text messages over a TcpClient. sendProtocol encodes a string and writes it to
 * the client's stream. receiveProtocol reads chunks, decodes them with a decoder kept across
 * calls, and passes the text to getProtocol, which cuts out complete <config>...</config> blocks
 * and keeps any unfinished tail in partialProtocal. receiveProtocol keeps reading until a read
 * yields at least one block, then parses only the first with ConfigHelper. Errors are logged
 * through pc.wlog with currentid and rethrown.
 */
using ProcessConfig;
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace TelveNor
{
    //协议处理类
    public class ProtocolHandler
    {
        /// <summary>
        /// Text not yet forming a complete block; prepended to the next input, so it carries state
        /// between receive calls.
        /// </summary>
        private string partialProtocal;
        /// <summary>
        /// The decoder keeps leftover bytes between calls, so a 4-byte UTF-32 character split
        /// across two reads is completed on the next read instead of being garbled.
        /// </summary>
        private Decoder recieveDecoder = Encoding.UTF32.GetDecoder();
        public NetworkStream netStream;
        private TcpClient tc;
        private PublicClass pc;
        private string currentid;

        public ProtocolHandler(ref PublicClass pc,string currentid)
        {
            this.pc = pc;
            this.currentid = currentid;
            partialProtocal = string.Empty;
        }

        public string[] getProtocol(string input)
        {
            return getProtocol(input, null);
        }

        /// <summary>
        /// Recursive: with empty partialProtocal and input
        /// "&lt;config&gt;a&lt;/config&gt;&lt;config&gt;b", the first block is collected, then
        /// "&lt;config&gt;b" recurses, fails to match, and is stored as the partial.
        /// </summary>
        private string[] getProtocol(string input, List<string> outputList)
        {
            if (outputList == null)
            {
                outputList = new List<string>();
            }
            // Also ends the recursion when the text is consumed exactly; partialProtocal is left
            // as it is.
            if (string.IsNullOrEmpty(input))
            {
                return outputList.ToArray();
            }
            if (!(string.IsNullOrEmpty(partialProtocal)))
            {
                input = partialProtocal + input;
            }
            // The match must start at the beginning of the text. Without RegexOptions.Singleline,
            // '.' does not match a newline, so a block that spans lines will not match.
            string pattern = @"(^<config>.*?</config>)";
            if (Regex.IsMatch(input, pattern))
            {
                string protocol = Regex.Match(input, pattern).Groups[0].Value;
                outputList.Add(protocol);
                partialProtocal = string.Empty;
                input = input.Substring(protocol.Length);
                return getProtocol(input, outputList);
            }
            else
            {
                partialProtocal = input;
                return outputList.ToArray();
            }
        }


        //远程协议发送方法
        public void sendProtocol(TcpClient tc, string msg)
        {
            this.tc = tc;
            try
            {
                // The stream is saved in the field that sendStr writes to, so sendStr depends on
                // this assignment.
                netStream = tc.GetStream();
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误:" + ex.ToString(),currentid);
                throw ex;
            }
            sendStr(msg);
            pc.wlog.updateState(string.Format("向远程{0}发出协议:{1}", tc.Client.RemoteEndPoint, msg), currentid);
        }

        private void sendStr(string msg)
        {
            // UTF-32 matches the decoder used when receiving.
            byte[] sendBuffers = Encoding.UTF32.GetBytes(msg);
            try
            {
                netStream.Write(sendBuffers, 0, sendBuffers.Length);
            }
            catch (Exception ex)
            {
                pc.wlog.updateState("错误:" + ex.ToString(),currentid);
                throw ex;
            }
        }

        //接收协议包并转换为InitConfig
        public InitConfig receiveProtocol(TcpClient tc, int buffLength)
        {
            InitConfig initStruct = null;
            while (true)
            {
                string bufferStr = string.Empty;
                NetworkStream recieveNetStream;
                try
                {
                    recieveNetStream = tc.GetStream();
                }
                catch (Exception ex)
                {
                    pc.wlog.updateState("错误:" + ex.ToString(), currentid);
                    throw ex;
                }
                List<string> protocolList = new List<string>();
                int count = 0;
                lock (recieveNetStream)
                {
                    byte[] recieveBuffers = new byte[buffLength];
                    try
                    {
                        // Read returns at most buffLength bytes and may stop partway through a
                        // block.
                        count = recieveNetStream.Read(recieveBuffers, 0, recieveBuffers.Length);
                        // A zero-byte read means the remote side closed the connection. Throwing
                        // here stops the loop from reading zero bytes forever.
                        if (count == 0)
                        {
                            throw new System.IO.IOException("无法从传输连接中读取数据: 远程主机已关闭连接。");
                        }
                    }
                    catch (Exception ex)
                    {
                        pc.wlog.updateState("错误:" + ex.ToString(), currentid);
                        throw ex;
                    }
                    char[] recieveChars = new char[recieveDecoder.GetCharCount(recieveBuffers, 0, count)];
                    recieveDecoder.GetChars(recieveBuffers, 0, count, recieveChars, 0);
                    bufferStr = new string(recieveChars);
                    Array.Clear(recieveBuffers, 0, recieveBuffers.Length);
                    string[] getProtocol_ = getProtocol(bufferStr);
                    foreach (string str in getProtocol_)
                    {
                        protocolList.Add(str);
                    }
                }
                // If no block has completed yet, the loop reads again. Blocks after the first one
                // are not kept.
                if (protocolList.Count > 0)
                {
                    pc.wlog.updateState(string.Format("本机{0}收到远程{1}发来的协议：{2}", tc.Client.LocalEndPoint, tc.Client.RemoteEndPoint, protocolList[0]), currentid);
                    ConfigHelper helper = new ConfigHelper(protocolList[0]);
                    initStruct = helper.getConfig();
                    break;
                }
            }
            return initStruct;
        }
    }
}
