/*
 * Sends log messages to every connected TCP client in the shared static list and appends them to a
 * daily log file, then serves filtered reads of that file back to a client. Both LogProcessWork
 * overloads walk the list first, sending through buff_process, and then call write_log. write_log
 * writes only when a file named rlog exists in the startup folder. readlog opens the file for
 * time1's date, sends the matching lines one by one and always finishes with an "*end*" marker so
 * the client knows the reply is complete.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Net.Sockets;


namespace LogProcessCenterClass
{
    public class LogProcessCenterClass
    {
        Public_Function buff_process = new Public_Function();

        /// <summary>
        /// Supplies the task request state written into each two-argument log line.
        /// </summary>
        TaskStateClass pubs=new TaskStateClass();

        public LogProcessCenterClass()
        {
            
        }

        /// <summary>
        /// 日志TCP的集合
        /// </summary>
        public static ArrayList LogProcessTcpClientList = new ArrayList();

        /// <summary>
        /// 格式化存储的日志信息
        /// </summary>
        /// <param name="yqname">采集器名称</param>
        /// <param name="log">需要格式化的错误日志</param>
        public void LogProcessWork(string yqname,string log)
        {
            // The list is walked from the last index down, so RemoveAt on a dropped client never
            // shifts an entry that has not been visited yet.
            TcpClient tcpc;
            string error = "";
            string tname;
            //写入日志 TCPClient Socket通讯
            for (int i = LogProcessTcpClientList.Count - 1;i>=0;i--)
            {
                try
                {
                    // A failed cast or send is swallowed by the empty catch, and that entry stays
                    // in the list for the next call.
                    tcpc = (TcpClient)LogProcessTcpClientList[i];
                    if (tcpc.Client.Connected)
                    {
                        // The task name is read from the file <yqname>.ini in
                        // TaskStateClass.TaskconfigFilePath and is sent to clients only; the file
                        // line keeps yqname in its first field so readlog can match on it.
                        tname = IniFile.LyIniReadValue("task", "TaskName", TaskStateClass.TaskconfigFilePath  +yqname+ ".ini");
                        tname = "任务名称:" + tname;
                        // The state is fetched again for the file line after this loop, so the two
                        // copies may differ if it changes in between.
                        buff_process.Send_tcpc_Client(tcpc, 10000, tname + "[1*sp*1]任务状态:" + pubs.GetTaskRequestState(yqname, ref error) + "[1*sp*1] 运行时间:" + DateTime.Now + "[1*sp*1]详细信息:" + log + "\r\n");
                        
                    }
                    else
                        LogProcessTcpClientList.RemoveAt(i);
                }
                catch
                {

                }
            }
            //写入日志 TCPClient Socket通讯 END

            //写入日志文件：任务名[1*sp*1]状态[1*sp*1]时间[1*sp*1]内容，readlog按此格式查询
            write_log(yqname + "[1*sp*1]" + pubs.GetTaskRequestState(yqname, ref error) + "[1*sp*1]" + DateTime.Now + "[1*sp*1]" + log);
            //写入日志文件 END
        }

        /// <summary>
        /// 日志TCPClient连接
        /// </summary>
        public void LogProcessWork(string log)
        {
            TcpClient tcpc;
            //写入日志 TCPClient Socket通讯
            for (int i = LogProcessTcpClientList.Count - 1; i >= 0; i--)
            {
                try
                {
                    tcpc = (TcpClient)LogProcessTcpClientList[i];
                    // Disconnected clients are pruned here as in the other overload; this message
                    // carries only the text and the time, with no separators.
                    if (tcpc.Client.Connected)
                    {
                        buff_process.Send_tcpc_Client(tcpc, 10000, log + " " + System.DateTime.Now + "\r\n");
                    }
                    else
                        LogProcessTcpClientList.RemoveAt(i);
                }
                catch
                {

                }
            }
            //写入日志 TCPClient Socket通讯 END

            //写入日志文件
            write_log(log);
            //写入日志文件 END
        }

        public  void write_log(string s)
        {
            try
            {
                // The rlog file works as a switch: without it nothing is written and no error is
                // raised.
                if (File.Exists(Application.StartupPath + @"\" + "rlog"))
                {
                    string logfile = DateTime.Now.ToString("yyyy-MM-dd");
                    // One file per local day, named sytemex<yyyy-MM-dd>log.log in the log folder;
                    // appending creates it when missing.
                    StreamWriter sw = File.AppendText(Application.StartupPath + @"\" + "log\\sytemex" + logfile + "log.log");
                    // Trimming drops the leading and trailing whitespace, including the line break
                    // callers may add.
                    sw.WriteLine(s.Trim());
                    sw.Flush();
                    // The writer is opened and closed on every call, and any IO failure loses the
                    // line silently.
                    sw.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 读错误日志路径的内容
        /// </summary>
        public void readlog(string yqname,string time1, string time2,TcpClient tcpc)
        {
            // This parse sits outside the try, so a bad time1 throws to the caller. Only time1's
            // day file is read, so a range that crosses midnight returns lines from the first day
            // only.
            string logfile = Convert.ToDateTime(time1.Trim()).ToString("yyyy-MM-dd");
            string logfilefile = Application.StartupPath + @"\" + "log\\sytemex" + logfile + "log.log";
            try
            {
                if (File.Exists(logfilefile.Trim()))
                {
                    StreamReader text = File.OpenText(logfilefile.Trim());
                    string a;
                    int ii = 0;
                    while ((a = text.ReadLine()) != null)
                    {
                        string[] bb = a.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                        if (bb.Length >= 3)
                        {
                            {
                                // Lines match only if they split into at least three "[1*sp*1]"
                                // fields, with field 0 equal to yqname and field 2 strictly
                                // between time1 and time2, as LogProcessWork(yqname, log) writes
                                // them. Lines from the one-argument LogProcessWork hold no
                                // separator and never match, and one unparsable time field ends
                                // the whole read in the catch.
                                if ((Convert.ToDateTime(bb[2].Trim()) > Convert.ToDateTime(time1)) && (Convert.ToDateTime(bb[2].Trim()) < Convert.ToDateTime(time2)) && (bb[0].Trim() == yqname.Trim()))
                                {
                                    buff_process.Send_tcpc_Client(tcpc, 10000, a + "\r\n");
                                    ii++;
                                }
                            }
                        }
                    }
                    // ii counts the lines sent, and a count of zero is reported the same way as a
                    // missing file.
                    if (ii == 0)
                    {
                        buff_process.Send_tcpc_Client(tcpc, 10000, "无日志信息!" + "*end*" + "\r\n");
                    }
                    else
                        buff_process.Send_tcpc_Client(tcpc, 10000, "*end*" + "\r\n");
                    text.Close();
                }
                else
                {
                    buff_process.Send_tcpc_Client(tcpc, 10000, "无日志信息!" + "*end*" + "\r\n");
                }
            }
            catch (Exception e)
            {
                // The exception text is sent with the end marker so the client still gets a
                // terminated reply.
                buff_process.Send_tcpc_Client(tcpc, 10000, "日志请求异常..." + e.Message + "*end*" + "\r\n");
            }
        }



        
    }
}
