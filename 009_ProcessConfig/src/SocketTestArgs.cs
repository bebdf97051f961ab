using System;

namespace ProcessConfig
{
    /// <summary>
    /// 测试网络命令
    /// </summary>
    [Serializable]
    public struct SocketTestArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 测试网络用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要测试的IP
        /// </summary>
        public string Ip;

    }
}
