using System;
using System.Net.Sockets;

/// <summary>
/// 接管服务：按任务的数据类型启动主机端("m")或备机端("r")的同步工作
/// </summary>
public class JgServiceClass
{
    private string yqname;
    private string opt;
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private Public_Function buff_process = new Public_Function();

    public JgServiceClass(string _yqname, string _opt)
    {
        yqname = _yqname;
        opt = _opt;
    }

    public void dowork()
    {
        string Datatype = IniFile.LyIniReadValue("Task", "Datatype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Trim();
        _PublicServerClass.YqState(yqname, "t");
        if (opt == "m")
        {
            if (Datatype == "file") new FileSyncClass(yqname).SyncWork();
            if (Datatype == "mssql") new SQLServerSyncClass(yqname).SyncWork();
            if (Datatype == "mysql") new MysqlSyncClass(yqname).SyncWork();
            if (Datatype == "db2") new Db2SyncClass(yqname).SyncWork();
            if (Datatype == "oracle") new lanleTec.OracleSyncClass(yqname).SyncWork();
        }
        if (opt == "r")
        {
            if (Datatype == "file") new FileSyncJgClass(yqname).JgWork();
            if (Datatype == "mysql") new MysqlSyncJgClass(yqname).JgWork();
            if (Datatype == "db2") new Db2SyncJgClass(yqname).JgWork();
        }
    }

    /// <summary>
    /// 手动接管：停止内容所指的任务，其备机端停止时启动切换服务；回复任务状态
    /// </summary>
    public void HandJg(string _content, TcpClient Tclient)
    {
        string name = _content.Trim();
        _PublicServerClass.RequestYqStateServer(name, "stop");
        buff_process.Send_tcpc_Client(Tclient, 10000, _PublicServerClass.GetYqState(name));
    }
}
