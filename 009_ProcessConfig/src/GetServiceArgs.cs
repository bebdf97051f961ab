using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取系统服务命令
    /// </summary>
    [Serializable]
    public struct GetServiceArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取系统服务用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

    }
}
