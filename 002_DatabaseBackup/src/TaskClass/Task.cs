namespace DatabaseBackup.TaskClass
{
    /// <summary>
    /// 任务类
    /// </summary>
    public class Task
    {
        /// <summary>
        /// 当前节点ID
        /// </summary>
        private string currentid;
        /// <summary>
        /// 任务名称
        /// </summary>
        private string taskName;
        /// <summary>
        /// 目标节点ID
        /// </summary>
        private string targetid;
        /// <summary>
        /// 创建时间
        /// </summary>
        private string createdate;
        /// <summary>
        /// 任务类型
        /// </summary>
        private TaskType tasktype;
        /// <summary>
        /// 设备类型
        /// </summary>
        private DataType datatype;
        /// <summary>
        /// 资源类型
        /// </summary>
        private DataAttribute dataAttribute;
        /// <summary>
        /// 任务模式 -如备份 恢复 归档
        /// </summary>
        private TaskPattern taskPattern;
        /// <summary>
        /// 备份模式
        /// </summary>
        private BackUpPattern backUpPattern;
        /// <summary>
        /// 时间插件模式
        /// </summary>
        private TaskExecute.Base.IntervalPattern intervalPattern;
        /// <summary>
        /// 心跳间隔
        /// </summary>
        private string heartbeatInterval;
        /// <summary>
        /// 监视服务状态
        /// </summary>
        private string monitService;
        /// <summary>
        /// 监视进程状态
        /// </summary>
        private string monitProcess;
        /// <summary>
        /// 监视网络状态
        /// </summary>
        private string monitNet;
        /// <summary>
        /// 实例名
        /// </summary>
        private string switchHostName;
        /// <summary>
        /// 切换服务名
        /// </summary>
        private string switchService;
        /// <summary>
        /// 切换进程名
        /// </summary>
        private string switchProcess;
        /// <summary>
        /// 备份集保留方式
        /// </summary>
        private TaskExecute.Receiver.Clear.BackupSetManagePattern backupSetManagePattern;

        /// <summary>
        /// 替换相关配置项
        /// </summary>
        private DesReplace desReplace;

        /// <summary>
        /// 切换本地IP
        /// </summary>
        private RestoreSwitchIP restoreSwitchIP;

        /// <summary>
        /// 恢复时停止的服务（多个使用,分割）
        /// </summary>
        private string sdJg;

        /// <summary>
        /// 切换msater节点的IP
        /// </summary>
        private string switchMasterIp;

        /// <summary>
        /// 备注
        /// </summary>
        private string memo;

        /// <summary>
        /// Holds the settings of one backup, restore or archive job. Every property is a plain
        /// field wrapper with no validation, so null, empty or out-of-range values are kept as
        /// given and must be checked by whoever reads them.
        /// </summary>
        public BackUpPattern BackUpPattern
        {
            get { return backUpPattern; }
            set { backUpPattern = value; }
        }
        public TaskExecute.Receiver.Clear.BackupSetManagePattern BackupSetManagePattern
        {
            get { return backupSetManagePattern; }
            set { backupSetManagePattern = value; }
        }

        /// <summary>
        /// The creation time is kept as a string, not a DateTime, so its format is whatever the
        /// caller supplied and no parsing happens here.
        /// </summary>
        public string Createdate
        {
            get { return createdate; }
            set { createdate = value; }
        }
 
        public string Currentid
        {
            get { return currentid; }
            set { currentid = value; }
        }

        public DataAttribute DataAttribute
        {
            get { return dataAttribute; }
            set { dataAttribute = value; }
        }

        public DataType Datatype
        {
            get { return datatype; }
            set { datatype = value; }
        }

        public DesReplace DesReplace
        {
            get { return desReplace; }
            set { desReplace = value; }
        }
        /// <summary>
        /// The heartbeat interval is stored as text; any conversion to a number, and handling of
        /// empty or non-numeric input, is left to the reader.
        /// </summary>
        public string HeartbeatInterval
        {
            get { return heartbeatInterval; }
            set { heartbeatInterval = value; }
        }

        public TaskExecute.Base.IntervalPattern IntervalPattern
        {
            get { return intervalPattern; }
            set { intervalPattern = value; }
        }

        public string Memo
        {
            get { return memo; }
            set { memo = value; }
        }
        /// <summary>
        /// The three monitor fields are strings rather than flags, so their accepted values are set
        /// by the code that consumes them, not by this class.
        /// </summary>
        public string MonitNet
        {
            get { return monitNet; }
            set { monitNet = value; }
        }

        public string MonitProcess
        {
            get { return monitProcess; }
            set { monitProcess = value; }
        }

        public string MonitService
        {
            get { return monitService; }
            set { monitService = value; }
        }

        public RestoreSwitchIP RestoreSwitchIp
        {
            get { return restoreSwitchIP; }
            set { restoreSwitchIP = value; }
        }

        /// <summary>
        /// Holds several service names in one string, separated by commas; an empty string means no
        /// service is named.
        /// </summary>
        public string SdJg
        {
            get { return sdJg; }
            set { sdJg = value; }
        }

        public string SwitchHostName
        {
            get { return switchHostName; }
            set { switchHostName = value; }
        }

        public string SwitchMasterIp
        {
            get { return switchMasterIp; }
            set { switchMasterIp = value; }
        }

        public string SwitchProcess
        {
            get { return switchProcess; }
            set { switchProcess = value; }
        }

        public string SwitchService
        {
            get { return switchService; }
            set { switchService = value; }
        }

        /// <summary>
        /// The target node ID pairs with Currentid; both are strings, so comparing nodes is an
        /// ordinal string comparison unless the caller does otherwise.
        /// </summary>
        public string Targetid
        {
            get { return targetid; }
            set { targetid = value; }
            
        }

        public string TaskName
        {
            get { return taskName; }
            set { taskName = value; }
        }

        public TaskPattern TaskPattern
        {
            get { return taskPattern; }
            set { taskPattern = value; }
        }

        public TaskType Tasktype
        {
            get { return tasktype; }
            set { tasktype = value; }
        }
    }
}
