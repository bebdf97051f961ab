using System;

namespace ProcessConfig
{
    /// <summary>
    /// 创建还原任务命令
    /// </summary>
    [Serializable]
    public struct RestoreArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 创建还原任务用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要还原的任务ID
        /// </summary>
        public string ID;

        /// <summary>
        /// 还原到的目标IP
        /// </summary>
        public string DesIp;

        /// <summary>
        /// 还原到的路径
        /// </summary>
        public string DesPath;

        /// <summary>
        /// 还原的时间戳
        /// </summary>
        public string Date;

        /// <summary>
        /// 是否启动切换
        /// </summary>
        public SwitchType Switch;

        /// <summary>
        /// 目标文件处理方式
        /// </summary>
        public DesReplaceType DesReplace;

    }
}
