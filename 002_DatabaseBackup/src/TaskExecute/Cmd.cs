/*
 * Numeric command codes for backup, restore, flow control, heartbeat and remote file browsing,
 * numbered in hexadecimal from 0x1001.
 */
namespace DatabaseBackup.TaskExecute
{
    /// <summary>
    /// The ushort base keeps every code within two bytes.
    /// </summary>
    public enum Cmd:ushort
    {
        Backup=0x1001,
        Restore=0x1002,
        Pause=0x1003,
        Resume=0x1004,
        Abort=0x1005,
        Error=0x1006,
        Complete=0x1007,

        ReSend=0x1008,//客服端往服务器发的会话信息
        Heart=0x1009,

        /// <summary>
        /// Codes jump from 0x1009 to 0x1010, leaving 0x100A to 0x100F unused.
        /// </summary>
        CreateIndex = 0x1010,

        CheckTask=0x1011,
        GetRemoteDir=0x1012,
        GetRemoteFile=0x1013,
        GetRemoteDrive=0x1014,
        Response=0x1015,
        GetRestoreFile=0x1016,
        ClearBackupSet=0x1017,
        NoneRestoreData = 0x1018,
        ClearBackupSetExp = 0x1019,

        RestoreMergeFile = 0x1020,//用于恢复时合并文件命令
        RestoreFromClient = 0x1021,//从客户端获得恢复文件
        BackupFileGrow = 0x1022,//备份数据文件增长--备份文件的发送途中控制数据文件的增长
        OneFullBackupComplete = 0x1023,
        RestoreFileGrow = 0x1024,//恢复数据文件增长
    }
}
