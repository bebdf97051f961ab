using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取文件大小
    /// </summary>
    [Serializable]
    public struct FileLengthArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取文件大小用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }
        /// <summary>
        /// 要获取的文件
        /// </summary>
        public string FilePath;
        /// <summary>
        /// 获取到文件大小
        /// </summary>
        public string Length;

    }
}
