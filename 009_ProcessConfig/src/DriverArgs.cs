using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取驱动器命令
    /// </summary>
    [Serializable]
    public struct DriverArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取驱动器用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

    }
}
