using System;
using System.IO;
using System.Runtime.InteropServices;
using DatabaseBackup.CoreClass;

namespace DatabaseBackup.Utilities
{
    /// <summary>
    /// 文件与目录操作
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// 删除目录及其下所有内容
        /// </summary>
        public static bool Deltree(string dir)
        {
            try
            {
                Directory.Delete(dir, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 建立目录（含上级目录）
        /// </summary>
        public static bool CreateTree(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 把文件或目录删除到回收站（用户的 Trash 目录：files 下放删除的内容，info 下记原路径和删除时间），成功返回0
        /// </summary>
        public static int DeleteToRecycle(string path)
        {
            try
            {
                string trash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trash");
                string fullPath = Path.GetFullPath(path);
                string name = Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar)) + "." + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                Directory.CreateDirectory(Path.Combine(trash, "files"));
                Directory.CreateDirectory(Path.Combine(trash, "info"));
                if (Directory.Exists(fullPath))
                    Directory.Move(fullPath, Path.Combine(Path.Combine(trash, "files"), name));
                else
                    File.Move(fullPath, Path.Combine(Path.Combine(trash, "files"), name));
                File.WriteAllText(Path.Combine(Path.Combine(trash, "info"), name + ".trashinfo"), "[Trash Info]\nPath="
                    + Uri.EscapeUriString(fullPath) + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
                return 0;
            }
            catch (Exception ex)
            {
                return Marshal.GetHRForException(ex);
            }
        }

        /// <summary>
        /// 复制其它进程正在使用的文件：先以共享读方式复制，打不开时用独占文件复制（asjwss.dll）
        /// </summary>
        public static bool CopyFileShare(string source, string dest)
        {
            try
            {
                using (FileStream src = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (FileStream dst = new FileStream(dest, FileMode.Create, FileAccess.Write))
                {
                    src.CopyTo(dst);
                }
                return true;
            }
            catch (IOException)
            {
                return QYMLIDLL_USE.copyf(source, dest, "COPY_KEY_PLACEHOLDER");
            }
        }

        /// <summary>
        /// 文件是否正在被使用（或不存在），不在使用时 size 为文件长度
        /// </summary>
        public static bool CheckFileUsing(string path, out long size)
        {
            size = 0;
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    size = fs.Length;
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 删除文件，toRecycle 时删除到回收站
        /// </summary>
        public static bool DeleteFile(string path, bool toRecycle)
        {
            if (toRecycle) return DeleteToRecycle(path) == 0;
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
