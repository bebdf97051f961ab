using System;

namespace ProcessConfig
{
    /// <summary>
    /// 删除任务命令
    /// </summary>
    [Serializable]
    public struct DelTaskParaArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 删除任务用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要删除的任务ID
        /// </summary>
        public string ID;

    }
}
