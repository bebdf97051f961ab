using System;

namespace ProcessConfig
{
    /// <summary>
    /// MySql归档捕获录库命令
    /// </summary>
    [Serializable]
    public struct MySQLBackSynchroStartArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// MySql归档捕获录库用类型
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
        /// MySql服务名
        /// </summary>
        public string MySQLServiceName;

        /// <summary>
        /// 本任务标识符
        /// </summary>
        public string Currentid;

    }
}
