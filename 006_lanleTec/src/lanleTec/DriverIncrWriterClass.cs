/*
 * Replays numbered incremental ".ql" patch files from one folder into target files.
 * _WriteIncrFilesData reads each file's name as an integer and handles the files in ascending
 * numeric order. For each one, readFile takes at most the first 400 bytes as a UTF-8 header, w_ql
 * parses the target name, length and offset from it, and w copies the content bytes after the
 * header into the target at that offset. A file is deleted after a successful write; an empty
 * header or a failed write ends the pass and leaves that file and later ones in the folder.
 */
using System;
using System.Text;
using System.IO;

namespace lanleTec
{
    public class DriverIncrWriterClass
    {

        #region 读取QL文件
        /// <summary>
        /// Returns the trimmed UTF-8 text of the file's first bytes, or an empty string if opening
        /// or reading throws.
        /// </summary>
        private string readFile(string FileName)
        {
            string readstr = "";
            System.IO.FileStream fs = null;
            try
            {
                fs = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                long NumBytes = fs.Length;
                // The header fields, up to and including "content:", must lie inside this prefix;
                // a 120-byte file is read whole, a larger one only up to byte 400.
                int MCount = 400;
                if (NumBytes < 400)
                    MCount = (int)NumBytes;
                byte[] MBytes = new byte[MCount];
                fs.Read(MBytes, 0, MCount);
                string read_s = System.Text.Encoding.UTF8.GetString(MBytes);
                fs.Close();
                readstr = read_s.Trim();
            }
            catch
            {
                try
                {
                    if (fs != null) fs.Close();
                }
                catch
                { }
                readstr = "";
            }
            return readstr;
        }
        #endregion

        #region 写入增量文件
        /// <summary>
        /// 按顺序写入增量QL文件
        /// </summary>
        /// <param name="SavePath">QL文件所在文件夹</param>
        /// <param name="yqname">引擎名称</param>
        public void _WriteIncrFilesData(string SavePath, string yqname)
        {
            DirectoryInfo di = new DirectoryInfo(SavePath.Trim());
            FileInfo[] Files = di.GetFiles("*.ql");
            if (Files.Length <= 0)
                return;
            System.Collections.ArrayList SumSaveQLList = new System.Collections.ArrayList();

            foreach (FileInfo fi in Files)
            {
                // Names must parse as integers, such as "12.ql", or Convert.ToInt32 throws out of
                // the whole call; sorting numbers puts 2 before 10, unlike a string sort.
                SumSaveQLList.Add(Convert.ToInt32(fi.Name.Replace(".ql", "").Trim()));
            }
            SumSaveQLList.Sort();

            bool saveQl = false;
            for (int i = 0; i < SumSaveQLList.Count; i++)
            {
                #region 读取QL文件
                string readPath = SavePath.Trim() + "\\" + SumSaveQLList[i].ToString() + ".ql";
                string read_QL = readFile(readPath);

                // An empty file or a read error stops the whole pass, not just this file.
                if (read_QL.Trim() == "")
                    return;
                #endregion

                #region 分析并写入生成的QL文件
                saveQl = false;
                saveQl = w_ql(readPath.Trim(), SavePath.Trim(), read_QL, yqname);
                #region 在写入未成功时退出
                if (!saveQl)
                {
                    LogProcess.LogProcessWork(yqname, "写入" + readPath.Trim() + "时发生错误...");
                    return;
                }
                else
                {
                    try
                    {
                        FileInfo deleteQLFile = new FileInfo(readPath.Trim());
                        // Deleting only after a successful write keeps a file from being applied
                        // twice; a failed delete is ignored and success is still logged.
                        deleteQLFile.Delete();
                    }
                    catch
                    {
                    }
                    LogProcess.LogProcessWork(yqname, "写入" + readPath.Trim() + "成功...");
                }
                #endregion
                #endregion
            }
        }
        /// <summary>
        /// 写QL文件
        /// </summary>
        /// <param name="FullFileName">QL文件全名</param>
        /// <param name="SavePath">QL文件保存位置</param>
        /// <param name="_read_c">QL文件数据内容</param>
        /// <param name="yqname">引擎名称</param>
        /// <returns>是否写入成功</returns>
        private bool w_ql(string FullFileName, string SavePath, string _read_c, string yqname)
        {
            bool WR_S = false;
            try
            {
                string ReadPath = FullFileName;
                string read_c = _read_c;
                // Each field is the text between its label and the next label. For
                // "fileName:a.txtlength:5offset:10content:hello" this gives "a.txt", "5" and "10",
                // and content_start is 39. If a label is missing, IndexOf returns -1 and Substring
                // throws, which is logged, and false is returned.
                string FileName = read_c.Substring(read_c.IndexOf("fileName:") + 9, read_c.IndexOf("length:") - read_c.IndexOf("fileName:") - 9);
                // content_start counts characters in the decoded text, but w seeks by bytes. A
                // name of two Chinese characters is 6 UTF-8 bytes, so 4 is added. Only the name is
                // adjusted, since length and offset are read as digits.
                int LeaderDataLength = System.Text.Encoding.UTF8.GetBytes(FileName).Length - FileName.Length;
                string length = read_c.Substring(read_c.IndexOf("length:") + 7, read_c.IndexOf("offset:") - read_c.IndexOf("length:") - 7);
                string offset = read_c.Substring(read_c.IndexOf("offset:") + 7, read_c.IndexOf("content:") - read_c.IndexOf("offset:") - 7);
                int content_start = read_c.IndexOf("content:") + 8;
                //文件名中多字节字符多占的字节数加到内容起始位置上
                WR_S = w(ReadPath, content_start + LeaderDataLength, Convert.ToInt32(length), FileName, Convert.ToInt64(offset), yqname);
            }
            catch (Exception exp)
            {
                LogProcess.LogProcessWork(yqname, "写入分析" + FullFileName.Trim() + "时错误" + exp.Message + "...");
            }
            return WR_S;
        }
        /// <summary>
        /// 实施写过程
        /// </summary>
        /// <param name="m_desFileName">QL文件全名</param>
        /// <param name="wz">内容起始位置</param>
        /// <param name="_length">内容长度</param>
        /// <param name="writerfilename">目标文件</param>
        /// <param name="offset">目标文件写入位置</param>
        /// <param name="yqname">引擎名称</param>
        /// <returns>是否写入成功</returns>
        private bool w(string m_desFileName, int wz, int _length, string writerfilename, long offset, string yqname)
        {
            bool walfile = false;
            try
            {
                string sourceFileName = m_desFileName.Replace("\r\n", "");

                System.IO.FileStream fs = new System.IO.FileStream(sourceFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                System.IO.BinaryReader br = new System.IO.BinaryReader(fs);

                // wz is a byte position in the .ql file, just past "content:".
                br.BaseStream.Seek(wz, System.IO.SeekOrigin.Begin);

                byte[] allBytes = new byte[_length];

                int readLength = br.Read(allBytes, 0, _length);

                fs.Close();

                br.Close();
                // A short read means the content is truncated, so the target is left untouched and
                // the caller stops with this file kept.
                if (readLength < _length) return false;

                // OpenOrCreate does not truncate, so bytes outside offset..offset+length keep
                // their values, and the file grows when the write runs past its end.
                System.IO.FileStream fs_w = new System.IO.FileStream(writerfilename.Replace("\r\n", ""), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                fs_w.Seek(offset, System.IO.SeekOrigin.Begin);
                fs_w.Write(allBytes, 0, _length);
                fs_w.Flush();
                fs_w.Close();
                walfile = true;
            }
            catch (Exception exp)
            {
                LogProcess.LogProcessWork(yqname, "写入" + m_desFileName.Trim() + "  目标对象:" + writerfilename + "时错误" + exp.Message + "...");

                walfile = false;
            }
            return walfile;
        }
        #endregion


        /// <summary>
        /// One logger instance is shared by every method here, and each message is tagged with
        /// yqname.
        /// </summary>
        LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

        private struct saveQlContentStruct
        {
            public string FileName;

            public string FileContent;
        }
    }
}
