/*
 * Serves one TCP connection: MyTask reads framed commands from the client's stream and dispatches
 * each by name. Each command goes to a PublicServerClass handler, a file, database or data sync
 * worker, or the Windows service helper, and short replies are written back on the same TcpClient.
 * The constructor captures the stream that Worker and many handlers then share, so Worker must run
 * on an instance built from a connected client. The loop stops after a command labelled "f" or on
 * the first exception not caught inside a branch, and the client is closed either way. _size is a
 * separate helper that formats a byte count.
 */
using System;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Management;



/// <summary>
/// 处理任务的类
/// </summary>
public class MyTask
{
    /// <summary>
    /// Passed as the size argument to every get_NS_str read and Send_tcpc_Client reply in Worker.
    /// </summary>
    private const int buff_size = 10000;//每次send的字节数
    /// <summary>
    /// Taken once from Tclient in the constructor; Worker reads every command from it and several
    /// handlers receive it together with the client.
    /// </summary>
    private NetworkStream Nstream;
    private TcpClient Tclient;
    private byte[] buff_back = new byte[1];
    private Public_Function buff_process = new Public_Function();
    private PublicServerClass cps_s_class = new PublicServerClass();    
    private WindowsServiceClass winClass = new WindowsServiceClass();
    /// <summary>
    /// Created on the first DataSync command and reused by later DataSync commands on this same
    /// connection.
    /// </summary>
    private TelveNor.BackupClass lis =null;
    /// <summary>
    /// Used only to record failures of [RequestSQLServerSync], which are handled without ending the
    /// connection.
    /// </summary>
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();  
  


    /// <summary>
    /// Stores the accepted client and its stream; GetStream throws if the client is not connected,
    /// so the instance cannot be built before the connection is open.
    /// </summary>
    public MyTask(TcpClient _nc)
    {
        Tclient = _nc;
        Nstream = Tclient.GetStream();
    }

    /// <summary>
    /// Blocks on each read and keeps handling commands for as long as the connection lasts, closing
    /// the client when it leaves.
    /// </summary>
    public void  Worker()//线程的构造函数
    {
        try
        {
            while (true)
            {
                // Each message is laid out as a 40-character command name, one label character,
                // then the payload; a message shorter than 41 characters makes the Substring calls
                // below throw, which ends the loop and closes the client.
                string buff_all_str = buff_process.get_NS_str(Nstream, buff_size);//得到一条完整命令载体
                string system_request = buff_all_str.Substring(0, 40).Trim();
                string request_label = buff_all_str.Substring(40, 1).Trim();
                string buff_str = buff_all_str.Substring(41).Trim();

                // The branches are separate ifs rather than else-ifs, so every message is compared
                // against all names; system_request is already trimmed, so the extra Trim calls
                // change nothing, and matches are case-sensitive.
                if (system_request.Trim() == "FileSync")
                {
                    string Pzname = buff_str.Trim();
                    cps_s_class.YqListProcess(Pzname, "start");                                       
                    FileSync.FileSync fs = new FileSync.FileSync(Pzname);
                    // The client is handed over to the sync worker; once BackupDoWork returns, the
                    // loop goes on reading commands from the same stream.
                    fs.BackupDoWork(Tclient);                   
                }

                // Only this name is compared after lowercasing, so any letter case is accepted.
                if (system_request.Trim().ToLower() == "oraclebackupconnect")
                {                   
                    // Here the payload is trimmed of NUL characters only, not of whitespace.
                    string Pzname = buff_str.Trim(new char[] { '\0' });
                    cps_s_class.YqListProcess(Pzname, "start");
                    DatabaseBackup.TaskExecute.Invoker.TaskClientInvoker _taskinvoker = new DatabaseBackup.TaskExecute.Invoker.TaskClientInvoker(Tclient, Pzname);
                    _taskinvoker.Start();                  
                }
                
                //数据同步服务
                if (system_request.Trim() == "DataSync")
                {                   
                    string Pzname = buff_str.Trim();
                    cps_s_class.YqListProcess(Pzname, "start");
                    cps_s_class.YqState(Pzname, "t");//设置为运行中

                    if (lis == null)
                    {
                        lis = new TelveNor.BackupClass();
                    }
                 
                    // The finally block resets the state to "f" even when workStart throws; the
                    // exception then still reaches the outer catch and ends the connection.
                    try
                    {
                        lis.workStart(Tclient,Pzname);
                    }
                    finally
                    {
                        cps_s_class.YqState(Pzname, "f");//设置为不运行
                    }
                }

                //TestInfo协议
                if (system_request == "[TestInfo]")
                {
                    // Replies "ok" without looking at the payload.
                    buff_process.Send_tcpc_Client(Tclient, buff_size, "ok");
                }

                //查询系统日志协议
                if (system_request == "[RequestSystemLog]")
                {
                    // Unlike most branches this passes the text from index 40, so the label
                    // character stays in front of the payload.
                    cps_s_class.SendLogToRequestServer(Tclient, Nstream, buff_all_str.Substring(40).Trim());

                }

                //连接测试协议
                if (system_request == "[RequestConnectSig]")
                {
                    cps_s_class.SendSigToRequestServer(Tclient, Nstream);
                
                }

                //sql server数据库搜索协议
                if (system_request == "[RequestSQL ServerDbList]")
                {
                    cps_s_class.SendSQLServerDbList(Tclient, Nstream, buff_all_str);
                
                }

                //搜索某数据路下面的文件列表
                if (system_request == "[RequestSQL ServerDbFiles]")
                {
                    cps_s_class.SendSQLServerDbFiles(Tclient, Nstream, buff_all_str);

                }

                //驱动器信息搜集
                if (system_request == "[RequestDriverList]")
                {
                    cps_s_class.SendDriverList(Tclient, Nstream);

                }

                //文件目录获取
                if (system_request == "[RequestDirList]")
                {
                
                    cps_s_class.SendDirList(Tclient, Nstream,buff_str.Trim());
                }

                //系统服务的发送
                if (system_request == "[RequestServiceList]")
                {
                    cps_s_class.SendServiceList(Tclient, Nstream);
                }

                //文件搜发送列表
                if (system_request == "[RequestFilesList]")
                {
                    cps_s_class.SendFilesList(Tclient, Nstream, buff_str.Trim());
                }

                //得到本机主机名称
                if (system_request == "[RequestHostName]")
                {
                    cps_s_class.SendHostName(Tclient, Nstream);
                
                }

                //接收一个文件[RequestReceiveFile]
                if (system_request == "[RequestReceiveFile]")
                {
                    cps_s_class.ReceiveFile(Tclient, Nstream);

                }

                //提取远端主程序本身路径
                if (system_request == "[RequestHostAppPath]")
                {
                    cps_s_class.SendAppPath(Tclient, Nstream);
                }

                //完成数据库备份功能
                if (system_request.Trim() == "[RequestSQLServerSync]")
                {
                    try
                    {
                        // Errors here are logged together with the payload and the loop continues,
                        // whereas exceptions in most other branches end the connection.
                        cps_s_class.ServerSync(buff_str);
                    }
                    catch (Exception err)
                    {
                        LogProcess.LogProcessWork("启动任务:" + buff_str + "发生错误!" + err.ToString());
                    }                                  
                }

                //JG_SqlServerDataServer
                if (system_request.Trim() == "[RequestJgServerStart]")
                {
                    string Pzname = buff_str.Trim();
                    cps_s_class.ServerSyncJg(Pzname);
                }


                if (system_request.Trim() == "[RequestYqStateServer]")
                {
                
                    // The payload holds a name and a state separated by "[1*sp*1]", e.g.
                    // "job1[1*sp*1]stop" gives Pzname "job1" and Pzstate "stop"; with fewer than
                    // two non-empty parts Pz[1] throws and the connection ends.
                    string[] Pz = buff_str.Trim().Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                    string Pzname = Pz[0].Trim();
                    string Pzstate = Pz[1].Trim();
                    cps_s_class.RequestYqStateServer(Pzname, Pzstate);
                    // The reply is the state read back after the update, not the requested one.
                    string aa = cps_s_class.GetYqState(Pzname);
                    buff_process.Send_tcpc_Client(Tclient, buff_size, aa);
                
                }               
                
                if (system_request.Trim() == "[RequestGetYqState]")
                {

                    // Sends back whatever state GetYqState returns for the trimmed name.
                    string resqustState = cps_s_class.GetYqState(buff_str.Trim());
                    buff_process.Send_tcpc_Client(Tclient, buff_size, resqustState);
                }

                if (system_request.Trim() == "[SqlServerServiceClose]")
                {
                    string serverText = buff_str.Trim();
                    // The service name is fixed to MSSQLSERVER and the payload is the server text;
                    // the result of StopService is sent back as the reply.
                    buff_process.Send_tcpc_Client(Tclient, buff_size,winClass.StopService(serverText,"MSSQLSERVER"));
                }

                if (system_request.Trim() == "[ServiceStop]")
                {
                    // Uses the text from index 40 with every "*end*" removed: what precedes the
                    // first '#' is the server name and what follows the last '#' is the service
                    // name; with no '#' Substring(0, -1) throws and the connection ends.
                    string _text = buff_all_str.Substring(40).Trim().Replace("*end*", "");
                    string serverName = _text.Substring(0, _text.IndexOf("#")).Trim();
                    string serviceName = _text.Substring(_text.LastIndexOf("#") + 1).Trim();
                    buff_process.Send_tcpc_Client(Tclient, buff_size, winClass.StopService(serverName, serviceName));
                }

                //数据库恢复
                if (system_request.Trim() == "[SqlServerDbCreate]")
                {
                    cps_s_class.RequestCreateSQLServerDB(Tclient, buff_str.Trim());
                }

                //检查数据库是否注册
                if (system_request.Trim() == "[RequestmssqlReg]")
                {
                    cps_s_class.RequestmssqlReg(Tclient, buff_str.Trim());
                }

                //远程删除备份任务
                if (system_request.Trim() == "[RequestDeleteYq]")
                {
                    cps_s_class.RequestDeleteYq(Tclient, buff_str.Trim());
                }

             
                //请求文件实时同步
                if (system_request.Trim() == "[RequestFileSync]")
                {
                    cps_s_class.RequestFileSync(Tclient, buff_str.Trim());
                }

                //请求目录实时同步
                if (system_request.Trim() == "[RequestDirSync]")
                {
                    cps_s_class.RequestDirSync(Tclient, buff_str.Trim());
                }

                //发送数据库文件信息列表
                if (system_request.Trim() == "[SendSqlServerDbFileList]")
                {
                    cps_s_class.GetSqlServerDbFileListToHash(Tclient, buff_str.Trim());
                }

                //修改服务端的IP
                if (system_request.Trim() == "[updateIp]")
                {
                    // A matching entry in the shared TaskStateClass table is set to "stop" before
                    // ChangeTo is called with the same trimmed payload.
                    if (TaskStateClass.YqHtable.ContainsKey(buff_str.Trim()))
                    {
                        TaskStateClass.YqHtable[buff_str.Trim()] = "stop";                  
                    }
                    cps_s_class.ChangeTo(buff_str.Trim());
                }

                //在任务未执行时，添加新的任务自动参与
                if (system_request.Trim() == "[autojg]")
                {
                    cps_s_class.autojg(buff_str.Trim());                
                }

                //查询日志
                if (system_request.Trim() == "[selectLog]")
                {
                    cps_s_class.selectlog(buff_str.Trim(), Tclient);
                
                }

                if (system_request.Trim() == "[getiplist]")
                {
                    cps_s_class.getiplist(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[SendSqlServerDbFullBkInfo]")
                {
                    cps_s_class.SendSqlServerDbFullBkInfo(buff_str.Trim(),Tclient);
                }
                
                if (system_request.Trim() == "[SendSqlServerDbincrBkInfo]")
                {
                    cps_s_class.SendSqlServerDbIncrBkInfo(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetDataBkSetTimePoint]")
                {
                    cps_s_class.GetDataBkSetTimePoint(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetOracleDataBkSetTimePoint]")
                {
                    cps_s_class.GetOracleDataBkSetTimePoint(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetDataBkSetDbList]")
                {
                    cps_s_class.GetDataBkSetDbList(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetOracleDataBkSetDbList]")
                {
                    cps_s_class.GetOracleDataBkSetDbList(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetFileBkSetFullTimePoint]")
                {
                    cps_s_class.GetFileBkSetFullTimePoint(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetFileBkSetIncrTimePoint]")
                {
                    cps_s_class.GetFileBkSetIncrTimePoint(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[GetFilesBkSetPathNameList]")
                {
                    cps_s_class.GetFilesBkSetPathNameList(buff_str.Trim(), Tclient);
                }

                if (system_request.Trim() == "[HandJg]")
                {                                       
                    // The payload is passed untrimmed here, unlike the neighbouring branches.
                    cps_s_class.HandJg(buff_str, Tclient);
                }



                //注：以下为恢复功能所有模块
                //附加数据库，并将master设为只读
                if (system_request.Trim() == "[SqlServerLoad]")
                {
                    // The attach runs first, then master is set read-only using the same payload;
                    // the "ok" reply is sent only if both calls return without throwing.
                    cps_s_class.RequestAttachSQLServerDB(buff_str);
                    cps_s_class.ExecDbSql(buff_str.Trim(), "ALTER DATABASE master SET READ_ONLY WITH NO_WAIT", true);
                    buff_process.Send_tcpc_Client(Tclient, buff_size, "ok");
                }

                //获取信息索引功能（混合模式下的service 服务器）

                if (system_request == "[RequestBakIndexTxt]")
                {
                    cps_s_class.RequestBakIndexTxt(Tclient, Nstream, buff_str);

                }

                //获取增量备份保留份数

                if (system_request == "[RequestBakIncrSaveCount]")
                {
                    cps_s_class.RequestBakIncrSaveCount(Tclient, Nstream, buff_str);

                }

                //级联清理service 下的任意目录，文件

                if (system_request == "[RequestDelDirFiles]")
                {
                    cps_s_class.RequestDelDirFiles(Tclient, Nstream, buff_str);

                }

                // Checked after dispatch, so a command carrying label "f" is still handled before
                // the loop stops; any other label keeps the loop reading.
                if (request_label == "f")
                {
                    break;
                }
            }//while主节点
        }
        catch (Exception err)
        {
            // Any exception, including a failed or closed stream read, leaves the loop; its
            // message is kept in a local and not used further.
            string eee = err.Message;
        }
        try
        {
            // Runs on both the normal and the exception path, so the connection is closed whenever
            // Worker returns.
            Tclient.Close();
        }
        catch (Exception err)
        {
            string aaaa = err.Message;
        }
    }

    /// <summary>
    /// 字符形式存储文件字节总数
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public string _size(string s)
    {
        double ss = Convert.ToDouble(s);
        double _size = 0;
        _size = ss / 1024;
        // Starts from the byte form and each later matching range overrides it, e.g. "1536" gives
        // 1536/1024 = 1.5 and so "1.5K", while "500" stays "500B".
        string ssss = ss.ToString("0") + "B";
        if (_size >= 1 && _size < 1024)
            ssss = _size.ToString("0.0") + "K";
        // Each unit is tested against its own range [1, 1024), so at most one of K, M, G or T
        // matches for a given value.
        _size = ss / 1024 / 1024;
        if (_size >= 1 && _size < 1024)
            ssss = _size.ToString("0.0") + "M";
        _size = ss / 1024 / 1024 / 1024;
        if (_size >= 1 && _size < 1024)
            ssss = _size.ToString("0.0") + "G";
        // Terabytes are shown without a decimal; at 1024 T or more no range matches and the byte
        // form is returned.
        _size = ss / 1024 / 1024 / 1024 / 1024;
        if (_size >= 1 && _size < 1024)
            ssss = _size.ToString("0") + "T";
        return ssss;
    }
   
}
