using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using PublicCoreDriver;
public class FileBackUpRestoreClass
{
    #region 变量
    private string yqname = "";
    private string masterip = "";
    private string remoteip = "";
    private string port = "";
    private string remoteDbSavePath = "";
    private string IntervalPattern = "";//增量备份模式
    private string BackUpPattern = "";//备份模式

    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private Public_Function buff_process = new Public_Function();
    private cnn PublicCnn = new cnn();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private PublicDriverClass _publicDriverClass;
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
    private SQLServerDBClass sqldbclass = new SQLServerDBClass();
    private string qltmpFilePath = "";
    private string[] dblist = new string[] { };
    private string HfPath = "";   //崩溃后需要恢复文件的路径
    private string[] HfDetail = new string[] { };
    private string TimePointStr = "";
    private string tmpFilePath = "";
    #endregion
    public FileBackUpRestoreClass(string _yqname)
    {
        yqname = _yqname;

        if (!Directory.Exists(Application.StartupPath + "\\log\\" + yqname))
        {
            Directory.CreateDirectory(Application.StartupPath + "\\log\\" + yqname);
        }
        qltmpFilePath = Application.StartupPath + "\\log\\" + yqname + "\\";
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        // SourceData holds the restore folder first and optional detail entries second; only when
        // there are no detail entries and BackUpPattern is "2" does BackUpWork restore anything.
        dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
        HfPath = dblist[0].Trim();
        if (dblist.Length > 1) HfDetail = dblist[1].Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
        IntervalPattern = IniFile.LyIniReadValue("Task", "IntervalPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        BackUpPattern = IniFile.LyIniReadValue("Task", "BackUpPattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }
    public void BackUpWork()
    {
        try
        {
            string RestoreErrorMsg = "";
            IntervalPatternEntity IP = new IntervalPatternEntity(IntervalPattern, ref RestoreErrorMsg);
            string lastbfilename = "";
            string[] tmpif = IP.IntervalDetail.Split(new string[] { "<" }, StringSplitOptions.RemoveEmptyEntries);
            // The second "<"-separated part minus its last character is the monitored source
            // directory; its last segment also serves as the prefix of backup file names.
            string tmpfilepath = tmpif[1].Trim().Substring(0, tmpif[1].Trim().Length - 1);
            string filename = Path.GetFileName(tmpif[1].Trim().Substring(0, tmpif[1].Trim().Length - 1));
            // StartTime carries the file name and a dash before the date, e.g. "name-2020-01-02
            // 03:04:05", so removing that prefix leaves the time point.
            DateTime time = Convert.ToDateTime(IP.StartTime.Replace(filename + "-", ""));

            TimePointStr = time.ToString("yyyy-MM-dd@HH#mm#ss");
            // The temporary folder sits beside the restore folder and is named after the task.
            tmpFilePath = Path.Combine(Path.GetDirectoryName(HfPath), yqname);
            string bakindex = tmpFilePath + "\\" + filename + "-index";
            string lastEndRestorefileName = "";
            LogProcess.LogProcessWork(yqname, " 正在等待文件恢复数据...");
            LogProcess.LogProcessWork(yqname, " 正在准备恢复文件...");
            if (HfDetail.Length <= 0 && BackUpPattern == "2")
            {
                while (true)
                {
                    // Polls once a second until a global stop, a stop state, or the "-end-restore"
                    // marker file appears in the restore folder.
                    if (cnn.allbreak_Sig == 1 || !InterrupProcess() || File.Exists(HfPath + "\\" + filename + "-end-restore"))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                // InterrupProcess is asked again because the wait loop may have ended on a stop
                // rather than on the marker file.
                if (InterrupProcess() && cnn.allbreak_Sig != 1 && HfDetail.Length <= 0)
                {
                    if (File.Exists(bakindex))
                    {//找到增量恢复文件
                        string line = null;
                        System.IO.StreamReader r = File.OpenText(bakindex);
                        while ((line = r.ReadLine()) != null)
                        {
                            string[] rightindex = line.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            // An index line whose fourth field equals the chosen time point ends
                            // the scan without updating the candidate, so the last backup strictly
                            // before the chosen time is used.
                            if (rightindex[3].Trim() == TimePointStr) { break; }
                            // Stamps are stored as "yyyy-MM-dd@HH#mm#ss"; replacing "@" with a
                            // space and "#" with ":" turns them back into a parseable date and
                            // time.
                            if (time > Convert.ToDateTime(rightindex[3].Trim().Replace("@", " ").Replace("#", ":")))
                            {
                                lastEndRestorefileName = filename + "-" + rightindex[3].Trim();
                            }
                            else break;
                        }
                        r.Close();
                    }
                    // When no earlier backup was found, lastEndRestorefileName stays empty and
                    // this path is built from the empty name.
                    if (File.Exists(tmpFilePath + "\\incr-" + lastEndRestorefileName + "-index"))
                    {
                        ArrayList list = new ArrayList();
                        string line = null;
                        System.IO.StreamReader r = File.OpenText(tmpFilePath + "\\incr-" + lastEndRestorefileName + "-index");
                        while ((line = r.ReadLine()) != null)
                        {
                            string[] rightindex = line.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            // Unlike the scan of the main index, an entry stamped exactly at the
                            // chosen time point is included before stopping.
                            if (rightindex[3].Trim() == TimePointStr) { list.Add(line); break; }
                            if (time > Convert.ToDateTime(rightindex[3].Trim().Replace("@", " ").Replace("#", ":")))
                            {
                                list.Add(line);
                            }
                            else break;
                        }
                        r.Close();
                        // Entries are replayed oldest first, in the order the index holds them, so
                        // each path ends up in the state of the latest entry kept in the list.
                        for (int i = 0; i < list.Count; i++)
                        {
                            string str = list[i].ToString();
                            string[] rightindex = str.Split(new string[] { "[1*sp*1]" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] ioall = rightindex[2].Split(new string[] { "[2*sp*2]" }, StringSplitOptions.RemoveEmptyEntries);
                            string sourcefile = ioall[0].Trim();
                            string behavriou = ioall[1].Trim();
                            // Recorded paths point into the remote save path; they are rewritten
                            // to the local temporary copy under tmpFilePath before replay.
                            doProcess(sourcefile.Replace(remoteDbSavePath, tmpFilePath), behavriou, tmpfilepath);
                        }
                    }
                }
                LogProcess.LogProcessWork(yqname, " 恢复完成!");
                if (File.Exists(HfPath + "\\" + filename + "-end-restore"))
                {
                    File.Delete(HfPath + "\\" + filename + "-end-restore");
                }
                // The temporary copy is deleted with its contents only after the replay and marker
                // removal, so a failure earlier in the try block leaves it in place.
                if (Directory.Exists(tmpFilePath)) Directory.Delete(tmpFilePath, true);
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 文件恢复发生错误:" + ex.Message + " " + ex.StackTrace);
        }
        // Runs whether or not the restore succeeded or threw, so the task is always reported as
        // stopped.
        _PublicServerClass.YqState(yqname, "f");
        _PublicServerClass.RequestYqStateServer(yqname, "stop");
        Thread.Sleep(1000);
        LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
    }
    private void doProcess(string CurrentTimePointPath, string Event, string sourcedir)
    {
        // The first 11 characters hold the action tag plus a one-letter kind, "f" for file or "d"
        // for directory, e.g. "[*create*]f"; the rest is the recorded path, made relative by
        // stripping the source directory prefix (the watcher recorded it with this system's separator).
        string Header = Event.Substring(0, 11);
        string realiFile = Event.Substring(11).Replace(sourcedir + Path.DirectorySeparatorChar, "");

        if (Header == "[*create*]f")
        {
            File.Copy(Path.Combine(CurrentTimePointPath, realiFile), Path.Combine(HfPath, realiFile), true);
        }
        if (Header == "[*create*]d")
        {
            string restore_create_append = Path.Combine(HfPath, realiFile);
            if (!System.IO.Directory.Exists(Path.Combine(HfPath, realiFile))) Directory.CreateDirectory(Path.Combine(HfPath, realiFile));
        }
        if (Header == "[*delete*]f")
        {
            if (Directory.Exists(Path.Combine(HfPath, realiFile))) Directory.Delete(Path.Combine(HfPath, realiFile), true);
            else File.Delete(Path.Combine(HfPath, realiFile));
        }
        if (Header == "[*delete*]d")
        {
            Directory.Delete(Path.Combine(HfPath, realiFile), true);
        }
        if (Header == "[*change*]f")
        {
            File.Copy(Path.Combine(CurrentTimePointPath, realiFile), Path.Combine(HfPath, realiFile), true);
        }
        if (Header == "[*rename*]f")
        {
            // Rename entries carry "[*Old*]old[*New*]new"; 7 is the length of each marker, so
            // path1 is the text between the markers and path2 everything after "[*New*]".
            string path1 = realiFile.Substring(realiFile.IndexOf("[*Old*]") + 7, realiFile.IndexOf("[*New*]") - realiFile.IndexOf("[*Old*]") - 7).Trim();
            string path2 = realiFile.Substring(realiFile.IndexOf("[*New*]") + 7).Trim();
            File.Move(Path.Combine(HfPath, path1), Path.Combine(HfPath, path2));
        }
        if (Header == "[*rename*]d")
        {
            string path1 = realiFile.Substring(realiFile.IndexOf("[*Old*]") + 7, realiFile.IndexOf("[*New*]") - realiFile.IndexOf("[*Old*]") - 7).Trim();
            string path2 = realiFile.Substring(realiFile.IndexOf("[*New*]") + 7).Trim();
            Directory.Move(Path.Combine(HfPath, path1), Path.Combine(HfPath, path2));
        }
    }
    //中断标记
    private bool InterrupProcess()
    {
        bool concus = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1) break;
                string state = _PublicServerClass.GetYqState(yqname.Trim());
                if (state == "stop")
                {
                    concus = false;
                    break;
                }
                else if (state == "start")
                {
                    concus = true;
                    break;
                }
                else if (state == "suspend")
                {
                    concus = false;
                    continue;
                }
                else
                {
                    concus = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ex.Message + ")...");
        }
        return concus;
    }
    #region 文件拷贝方法

    /// 复制文件夹（及文件夹下所有子文件夹和文件）
    /// <param name="DirectoryPath">将要复制的文件夹路径</param>
    /// <param name="DirAddress">将要复制到的目标路径</param>
    public void CopyDirectory(string DirectoryPath, string DirAddress, bool DirFirst)
    {
        // Yields the last path segment, e.g. "C:\\a\\b" gives "b".
        string directoryName = DirectoryPath.Substring(DirectoryName(DirectoryPath));
        DirectoryInfo dir = new DirectoryInfo(DirectoryPath);
        FileInfo[] Files = dir.GetFiles();
        DirectoryInfo[] Directorys = dir.GetDirectories();
        // At the top level the contents go straight into DirAddress; nested calls create a
        // subfolder with the source folder's name. In both cases an existing target is deleted and
        // recreated empty first.
        if (!DirFirst)
        {
            if (Directory.Exists(DirAddress))
            {
                Directory.Delete(DirAddress, true);
                Directory.CreateDirectory(DirAddress);
            }
            else
            {
                Directory.CreateDirectory(DirAddress);
            }
            foreach (FileInfo Sodir in Files)  //复制文件
            {
                // Copies without overwrite, which is fine because the target folder was just
                // recreated empty.
                File.Copy(DirectoryPath + "\\" + Sodir.Name, DirAddress + "\\" + Sodir.Name);
            }
            foreach (DirectoryInfo File in Directorys)   //复制子目录
            {
                CopyDirectory(DirectoryPath + "\\" + File.Name, DirAddress, true);
            }
        }
        else
        {
            if (Directory.Exists(DirAddress + "\\" + directoryName))
            {
                Directory.Delete(DirAddress + "\\" + directoryName, true);
                Directory.CreateDirectory(DirAddress + "\\" + directoryName);
            }
            else
            {
                Directory.CreateDirectory(DirAddress + "\\" + directoryName);
            }
            foreach (FileInfo Sodir in Files)  //复制文件
            {
                File.Copy(DirectoryPath + "\\" + Sodir.Name, DirAddress + "\\" + directoryName + "\\" + Sodir.Name);
            }
            foreach (DirectoryInfo File in Directorys)   //复制子目录
            {
                CopyDirectory(DirectoryPath + "\\" + File.Name, DirAddress + "\\" + directoryName, true);
            }
        }

    }
    int DirectoryName(string DirectoryPath)  //取得被复制文件夹的名称
    {
        int Length = 0;
        Length = DirectoryPath.LastIndexOf("\\");
        return Length + 1;
    }
    #endregion
}
