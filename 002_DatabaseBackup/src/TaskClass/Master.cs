/*
 * Holds a master server's connection settings and a delimited source-data string, which it parses
 * into a two-level dictionary keyed by SID. The constructor stores every value as given and pulls
 * only RestoreNewPath out of the raw text. The SID dictionary is built lazily on the first
 * SidDictionary read, or straight away when SourceData is set through its internal setter. Setters
 * are internal, so outside the assembly an instance is read-only after construction.
 */
using System;
using System.Collections.Generic;
using DatabaseBackup.Utilities;

namespace DatabaseBackup.TaskClass
{
    /// <summary>
    /// 请求服务器端的数据
    /// </summary>
    public class Master
    {
        private string masterIP;
        private string masterIPlist;
        private string masterPort;
        private string masterHostName;
        private string sourceData;
        private string restoreNewPath;

        /// <summary>
        /// [sid,[路径名，路径]]
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _sidDictionary;
        /// <summary>
        /// user and pwd are kept exactly as passed, and no decoding of them happens in this class.
        /// </summary>
        private string user;
        private string pwd;

        #region 属性

        public string RestoreNewPath
        {
            get { return restoreNewPath; }
            internal set { restoreNewPath = value; }
        }

        /// <summary>
        /// 获取主机名称
        /// </summary>
        public string MasterHostName
        {
            get { return masterHostName; }
            internal set { masterHostName = value; }
        }

        /// <summary>
        /// 获取IP地址。如果在IPList中存在的IP都可以工作，否则为AutoIP模式，每次可以使用IPList中任何一个IP来传送数据。
        /// </summary>
        public string MasterIP
        {
            get { return masterIP; }
            internal set { masterIP = value; }
        }

        /// <summary>
        /// 获取IPLsit
        /// </summary>
        public string MasterIPlist
        {
            get { return masterIPlist; }
            internal set { masterIPlist = value; }
        }

        /// <summary>
        /// 获取端口
        /// </summary>
        public string MasterPort
        {
            get { return masterPort; }
            internal set { masterPort = value; }
        }

        /// <summary>
        /// 获取用户密码。注：密码文本需要Base64顺序解码及逆序解密，然后还要进行UTF-7解码。
        /// </summary>
        public string Pwd
        {
            get { return pwd; }
            internal set { pwd = value; }
        }

        /// <summary>
        /// 获取原始的数据源（【sid1名称】【*0sp0*】【文件夹名称】【*1sp1*】【路径】【*2sp2*】【文件 夹名称】【*1sp1*】【路径1】【*2sp2*】【*0sp0*】【sid2名称】【*0sp0*】【文件夹名称】【*1sp1*】 【路径】【*2sp2*】【文件夹名称】【*1sp1*】【路径1】【*2sp2*】【*0sp0* *】【sidN名称】【*0sp0*】【文件夹名称】【*1sp1*】【路径】【*2sp2*】【文件夹名称】【*1sp1*】【路径1】【* 2sp2*】）
        /// </summary>
        public string SourceData
        {
            get { return sourceData; }
            // Setting SourceData rebuilds SidDictionary at once, but RestoreNewPath keeps the
            // value derived in the constructor.
            internal set
            {
                sourceData = value;
                InitSourceDictionary();
            }
        }

        /// <summary>
        /// 初始化SourceData
        /// </summary>
        private void InitSourceDictionary()
        {
            // When sourceData is null or empty, any dictionary built earlier is left unchanged.
            if (!string.IsNullOrEmpty(sourceData))
            {
                // Only the keys are lower-cased here, so SIDs in SidDictionary are lower case
                // while the paths keep the case they were written in.
                _sidDictionary = new Dictionary<string, Dictionary<string, string>>();
                // Each [*0sp0*] piece is one entry. Before its first [*1sp1*] is the SID, and
                // between the first and second [*1sp1*] is a [*2sp2*]-separated list passed to
                // StringUtilities.EncodPath with 0.
                string[] sourDatasArray = sourceData.Split(new string[]{"[*0sp0*]"}, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> _sourDic;
                foreach (string item in sourDatasArray)
                {
                    string[] keyVal = item.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                    // An entry with no text after [*1sp1*], such as "db" alone, throws here,
                    // leaving the dictionary partly filled.
                    if(keyVal.Length<2)throw new Exception("数据源设置错误！");
                    string[] soursArray = keyVal[1].Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
                    _sourDic = StringUtilities.EncodPath(soursArray, 0);
                    // Two entries whose SIDs match after lower-casing make Dictionary.Add throw
                    // ArgumentException.
                    _sidDictionary.Add(keyVal[0].ToLower(), _sourDic);
                }
            }
        }

        /// <summary>
        /// 获取用户名。注：用户名文本需要Base64顺序解码及逆序解密，然后还要进行UTF-7解码。
        /// </summary>
        public string User
        {
            get { return user; }
            internal set { user = value; }
        }


        #endregion

        /// <summary>
        /// 获取SID的自动解析为字典类型的数据。结构为{sid,{名称,路径}}
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> SidDictionary
        {
            get
            {
                // Returns null when no source data was ever given, so callers that iterate the
                // result must handle null.
                if (_sidDictionary == null && !string.IsNullOrEmpty(sourceData))InitSourceDictionary();
                return _sidDictionary;
            }
        }

        /// <summary>
        /// 初始化IP操作
        /// </summary>
        /// <param name="masterIp">本次使用的数据连接的IP</param>
        /// <param name="masterIPlist"> IPLsit</param>
        /// <param name="masterPort">端口</param>
        /// <param name="masterHostName">服务器工作站的名称</param>
        /// <param name="sourceData">源数据内容</param>
        /// <param name="user">用户名。注：用户名文本需要Base64顺序解码及逆序解密，然后还要进行UTF-7解码。</param>
        /// <param name="pwd">用户密码。注：密码文本需要Base64顺序解码及逆序解密，然后还要进行UTF-7解码。</param>
        public Master(string masterIp,string masterIPlist,string masterPort,string masterHostName,string sourceData,string user,string pwd)
        {
            masterIP = masterIp;
            this.masterIPlist = masterIPlist;
            this.masterPort = masterPort;
            this.masterHostName = masterHostName;
            this.sourceData = sourceData;
            this.user = user;
            this.pwd = pwd;
            // Throws NullReferenceException when sourceData is null. The raw text is split, so
            // "db[*0sp0*]n[*1sp1*]c:\a[*2sp2*]" gives RestoreNewPath "c:\a".
            string[] sourDatasArray = sourceData.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            // Without a [*1sp1*] separator, restoreNewPath stays null.
            if (sourDatasArray.Length > 1)
            {
                // StringSplitOptions.None keeps an empty first piece, so "s[*1sp1*][*2sp2*]x"
                // gives an empty RestoreNewPath rather than "x".
                restoreNewPath = sourDatasArray[1].Split(new string[] { "[*2sp2*]", "[*0sp0*]" }, StringSplitOptions.None)[0];
            }
        }

        /// <summary>
        /// Leaves every field null, so SidDictionary returns null until SourceData is set.
        /// </summary>
        public Master()
        {
        }
    }
}
