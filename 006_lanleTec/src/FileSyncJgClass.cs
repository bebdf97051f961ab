/*
 * Runs the backup side of the engine named by yqname. It watches a receive folder for numbered .ql
 * packet files and applies each one to a local file. JgWork loops once a second until
 * cnn.allbreak_Sig is 1. On each pass it first asks InterrupProcess whether the engine is started,
 * suspended or stopped, then calls _WriteIncrFilesData, which applies packets in ascending numeric
 * order: readFile takes each packet's text header, w_ql parses the target name, length and offset
 * from it, and w copies the payload bytes into the target file at that offset. IsInsideFolder
 * keeps every target inside the receive folder.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Management;
using System.ServiceProcess; 

/// <summary>
/// 同步文件类
/// </summary>
public class FileSyncJgClass
{
    private struct saveQlContentStruct
    {
        public string FileName;
        public string FileContent;
    }
  
    private string yqname;
    private string masterip, masterhostname;
    private string remoteip, remotehostname, port, remoteDbSavePath;
    private string dbname;
   
    private string jg, jghostname, jgservice, jgyy;

   

    private ArrayList dbStructList = new ArrayList();

    //数据传输类
    private Tran_Client TranClient = new Tran_Client();
    //windows服务类
    private WindowsServiceClass winServiceClass = new WindowsServiceClass();

    private PublicServerClass _PublicServerClass = new PublicServerClass();
    //文件同步引擎服务名
    public  string[] serviceList;
    //备机可执行的exe
    public  string[] jgyyexeList;


    //日志类
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
   
    private ArrayList FileList = new ArrayList();
    private cnn PublicCnn = new cnn();
    
   
    /// <summary>
    /// Loads the master IP, backup IP, port and receive folder from
    /// PublicServerClass.TaskconfigFilePath plus the trimmed engine name plus ".ini". A null name
    /// throws at Trim.
    /// </summary>
    public FileSyncJgClass(string _yqname)
    {
        yqname = _yqname;

        //读取备份配置文件
        masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
    }

    
    /// <summary>
    /// 解压模式备机工作主体
    /// </summary>
    public void JgWork()
    {
        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 开启...");       
        // Each pass either breaks out on a stop state or tries to apply pending packets.
        // Exceptions from a pass, such as a .ql file whose name is not a number, are logged, and
        // the loop tries again after the one-second sleep.
        while (!(cnn.allbreak_Sig == 1))
        {
            //引擎如有挂起则进程等待，停止则跳出进程
            if (!InterrupProcess()) break;

            //把目标目录中收到的增量文件写入本地
            try
            {
                _WriteIncrFilesData(remoteDbSavePath);
            }
            catch (Exception e)
            {
                LogProcess.LogProcessWork(yqname, " " + remoteip + " 检测写数据(" + e.Message + ")...");
            }

            System.Threading.Thread.Sleep(1000);
        }

        LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
        // Reached both when the global signal is set and when InterrupProcess returns false.
        _PublicServerClass.YqState(yqname, "f");
    }

    private static void _exe_start(string filename)
    {
         // Any exception from Process.Start goes to the caller, since nothing here catches it.
         Process.Start(filename.Trim());
       
    }

    /// <summary>
    /// 读取文件
    /// </summary>
    /// <param name="FileName"></param>
    /// <returns></returns>
    private string readFile(string FileName)
    {
        string Read_c = "";
        FileStream fs = null;
        try
        {
            fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            long fistLength = fs.Length;
            // The header must fit in the first 400 bytes. For a 120-byte file only 120 bytes are
            // read, and an empty file gives an empty string.
            int _read_length = 400;

            if (fistLength < 400) _read_length = (int)fistLength;

            byte[] readByte = new byte[_read_length];
            fs.Read(readByte, 0, _read_length);

           
            string headerText = Encoding.UTF8.GetString(readByte);

            fs.Close();
            Read_c = headerText.Trim();
        }
        catch
        {
            try
            {
                if (fs != null) fs.Close();
            }
            catch { }

            // Any open or read error also gives an empty string, which _WriteIncrFilesData treats
            // as a reason to stop the pass.
            Read_c = "";
        }

        return Read_c;
    }

    /// <summary>
    /// 把增量文件写入本地
    /// </summary>
    /// <param name="SavePath"></param>
    private void _WriteIncrFilesData(string SavePath)
    {
        DirectoryInfo DInfo = new System.IO.DirectoryInfo(SavePath.Trim());
        FileInfo[] WFileList = DInfo.GetFiles("*.ql");
        if (WFileList.Length <= 0) return;

        ArrayList WFilelist2 = new ArrayList();
        foreach (FileInfo qlFile in WFileList)
        {
            // Names must be plain integers such as 12.ql. Sorting the numbers puts 9.ql before
            // 10.ql, which a string sort would not.
            WFilelist2.Add(Convert.ToInt32(qlFile.Name.Replace(".ql", "").Trim()));
        }
        WFilelist2.Sort();

        bool IsSuccess = false;
        for (int i = 0; i < WFilelist2.Count; i++)
        {
            string qlFilePath = SavePath.Trim() + "\\" + WFilelist2[i].ToString() + ".ql";
            string _read_c = readFile(qlFilePath);
            // An empty or unreadable header ends this pass and leaves that packet and all later
            // ones for the next pass, so packets are not applied out of order.
            if (_read_c.Trim() == "") return;
            IsSuccess = w_ql(qlFilePath.Trim(), SavePath.Trim(), _read_c);
            // A failed write stops the pass the same way, and the same packet is tried again one
            // second later.
            if (!IsSuccess) return;

            try
            {
                    // A packet is deleted only after its write succeeds. If deletion fails
                    // silently, the packet is applied again on the next pass.
                    FileInfo QlInfo = new FileInfo(qlFilePath.Trim());
                    QlInfo.Delete();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// 文件大了整理mdf
    /// </summary>
    /// <param name="qlFile">ql文件名</param>
    /// <param name="SavePath"></param>
    /// <param name="gs_lstFile">gs文件列表</param>
    /// <returns></returns>
    private bool checkMdfSize(string qlFile, string SavePath, FileInfo[] gs_lstFile)
    {
        bool flag = false;
        try
        {
            foreach (FileInfo _FInfo in gs_lstFile)
            {
                StreamReader sr = new StreamReader(_FInfo.FullName.Trim(), Encoding.Default);
                string tmpstr = sr.ReadToEnd();
                sr.Close();
                // Entries are separated by '*' and each has the form name#totalLength, for example
                // "a.mdf#1048576". An entry without '#' or with a non-numeric length throws, and
                // the method returns false.
                string[] zhu = tmpstr.Split('*');

                for (int i = 0; i < zhu.Length; i++)
                {
                    string fileinfo = zhu[i].Trim();// 文件名+文件全部长度
                    if (fileinfo.Trim() == "") continue;

                    string fileName = fileinfo.Substring(0, fileinfo.IndexOf("#"));
                    string totalLength = fileinfo.Substring(fileinfo.IndexOf("#") + 1).Trim();

                    long totalLength2 = Convert.ToInt64(totalLength);
                    string targetPath = SavePath.Trim() + "\\" + fileName.Trim();
                    if (!IsInsideFolder(SavePath.Trim(), targetPath)) continue;
                    FileInfo FInfo = new FileInfo(targetPath);
                    long Length2 = FInfo.Exists ? FInfo.Length : 0;
                    // Files are only grown. An existing 500-byte file with a total of 1048576 is
                    // extended to 1048576 bytes by SetLength, and a file already larger is left
                    // alone.
                    if (totalLength2 > Length2)
                    {
                        FileStream fs = new FileStream(targetPath, FileMode.OpenOrCreate, FileAccess.Write);
                        fs.SetLength(totalLength2);
                        fs.Flush();
                        fs.Close();

                        cnn.write_log("20124141336:" + _FInfo.FullName);
                    }
                }

                try
                {
                    _FInfo.Delete();
                }
                catch { }
                // Only the first gs file in the array is processed and deleted on each call.
                break;
            }
            flag = true;
        }
        catch (Exception ex)            
        {
            cnn.write_log("20124141335:" + ex.Message);
        }

        return flag;
    }

    /// <summary>
    /// 执行命令行指令
    /// </summary>
    /// <param name="FullFileName"></param>
    /// <param name="SavePath"></param>
    /// <param name="_read_c"></param>
    /// <returns></returns>
    private bool w_ql(string FullFileName, string SavePath, string _read_c)
    {
        bool Success = false;
        try
        {
            string FullFileName_Sc = FullFileName;
            string _read_c_Sc = _read_c;

            // The header has the form fileName:…length:…offset:…content:…, and each field is the
            // text between its label and the next label. A missing label makes Substring throw,
            // and the method returns false.
            string fileName = _read_c_Sc.Substring(_read_c_Sc.IndexOf("fileName:") + 9, _read_c_Sc.IndexOf("length:") - _read_c_Sc.IndexOf("fileName:") - 9);
            int byteCount = System.Text.Encoding.UTF8.GetBytes(fileName).Length;
            int charCount = fileName.Length;
            // IndexOf counts characters, but the packet is read by byte. byteDiff is the number of
            // extra UTF-8 bytes in the file name: a two-character Chinese name takes 6 bytes, so
            // byteDiff is 4 and the payload start moves 4 bytes further on.
            int byteDiff = byteCount - charCount;
            string length = _read_c_Sc.Substring(_read_c_Sc.IndexOf("length:") + 7, _read_c_Sc.IndexOf("offset:") - _read_c_Sc.IndexOf("length:") - 7);
            string offset = _read_c_Sc.Substring(_read_c_Sc.IndexOf("offset:") + 7, _read_c_Sc.IndexOf("content:") - _read_c_Sc.IndexOf("offset:") - 7);

            int store_offset = _read_c_Sc.IndexOf("content:") + 8;     //数据偏移量

            // Only the last path segment of the sender's name is kept, so every target lands
            // directly in SavePath.
            //按本机的目录分隔符拼接，名字中两种分隔符都认，以便下面的目录检查在 Mono 上也成立
            string writerPath = Path.Combine(SavePath, fileName.Substring(fileName.Replace('/', '\\').LastIndexOf(@"\") + 1));
            // A name that still resolves outside SavePath is rejected as a failed packet, so the
            // pass stops at it.
            if (!IsInsideFolder(SavePath, writerPath.Replace("\r\n", ""))) return false;

            // The payload starts right after "content:". length gives the number of bytes to copy,
            // and offset gives the position in the target file.
            Success = w(FullFileName_Sc, store_offset + byteDiff, Convert.ToInt32(length), writerPath, Convert.ToInt64(offset));
        }
        catch { }

        return Success;
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // The trailing separator stops a folder such as C:\data from matching C:\data2\x. The
        // comparison ignores case.
        string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// 创建数据结构
    /// </summary>
    /// <param name="m_desFileName"></param>
    /// <param name="wz"></param>
    /// <param name="_length"></param>
    /// <param name="writerfilename"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
    {
        bool Success = false;
        try
        {
            FileStream ftrfile;
            BinaryReader readfile;

            string Snewfilename = m_desFileName.Replace("\r\n", "");
            ftrfile = new FileStream(Snewfilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            readfile = new BinaryReader(ftrfile);
            // wz is a byte position in the packet file. If fewer than _length bytes remain,
            // nothing is written and the packet fails.
            readfile.BaseStream.Seek(wz, System.IO.SeekOrigin.Begin);
            byte[] tempbyte = new byte[_length];
            int readLength = readfile.Read(tempbyte, 0, _length);
            ftrfile.Close();
            readfile.Close();
            if (readLength < _length) return false;

            //写入数据
            FileStream fs = new FileStream(writerfilename.Replace("\r\n", ""), FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate does not truncate, so only the written range is replaced. An offset
            // past the current end extends the file.
            fs.Seek(offset, System.IO.SeekOrigin.Begin);
            fs.Write(tempbyte, 0, _length);
            fs.Flush();
            fs.Close();

            Success = true;
        }
        catch
        {
            Success = false;
        }

        return Success;
    }

    /// <summary>
    /// 如果引擎挂起则进程等待，停止则跳出进程
    /// </summary>
    private bool InterrupProcess()
    {
        bool Success = false;
        try
        {
        // "stop" returns false and "start" returns true. "suspend" sleeps one second and polls
        // again. Any other state value returns true. If the global signal is set while suspended,
        // the loop exits with false.
        while (!(cnn.allbreak_Sig == 1))
        {
            string YqState = _PublicServerClass.GetYqState(yqname.Trim());

            if (YqState == "stop") { Success = false; break; }
            if (YqState == "start") { Success = true; break; }
            if (YqState == "suspend") Success = false;
            else { Success = true; break; }
            
            System.Threading.Thread.Sleep(1000);
        }
        }
        catch (Exception err) { LogProcess.LogProcessWork("引擎:" + yqname.Trim() + " 备机:" + remoteip + " 检测引擎状态错误(" + err.Message + ")..."); }
        // An exception while reading the state is logged and also gives false, which ends JgWork.
        return Success;
    }

    /// <summary>
    /// 判断设备是否可以ping通
    /// </summary>
    /// <param name="strIp">需要判断的设备的IP地址</param>
    /// <returns>设备ip地址的联通情况</returns>
    private static string CmdPing(string strIp)
    {
        //设置需要执行的命令

        Process objPing = new Process();

        objPing.StartInfo.FileName = "ping.exe";

        // Sends a single echo request. Quotes are removed so the address stays one argument, and a
        // null address becomes empty.
        objPing.StartInfo.Arguments = "-n 1 \"" + (strIp ?? "").Replace("\"", "") + "\"";

        objPing.StartInfo.UseShellExecute = false; //普通窗口顯示

        objPing.StartInfo.RedirectStandardInput = true; //接受来自调用程序的输入信息

        objPing.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息

        objPing.StartInfo.RedirectStandardError = true;//重定向标准错误输出

        objPing.StartInfo.CreateNoWindow = true;//不显示程序窗口

        string pingrst = "";

        //执行命令

        objPing.Start();

        //获取命令执行结果

        string strRst = objPing.StandardOutput.ReadToEnd();

        // Returns "异常" when the output reports total loss or "无法访问", otherwise "连接". Output is
        // read to the end before Close, so the call blocks until ping exits.
        if ((strRst.IndexOf("(100% loss)") != -1 || strRst.IndexOf("无法访问") != -1)) pingrst = "异常"; else pingrst = "连接";

        objPing.Close();

        return pingrst;
    }




}
