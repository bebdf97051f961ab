using System;

namespace ProcessConfig
{
    /// <summary>
    /// 立即执行切换命令
    /// </summary>
    [Serializable]
    public struct SwitchNowArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 立即执行切换用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要切换的任务ID
        /// </summary>
        public string ID;

        /// <summary>
        /// 主机IP
        /// </summary>
        public string SwitchMasterIp;

        /// <summary>
        /// 备机IP
        /// </summary>
        public string SwitchBackUpIp;

    }
}
