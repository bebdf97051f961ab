using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

/// <summary>
/// 文件恢复主机端：把文件同步备份(Tasktype 2)在备份目录中的备份集传回备机，由备机 lanleTec.FileRestoreRemote 写回目标目录
/// SourceData 为 备份集目录[*1sp1*]源目录；备份集为 备份集目录\bakindex、备份集目录\源目录MD5\ 下的文件，
/// 以及 源目录MD5\源目录名.Zalvenor\N.ql 增量；最新的 SaveCount 个增量不传；最后传 restoreend
/// </summary>
public class FileRestore
{
    string yqname;
    string masterip, remoteip, port;
    string remoteDbSavePath;
    string BackupSetPath = "";
    string SourceData = "";
    int savecount = 0;
    Tran_Client TranClient = new Tran_Client();
    Public_Function buff_process = new Public_Function();
    cnn PublicCnn = new cnn();
    PublicServerClass _PublicServerClass = new PublicServerClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    public FileRestore(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        string[] sTemp = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        if (sTemp.Length > 1)
        {
            BackupSetPath = sTemp[0].Trim(); //备份全集路径
            SourceData = sTemp[1].Trim();    //备份时的源目录
        }
        try
        {
            savecount = Convert.ToInt32(IniFile.LyIniReadValue("Master", "SaveCount", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini"));
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, remoteip + " 读取SaveCount错误..." + ex.Message);
        }
    }

    public void DoWork()
    {
        string strInfo = "";
        LogProcess.LogProcessWork(yqname.Trim(), "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
        TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
        if (TcClient.Client.Connected)
        {
            NetworkStream Nstream = TcClient.GetStream();
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
            string setPath = Path.Combine(BackupSetPath, SWCheck.GetMd5(SourceData));
            string zalvenorName = Path.GetFileName(SourceData) + ".Zalvenor";

            //清理备机上的增量目录
            strInfo = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[RequestDelDirFiles]", "t" + Path.Combine(remoteDbSavePath, zalvenorName) + "[*1sp1*]*.*"));
            LogProcess.LogProcessWork(yqname, " 清理备份集..." + strInfo);

            if (File.Exists(Path.Combine(BackupSetPath, "bakindex")))
            {
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                strInfo = TranClient.SendFile(TcClient, Nstream, Path.Combine(BackupSetPath, "bakindex"), Path.Combine(remoteDbSavePath, "bakindex"));
                LogProcess.LogProcessWork(yqname, " 传输索引文件" + Path.Combine(BackupSetPath, "bakindex") + "(" + strInfo.Replace("true", "成功") + ")!");
            }

            //全集文件
            DirSearch(setPath, setPath, zalvenorName, TcClient, Nstream);

            //增量数据，按序号传，最新的 savecount 个不传；备机从该目录读取增量，没有增量也要建立
            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + Path.Combine(remoteDbSavePath, zalvenorName)));
            buff_process.get_NS_str(Nstream, 1);
            string qlPath = Path.Combine(setPath, zalvenorName);
            if (Directory.Exists(qlPath))
            {
                ArrayList templist = new ArrayList();
                foreach (FileInfo di in new DirectoryInfo(qlPath).GetFiles("*.ql"))
                    templist.Add(Convert.ToInt32(di.Name.Replace(".ql", "").Trim()));
                templist.Sort();
                for (int i = 0; i < templist.Count - savecount; i++)
                {
                    if (cnn.allbreak_Sig == 1 || !InterrupProcess()) break;
                    buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
                    strInfo = TranClient.SendFile(TcClient, Nstream, Path.Combine(qlPath, templist[i].ToString() + ".ql"), Path.Combine(remoteDbSavePath, zalvenorName) + "\\" + templist[i].ToString() + ".ql");
                    LogProcess.LogProcessWork(yqname, "主机:" + masterip + "恢复增量数据(" + strInfo.Replace("true", "成功") + ")...");
                    if (strInfo != "true") break;
                }
            }

            //结束标志
            string restoreendfile = Path.Combine(Application.StartupPath, "restoreend");
            File.WriteAllText(restoreendfile, "end");
            buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
            strInfo = TranClient.SendFile(TcClient, Nstream, restoreendfile, Path.Combine(remoteDbSavePath, "restoreend"));
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
            TcClient.Close();
        }
        else
        {
            LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
        }
        //主备同一IP时不在这里停止任务，以免备机还未写完
        if (masterip.Trim() != remoteip.Trim())
            _PublicServerClass.YqListProcess(yqname, "stop");
        _PublicServerClass.YqState(yqname, "f");
    }

    //传送目录下的文件与子目录，跳过增量目录
    private void DirSearch(string p, string setPath, string zalvenorName, TcpClient TcClient, NetworkStream Nstream)
    {
        try
        {
            DirectoryInfo d = new DirectoryInfo(p);
            foreach (FileInfo f in d.GetFiles())
            {
                if (cnn.allbreak_Sig == 1 || !InterrupProcess()) return;
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
                string strInfo = TranClient.SendFile(TcClient, Nstream, f.FullName, remoteDbSavePath + f.FullName.Substring(setPath.Length));
                LogProcess.LogProcessWork(yqname, " 传输文件:" + f.FullName + "(" + strInfo.Replace("true", "成功") + ")...");
            }
            foreach (DirectoryInfo d1 in d.GetDirectories())
            {
                if (p == setPath && d1.Name == zalvenorName) continue;
                if (cnn.allbreak_Sig == 1 || !InterrupProcess()) return;
                buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestFileSync]", "t[*create*]d" + remoteDbSavePath + d1.FullName.Substring(setPath.Length)));
                buff_process.get_NS_str(Nstream, 1);
                DirSearch(d1.FullName, setPath, zalvenorName, TcClient, Nstream);
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 传输备份集错误(" + ex.Message + ")...");
        }
    }

    bool InterrupProcess()
    {
        bool process = false;
        while (cnn.allbreak_Sig != 1)
        {
            string state = _PublicServerClass.GetYqState(yqname.Trim());
            if (state == "stop") { process = false; break; }
            if (state == "suspend") { System.Threading.Thread.Sleep(1000); continue; }
            process = true;
            break;
        }
        return process;
    }
}
