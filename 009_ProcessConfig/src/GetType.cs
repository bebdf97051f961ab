//----------------------------------------------------------
// 协议类型
//----------------------------------------------------------
using System;

namespace ProcessConfig
{
    /// <summary>
    /// 返回过程中存在的类型
    /// </summary>
    public class GetType
    {
        /// <summary>
        /// The class keeps no fields, so every method depends only on its argument, and any
        /// instance, new or shared, gives the same results.
        /// </summary>
        public GetType()
        {
        }

        /// <summary>
        /// 工作模式 0 源端 1 目标端 3 单机
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public TaskPatternType getTaskPattern(string str)
        {
            // Matching is exact and case-sensitive. Each accepted string is the decimal form of
            // the member's underlying value, so ((int)TaskPatternType.c).ToString(), "3", parses
            // back to c. A null argument matches no case.
            switch (str)
            {
                case "0":
                    return TaskPatternType.a;
                case "1":
                    return TaskPatternType.b;
                case "3":
                    return TaskPatternType.c;
            }
            // Anything unmatched, such as "2", "", null or " 0" with a leading space, ends here as
            // none (-1).
            return TaskPatternType.none;
        }

        /// <summary>
        /// 数据源形式 0 用户指定 1 窗口监控 2 捕获数据库归档 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public SourcePatternType getSourcePattern(string str)
        {
            // Unlike getTaskPattern, here "2" is accepted and gives c, while "3" falls through to
            // none.
            switch (str)
            {
                case "0":
                    return SourcePatternType.a;
                case "1":
                    return SourcePatternType.b;
                case "2":
                    return SourcePatternType.c;
            }
            return SourcePatternType.none;
        }

        /// <summary>
        /// 切换主机制定路径 0 用户指定 1 当前主机
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public SwitchHostNameType getSwitchHostName(string str)
        {
            // Only two codes exist; "2" or any other text yields none.
            switch (str)
            {
                case "0":
                    return SwitchHostNameType.a;
                case "1":
                    return SwitchHostNameType.b;
            }
            return SwitchHostNameType.none;
        }

        /// <summary>
        /// 还原时备份文件处理方式 0 删除 1 时间戳备份 3 随机名备份
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public BackupSetManagePatternType getBackupSetManagePattern(string str)
        {
            // Same code set as getTaskPattern, "0", "1" and "3", so "2" is not accepted.
            switch (str)
            {
                case "0":
                    return BackupSetManagePatternType.a;
                case "1":
                    return BackupSetManagePatternType.b;
                case "3":
                    return BackupSetManagePatternType.c;
            }
            return BackupSetManagePatternType.none;
        }

        /// <summary>
        /// 系统库属性 user 用户库 system 系统库
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public PropertyType getProperty(string str)
        {
            // Labels equal the member names, so PropertyType.user.ToString() round-trips, while
            // "User" or "SYSTEM" differ in case and return none.
            switch (str)
            {
                case "user":
                    return PropertyType.user;
                case "system":
                    return PropertyType.system;
            }
            return PropertyType.none;
        }

        /// <summary>
        /// 任务状态 start 开始 pause 暂停 stop 停止
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public StatusType getStatus(string str)
        {
            // The case order start, pause, stop differs from the enum order but does not change
            // the value returned; "none" and "Start" both fall through to none.
            switch (str)
            {
                case "start":
                    return StatusType.start;
                case "pause":
                    return StatusType.pause;
                case "stop":
                    return StatusType.stop;
            }
            return StatusType.none;
        }

        /// <summary>
        /// 切换开关 f 关 t 开
        /// </summary>
        /// <param name="bol"></param>
        /// <returns></returns>
        public SwitchType getSwitch(bool bol)
        {
            // Covers every bool: true gives t and false gives f, so no none result is possible.
            if (bol)
            {
                return SwitchType.t;
            }
            else
            {
                return SwitchType.f;
            }
        }

        /// <summary>
        /// 目标直接存在处理方式 1 直接覆盖 2 重命名追加后缀覆盖 3 追加时间戳覆盖 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public DesReplaceType getDesReplace(string str)
        {
            // Codes begin at "1", matching DesReplaceType's values 1 to 3, so "0" returns none.
            switch (str)
            {
                case "1":
                    return DesReplaceType.a;
                case "2":
                    return DesReplaceType.b;
                case "3":
                    return DesReplaceType.c;
            }
            return DesReplaceType.none;
        }

        /// <summary>
        /// 备份模式 All 全备 Newly 自动增量 Loop 按周期增量备份 Synchro 近实时热备
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public BackUpPatternType getBackUpPattern(string str)
        {
            // Accepts exact member names only: "Loop" gives BackUpPatternType.Loop, while "all" or
            // "Full" returns none.
            switch (str)
            {
                case "All":
                    return BackUpPatternType.All;
                case "Newly":
                    return BackUpPatternType.Newly;
                case "Loop":
                    return BackUpPatternType.Loop;
                case "Synchro":
                    return BackUpPatternType.Synchro;
            }
            return BackUpPatternType.none;
        }

        /// <summary>
        /// 目标端接收到的通知请求类型 0 请求传输 1 数据准备完成 2 请求结束
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public FileRequesModeType getFileRequesMode(string str)
        {
            // Codes "0", "1" and "2" map to a, b and c in order; anything else yields none.
            switch (str)
            {
                case "0":
                    return FileRequesModeType.a;
                case "1":
                    return FileRequesModeType.b;
                case "2":
                    return FileRequesModeType.c;
            }
            return FileRequesModeType.none;
        }

        /// <summary>
        /// 是否需要验证 f 不需要 t 需要
        /// </summary>
        /// <param name="bol"></param>
        /// <returns></returns>
        public FileValType getFileVal(bool bol)
        {
            // Same bool-to-t/f rule as getSwitch, applied to FileValType.
            if (bol)
            {
                return FileValType.t;
            }
            else
            {
                return FileValType.f;
            }
        }

        /// <summary>
        /// 索引树载入时生成节点类型 
        /// File 树文件 Folder 树目录
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public IndexMoldType getIndexMold(string str)
        {
            // Recognises "File" and "Folder" only. getRenameMode and getDeleteMode repeat this
            // logic for their own enums, so callers must use the method whose return type matches
            // the field being filled.
            switch (str)
            {
                case "File":
                    return IndexMoldType.File;
                case "Folder":
                    return IndexMoldType.Folder;
            }
            return IndexMoldType.none;
        }

        /// <summary>
        /// 重命名对象类型 File 文件 Folder 文件夹
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public RenameModeType getRenameMode(string str)
        {
            // Same strings as getIndexMold, returning RenameModeType for RenameArgs.RenameMode.
            switch (str)
            {
                case "File":
                    return RenameModeType.File;
                case "Folder":
                    return RenameModeType.Folder;
            }
            return RenameModeType.none;
        }

        /// <summary>
        /// 删除对象类型 File 文件 Folder 文件夹
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public DeleteModeType getDeleteMode(string str)
        {
            // Same strings again; the result fits the DeleteArgs.DeleteMod field.
            switch (str)
            {
                case "File":
                    return DeleteModeType.File;
                case "Folder":
                    return DeleteModeType.Folder;
            }
            return DeleteModeType.none;
        }

        /// <summary>
        /// 停止任务类型 Exception 异常停止 Normal 正常停止
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public StopTaskModeType getStopTaskMode(string str)
        {
            // Only "Exception" and "Normal" are recognised; the enum declares Normal first, so it
            // has value 0.
            switch (str)
            {
                case "Exception":
                    return StopTaskModeType.Exception;
                case "Normal":
                    return StopTaskModeType.Normal;
            }
            return StopTaskModeType.none;
        }

        /// <summary>
        /// 获取回传通知标题
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public TitleType getTitle(string str)
        {
            // Every TitleType member except none has a case whose label is its exact name, so
            // TitleType.X.ToString() parses back to X. A member added to TitleType without a case
            // here comes back as none.
            switch (str)
            {
                // Example: "SearchHost" returns TitleType.SearchHost, whose value is 0.
                case "SearchHost":
                    return TitleType.SearchHost;
                case "SocketTest":
                    return TitleType.SocketTest;
                case "GetMediaspace":
                    return TitleType.GetMediaspace;
                case "Driver":
                    return TitleType.Driver;
                case "GetDir":
                    return TitleType.GetDir;
                case "GetFile":
                    return TitleType.GetFile;
                case "GetDBName":
                    return TitleType.GetDBName;
                case "GetService":
                    return TitleType.GetService;
                case "GetLog":
                    return TitleType.GetLog;
                case "ExeTask":
                    return TitleType.ExeTask;
                case "TaskStatus":
                    return TitleType.TaskStatus;
                case "TaskPara":
                    return TitleType.TaskPara;
                case "DelTaskPara":
                    return TitleType.DelTaskPara;
                case "Restore":
                    return TitleType.Restore;
                case "GetBackupSetDate":
                    return TitleType.GetBackupSetDate;
                case "ModRegCheck":
                    return TitleType.ModRegCheck;
                case "GetHostCode":
                    return TitleType.GetHostCode;
                case "SwitchNow":
                    return TitleType.SwitchNow;
                case "NewIndex":
                    return TitleType.NewIndex;
                case "FullBackup":
                    return TitleType.FullBackup;
                case "SendQlFile":
                    return TitleType.SendQlFile;
                case "BackSynchroStart":
                    return TitleType.BackSynchroStart;
                case "Rename":
                    return TitleType.Rename;
                case "Delete":
                    return TitleType.Delete;
                case "OracleBackSynchroStart":
                    return TitleType.OracleBackSynchroStart;
                case "SQLBackSynchroStart":
                    return TitleType.SQLBackSynchroStart;
                case "MySQLBackSynchroStart":
                    return TitleType.MySQLBackSynchroStart;
                case "DB2BackSynchroStart":
                    return TitleType.DB2BackSynchroStart;
                case "SendFile":
                    return TitleType.SendFile;
                case "StopTask":
                    return TitleType.StopTask;
                case "FileLength":
                    return TitleType.FileLength;
                // The label is spelled "Sccess" to match the enum member, so the string "Success"
                // reaches default and yields none.
                case "Sccess":
                    return TitleType.Sccess;
                case "Error":
                    return TitleType.Error;
                // The END label is upper-case like the member, so "End" returns none.
                case "END":
                    return TitleType.END;
                // Catches null, empty and any unknown or differently cased name, including "none"
                // itself, which still gives TitleType.none.
                default:
                    return TitleType.none;
            }
        }


    }
}
