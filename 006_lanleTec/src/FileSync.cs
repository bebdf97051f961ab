using System;
using System.Net.Sockets;

namespace FileSync
{
    /// <summary>
    /// 文件实时同步的备机端：主机以"FileSync"命令接入，本机运行该任务的备机工作直到任务停止
    /// </summary>
    public class FileSync
    {
        private string yqname;

        public FileSync(string _yqname)
        {
            yqname = _yqname;
        }

        public void BackupDoWork(TcpClient client)
        {
            FileSyncJgClass jg = new FileSyncJgClass(yqname);
            jg.JgWork();
        }
    }
}
