/*
 * Enumerations used by the message structs and by the GetType parser, which turns wire strings
 * into these values. Most enums end in a none member that the parser returns for unrecognised
 * text. Several numeric-coded enums set explicit values so each member's underlying integer equals
 * the text the parser accepts for it. Members without explicit values count up from zero in
 * declaration order.
 */
using System;

namespace ProcessConfig
{
    /// <summary>
    /// 类型枚举
    /// </summary>
    #region 所有类型
    #region TitleType
    /// <summary>
    /// Socket消息的类型
    /// </summary>
    public enum TitleType
    {
        /// <summary>
        /// As member zero, SearchHost is what any unassigned Title field or default TitleType reads
        /// as.
        /// </summary>
        SearchHost,
        SocketTest,
        GetMediaspace,
        Driver,
        GetDir,
        GetFile,
        GetDBName,
        GetService,
        GetLog,
        ExeTask,
        TaskStatus,
        TaskPara,
        DelTaskPara,
        Restore,
        GetBackupSetDate,
        ModRegCheck,
        GetHostCode,
        SwitchNow,
        NewIndex,
        FullBackup,
        SendQlFile,
        BackSynchroStart,
        Rename,
        Delete,
        OracleBackSynchroStart,
        SQLBackSynchroStart,
        MySQLBackSynchroStart,
        DB2BackSynchroStart,
        SendFile,
        StopTask,
        FileLength,
        Sccess,
        Error,
        END,             // *单次会话完整传输结束标识  *目标->源
        /// <summary>
        /// getTitle returns none for any string not spelled exactly like one of the members above.
        /// </summary>
        none
    }
    #endregion

    #region TaskPatternType
    /// <summary>
    /// 工作模式
    /// </summary>
    public enum TaskPatternType
    {
        /// <summary>
        /// 源端
        /// </summary>
        a = 0,
        /// <summary>
        /// 目标端
        /// </summary>
        b = 1,
        /// <summary>
        /// 单机
        /// </summary>
        c = 3,
        /// <summary>
        /// 无想的
        /// </summary>
        none = -1
    }
    #endregion

    #region SourcePatternType
    /// <summary>
    /// 数据源形式
    /// </summary>
    public enum SourcePatternType
    {
        /// <summary>
        /// 用户指定
        /// </summary>
        a = 0,
        /// <summary>
        /// 窗口监控
        /// </summary>
        b = 1,
        /// <summary>
        /// 捕获数据库归档
        /// </summary>
        c = 2,
        /// <summary>
        /// With -1, none stays apart from every code the parser maps; default(SourcePatternType) is
        /// a, not none.
        /// </summary>
        none = -1
    }
    #endregion

    #region SwitchHostNameType
    /// <summary>
    /// 切换主机指定路径
    /// </summary>
    public enum SwitchHostNameType
    {
        /// <summary>
        /// getSwitchHostName maps "0" to a and "1" to b; other text gives none.
        /// </summary>
        a = 0,
        b = 1,
        none = -1
    }
    #endregion

    #region BackupSetManagePatternType
    /// <summary>
    /// Value 2 is skipped: the parser accepts "0", "1" and "3", so "2" yields none.
    /// </summary>
    public enum BackupSetManagePatternType
    {
        a = 0,
        b = 1,
        c = 3,
        none = -1
    }
    #endregion

    #region PropertyType
    /// <summary>
    /// none takes the implicit value 2, following system = 1.
    /// </summary>
    public enum PropertyType
    {
        user = 0,
        system = 1,
        none
    }
    #endregion

    #region StatusType
    /// <summary>
    /// Implicit values are start 0, stop 1, pause 2 and none 3; getStatus matches the member names.
    /// </summary>
    public enum StatusType
    {
        start,
        stop,
        pause,
        none
    }
    #endregion

    #region SwitchType
    /// <summary>
    /// Has no none member, because getSwitch maps true to t and false to f.
    /// </summary>
    public enum SwitchType
    {
        f,
        t
    }
    #endregion

    #region DesReplaceType
    public enum DesReplaceType
    {
        a = 1,
        b = 2,
        c = 3,
        none = -1,
    }
    #endregion

    #region BackUpPatternType
    public enum BackUpPatternType
    {
        All,
        Newly,
        Loop,
        Synchro,
        none
    }
    #endregion

    #region FileRequesModeType
    public enum FileRequesModeType
    {
        a = 0,
        b = 1,
        c = 2,
        none = -1
    }
    #endregion

    #region FileValType
    public enum FileValType
    {
        f,
        t
    }
    #endregion

    #region IndexMoldType
    /// <summary>
    /// IndexMoldType, RenameModeType and DeleteModeType share the File/Folder/none shape but are
    /// distinct types, each with its own parser method.
    /// </summary>
    public enum IndexMoldType
    { 
        File,
        Folder,
        none
    }
    #endregion

    #region RenameModeType
    public enum RenameModeType
    {
        File,
        Folder,
        none
    }
    #endregion

    #region DeleteModeType
    public enum DeleteModeType
    {
        File,
        Folder,
        none
    }
    #endregion

    #region StopTask
    public enum StopTaskModeType
    {
        Normal,
        Exception,
        none
    }
    #endregion
    #endregion

    #region 卡口参数
    #region ResultStatus
    /// <summary>
    /// 返回结果
    /// </summary>
    public enum ResultStatus
    {
        Success,
        Error
    }
    #endregion
    #endregion
}
