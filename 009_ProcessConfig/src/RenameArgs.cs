using System;

namespace ProcessConfig
{
    /// <summary>
    /// 重命名命令
    /// </summary>
    [Serializable]
    public struct RenameArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 重命名用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 原路径
        /// </summary>
        public string OldPath;

        /// <summary>
        /// 新名字
        /// </summary>
        public string NewName;

        /// <summary>
        /// 重命名文件类型
        /// </summary>
        public RenameModeType RenameMode;

    }
}
