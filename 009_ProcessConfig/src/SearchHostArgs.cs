using System;

namespace ProcessConfig
{
    /// <summary>
    /// 查找主机命令
    /// </summary>
    [Serializable]
    public struct SearchHostArgs : Args
    {
        /// <summary>
        /// Defaults to SearchHost when unset, since that is the first TitleType member.
        /// </summary>
        private TitleType title;
        /// <summary>
        /// 查找用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 分段值
        /// </summary>
        public string Segmen;

        /// <summary>
        /// 搜索的内容
        /// </summary>
        public string Content;

    }
}
