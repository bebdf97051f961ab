using System;
using System.IO;
using System.Text;

/// <summary>
/// 文件目录操作类：在本机执行主机发来的文件/目录事件
/// 事件为11位标记：[*create*]f/d、[*delete*]f/d、[*rename*]f/d、[*change*]f，
/// 后跟路径，改名时为 [*Old*]旧路径[*New*]新路径
/// </summary>
public class FileOpClass
{
    public FileOpClass()
    {
    }

    /// <summary>
    /// 执行文件/目录同步请求，出错时记日志
    /// </summary>
    public void op(string op11, string pathInfo)
    {
        try
        {
            fileEevProcess(op11, pathInfo, "");
        }
        catch (Exception e)
        {
            cnn.write_log("文件同步操作" + op11 + pathInfo + "失败:" + e.Message);
        }
    }

    /// <summary>
    /// 执行事件；建立或修改文件时，文件内容取自qlFile中"filecontent:"之后的字节
    /// </summary>
    public void fileEevProcess(string op11, string pathInfo, string qlFile)
    {
        string path = pathInfo.Trim();
        if (op11 == "[*create*]d")
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }
        if (op11 == "[*delete*]d")
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }
        if (op11 == "[*delete*]f")
        {
            if (File.Exists(path)) File.Delete(path);
            //删除事件发生时目录已不在，主机无法分辨文件与目录，一律按文件发来；此处为目录时删除目录
            else if (Directory.Exists(path)) Directory.Delete(path, true);
        }
        if (op11 == "[*rename*]f" || op11 == "[*rename*]d")
        {
            string oldPath = path.Substring(path.IndexOf("[*Old*]") + 7, path.IndexOf("[*New*]") - path.IndexOf("[*Old*]") - 7).Trim();
            string newPath = path.Substring(path.IndexOf("[*New*]") + 7).Trim();
            if (op11 == "[*rename*]f")
            {
                if (File.Exists(newPath)) File.Delete(newPath);
                File.Move(oldPath, newPath);
            }
            else
                Directory.Move(oldPath, newPath);
        }
        if (op11 == "[*create*]f" || op11 == "[*change*]f")
        {
            string dir = Path.GetDirectoryName(path);
            if (dir != null && dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            byte[] content = null;
            if (qlFile.Trim() != "")
            {
                byte[] ql = File.ReadAllBytes(qlFile.Trim());
                int wz = IndexOf(ql, Encoding.ASCII.GetBytes("filecontent:"));
                if (wz >= 0)
                {
                    content = new byte[ql.Length - wz - 12];
                    Array.Copy(ql, wz + 12, content, 0, content.Length);
                }
            }
            if (content != null || !File.Exists(path))
                File.WriteAllBytes(path, content == null ? new byte[0] : content);
        }
    }

    private static int IndexOf(byte[] data, byte[] mark)
    {
        for (int i = 0; i + mark.Length <= data.Length; i++)
        {
            int j = 0;
            while (j < mark.Length && data[i + j] == mark[j]) j++;
            if (j == mark.Length) return i;
        }
        return -1;
    }
}
