using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取日志命令
    /// </summary>
    [Serializable]
    public struct GetLogArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取日志用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

        /// <summary>
        /// 要获取的日志类型
        /// </summary>
        public string Type;

        /// <summary>
        /// 获取的起始日期
        /// </summary>
        public string Date1;

        /// <summary>
        /// 获取的结束日期 如果为空则从起始日期搜索到最早的
        /// </summary>
        public string Date2;

    }
}
