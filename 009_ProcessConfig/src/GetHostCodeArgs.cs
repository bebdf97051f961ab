using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取主机识别码命令
    /// </summary>
    [Serializable]
    public struct GetHostCodeArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取主机识别码用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

    }
}
