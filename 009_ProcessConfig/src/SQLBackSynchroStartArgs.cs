using System;

namespace ProcessConfig
{
    /// <summary>
    /// SQLServer归档捕获录库命令
    /// </summary>
    [Serializable]
    public struct SQLBackSynchroStartArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// SQLServer归档捕获录库用类型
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
        /// 本任务标识符
        /// </summary>
        public string Currentid;

        /// <summary>
        /// 指定数据库
        /// </summary>
        public string Database;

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
