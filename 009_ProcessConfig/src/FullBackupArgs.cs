using System;

namespace ProcessConfig
{
    /// <summary>
    /// 全量备份命令
    /// </summary>
    [Serializable]
    public struct FullBackupArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 全量备份用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 备份的目录
        /// </summary>
        public string DirName;

        /// <summary>
        /// 目标路径
        /// </summary>
        public string TargetPath;

    }
}
