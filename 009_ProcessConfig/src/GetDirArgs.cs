using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取目录命令
    /// </summary>
    [Serializable]
    public struct GetDirArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取目录用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的目录
        /// </summary>
        public string SourcePath;

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

    }
}
