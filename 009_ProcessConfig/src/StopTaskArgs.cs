using System;

namespace ProcessConfig
{
    /// <summary>
    /// 停止任务命令
    /// </summary>
    [Serializable]
    public struct StopTaskArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 停止任务用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 停止的任务类型
        /// </summary>
        public TitleType TaskName;

        /// <summary>
        /// 停止类型
        /// </summary>
        public StopTaskModeType StopTaskMode;

    }
}
