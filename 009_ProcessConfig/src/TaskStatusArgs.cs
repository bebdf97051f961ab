using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取任务状态命令
    /// </summary>
    [Serializable]
    public struct TaskStatusArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 任务状态用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的任务ID Currentid
        /// </summary>
        public string ID;

    }
}
