namespace sytemex
{
    /// <summary>
    /// 文件备份任务窗口：与 File_Sync_Work_Form 相同，列出任务类型 "2" 的文件任务
    /// </summary>
    public class File_Backup_Work_Form : File_Sync_Work_Form
    {
        public File_Backup_Work_Form()
            : base("File_Backup_Work_Form", "2")
        {
        }
    }
}
