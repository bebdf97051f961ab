using System;

namespace ProcessConfig
{
    /// <summary>
    /// 任务命令
    /// </summary>
    [Serializable]
    public struct ExeTaskArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 任务用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要操作的任务ID
        /// </summary>
        public string ID;

        /// <summary>
        /// 要操作的任务状态
        /// </summary>
        public StatusType Status;

    }
}
