namespace DatabaseBackup.TaskClass
{
    /// <summary>
    /// 备份机的数据
    /// </summary>
    public class Remote
    {
        private string backUpIP;
        private string backUpPort;
        private string targetPath;

        /// <summary>
        /// 备份机IP
        /// </summary>
        public string BackUpIP
        {
            get { return backUpIP; }
            internal set { backUpIP = value; }
        }

        /// <summary>
        /// 备份机端口
        /// </summary>
        public string BackUpPort
        {
            get { return backUpPort; }
            internal set { backUpPort = value; }
        }

        /// <summary>
        /// 备份机上存放备份集的目录
        /// </summary>
        public string TargetPath
        {
            get { return targetPath; }
            internal set { targetPath = value; }
        }
    }
}
