using System;
using System.IO;
using System.Net;

namespace ig
{
    /// <summary>
    /// FTP上传下载：通信设置(ServerForm_FTPset)测试FTP时用它上传并取回测试文件
    /// </summary>
    public class FtpUpDown
    {
        string ftpServerIP;
        string ftpUserID;
        string ftpPassword;

        public FtpUpDown(string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            this.ftpServerIP = ftpServerIP;
            this.ftpUserID = ftpUserID;
            this.ftpPassword = ftpPassword;
        }

        //建立FTP请求
        private FtpWebRequest Connect(string serverIP, string path, string method)
        {
            FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + serverIP + "/" + path.Replace("\\", "/")));
            reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            reqFTP.Method = method;
            reqFTP.UseBinary = true;
            reqFTP.KeepAlive = false;
            return reqFTP;
        }

        //上传文件到FTP服务器的目录(ftpPath)下，失败只记日志
        public void Upload(string filename, string ftpPath, string ftpServerIP)
        {
            try
            {
                FileInfo fileInf = new FileInfo(filename);
                //文件名取最后一个 "\" 或 "/" 之后的部分(调用方用 "\" 连接路径)
                string onlyFileName = filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                FtpWebRequest reqFTP = Connect(ftpServerIP, ftpPath.Trim().TrimEnd('\\', '/') + "/" + onlyFileName, WebRequestMethods.Ftp.UploadFile);
                reqFTP.ContentLength = fileInf.Length;
                using (FileStream fs = fileInf.OpenRead())
                using (Stream strm = reqFTP.GetRequestStream())
                {
                    fs.CopyTo(strm);
                }
                reqFTP.GetResponse().Close();
            }
            catch (Exception ex)
            {
                SyncController.write_log(ex.Message.ToString());
            }
        }

        //从FTP服务器下载文件(fileName)到本地目录(filePath)，成功时errorinfo为"下载成功"
        public void Download(string filePath, string fileName, out string errorinfo)
        {
            try
            {
                string onlyFileName = fileName.Substring(fileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                FtpWebRequest reqFTP = Connect(ftpServerIP, fileName.Trim(), WebRequestMethods.Ftp.DownloadFile);
                using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                using (Stream ftpStream = response.GetResponseStream())
                using (FileStream outputStream = new FileStream(filePath + onlyFileName, FileMode.Create))
                {
                    ftpStream.CopyTo(outputStream);
                }
                errorinfo = "下载成功";
            }
            catch (Exception ex)
            {
                errorinfo = "下载失败:" + ex.Message;
            }
        }
    }
}
