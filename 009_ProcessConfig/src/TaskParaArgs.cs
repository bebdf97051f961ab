namespace ProcessConfig
{
    /// <summary>
    /// 创建任务命令
    /// </summary>
    public struct TaskParaArgs : Args
    {
        /// <summary>
        /// Backing field for Title; a new struct starts with the first TitleType member,
        /// SearchHost, not TaskPara, so senders must set it.
        /// </summary>
        private TitleType title;
        /// <summary>
        /// 任务通知用类型
        /// </summary>
        public TitleType Title { get { return this.title; } set { this.title = value; } }

        /// <summary>
        /// 本任务标识符
        /// </summary>
        public string CurrentId;

        /// <summary>
        /// 目标任务标识符
        /// </summary>
        public string TargetId;

        /// <summary>
        /// 任务名
        /// </summary>
        public string Name;

        /// <summary>
        /// 本端IP
        /// </summary>
        public string LocalIP;

        /// <summary>
        /// 本端命令通道
        /// </summary>
        public string LocalCommandPort;

        /// <summary>
        /// 本端数据通道
        /// </summary>
        public string LocalFilePort;

        /// <summary>
        /// 本端协议通道
        /// </summary>
        public string LocalProtocolPort;

        /// <summary>
        /// 对端IP
        /// </summary>
        public string RemoteIP;

        /// <summary>
        /// 对端命令通道
        /// </summary>
        public string RemoteCommandPort;

        /// <summary>
        /// 对端数据通道
        /// </summary>
        public string RemoteFilePort;

        /// <summary>
        /// 对端协议通道
        /// </summary>
        public string RemoteProtocolPort;

        /// <summary>
        /// 工作模式
        /// </summary>
        public TaskPatternType TaskPattern;

        /// <summary>
        /// 主CS主机名
        /// </summary>
        public string MasterHostName;

        /// <summary>
        /// 备CS主机名
        /// </summary>
        public string BackupHostName;

        /// <summary>
        /// 'tongbu'快照备份时可用 文件传输任务类型
        /// </summary>
        public string TaskType;

        /// <summary>
        /// 备份模式 All全备/Newly自动增量/Loop循环增量/Synchro近实时热备
        /// </summary>
        public BackUpPatternType BackUpPattern;

        /// <summary>
        /// 备份周期
        /// </summary>
        public string PatternInterval;

        /// <summary>
        /// 数据源类型 用户指定/窗口监控/捕获数据库归档
        /// </summary>
        public SourcePatternType SourcePattern;

        /// <summary>
        /// 监控目录/监控窗口名/监控内存临时目录
        /// </summary>
        public string SourceData;

        /// <summary>
        /// 目标路径
        /// </summary>
        public string TargetPath;

        /// <summary>
        /// 数据库用户名
        /// </summary>
        public string User;

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string Pwd;

        /// <summary>
        /// 心跳间隔
        /// </summary>
        public int HeartbeatInterval;

        /// <summary>
        /// 监控服务开关
        /// </summary>
        public string MonitService;

        /// <summary>
        /// 监控进程开关
        /// </summary>
        public string MonitProcess;

        /// <summary>
        /// 监控网络开关
        /// </summary>
        public string MonitNet;

        /// <summary>
        /// 切换路径模式
        /// </summary>
        public SwitchHostNameType SwitchHostName;

        /// <summary>
        /// 切换服务开关
        /// </summary>
        public string SwitchService;

        /// <summary>
        /// 切换进程开关
        /// </summary>
        public string SwitchProcess;

        /// <summary>
        /// 切换脚本开关
        /// </summary>
        public string SwitchScript;

        /// <summary>
        /// 还原是备份文件处理方式
        /// </summary>
        public BackupSetManagePatternType BackupSetManagePattern;

        /// <summary>
        /// 通知文件时通知类型
        /// </summary>
        public FileRequesModeType FileRequesMode;

        /// <summary>
        /// 是否需要验证
        /// </summary>
        public FileValType FileVal;

    }
}
