using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取备份集时间戳命令
    /// </summary>
    [Serializable]
    public struct GetBackupSetDateArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取备份集时间戳用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的任务ID
        /// </summary>
        public string ID;

    }
}
