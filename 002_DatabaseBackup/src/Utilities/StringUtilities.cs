using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DatabaseBackup.TaskExecute.Base;

namespace DatabaseBackup.Utilities
{
    /// <summary>
    /// 路径与字符串处理（路径分隔符 \ 与 / 都可识别）
    /// </summary>
    public static class StringUtilities
    {
        private static readonly char[] PathSeparators = { '\\', '/' };

        /// <summary>
        /// 把一组路径编成 {目录名, 路径}，目录名从 startIndex 起顺序编号，作为备份集中的子目录名
        /// </summary>
        public static Dictionary<string, string> EncodPath(string[] paths, int startIndex)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            for (int i = 0; i < paths.Length; i++)
            {
                dictionary.Add((startIndex + i).ToString(), paths[i]);
            }
            return dictionary;
        }

        /// <summary>
        /// DecodPath 的逆过程：目录名[*2sp2*]路径[*3sp3*]目录名[*2sp2*]路径…
        /// </summary>
        public static Dictionary<string, string> EncodPath(string decodPath)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string item in decodPath.Split(new string[] { PublicResource.SplitLevel3 }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyVal = item.Split(new string[] { PublicResource.SplitLevel2 }, StringSplitOptions.None);
                dictionary.Add(keyVal[0], keyVal[1]);
            }
            return dictionary;
        }

        /// <summary>
        /// 把 {目录名, 路径} 写成一个字符串，用于备份集索引行
        /// </summary>
        public static string DecodPath(Dictionary<string, string> paths)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in paths)
            {
                if (sb.Length > 0) sb.Append(PublicResource.SplitLevel3);
                sb.Append(kv.Key).Append(PublicResource.SplitLevel2).Append(kv.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 文件名（最后一个路径分隔符之后的部分）
        /// </summary>
        public static string ExtractFilename(string path)
        {
            return path.Substring(path.LastIndexOfAny(PathSeparators) + 1);
        }

        /// <summary>
        /// 文件所在的目录，以目录分隔符结尾
        /// </summary>
        public static string ExtractPath(this string path)
        {
            int index = path.LastIndexOfAny(PathSeparators);
            return index < 0 ? string.Empty : path.Substring(0, index) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 扩展名，不带点
        /// </summary>
        public static string ExtractExtension(string fileName)
        {
            string name = ExtractFilename(fileName);
            int index = name.LastIndexOf('.');
            return index < 0 ? string.Empty : name.Substring(index + 1);
        }

        /// <summary>
        /// 去掉字符串右边的 trim
        /// </summary>
        public static string RTrimText(this string s, string trim)
        {
            while (trim.Length > 0 && s.EndsWith(trim))
            {
                s = s.Substring(0, s.Length - trim.Length);
            }
            return s;
        }

        /// <summary>
        /// 是否为合法的绝对路径
        /// </summary>
        public static bool MatchPath(string path)
        {
            return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(path);
        }

        /// <summary>
        /// 文件所在目录的名称
        /// </summary>
        public static string GetLastDir(string filePath)
        {
            return ExtractFilename(filePath.ExtractPath().RTrimText(Path.DirectorySeparatorChar.ToString()));
        }
    }
}
