using System;

namespace ProcessConfig
{
    /// <summary>
    /// Oracle归档捕获录库命令
    /// </summary>
    [Serializable]
    public struct OracleBackSynchroStartArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// Oracle归档捕获录库用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 目标端路径
        /// </summary>
        public string QlFolder;

        /// <summary>
        /// 文件目录
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// 源端路径
        /// </summary>
        public string SourcePath;

        /// <summary>
        /// Oracle服务名
        /// </summary>
        public string OracleServiceName;

        /// <summary>
        /// Sent with the other Oracle settings; kept as a string like the other ports.
        /// </summary>
        public string BackOraclePort;

        /// <summary>
        /// Kept as text; no format is enforced.
        /// </summary>
        public string BackComputerName;

        /// <summary>
        /// 本任务标识符
        /// </summary>
        public string Currentid;

        /// <summary>
        /// 数据库用户名
        /// </summary>
        public string User;

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string Pwd;

    }
}
