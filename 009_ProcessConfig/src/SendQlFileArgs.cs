using System;

namespace ProcessConfig
{
    /// <summary>
    /// 正式录库命令
    /// </summary>
    [Serializable]
    public struct SendQlFileArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 正式录库用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 、备份的路径
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// qlsm01.txt文件里的路径
        /// </summary>
        public string ListenDir;

    }
}
