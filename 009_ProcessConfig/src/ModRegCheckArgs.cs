using System;

namespace ProcessConfig
{
    /// <summary>
    /// 修改验证时间命令
    /// </summary>
    [Serializable]
    public struct ModRegCheckArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 修改验证时间用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 客户名
        /// </summary>
        public string Name;

        /// <summary>
        /// 验证时间
        /// </summary>
        public string Reg;

        /// <summary>
        /// 硬件验证码
        /// </summary>
        public string V_num;

    }
}
