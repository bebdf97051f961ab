using System.Diagnostics;

namespace DatabaseBackup.LogClass
{
    /// <summary>
    /// 日志记录接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 写日志
        /// </summary>
        void LogWrite(string currentID, string msg);
    }

    /// <summary>
    /// 日志记录用到的工作委托
    /// </summary>
    public delegate void WorkHandler();
}
namespace DatabaseBackup.TaskClass
{   
    /// <summary>
    /// 备份方式
    /// </summary>
    public enum BackUpPattern : int
    {
        /// <summary>
        /// 完全备份
        /// </summary>
        OnceFullBackup = 1,
        /// <summary>
        /// 增量备份
        /// </summary>
        IncrementBackup = 2
    }

    /// <summary>
    /// 任务执行的类型
    /// </summary>
    public enum TaskType : int
    {
        /// <summary>
        /// 未定义
        /// </summary>
        unknow = -1,
        /// <summary>
        /// 迁移
        /// </summary>
        Dr = 1,
        /// <summary>
        /// 备份，主要用于异地备份，即本地备份远程同时进行。
        /// </summary>
        Backup = 2,
        /// <summary>
        /// 恢复
        /// </summary>
        Recovery = 3,
        /// <summary>
        /// 切换,先执行恢复，然后切换IP
        /// </summary>
        Switch = 4
    }

    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TaskPattern : int
    {
        /// <summary>
        /// 通用任务
        /// </summary>
        CommonPattern = 0,
        /// <summary>
        /// 集群任务
        /// </summary>
        ClusterPattern = 1
    }
    /// <summary>
    /// 数据源类型
    /// </summary>
    public enum DataType : int{
        /// <summary>
        /// 未定义
        /// </summary>
        unknow = -1,
        /// <summary>
        /// Oracle 数据库
        /// </summary>
        Oracle = 0,
        /// <summary>
        /// SqlServer数据库
        /// </summary>
        SqlServer = 1,
        /// <summary>
        /// MySql数据库
        /// </summary>
        Mysql = 2,
        /// <summary>
        /// DB2数据库
        /// </summary>
        DB2 = 3,
        /// <summary>
        /// Sybase数据库
        /// </summary>
        Sybase = 4,
    }
    /// <summary>
    /// 迁移的资料标识：1：通用资料，2：专属资料
    /// </summary>
    public enum DataAttribute
    {
        /// <summary>
        /// 通用资料
        /// </summary>
        CommonFile = 1,
        /// <summary>
        /// 专属资料
        /// </summary>
        Exclusivefile = 2,
    }

    /// <summary>
    /// 资料覆盖
    /// </summary>
    public enum DesReplace
    {
        /// <summary>
        /// 覆盖
        /// </summary>
        cover = 1,
        /// <summary>
        /// 不覆盖
        /// </summary>
        NotCover = 2
    }
    #region 任务类型
    /// <summary>
    /// 故障迁移任务切换IP
    /// </summary>
    public enum RestoreSwitchIP
    {
        /// <summary>
        /// 不切换
        /// </summary>
        NotSwitchIP = 0,
        /// <summary>
        /// 切换
        /// </summary>
        SwitchIP=1
    }
}
#endregion
