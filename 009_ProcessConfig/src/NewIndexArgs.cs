using System;

namespace ProcessConfig
{
    /// <summary>
    /// 新建索引文件命令
    /// </summary>
    [Serializable]
    public struct NewIndexArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 新建索引文件用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 新建时生成节点类型
        /// </summary>
        public IndexMoldType IndexMode;

        /// <summary>
        /// 生成节点的路径
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// 生成节点的信息
        /// </summary>
        public string Text;

        /// <summary>
        /// 原来的名字 在已有节点下生成子节点的原父节点名
        /// </summary>
        public string OldName;

        /// <summary>
        /// 监一监录库目录
        /// </summary>
        public string ListenDir;

    }
}
