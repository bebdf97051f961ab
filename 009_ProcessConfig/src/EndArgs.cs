/*
 * Session-end message that carries nothing but its TitleType tag.
 */
using System;

namespace ProcessConfig
{
    /// <summary>
    /// 结束结果
    /// </summary>
    [Serializable]
    public struct EndArgs : Args
    {
        /// <summary>
        /// Left unset, Title reads SearchHost, the zero member of TitleType.
        /// </summary>
        private TitleType title;
        /// <summary>
        /// 完成结果回传用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

    }
}
