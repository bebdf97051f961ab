/*
 * Replays queued incremental write records onto the standby machine's data files and, once told to
 * stop, starts the configured services. The constructor reads the task's INI file. JgWork clears
 * the target folder and then polls every 100 ms, calling _WriteIncrFilesData on each pass. That
 * method takes the numbered .ql files in numeric order, reads each header with readFile, parses it
 * with w_ql, and copies the payload bytes into the named file at the recorded offset with w. A
 * record file is deleted only after its bytes are written, so a failed record stays and is retried
 * on the next pass.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Collections;

public class Db2SyncJgClass
{

    private string yqname = "";
    private string masterip = "";//主机IP
    private string masterhostname = "";//主机名
    private string remoteip = "";//目标（备机）IP
    private string remotehostname = "";//目标（备机）名
    private string port = "";
    private string remoteDbSavePath = "";
    private string dbname = "";
    private string jg = "";
    private string jghostname = "";
    private string jgservice = "";
    private string jgyy = "";
    
    public string[] jgyyexeList;

    private System.Collections.ArrayList dbStructList = new System.Collections.ArrayList();
    Tran_Client TranClient = new Tran_Client();
    WindowsServiceClass winServiceClass = new WindowsServiceClass();
    private PublicServerClass _PublicServerClass = new PublicServerClass();
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    System.Collections.ArrayList FileList = new System.Collections.ArrayList();
    string[] servicelist = new string[0];

    cnn PublicCnn = new cnn();

    /// <summary>
    /// Every setting is read from &lt;TaskconfigFilePath&gt;&lt;trimmed task name&gt;.ini.
    /// SwitchService holds service names joined by "[*1sp1*]", and empty pieces are dropped.
    /// </summary>
    public Db2SyncJgClass(string _yqname)
    {
        yqname = _yqname;
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");

        servicelist = IniFile.LyIniReadValue("Task", "SwitchService", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Runs until the global break flag is set or InterrupProcess returns false. An exception from
    /// a pass is logged, and the next pass starts 100 ms later.
    /// </summary>
    public void JgWork()
    {

        try
        {
            // Empties the replay folder so that records left from an earlier run are not applied
            // again; any failure here is ignored.
            Directory.Delete(remoteDbSavePath, true);
            Directory.CreateDirectory(remoteDbSavePath);

        }
        catch { }
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 开启...");
       
        
        while (true)
        {
            // A set global flag ends the task without consulting the per-task state.
            if (cnn.allbreak_Sig == 1)
            {
                break;
            }
            bool ck_bool = InterrupProcess();//检测任务是否被暂停或
            if (ck_bool == false)
            {
                break;
            }
            try
            {
                _WriteIncrFilesData(remoteDbSavePath);
            }
            catch (Exception ex)
            {
                LogProcess.LogProcessWork(yqname, " " + remoteip + " 检测写数据(" + ex.Message + ")...");
            
            }
            System.Threading.Thread.Sleep(100);
        }
        //收到停止指令
        LogProcess.LogProcessWork(yqname, " " + remoteip + " 正在启动DB2服务,共有" + servicelist.Length+"个服务...");
        for (int i = 1; i < servicelist.Length; i++)
        {
            LogProcess.LogProcessWork(yqname, " " + remoteip + " 正在启动" + servicelist[i].Trim() + "...");
            winServiceClass.StartService(yqname, servicelist[i].Trim());
        }

        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        // Marks the task state "f" once the services have been started.
        _PublicServerClass.YqState(yqname, "f");
        
    }

    #region 脚本配置函数

    /// <summary>
    /// 启动EXE
    /// </summary>
    /// <param name="filename"></param>
    static void _exe_start(string filename)
    {
        System.Diagnostics.Process.Start(filename.Trim());
    }

    #region 数据写入函数

    /// <summary>
    /// Returns at most the first 400 bytes of the file, decoded as UTF-8 and trimmed, which is
    /// enough to hold the record header; a shorter file is read whole. Any open or read error
    /// yields an empty string, and the caller treats that as a reason to stop the pass.
    /// </summary>
    private string readFile(string FileName)
    {
        string file_content = "";
        
        System.IO.FileStream gs_objFSm = null;

        try
        {
            gs_objFSm = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            long lenght = gs_objFSm.Length;

            int readfilelenght = 400;
            if (lenght < 400) readfilelenght = (int)lenght;

            //文件内容数组信息
            byte[] buffer = new byte[readfilelenght];

            gs_objFSm.Read(buffer, 0, readfilelenght);
            String p_FileCote = System.Text.Encoding.UTF8.GetString(buffer);
            gs_objFSm.Close();

            file_content = p_FileCote.Trim();
        }
        catch
        {

            

            try
            {
                if (gs_objFSm != null) gs_objFSm.Close();
            }
            catch { }

            file_content = "";
        }

        return file_content;
    }

    private struct saveQlContentStruct
    {
        public string FileName;
        public string FileContent;

    }

    /// <summary>
    /// Applies the pending .ql records in SavePath in ascending numeric order. Names are parsed as
    /// integers, so 10.ql follows 9.ql rather than 1.ql. A name that is not an integer throws, and
    /// JgWork logs it. The pass stops at the first empty or failed record and leaves it and all
    /// later records for the next call, which keeps records in order.
    /// </summary>
    private void _WriteIncrFilesData(string SavePath)
    {
        System.IO.DirectoryInfo root_fileinfo = new System.IO.DirectoryInfo(SavePath.Trim());//构造文件索引信息
        System.IO.FileInfo[] root_fileinfoall = root_fileinfo.GetFiles("*.ql");

        if (root_fileinfoall.Length <= 0) return;//没有数据，直接跳出


        System.Collections.ArrayList fileList = new System.Collections.ArrayList();
        foreach (System.IO.FileInfo fil in root_fileinfoall)
        {
            fileList.Add(Convert.ToInt32(fil.Name.Replace(".ql", "").Trim()));
        }
        fileList.Sort();
        bool r_bool = false;
        
        for (int i = 0; i < fileList.Count;i++ )
        {
            string FullFileName = SavePath.Trim() + "\\" + fileList[i].ToString() + ".ql"; 
            string _read_content = readFile(FullFileName);
            // An empty header means the record could not be read or holds nothing yet, so it is
            // left on disk rather than deleted.
            if (_read_content.Trim() == "") return;//避免通讯端发生disk full错误
            
            r_bool = w_ql(FullFileName.Trim(), SavePath.Trim(), _read_content);

            if (r_bool == false)
            {
                return;
            }

            // Deletion happens only after a successful write. If deleting fails, the record is
            // applied again on the next pass and rewrites the same bytes at the same offset.
            try
            {
                System.IO.FileInfo file = new System.IO.FileInfo(FullFileName.Trim());
                file.Delete();
            }
            catch { }
        }
    }

    /// <summary>
    /// Reads the first file in gs_lstFile as '*'-separated entries of the form name#size. For each
    /// named file under SavePath that is shorter than size, it appends zero bytes up to that size;
    /// for example, a.dbf#1000 with a.dbf at 600 bytes adds 400 zero bytes. That list file is then
    /// deleted, and later files in the array are not read. Returns true unless an exception occurs,
    /// such as a missing named file or a size that is not a number.
    /// </summary>
    private bool checkMdfSize(string qlFile, string SavePath, System.IO.FileInfo[] gs_lstFile)
    {
        bool r_bool = false;
        try
        {

            foreach (System.IO.FileInfo fs in gs_lstFile)
            {
                System.IO.StreamReader streamReader = new System.IO.StreamReader(fs.FullName.Trim(), Encoding.Default);
                string vlue = streamReader.ReadToEnd();
                streamReader.Close();
                string[] _array_v = vlue.Split('*');//分隔符
                for (int i1 = 0; i1 < _array_v.Length; i1++)
                {
                    string fileName = _array_v[i1].Trim();
                    if (fileName.Trim() == "") continue;
                    string mdffile = fileName.Substring(0, fileName.IndexOf("#"));
                    string lastFileSize = fileName.Substring(fileName.IndexOf("#") + 1).Trim();
                    long fileSize = Convert.ToInt64(lastFileSize);
                    System.IO.FileInfo mdffileinfo = new System.IO.FileInfo(SavePath.Trim() + "\\" + mdffile.Trim());
                    long nowFilesize=mdffileinfo.Length;
                    if (fileSize > nowFilesize)
                    {
                        long datalength = fileSize - nowFilesize;
                        byte[] _read_data = new byte[datalength];
                        System.IO.FileStream r_file = new System.IO.FileStream(SavePath.Trim() + "\\" + mdffile.Trim(), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                        r_file.Seek(nowFilesize, System.IO.SeekOrigin.Begin);
                        r_file.Write(_read_data, 0, _read_data.Length);
                        r_file.Flush();
                        r_file.Close();
                        cnn.write_log("20124141336:" + fs.FullName);
                    }

                }
                try
                {
                    fs.Delete();
                }
                catch { }
                break;
            }
            r_bool = true;
            
        }
        catch (Exception ex)
        {
            cnn.write_log("20124141335:" + ex.Message);
        }
        return r_bool;
    }


    /// <summary>
    /// Parses the header "fileName:…length:…offset:…content:" and passes w the payload's byte
    /// position in the .ql file, the payload length, the target file name and the target offset.
    /// IndexOf counts characters, so byteDiff adds the extra UTF-8 bytes of the file name. For
    /// example, a 6-character name with two Chinese characters takes 10 bytes, which gives a
    /// byteDiff of 4. Any parse error returns false, so the record is kept.
    /// </summary>
    private bool w_ql(string FullFileName, string SavePath, string _read_c)
    {
        bool r_bool = false;

        //由于只有文本文件中带‘\0’
        //System.Text.Encoding.UTF8.GetBytes(),不能去除字符串后面的‘\0’。
        //所以仅计算字符串前的长度

        try
        {
            string _results = FullFileName;

            string _fn_string = _read_c.Substring(_read_c.IndexOf("fileName:") + 9, (_read_c.IndexOf("length:") - _read_c.IndexOf("fileName:") - 9));
            int byteDiff = (System.Text.Encoding.UTF8.GetBytes(_fn_string)).Length - _fn_string.Length;


            string _length_string = _read_c.Substring(_read_c.IndexOf("length:") + 7, (_read_c.IndexOf("offset:") - _read_c.IndexOf("length:") - 7));
            string _offset_string = _read_c.Substring(_read_c.IndexOf("offset:") + 7, (_read_c.IndexOf("content:") - _read_c.IndexOf("offset:") - 7));

            // Character position just past the "content:" tag, where the payload starts.
            int sign_contentLength = _read_c.IndexOf("content:") + 8;
            r_bool = w(_results, sign_contentLength + byteDiff, Convert.ToInt32(_length_string), _fn_string.Trim(), Convert.ToInt64(_offset_string));
        }
        catch { };



        return r_bool;

    }

    /// <summary>
    /// Reads _length bytes from position wz of the record file and writes them at offset into
    /// writerfilename. The target is created if needed but not truncated, so bytes outside the
    /// written range stay as they were. Returns false if fewer than _length bytes follow wz or if
    /// any step throws.
    /// </summary>
    private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
    {
        bool w_bool = false;
        //将文件中的数据读出
        try
        {
            string d_filename = m_desFileName.Replace("\r\n", "");
            FileStream srcFile = new FileStream(d_filename, FileMode.Open, FileAccess.Read);
            BinaryReader srcBR = new BinaryReader(srcFile);
            srcBR.BaseStream.Seek(wz, System.IO.SeekOrigin.Begin);

            byte[] d_dataType = new byte[_length];

            int readLength = srcBR.Read(d_dataType, 0, _length);

            srcFile.Close();
            srcBR.Close();
            // A short read means the record is incomplete; returning false keeps it on disk for a
            // later pass.
            if (readLength < _length) return false;


            System.IO.FileStream fsout = new System.IO.FileStream(writerfilename.Replace("\r\n", ""), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
            fsout.Seek(offset, System.IO.SeekOrigin.Begin);
            fsout.Write(d_dataType, 0, _length);
            fsout.Flush();
            fsout.Close();
            w_bool = true;
        }
        catch
        {
            w_bool = false;//当对方都没有成功响应时（磁盘空间满）。不能删除数据文件
        }

        return w_bool;
    }
    #endregion
    #endregion

    #region  公共函数

    /// <summary>
    /// 任务暂停检测
    /// </summary>
    /// <returns></returns>
    private bool InterrupProcess()
    {
        // Polls the task state. "start" returns true, "stop" returns false, "suspend" waits one
        // second and polls again, and any other value returns true. A set global flag or an
        // exception returns false.
        bool cd = false;
        try
        {
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;
                }
                string txt = _PublicServerClass.GetYqState(yqname.Trim());
                if (txt == "stop")
                {
                    cd = false;
                    break;
                }
                if (txt == "start")
                {
                    cd = true;
                    break;
                }
                if (txt == "suspend")
                {
                    cd = false;
                }
                else
                {
                    cd = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
        }
        catch (System.Exception ex)
        {

            LogProcess.LogProcessWork("引擎:" + yqname.Trim() + " 备机:" + remoteip + " 检测引擎状态错误(" + ex.Message + ")...");//记录日志
        }
        return cd;
    }

    /// <summary>
    /// Runs ping.exe once against strIp and captures its output, blocking until ping exits. It
    /// returns "异常" if the output contains "(100% loss)" or "无法访问", and "连接" for any other output,
    /// including empty output.
    /// </summary>
    private static string CmdPing(string strIp)
    {
        System.Diagnostics.Process p = new System.Diagnostics.Process();

        p.StartInfo.FileName = "ping.exe";
        p.StartInfo.Arguments = "-n 1 " + strIp;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = true;
        p.StartInfo.CreateNoWindow = true;
        string st = "";

        p.Start();
        string results = p.StandardOutput.ReadToEnd();

        if (results.IndexOf("(100% loss)") >= 0 || results.IndexOf("无法访问") >= 0) st = "异常"; else st = "连接";
        p.Close();
        return st;   
    }

    #endregion
}
