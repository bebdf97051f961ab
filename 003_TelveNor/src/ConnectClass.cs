/*
 * Opens and reopens TCP connections from this machine to the backup side for one task. workStart
 * connects, binding a local port only when one is given, and sends the padded connection-type
 * message through ProtocolHandler. It then adds the client to the shared connectClient list and
 * logs both endpoints. repeatConnect later rebuilds a dropped connection to the same remote
 * endpoint and sends the same message again. It relies on currentid and localPort, which workStart
 * stores, so workStart must run first.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using ProcessConfig;

namespace TelveNor
{
    /// <summary>
    /// 连接备机端类
    /// </summary>
    public class ConnectClass
    {
        /// <summary>
        /// 文件基本操作方法类
        /// </summary>
        private SendFileOp sfo;
        /// <summary>
        /// 公共类
        /// </summary>
        private PublicClass pc;
        /// <summary>
        ///客户编号 
        /// </summary>
        private string currentid;
        /// <summary>
        /// 连接集合
        /// </summary>
        private List<TcpClient> connectClient;
        /// <summary>
        /// 本机端口
        /// </summary>
        private string localPort = string.Empty;

        /// <summary>
        /// 构造函数，完成逻辑对象实始化工作
        /// </summary>
        /// <param name="pc"></param>
        /// <param name="connectClient"></param>
        public ConnectClass(ref PublicClass pc, ref List<TcpClient> connectClient)
        {
            this.pc = pc;
            // The list is the caller's own instance, so clients added here are visible to the
            // caller.
            this.connectClient = connectClient;
            sfo = new SendFileOp();
        }

        /// <summary>
        /// 连接备机端，本地任务启动入口函数
        /// </summary>
        /// <param name="currentid"></param>
        /// <param name="remoteIp"></param>
        /// <param name="remotePort"></param>
        /// <param name="localPort"></param>
        public string workStart(string currentid, string remoteIp, string remotePort, string localPort, ref string err)
        {
            this.localPort = localPort;
            this.currentid = currentid;
            TcpClient tc;
            // An empty localPort lets the system choose the local port; otherwise the connection
            // is bound to the given port.
            if (localPort.Equals(string.Empty))
            {
                tc = sfo.ConnectNet(remoteIp, remotePort, ref err);
            }
            else
                tc = sfo.ConnectNet(remoteIp, remotePort, localPort, ref err);
            // Success is judged only by err being empty after the call, so the caller should pass
            // in an empty err.
            if (err.Equals(string.Empty))
            {
                // The connection-type message is sent before the client is added to the list.
                sendMsg(tc);
                connectClient.Add(tc);
                pc.wlog.updateState(string.Format("本机{0}已连接至远程:{1}", tc.Client.LocalEndPoint, tc.Client.RemoteEndPoint), currentid);
            }
            return err;
        }

        /// <summary>
        /// 向备机端发送连接类型
        /// </summary>
        /// <param name="tc"></param>
        private void sendMsg(TcpClient tc)
        {
            ProtocolHandler ph = new ProtocolHandler(ref pc, currentid);
            // The message is the label padded to 40 characters, then F, then the client id; for
            // example, DataSync (8 characters) gets 32 trailing spaces.
            string sendStr = getStr("DataSync", 40) + "F" + currentid;
            ph.sendProtocol(tc, sendStr);
        }

        /// <summary>
        /// Right-pads str with spaces up to length characters.
        /// </summary>
        private string getStr(string str, int length)
        {
            // If str is longer than length, l is negative, the loop does not run, and str is
            // returned unchanged.
            int l = length - str.Length;
            string temp = string.Empty;
            for (int i = 0; i < l; i++)
            {
                temp += " ";
            }
            return str + temp;
        }

        /// <summary>
        /// 重连备机端
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        public TcpClient repeatConnect(ref TcpClient tc)
        {
            // A socket with no remote endpoint returns null at once, without any retry.
            if (tc.Client.RemoteEndPoint == null) return null;
            string remotePortAndIp = tc.Client.RemoteEndPoint.ToString();
            string localPortAndIp = tc.Client.LocalEndPoint.ToString();
            string[] rlIp = remotePortAndIp.Split(':');
            string[] arIp = localPortAndIp.Split(':');
            string remoteIp = rlIp[0];
            string remotePort = rlIp[1];
            string localPort1 = arIp[1];
            TcpClient ntc = null;
            int i = 0;
            while (i < 50)
            {
                // Stops retrying and returns null as soon as the task is marked stopped.
                if (!pc.getTaskState(currentid))
                {
                    ntc = null;
                    break;
                }
                Thread.Sleep(1000);
                pc.wlog.updateState(string.Format("本机{0}开始重连远程{1}。", localPortAndIp, remotePortAndIp), currentid);
                string err = string.Empty;
                // The localPort field from workStart decides whether to bind, but the port that
                // gets bound is the one the old connection used.
                if (localPort.Equals(string.Empty))
                {
                    ntc = sfo.ConnectNet(remoteIp, remotePort, ref err);
                }
                else
                    ntc = sfo.ConnectNet(remoteIp, remotePort, localPort1, ref err);
                if (err.Equals(string.Empty))
                {
                    sendMsg(ntc);
                    break;
                }
                // The attempt counter advances only while connectClient holds more than one
                // connection. With a single connection, the loop retries every second until it
                // connects or the task stops; otherwise it gives up after 50 attempts.
                if (connectClient.Count > 1)
                {
                    i++;
                }
                ntc = null;
            }
            return ntc;
        }
    }
}
