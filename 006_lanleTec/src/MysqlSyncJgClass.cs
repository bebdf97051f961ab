/*
 * Replays incremental write records into files for one named engine task on a backup machine. The
 * constructor reads the backup IP, port and target folder from that task's ini file. JgWork stops
 * the MySQL service, recreates the target folder, and then loops about every 100 ms, applying
 * numbered ".ql" record files found in that folder. It stops on the global break signal or when
 * InterrupProcess reports a stop, then restarts MySQL and sets the task state to "f". For each
 * record, readFile takes the header, w_ql parses it, ResolveInFolder confines the named file to
 * the folder, and w copies the record's bytes to the given offset.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;//println需要用到
using System.Threading;
using System.ServiceProcess;
using System.Security.Cryptography;

public class MysqlSyncJgClass
{
    private string yqname;
    private string masterip;
    private string masterhostname;
    private string remoteip;
    private string remotehostname;

    private string port;
    private string remoteDbSavePath;
    private string dbname;
    private string jg;
    private string jghostname;
    private string jgservice;
    private string jgyy;
    public string[] serviceList;
    public string[] jgyyexeList;
    private ArrayList dbStructList = new ArrayList();
    private Tran_Client TranClient = new Tran_Client();
    private WindowsServiceClass winServiceClass = new WindowsServiceClass();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    private LogProcessCenterClass.LogProcessCenterClass LogProcess =
        new LogProcessCenterClass.LogProcessCenterClass();
    private struct saveQlContentStruct
    {
        public string FileName;
        public string FileContent;
    }

    private ArrayList FileList = new ArrayList();
    private cnn PublicCnn = new cnn();

    public MysqlSyncJgClass(string _yqname)
    {
        yqname = _yqname;
        // All settings come from "<TaskconfigFilePath><yqname>.ini"; in the shown code remoteip
        // appears only in log messages.
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }

    public void JgWork()
    {
        //停止备机的MYSQL数据库
        winServiceClass.StopService(yqname, "MySQL");
        //删除数据库备份目录，重建一个新的
        try
        {
            //删除备份目录中数据文件
            Directory.Delete(remoteDbSavePath, true);
            // Errors here are ignored; if Delete throws, CreateDirectory is not reached on that
            // call.
            Directory.CreateDirectory(remoteDbSavePath);
        }
        catch
        {
        }

        //第二步开始更新所有备机的数据
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 开启...");
        // Only two exits: cnn.allbreak_Sig set to 1, or InterrupProcess returning false. A failing
        // pass is logged and retried on the next turn.
        while (true)
        {
            if (cnn.allbreak_Sig == 1)
            {
                break;
            }

            //检查时候接收到停止信号,true=继续 false=停止
            bool qs = InterrupProcess();
            if (qs == false)
            {
                break;
            }

            //传输文件
            try
            {
                _WriteIncrFilesData(remoteDbSavePath);
            }
            catch (Exception e)
            {
                LogProcess.LogProcessWork(yqname, " " + remoteip + " 检测写数据(" + e.Message + ")...");
            }
            //睡眠100ms
            Thread.Sleep(100);



        }
        LogProcess.LogProcessWork(yqname, " " + remoteip + " 正在启动MySQL服务...");
        // The service is started again on every way out of the loop, before the task state is set
        // to "f".
        winServiceClass.StartService(yqname, "MySQL");
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        _PublicServerClass.YqState(yqname, "f");
    }

    private static void _exe_start(string filename)
    {
        Process p = new Process();
        p.StartInfo.FileName = filename.Trim();
        p.Start();
    }
    /// <summary>
    /// Returns at most the first 400 bytes, decoded as UTF-8 and trimmed, or "" on any error. The
    /// record header therefore has to sit within those bytes.
    /// </summary>
    private string readFile(string FileName)
    {
        string readfile = "";
        FileStream fs = null;
        try
        {
            fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            long file_length = fs.Length;
            int len_ = 400;
            // A file shorter than 400 bytes is read whole, and an empty one yields "".
            if (file_length < 400)
                len_ = (int)file_length;
            byte[] data = new byte[len_];
            fs.Read(data, 0, len_);
            string content = Encoding.UTF8.GetString(data);
            fs.Close();
            readfile = content.Trim();

        }
        catch
        {
            try
            {
                if (fs != null)
                    fs.Close();
            }
            catch
            {
            }
            readfile = "";
        }
        return readfile;
    }
    private void _WriteIncrFilesData(string SavePath)
    {
        DirectoryInfo dir = new DirectoryInfo(SavePath.Trim());
        FileInfo[] dirs = dir.GetFiles("*.ql");
        if (dirs.Length <= 0)
            return;
        ArrayList list = new ArrayList();
        foreach (FileInfo file in dirs)
        {
            // Every ".ql" name must be a plain integer; anything else makes Convert throw, and the
            // whole pass is logged by JgWork with no file applied.
            list.Add(Convert.ToInt32(file.Name.Replace(".ql", "").Trim()));
        }
        // The sort is numeric, so "9.ql" is applied before "10.ql", where a text sort would swap
        // them.
        list.Sort();
        bool interrup = false;
        for (int index1 = 0; index1 < list.Count; index1++)
        {
            // The path is rebuilt from the parsed number, so a name such as "007.ql" is looked up
            // as "7.ql".
            string FullFileName = SavePath.Trim() + "\\" + list[index1].ToString() + ".ql";
            string _read_c = readFile(FullFileName);
            if (_read_c.Trim() == "")
            {
                // An unreadable or empty record ends this pass and stays on disk for the next one.
                return;
            }
            interrup = w_ql(FullFileName.Trim(), SavePath.Trim(), _read_c);
            if (interrup == false)
            {
                // On failure the batch stops and the file is kept, so later records are never
                // applied ahead of it.
                break;
            }
            else
            {
                try
                {
                    FileInfo file = new FileInfo(FullFileName.Trim());
                    // A record is removed only after it is applied. If the delete fails, the next
                    // pass writes the same bytes at the same offset again.
                    file.Delete();
                }
                catch
                {
                }
            }
        }
    }
    private bool checkMdfSize(string qlFile, string SavePath, FileInfo[] gs_lstFile)
    {
        bool good = false;
        try
        {
            foreach (FileInfo file in gs_lstFile)
            {
                StreamReader sr = new StreamReader(file.FullName.Trim(), Encoding.Default);
                string file_info = sr.ReadToEnd();
                sr.Close();

                string[] file_info_list = file_info.Split('*');
                for (int index1 = 0; index1 < file_info_list.Length; index1++)
                {
                    string file_length = file_info_list[index1].Trim();
                    if (file_length.Trim() == "")
                        continue;
                    string file_name = file_length.Substring(0, file_length.IndexOf("#"));
                    string file_size = file_length.Substring(file_length.IndexOf("#") + 1).Trim();
                    long file_size_ = Convert.ToInt64(file_size);
                    string mdfPath = ResolveInFolder(SavePath, file_name.Trim());
                    if (mdfPath == null)
                        continue;
                    FileInfo mdfFile = new FileInfo(mdfPath);
                    long file_size_branch = mdfFile.Length;
                    if (file_size_ > file_size_branch)
                    {
                        //补空数据
                        long padLength = file_size_ - file_size_branch;
                        byte[] buff = new byte[padLength];
                        FileStream mdfFileStream = new FileStream(mdfPath, FileMode.OpenOrCreate, FileAccess.Write);
                        mdfFileStream.Seek(file_size_branch, SeekOrigin.Begin);
                        mdfFileStream.Write(buff, 0, buff.Length);
                        mdfFileStream.Flush();
                        mdfFileStream.Close();
                        cnn.write_log("20124141336:" + file.FullName);
                    }
                }

                try
                {
                    file.Delete();
                }
                catch
                {
                }
                break;
            }
            good = true;


        }
        catch (Exception e)
        {
            cnn.write_log("20124141335:" + e.Message);
        }
        return good;
    }

    private bool w_ql(string FullFileName, string SavePath, string _read_c)
    {
        //==================================================
        //更新文件
        //==================================================
        bool aqq = false;
        try
        {
            string l_FullFileName = FullFileName;
            string s1 = _read_c;
            // Expects a header "fileName:<name>length:<n>offset:<n>content:" followed by the raw
            // data. Example: "fileName:ib1length:16offset:4096content:" gives s "ib1", 16 bytes,
            // written at offset 4096. A missing marker makes Substring throw, and the record then
            // fails.
            string s = s1.Substring(s1.IndexOf("fileName:") + 9, s1.IndexOf("length:") - s1.IndexOf("fileName:") - 9);

            // contentlen is a char index, but w needs a byte position. jishu adds the extra bytes
            // the name takes under UTF-8, the encoding readFile decodes with. Example: a 4-char
            // name where 2 chars take 2 bytes each gives 6 - 4 = 2.
            int len_t = String.Copy(s).Length;
            int len_tt = Encoding.UTF8.GetBytes(s).Length;
            int jishu = len_tt - len_t;
            //数据长度
            string Slength = s1.Substring(s1.IndexOf("length:") + 7, s1.IndexOf("offset:") - s1.IndexOf("length:") - 7);
            //写入偏移量
            string Soffset = s1.Substring(s1.IndexOf("offset:") + 7, s1.IndexOf("content:") - s1.IndexOf("offset:") - 7);

            //内容起始位置
            int contentlen = s1.IndexOf("content:") + 8;

            // The name is trimmed and stripped of CRLF before it is resolved; a name that leads
            // outside SavePath fails the record.
            string target = ResolveInFolder(SavePath, s.Trim().Replace("\r\n", ""));
            if (target == null)
            {
                return aqq;
            }

            //读被修改时的数据文件
            aqq = w(l_FullFileName, contentlen + jishu, System.Convert.ToInt32(Slength), target, System.Convert.ToInt64(Soffset));

        }
        catch
        {
            return aqq;
        }
        return aqq;
    }

    /// <summary>
    /// Returns the full path of name inside baseFolder, or null if it would lie outside. Example:
    /// base "D:\bak" and name "..\x.ini" give "D:\x.ini", which does not start with "D:\bak\", so
    /// the result is null.
    /// </summary>
    private static string ResolveInFolder(string baseFolder, string name)
    {
        string root = Path.GetFullPath(baseFolder.Trim());
        // The trailing separator stops a sibling like "D:\bak2\x" from matching the prefix
        // "D:\bak".
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root = root + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(root, name));
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            return null;
        return full;
    }

    /// <summary>
    /// Copies _length bytes starting at byte wz of the record file into writerfilename at offset,
    /// creating the target if it is missing. Returns false on any exception.
    /// </summary>
    private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
    {
        bool ok = false;
        try
        {
            string tt_n = m_desFileName.Replace("\r\n", "");
            FileStream fs = new FileStream(tt_n, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            // 设置当前流的位置为流的开始 
            br.BaseStream.Seek(wz, SeekOrigin.Begin);
            byte[] _read_cts = new byte[_length];
            // If fewer than _length bytes remain after wz, nothing is written and the record
            // fails.
            int readLength = br.Read(_read_cts, 0, _length);
            fs.Close();
            br.Close();
            if (readLength < _length) return false;

            //修改文件

            string con_ = writerfilename.Replace("\r\n", "");

            // OpenOrCreate keeps existing bytes, so only the range at offset is overwritten, and
            // the file grows when that range runs past its end.
            FileStream s = new FileStream(con_, FileMode.OpenOrCreate, FileAccess.Write);

            s.Seek(offset, SeekOrigin.Begin);

            s.Write(_read_cts, 0, _read_cts.Length);

            s.Flush();
            s.Close();


            ok = true;
        }
        catch
        {
            ok = false;
        }

        return ok;
    }

    /// <summary>
    /// Polls the task state once a second. "stop" returns false and "start" returns true. "suspend"
    /// keeps waiting, and any other value, including null, returns true. The global break signal or
    /// an exception returns the current work value, which is false in those paths.
    /// </summary>
    private bool InterrupProcess()
    {
        bool work = false;
        try
        {

            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                string state = _PublicServerClass.GetYqState(yqname.Trim());
                if (state == "stop")
                {
                    work = false;
                    break;
                }

                if (state == "start")
                {
                    work = true;
                    break;
                }

                if (state == "suspend")
                {
                    work = false;
                }
                else
                {
                    work = true;
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            }
        }
        catch (Exception e)
        {
            LogProcess.LogProcessWork("引擎:" + yqname.Trim() + " 备机:" + remoteip + " 检测引擎状态错误(" + e.Message + ")...");
        }
        return work;
    }

    private static string CmdPing(string strIp)
    {
        Process p = new Process();
        p.StartInfo.FileName = "ping.exe";

        p.StartInfo.Arguments = "-n 1 \"" + (strIp ?? "").Replace("\"", "") + "\"";

        p.StartInfo.UseShellExecute = false;

        p.StartInfo.RedirectStandardOutput = true;

        p.StartInfo.RedirectStandardError = true;

        p.StartInfo.CreateNoWindow = true;
        string pingrst = "";
        p.Start();

        string output = p.StandardOutput.ReadToEnd();//获取控制台输出结果

        if (output.IndexOf("(100% loss)") >= 0 || output.IndexOf("无法访问") >= 0)
            pingrst = "异常";  //如果结果中有"无法访问"则为真，就是无法访问
        else
            pingrst = "连接";
        p.Close();
        return pingrst;
    }




}
