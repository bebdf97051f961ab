using System;

namespace ProcessConfig
{
    /// <summary>
    /// 获取数据库名称命令
    /// </summary>
    [Serializable]
    public struct GetDBNameArgs : Args
    {
        private TitleType title;
        /// <summary>
        /// 获取数据库用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 要获取的数据库类型 Oracle/SQLServer/MySQL/DB2
        /// </summary>
        public string Type;

        /// <summary>
        /// 要获取的库属性 user 用户库 system 系统库
        /// </summary>
        public PropertyType Property;

        /// <summary>
        /// 要获取的IP
        /// </summary>
        public string Ip;

    }
}
