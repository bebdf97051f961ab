/*
 * Start-of-back-synchronization message: a TitleType tag plus the QlFolder, TargetPath and
 * SourcePath strings.
 */
using System;

namespace ProcessConfig
{
    [Serializable]
    public struct BackSynchroStartArgs : Args
    {
        /// <summary>
        /// Until assigned, this holds TitleType's zero member, so Title reads SearchHost.
        /// </summary>
        private TitleType title;
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 目标端路径
        /// </summary>
        public string QlFolder;

        /// <summary>
        /// 文件目录
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// 源端路径
        /// </summary>
        public string SourcePath;

    }
}
