using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取文件命令
    /// </summary>
    [Serializable]
    public struct GetFileArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取文件用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的目录
        /// </summary>
        public string SourcePath;

        /// <summary>
        /// 要获取的类型
        /// </summary>
        public string Type;

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

    }
}
