using System;

namespace ProcessConfig
{
    /// <summary>
    /// 成功结果
    /// </summary>
    [Serializable]
    public struct SuccessArgs : Conten, Args
    {
        private TitleType title;
        /// <summary>
        /// 成功结果回传用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// Title marks this as a success reply; Belong holds the command that produced it.
        /// </summary>
        private TitleType belong;
        /// <summary>
        /// 执行的命令类型
        /// </summary>
        public TitleType Belong { get { return this.belong; } set { this.belong = value; } }

        /// <summary>
        /// 主机IP
        /// </summary>
        public string Ip;

        /// <summary>
        /// 主机名
        /// </summary>
        public string HostName;

        /// <summary>
        /// 磁盘总量
        /// </summary>
        public string Total;

        /// <summary>
        /// 磁盘使用量
        /// </summary>
        public string Used;

        /// <summary>
        /// 具体的数据
        /// </summary>
        public string Text;

    }
}
