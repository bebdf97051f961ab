namespace sytemex
{
    /// <summary>
    /// 双机切换任务窗口：与 File_Sync_Work_Form 相同，不列任务
    /// </summary>
    public class JG_Work_Form : File_Sync_Work_Form
    {
        public JG_Work_Form()
            : base("JG_Work_Form", null)
        {
        }
    }
}
