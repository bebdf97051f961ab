/*
 * Holds a backup job's ID together with its log text as a plain mutable pair. The constructor sets
 * both values, and the properties read and replace them without any check, so either one may be
 * null or empty.
 */
namespace DatabaseBackup.LogClass
{
    /// <summary>
    /// 日志管理类
    /// </summary>
    internal class Clog
    {
        #region 成员字段
        /// <summary>
        /// 备份作业ID
        /// </summary>
        private string currentID;
        /// <summary>
        /// 日志文件内容
        /// </summary>
        private string errors;

        #region 属性
        /// <summary>
        /// 作业ID
        /// </summary>
        public string CurrentID
        {
            get
            {
                return currentID;
            }
            set
            {
                currentID = value;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="currentID">作业ID</param>
        /// <param name="errors">日志文件内容</param>
        internal Clog(string currentID, string errors)
        {
            this.currentID = currentID;
            this.errors = errors;
        }
        #endregion

        #region 日志内容
        /// <summary>
        /// Setting this replaces the whole log text; nothing in this class appends to it.
        /// </summary>
        internal string Errors
        {
            get
            {
                return errors;
            }
            set
            {
                errors = value;
            }
        }
        #endregion
        #endregion
    }
}
