namespace sytemex
{
    /// <summary>
    /// 文件恢复任务窗口：与 File_Sync_Work_Form 相同，列出任务类型 "3" 的文件任务
    /// </summary>
    public class File_Hf_Work_Form : File_Sync_Work_Form
    {
        public File_Hf_Work_Form()
            : base("File_Hf_Work_Form", "3")
        {
        }
    }
}
