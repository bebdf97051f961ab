/*
 * Runs on the backup side for one named task and applies replicated change blocks to a local
 * restore directory. The constructor reads the task's ini settings and clears any leftover
 * "restoreend" marker. DoWork then polls until that marker appears and applies the numbered .ql
 * blocks in the staging directory in ascending numeric order. A data block has a byte range copied
 * from the .ql file into a target file at a given offset; any other block is a metadata event
 * handed to FileOpClass. Between blocks, the shared task state from PublicServerClass is checked
 * so that stop and suspend requests take effect, and when DoWork ends it stops the task's services
 * and marks the state "f".
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Management;
using LogProcessCenterClass;
using PublicCoreDriver;
namespace lanleTec
{
    /// <summary>
    /// Each instance serves one task: every path and address it uses comes from that task's ini
    /// file, read once in the constructor.
    /// </summary>
    public class FileRestoreRemote
    {
        /// <summary>
        /// Task name; it builds the ini path and is also the key for state queries, service control
        /// and log entries.
        /// </summary>
        private string yqname;
        private string masterip;
        private string masterhostname;
        private string remoteip;
        private string remotehostname;
        private string port;
        /// <summary>
        /// Restore root. The "restoreend" marker, the "bakindex" file and the staging directory
        /// live here, and IsInsideRestorePath rejects any target that resolves outside it.
        /// </summary>
        private string remoteDbSavePath;

        /// <summary>
        /// When "1", w writes through a handle obtained from wrt instead of opening the target by
        /// path.
        /// </summary>
        private string doubleactive = "";

         /// <summary>
         /// Source data path from the master. Its file name names the staging directory
         /// "&lt;name&gt;.Zalvenor", its MD5 tags matching blocks, and in data blocks it is the
         /// prefix replaced by remoteDbSavePath.
         /// </summary>
         string _SourceData = "";
       
        /// <summary>
        /// First segment of the SourceData setting; w_ql combines it with the MD5 of _SourceData to
        /// find paths that must be rewritten to the restore root.
        /// </summary>
        string BackupSetPath = "";
        ArrayList dbStructList = new ArrayList();
         
         private Tran_Client TranClient = new Tran_Client();

         private string jg;    //接管IP
         private string jghostname; //接管主机名
         private string jgservice; //接管服务列表
         private string jgyy;      //接管原因
         public string[] serviceList;  //进行接管的服务列表

         public string[] jgyyexeList;

         private WindowsServiceClass winServiceClass = new WindowsServiceClass();

        /// <summary>
        /// 备机服务停止服务封装成对象
        /// </summary>
        private PublicServerClass _PublicServerClass = new PublicServerClass();

        /// <summary>
        /// 日志记录封装成对象
        /// </summary>
        private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

        ArrayList FileList = new ArrayList();

        /// <summary>
        /// 库连接
        /// </summary>
        private cnn PublicCnn = new cnn();
        FileOpClass fileOp = new FileOpClass();

        /// <summary>
        /// Segments of the SourceData setting split on the literal delimiter; index 0 is
        /// BackupSetPath and index 1 is _SourceData.
        /// </summary>
        string[] SourcePath = new string[0];
        wrtof.Wrtof wrt = new wrtof.Wrtof();

        ReadDBtoWriteDbStruct rdbw = new ReadDBtoWriteDbStruct();

        /// <summary>
        /// Number of newest blocks _WriteIncrFilesData leaves untouched; at 0 every block is
        /// processed.
        /// </summary>
        private int savecount = 0;
        private Hashtable pathht = new Hashtable();

        /// <summary>
        /// Every setting comes from "&lt;TaskconfigFilePath&gt;&lt;trimmed yqname&gt;.ini", for
        /// example TaskconfigFilePath + "sales" + ".ini".
        /// </summary>
        public FileRestoreRemote(string _yqname)
        {
            yqname = _yqname;
            remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");


           // Removing the marker up front means DoWork waits for a marker created after
           // construction; a failed delete is ignored.
           string savepath= System.IO.Path.Combine( remoteDbSavePath,"restoreend");
            try
            {
                System.IO.File.Delete(savepath);
            }
            catch
            {
            }

            masterip = (IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini")).Trim();


            
            masterhostname = (IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini")).Trim();

            remoteip = (IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini")).Trim();
            port = (IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini")).Trim();

            // RemoveEmptyEntries drops empty pieces, so a leading or doubled delimiter does not
            // shift BackupSetPath and _SourceData to the wrong indices.
            SourcePath = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" },StringSplitOptions.RemoveEmptyEntries);

            // With fewer than two segments the index error is swallowed, and the missing fields
            // stay "".
            try
            {
                BackupSetPath =  SourcePath[0].Trim();
                      
                _SourceData = SourcePath[1].Trim();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Polls every 20 ms until the marker exists, a global break is signalled, or
        /// InterrupProcess reports stop. Whichever way the loop exits, the task's services are
        /// stopped and its state is set to "f".
        /// </summary>
        public void DoWork()
        {
            
            try
            {
                string savervpath = System.IO.Path.Combine(remoteDbSavePath, "restoreend");

                while (true)
                {
                        if (cnn.allbreak_Sig == 1)
                    break;

                    if (!InterrupProcess())
                        break;

                    // The marker signals that blocks are ready; until it appears nothing is
                    // applied.
                    if(System.IO.File.Exists(savervpath))
                    {
                        try
                        {
                            this._WriteIncrFilesData(this.remoteDbSavePath);

                            // For example, _SourceData "D:\data\sales" gives
                            // "<root>\sales.Zalvenor", the same directory _WriteIncrFilesData
                            // reads.
                            string incrDir = System.IO.Path.Combine(remoteDbSavePath.Trim(), System.IO.Path.GetFileName(_SourceData) + ".Zalvenor");
                            // Leftover blocks mean the apply stopped early (empty block, failed
                            // write or stop request). The loop then exits without deleting the
                            // marker, bakindex or staging files.
                            if (System.IO.Directory.GetFiles(incrDir, "*.ql").Length > 0)
                            {
                                LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 尚有未写入的数据块");
                                break;
                            }

                            try
                            {
                                // Cleanup happens only once every block is gone. Delete failures
                                // are ignored, and the loop ends either way.
                                System.IO.File.Delete(savervpath);
                                System.IO.File.Delete(System.IO.Path.Combine(remoteDbSavePath, "bakindex"));


                                System.IO.Directory.Delete(System.IO.Path.Combine(remoteDbSavePath.Trim(), System.IO.Path.GetFileName(_SourceData) + ".Zalvenor"), true);
                            }
                            catch
                            {
                            }
                            break;
                        }
                        catch
                        {
                        }
                    }

                        // Exceptions above, such as a missing staging directory or a non-numeric
                        // block name, land in the inner catch; the loop simply polls again.
                        System.Threading.Thread.Sleep(20);
                }
            }
            catch (System.Exception ex)
            {
            }
            
            // Runs after any loop exit, including an exception caught by the outer handler.
            _PublicServerClass.YqListProcess(yqname, "stop");  //%停止备份服务  
            Thread.Sleep(1000); 
            LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 已停止!");
            _PublicServerClass.YqState(yqname, "f");        //%将服务状态改为停止停止，这个状态将会被制度线程侦测到
        }

        #region 变更切换过来的函数

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="FileName">文件名（带路径）</param>
        /// <returns></returns>
		private string readFile(string FileName)
		{string s="";
            // IndexOf must be greater than 0, so the name must contain ".ql" after its first
            // character. A cached block is decoded from memory with the default code page and the
            // file is not opened.
            if (FileName.IndexOf(".ql") > 0)
            {
                if (PublicServerClass.QlHtable.Contains(FileName.Trim()))
                {
                    byte[] Buffer = (byte[])PublicServerClass.QlHtable[FileName.Trim()];
                    string _read_c = System.Text.Encoding.Default.GetString(Buffer).Trim();

                    return _read_c;
                }
            }
            
			System.IO.FileStream fs = null;
                
			try
			{
				fs = new System.IO.FileStream(FileName,System.IO.FileMode.Open,System.IO.FileAccess.Read);
				long ll;
				ll=fs.Length; 

				// Only the first 400 bytes, or the whole file if shorter, are decoded: a
				// 10,000-byte block yields 400 bytes and a 120-byte block yields 120. The payload
				// itself is re-read from disk by w using byte offsets.
				int readlen=400;
				if(ll<400)
					readlen=(int) ll;


				byte[] Buffer = new byte[readlen];                 
				fs.Read( Buffer , 0, readlen);
			
		          // Text is decoded as UTF-8 first. If it contains the data-block header
		          // "fileName:", it is re-decoded with the default code page, which is the
		          // encoding w_ql uses to turn the header's character positions into byte
		          // positions.
		          string _read_c = System.Text.Encoding.UTF8.GetString(Buffer);

					if(_read_c.IndexOf("fileName:")>=0)
						_read_c = Encoding.Default.GetString(Buffer);



				fs.Close();
				s = _read_c.Trim();

			}
			catch( System.Exception ex)
			{
                try
                {
                    if (fs != null)
                        fs.Close();
                }
                catch
                {
                }
				// Any open or read error yields "", which callers treat as a reason to stop
				// processing.
				s="";
			}
			return s;
		}
        
    
        //metadata 切换
        private void _IncreIndexClass(string SavePath)
        {
            System.IO.DirectoryInfo diSource = new DirectoryInfo(SavePath.Trim());
            System.IO.FileInfo[] acFiles = diSource.GetFiles("*.ql");
            if (acFiles.Length <= 0) return;
           

            ArrayList list = new ArrayList();
            foreach (System.IO.FileInfo i in acFiles)
            {
                // Block names must be integers; a name like "a.ql" makes Convert.ToInt32 throw out
                // of the method.
                list.Add(Convert.ToInt32(i.Name.Replace(".ql", "").Trim()));
            }
            // Sorting numbers rather than strings keeps "10.ql" after "9.ql".
            list.Sort();

            for (int i = 0; i < list.Count; i++)
			{
                string _runcheck = _PublicServerClass.GetYqState(yqname.Trim());

                bool _pd = InterrupProcess();

                if (!_pd)
                {
                    return;
                }

                string ql = SavePath.Trim() + "\\" + list[i].ToString() + ".ql";



                string c_content = readFile(ql);

                // An empty or unreadable block ends the pass and leaves it and all later blocks in
                // place.
                if (c_content.Trim() == "")
                {
                    return;
                }
 
                saveQlContentStruct qlcontentstruct = new saveQlContentStruct();
                qlcontentstruct.FileContent = c_content;
                qlcontentstruct.FileName = ql;

                string derpath = "";
                string dername = SearchDbname(c_content, ref derpath);

                if (dername.Trim() == "")
                {
                    System.IO.File.Delete(ql);
                }
                else
                {
                    //将MD5加上BakSet形成新的备份目录
                    string newpath = System.IO.Path.Combine(SavePath.Trim(), dername + "\\" + derpath + ".Zalvenor");

                    if (!System.IO.Directory.Exists(newpath))
                    {
                        System.IO.Directory.CreateDirectory(newpath);
                    }



                    // A block with the same number already in the destination is replaced, because
                    // File.Move fails if the target exists.
                    if (System.IO.File.Exists(System.IO.Path.Combine(newpath, list[i].ToString() + ".ql")))
                        System.IO.File.Delete(System.IO.Path.Combine(newpath, list[i].ToString() + ".ql"));
                    System.IO.File.Move(ql, System.IO.Path.Combine(newpath, list[i].ToString() + ".ql"));

			//将索引块拷贝到相应的文件夹当中
				try
				{
                    // An apply failure is only logged, and the remaining loose blocks are still
                    // moved.
                    this._WriteIncrFilesData(newpath);

				}
                catch (System.Exception ex)
				{
                    LogProcess.LogProcessWork(yqname, remoteip + " 检测写数据(" + ex.Message + ")...");
				}
                }
			}
		} 


        /// <summary>
        /// Applies staged blocks in ascending numeric order and deletes each one after it succeeds.
        /// It stops at the first stop request, empty block or failed write, so a later block is
        /// never applied before an earlier one.
        /// </summary>
        private void _WriteIncrFilesData(string SavePath)
        {
            System.IO.DirectoryInfo diSource = new DirectoryInfo(System.IO.Path.Combine(SavePath.Trim(), System.IO.Path.GetFileName(_SourceData) + ".Zalvenor"));
            System.IO.FileInfo[] acFiles = diSource.GetFiles("*.ql");
            if (acFiles.Length <= 0) return;

            ArrayList list = new ArrayList();
            foreach (System.IO.FileInfo i in acFiles)
            {
                list.Add(Convert.ToInt32(i.Name.Replace(".ql", "").Trim()));
            }
            // Order matters because blocks overwrite byte ranges. With blocks 2, 10 and 9, the
            // numeric sort gives 2, 9, 10, while a string sort would apply 10 before 9.
            list.Sort();

            // With savecount 2 and five blocks, only the three lowest-numbered blocks are
            // processed.
            for (int i = 0; i < list.Count-savecount; i++)
            {
                string _runcheck = _PublicServerClass.GetYqState(yqname.Trim());

                bool _pd = InterrupProcess();

                if (!_pd)
                {
                    return;
                }

                string ql = System.IO.Path.Combine( SavePath.Trim(), System.IO.Path.GetFileName(_SourceData) + ".Zalvenor")+"\\" + list[i].ToString() + ".ql";



                string c_content = readFile(ql);

                if (c_content.Trim() == "")
                {
                    return;
                }

                saveQlContentStruct qlcontentstruct = new saveQlContentStruct();
                qlcontentstruct.FileContent = c_content;
                qlcontentstruct.FileName = ql;

                string derpath = "";
                string dername = SearchDbname(c_content, ref derpath);

                // A block that mentions neither the source path nor its MD5 is deleted and skipped
                // without ending the pass.
                if (dername.Trim() == "")
                {
                    System.IO.File.Delete(ql);
                    continue;
                }


                bool result= w_ql(ql, SavePath, c_content);

                // The block file is deleted only after a successful apply. On failure it stays on
                // disk, and DoWork later sees it as unwritten data.
                if (result)
                {
                    try
                    {
                        
                        System.IO.File.Delete(ql);
                    }
                    catch { }

                }
                else
                    return;
       
            }
        } 


		//查找数据库名称和源数据路径
        private string SearchDbname(string content, ref string _PathName)
        {
            // Returns the MD5 of _SourceData and sets _PathName to its file name when the content
            // contains either that MD5 or the full source path, compared case-insensitively.
            // Otherwise it returns "" and leaves _PathName unchanged.
            string _dbnameMD5 = "";
            try
            {
                string sourcemd5Name = System.IO.Path.GetFileName(_SourceData.Trim());
                string sourceMd5 = SWCheck.GetMd5(_SourceData.Trim());

                if (content.ToLower().IndexOf(sourceMd5.ToLower()) >= 0 || content.ToLower().IndexOf(_SourceData.Trim().ToLower()) >= 0)
                {
                    _PathName = sourcemd5Name;
                    return sourceMd5;
                }
            }
            catch (System.Exception ex)
            {
                cnn.write_log("201208151507:" + ex.Message +" "+ex.StackTrace);
            }
            return _dbnameMD5;
        }


        /// <summary>
        /// Parses a block's header text and applies it; the return value tells the caller whether
        /// the block may be deleted.
        /// </summary>
        private bool w_ql(string FullFileName, string SavePath,string _read_c)
        {
            bool addin = false;
            try
            {
                string ql = FullFileName;
                string c_content = _read_c;


                    // A data block needs all three markers. The following code also expects
                    // "content:" after "offset:"; otherwise Substring throws, the catch logs, and
                    // false is returned.
                    if (c_content.IndexOf("fileName:") >= 0 && c_content.IndexOf("length:") > 0 && c_content.IndexOf("offset:") > 0)
                    {

                        // For "fileName:D:\data\sales\a.mdflength:4096offset:8192content:…", the
                        // three fields are "D:\data\sales\a.mdf", "4096" and "8192".
                        string _FileName = c_content.Substring(c_content.IndexOf("fileName:") + 9, c_content.IndexOf("length:") - c_content.IndexOf("fileName:") - 9);
                     

                        // Header positions are character counts, but w seeks in bytes. Extra bytes
                        // in the file name under the default code page are added, so a name with
                        // three double-byte characters shifts the payload start by 3.
                        int fnzfcount = System.Text.Encoding.Default.GetBytes(_FileName).Length - _FileName.Length;

                        string _length = c_content.Substring(c_content.IndexOf("length:") + 7, c_content.IndexOf("offset:") - c_content.IndexOf("length:") - 7);
                        string _offset = c_content.Substring(c_content.IndexOf("offset:") + 7, c_content.IndexOf("content:") - c_content.IndexOf("offset:") - 7);
                        int _read_start = c_content.IndexOf("content:") + 8;

                        // "D:\data\sales\a.mdf" with _SourceData "D:\data\sales" maps to
                        // "<remoteDbSavePath>\a.mdf".
                        string _targetFileName = _FileName.Replace(_SourceData, remoteDbSavePath);
                        // Embedded CR/LF is stripped before the check, matching how w later opens
                        // the target. Paths that resolve outside the restore root are logged and
                        // the block is refused.
                        if (!IsInsideRestorePath(_targetFileName.Replace("\r\n", "")))
                        {
                            cnn.write_log("ql:" + ql + " 目标文件 " + _targetFileName.Replace("\r\n", "") + " 不在恢复目录中");
                            return false;
                        }

                        //写入到remote文件，以便进行后续
                        addin = w(ql, _read_start + fnzfcount, Convert.ToInt32(_length), _targetFileName, Convert.ToInt64(_offset));

                    }
                    else
                    {
                        //R:Rsfile:
                        string _type = c_content.Trim().Substring(0, 11);

                        // The first 11 characters of the trimmed text give the event type; the
                        // payload is what follows, up to "filecontent:" if present. Text shorter
                        // than 11 characters throws and returns false.
                        string _filecontent = "";
                        if (c_content.IndexOf("filecontent:") > 0)
                            _filecontent = c_content.Trim().Substring(11, c_content.IndexOf("filecontent:") - 11);
                        else
                            _filecontent = c_content.Trim().Substring(11);

                        // Backup-set paths "<BackupSetPath>\<md5 of source>" in the payload are
                        // rewritten to the restore root before the event is handed to fileOp.
                        _filecontent = _filecontent.Replace(System.IO.Path.Combine(BackupSetPath, SWCheck.GetMd5(_SourceData)), remoteDbSavePath);

                        fileOp.fileEevProcess(_type, _filecontent,FullFileName);

                        // A metadata event counts as applied once fileOp returns without throwing.
                        addin = true;
                    }
            }
            catch (System.Exception ex)
            {

                cnn.write_log("201208141113:分析ql时发生错误"+ex.Message + " " + ex.StackTrace);
            }

            return addin;

        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before the comparison.
        /// An empty root is treated as the current directory.
        /// </summary>
        private bool IsInsideRestorePath(string targetFileName)
        {
            string basePath = System.IO.Path.GetFullPath(remoteDbSavePath.Trim() == "" ? "." : remoteDbSavePath.Trim());
            // The trailing separator stops a sibling match: with root "D:\restore",
            // "D:\restore2\x" fails while "D:\restore\x" passes.
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                basePath += System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(targetFileName);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies _length bytes, starting at byte wz of the .ql file, into writerfilename at
        /// offset. It returns true only if the write and flush completed.
        /// </summary>
        private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset)
        {
            bool write_succ = false;

            try
            {
               

                if (m_desFileName.Replace("\r\n", "") != "")
                {
                    string m_desfilename = m_desFileName.Replace("\r\n", "");
                    System.IO.FileStream mystream = new FileStream(m_desfilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                    System.IO.BinaryReader m_objBinaryReadClassDes = new System.IO.BinaryReader(mystream);
                    m_objBinaryReadClassDes.BaseStream.Seek(wz, System.IO.SeekOrigin.Begin);

                    byte[] Buffer = new byte[_length];

                    int i = m_objBinaryReadClassDes.Read(Buffer, 0, _length);
                    mystream.Close();
                    m_objBinaryReadClassDes.Close();

                    // A truncated block is refused before the target is opened, so no partial
                    // range is written.
                    if (i < _length)
                    {
                        cnn.write_log("ql:" + m_desfilename + " 数据长度不足");
                        return false;
                    }

                    System.IO.FileStream mystream2 = null;
                    
                    if (doubleactive.Trim() == "1")
                    {
                        System.IntPtr handle = wrt.GetFileWriteOrReadHandle(writerfilename.Replace("\r\n", ""), 0x120196);

                        if (handle.ToInt32() <= 0) cnn.write_log("获取到的" + writerfilename.Replace("\r\n", "") + "值为" + handle.ToInt32().ToString());

                        mystream2 = new System.IO.FileStream(handle, System.IO.FileAccess.Write);
                    }
                    else mystream2 = new System.IO.FileStream(writerfilename.Replace("\r\n", ""), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);


                    // OpenOrCreate does not truncate, so only the written range changes: offset
                    // 8192 with length 4096 replaces bytes 8192–12287 and extends the file if it
                    // is shorter.
                    try
                    {
                        mystream2.Seek(offset, System.IO.SeekOrigin.Begin);
                        mystream2.Write(Buffer, 0, _length);
                        mystream2.Flush();
                        cnn.write_log("将ql:" + m_desfilename + "写入到了" + writerfilename.Replace("\r\n", "") + " 写入成功");

                        write_succ = true;

                    }
                    catch (System.Exception ex)
                    {
                        cnn.write_log("将ql:" + m_desfilename + "写入到了" + writerfilename.Replace("\r\n", "") + " 写入失败" + ex.Message + " " + ex.StackTrace);
                    }
                    mystream2.Close();

                }

            }
            catch (System.Exception ex)
            {
                // Failures to open or read the .ql file, or to obtain the target stream, end here
                // and report failure.
                write_succ = false;
            }
            return write_succ;
        }

        #endregion


        #region 判断是否应该中断
        /// <summary>
        /// 判断是否中断
        /// </summary>
        /// <returns></returns>
        private bool InterrupProcess()
        {
            // Maps the shared task state to continue (true) or stop (false). "start" and unknown
            // states continue, "stop" stops, and "suspend" keeps querying until the state changes
            // or the global break is set.
            bool temp = false;

            try
            {
                while (true)
                {
                    if (cnn.allbreak_Sig == 1) break;
                    //判断本地是否有停止投递的需求        
                    string _state_process = _PublicServerClass.GetYqState(yqname.Trim());

                    if (_state_process == "stop")
                    {
                        temp = false;
                        break;

                    }
                    else if (_state_process == "start")
                    {
                        temp = true;
                        break;
                    }
                    else if (_state_process == "suspend")
                    {
                        // The state is queried again immediately with no delay; a global break
                        // during suspend returns false.
                        temp = false;
                    }
                    else
                    {
                        temp = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed state query is logged and returns false, which stops the caller.
                LogProcess.LogProcessWork(yqname, " 备机:" + remoteip + " 检测引擎状态错误(" + ex.Message + ")...");
            }
            return temp;
        }
        #endregion


        /// <summary>
        /// Pairs a block's full path with its decoded header text.
        /// </summary>
        private struct saveQlContentStruct
        {
            /// <summary>
            /// 文件名（完整文件名）
            /// </summary>
            public string FileName;
            /// <summary>
            /// 文件内容
            /// </summary>
            public string FileContent;
            /// <summary>
            /// MDF1,LDF0,其他3。MDF应将数据库文件及时恢复到目标服务器
            /// </summary>
            public string MdfLdfFlag;
        }



    }
}
