namespace sytemex
{
    /// <summary>
    /// 任务向导第一步(源目录)--Oracle备份：与 MySQL_Work_Source_Form 相同，只是窗口名和标题不同
    /// </summary>
    public class Oracle_Backup_Work_Source_Form : MySQL_Work_Source_Form
    {
        public Oracle_Backup_Work_Source_Form()
            : base("Oracle_Backup_Work_Source_Form", "系统设置(源目录)--Oracle备份")
        {
        }
    }
}
