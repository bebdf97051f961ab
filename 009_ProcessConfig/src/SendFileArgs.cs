using System;

namespace ProcessConfig
{
    /// <summary>
    /// 传输文件命令
    /// </summary>
    [Serializable]
    public struct SendFileArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 传输文件用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 文件所有参数
        /// </summary>
        public string Attribute;

        /// <summary>
        /// 正式目标路径
        /// </summary>
        public string TargetPath;

    }
}
