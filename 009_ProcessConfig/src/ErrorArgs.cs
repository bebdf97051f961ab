using System;

namespace ProcessConfig
{
    /// <summary>
    /// 失败结果
    /// </summary>
    [Serializable]
    public struct ErrorArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 失败结果回传用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 错误原因
        /// </summary>
        public string Text;

    }
}
