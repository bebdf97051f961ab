using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取存储空间命令
    /// </summary>
    [Serializable]
    public struct GetMediaspaceArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取存储空间用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

        /// <summary>
        /// 路径
        /// </summary>
        public string SourcePath;

    }
}
