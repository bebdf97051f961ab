using System;

namespace ProcessConfig
{
    /// <summary>
    /// 删除命令
    /// </summary>
    [Serializable]
    public struct DeleteArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 删除用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 删除文件类型
        /// </summary>
        public DeleteModeType DeleteMod;

        /// <summary>
        /// 要删除的目标路径
        /// </summary>
        public string TargetPath;

    }
}
