/*
 * Turns one of many argument objects into a single flat XML string of the form <config><root
 * .../></config>. The constructor keeps the argument object whose runtime type it recognises and
 * copies that object's Title into a shared field. For SuccessArgs it also copies Belong. Every
 * later call branches on that stored title. Dispatching getters return the matching object's value
 * or the literal "none", while plain getters read one fixed argument field. ToString picks an
 * attribute template by title, fills it through those getters and escapes every value with
 * FormatXml.
 */
using System;
using System.Security;

namespace ProcessConfig
{
    public class InitConfig
    {
        #region private变量
        /// <summary>
        /// The constructor sets at most one of these argument fields, the one matching the runtime
        /// type of its input. All the others keep their default value, so any getter that reads a
        /// fixed field is meaningful only when the stored title matches that field's type.
        /// </summary>
        private TaskParaArgs taskParaArgs;
        private SearchHostArgs searchHostArgs;
        private SocketTestArgs socketTestArgs;
        private GetMediaspaceArgs getMediaspaceArgs;
        private DriverArgs driverArgs;
        private GetDirArgs getDirArgs;
        private GetFileArgs getFileArgs;
        private GetDBNameArgs getDBNameArgs;
        private GetServiceArgs getServiceArgs;
        private GetLogArgs getLogArgs;
        private ExeTaskArgs exeTaskArgs;
        private TaskStatusArgs taskStatusArgs;
        private DelTaskParaArgs delTaskParaArgs;
        private RestoreArgs restoreArgs;
        private GetBackupSetDateArgs getBackupSetDateArgs;
        private ModRegCheckArgs modRegCheckArgs;
        private GetHostCodeArgs getHostCode;
        private SwitchNowArgs switchNowArgs;
        private SuccessArgs successArgs;
        private ErrorArgs errorArgs;
        /// <summary>
        /// Drives every dispatching getter and every ToString branch. It is copied from the
        /// argument object's own Title rather than derived from its type, so the getters assume the
        /// two agree. It is set to TitleType.none when the input type is not recognised.
        /// </summary>
        private TitleType title;
        /// <summary>
        /// Only SuccessArgs sets this. For every other input it keeps TitleType's default value.
        /// ToString reads it only under the Sccess title, to choose which success template to
        /// write.
        /// </summary>
        private TitleType belong; 
        private EndArgs endArgs;
        private NewIndexArgs newIndex;
        private FullBackupArgs fullBackup;
        private SendQlFileArgs sendQlFile;
        private BackSynchroStartArgs backSynchroStart;
        private RenameArgs rename;
        private DeleteArgs delete; 
        private OracleBackSynchroStartArgs oracleBackSynchroStart;
        private SQLBackSynchroStartArgs sqlBackSynchroStart;
        private MySQLBackSynchroStartArgs mySQLBackSynchroStart;
        private DB2BackSynchroStartArgs db2BackSynchroStart;
        private SendFileArgs sendFile;
        private StopTaskArgs stopTask;
        private FileLengthArgs fileLength;
        #endregion

        /// <summary>
        /// Tests the input against each argument type in turn and stops at the first match, storing
        /// the cast object and taking its Title. A null input fails every is-test, as does an
        /// unrecognised type. In both cases title becomes TitleType.none, and ToString later
        /// returns an empty string.
        /// </summary>
        public InitConfig(object args)
        {
            if (args is TaskParaArgs)
            {

                taskParaArgs = (TaskParaArgs)args;
                title = taskParaArgs.Title;
            }
            else if (args is SearchHostArgs)
            {
                searchHostArgs = (SearchHostArgs)args;
                title = searchHostArgs.Title;
            }
            else if (args is SocketTestArgs)
            {
                socketTestArgs = (SocketTestArgs)args;
                title = socketTestArgs.Title;
            }
            else if (args is GetMediaspaceArgs)
            {
                getMediaspaceArgs = (GetMediaspaceArgs)args;
                title = getMediaspaceArgs.Title;
            }
            else if (args is DriverArgs)
            {
                driverArgs = (DriverArgs)args;
                title = driverArgs.Title;
            }
            else if (args is GetDirArgs)
            {
                getDirArgs = (GetDirArgs)args;
                title = getDirArgs.Title;
            }
            else if (args is GetFileArgs)
            {
                getFileArgs = (GetFileArgs)args;
                title = getFileArgs.Title;
            }
            else if (args is GetDBNameArgs)
            {
                getDBNameArgs = (GetDBNameArgs)args;
                title = getDBNameArgs.Title;
            }
            else if (args is GetServiceArgs)
            {
                getServiceArgs = (GetServiceArgs)args;
                title = getServiceArgs.Title;
            }
            else if (args is GetLogArgs)
            {
                getLogArgs = (GetLogArgs)args;
                title = getLogArgs.Title;
            }
            else if (args is ExeTaskArgs)
            {
                exeTaskArgs = (ExeTaskArgs)args;
                title = exeTaskArgs.Title;
            }
            else if (args is TaskStatusArgs)
            {
                taskStatusArgs = (TaskStatusArgs)args;
                title = taskStatusArgs.Title;
            }
            else if (args is DelTaskParaArgs)
            {
                delTaskParaArgs = (DelTaskParaArgs)args;
                title = delTaskParaArgs.Title;
            }
            else if (args is RestoreArgs)
            {
                restoreArgs = (RestoreArgs)args;
                title = restoreArgs.Title;
            }
            else if (args is GetBackupSetDateArgs)
            {
                getBackupSetDateArgs = (GetBackupSetDateArgs)args;
                title = getBackupSetDateArgs.Title;
            }
            else if (args is ModRegCheckArgs)
            {
                modRegCheckArgs = (ModRegCheckArgs)args;
                title = modRegCheckArgs.Title;
            }
            else if (args is GetHostCodeArgs)
            {
                getHostCode = (GetHostCodeArgs)args;
                title = getHostCode.Title;
            }
            else if (args is SwitchNowArgs)
            {
                switchNowArgs = (SwitchNowArgs)args;
                title = switchNowArgs.Title;
            }
            else if (args is SuccessArgs)
            {
                successArgs = (SuccessArgs)args;
                title = successArgs.Title;
                // This is the only branch that also records Belong. ToString needs it to choose
                // among the success templates, which write different attributes.
                belong = successArgs.Belong;
            }
            else if (args is ErrorArgs)
            {
                errorArgs = (ErrorArgs)args;
                title = errorArgs.Title;
            }
            else if(args is EndArgs)
            {
                endArgs = (EndArgs)args;
                title = endArgs.Title;
            }
            else if (args is NewIndexArgs)
            {
                newIndex = (NewIndexArgs)args;
                title = newIndex.Title;
            }
            else if (args is FullBackupArgs)
            {
                fullBackup = (FullBackupArgs)args;
                title = fullBackup.Title;
            }
            else if (args is SendQlFileArgs)
            {
                sendQlFile = (SendQlFileArgs)args;
                title = sendQlFile.Title;
            }
            else if (args is BackSynchroStartArgs)
            {
                backSynchroStart = (BackSynchroStartArgs)args;
                title = backSynchroStart.Title;
            }
            else if (args is RenameArgs)
            {
                rename = (RenameArgs)args;
                title = rename.Title;
            }
            else if (args is DeleteArgs)
            {
                delete = (DeleteArgs)args;
                title = delete.Title;
            }
            else if (args is OracleBackSynchroStartArgs)
            {
                oracleBackSynchroStart = (OracleBackSynchroStartArgs)args;
                title = oracleBackSynchroStart.Title;
            }
            else if (args is SQLBackSynchroStartArgs)
            {
                sqlBackSynchroStart = (SQLBackSynchroStartArgs)args;
                title = sqlBackSynchroStart.Title;
            }
            else if (args is MySQLBackSynchroStartArgs)
            {
                mySQLBackSynchroStart = (MySQLBackSynchroStartArgs)args;
                title = mySQLBackSynchroStart.Title;
            }
            else if (args is DB2BackSynchroStartArgs)
            {
                db2BackSynchroStart = (DB2BackSynchroStartArgs)args;
                title = db2BackSynchroStart.Title;
            }
            else if (args is SendFileArgs)
            {
                sendFile = (SendFileArgs)args;
                title = sendFile.Title;
            }
            else if (args is StopTaskArgs)
            {
                stopTask = (StopTaskArgs)args;
                title = stopTask.Title;
            }
            else if (args is FileLengthArgs)
            {
                fileLength = (FileLengthArgs)args;
                title = fileLength.Title;
            }
            else
                title =  TitleType.none;
        }

        #region 属性

        /// <summary>
        /// Every template writes this first as the Title attribute. It is passed unconverted, so
        /// Convert.ToString inside FormatXml decides its text.
        /// </summary>
        public TitleType Title
        {
            get { return title; }
        }

        public TitleType Belong
        {
            get { return belong; }
        }

        /// <summary>
        /// Dispatches over nine titles, each reading its own argument object's Ip. Any other title,
        /// including TaskPara and SearchHost, gets the literal string "none" rather than null.
        /// </summary>
        public string Ip
        {
            get
            {
                if (title.Equals(TitleType.SocketTest))
                    return socketTestArgs.Ip;
                else if (title.Equals(TitleType.GetMediaspace))
                    return getMediaspaceArgs.Ip;
                else if (title.Equals(TitleType.GetService))
                    return getServiceArgs.Ip;
                else if (title.Equals(TitleType.GetLog))
                    return getLogArgs.Ip;
                else if (title.Equals(TitleType.Driver))
                    return driverArgs.Ip;
                else if (title.Equals(TitleType.GetDir))
                    return getDirArgs.Ip;
                else if (title.Equals(TitleType.GetFile))
                    return getFileArgs.Ip;
                else if (title.Equals(TitleType.GetDBName))
                    return getDBNameArgs.Ip;
                else if (title.Equals(TitleType.Sccess))
                    return successArgs.Ip;

                else
                    return "none";
            }
        }

        /// <summary>
        /// Follows the same pattern as Ip. Eight titles map to their own object's SourcePath, and
        /// every other title returns "none". The order of the checks does not matter, because title
        /// equals at most one value.
        /// </summary>
        public string SourcePath
        {
            get
            {
                if (title.Equals(TitleType.GetMediaspace))
                    return getMediaspaceArgs.SourcePath;
                else if (title.Equals(TitleType.GetDir))
                    return getDirArgs.SourcePath;
                else if (title.Equals(TitleType.GetFile))
                    return getFileArgs.SourcePath;
                else if (title.Equals(TitleType.BackSynchroStart))
                    return backSynchroStart.SourcePath;
                else if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.SourcePath;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.SourcePath;
                else if (title.Equals(TitleType.MySQLBackSynchroStart))
                    return mySQLBackSynchroStart.SourcePath;
                else if (title.Equals(TitleType.DB2BackSynchroStart))
                    return db2BackSynchroStart.SourcePath;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Only GetFile, GetDBName and GetLog carry a Type. Every other title returns "none".
        /// </summary>
        public string Type
        {
            get
            {
                if (title.Equals(TitleType.GetFile))
                    return getFileArgs.Type;
                else if (title.Equals(TitleType.GetDBName))
                    return getDBNameArgs.Type;
                else if (title.Equals(TitleType.GetLog))
                    return getLogArgs.Type;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Six titles share ID: ExeTask, TaskStatus, DelTaskPara, Restore, GetBackupSetDate and
        /// SwitchNow. Each reads its own stored object, so the value always comes from the object
        /// whose type the constructor matched.
        /// </summary>
        public string ID
        {
            get
            {
                if (title.Equals(TitleType.ExeTask))
                    return exeTaskArgs.ID;
                else if (title.Equals(TitleType.TaskStatus))
                    return taskStatusArgs.ID;
                else if (title.Equals(TitleType.DelTaskPara))
                    return delTaskParaArgs.ID;
                else if (title.Equals(TitleType.Restore))
                    return restoreArgs.ID;
                else if (title.Equals(TitleType.GetBackupSetDate))
                    return getBackupSetDateArgs.ID;
                else if (title.Equals(TitleType.SwitchNow))
                    return switchNowArgs.ID;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Name is defined for TaskPara and ModRegCheck only. ToString uses it in exactly those two
        /// templates.
        /// </summary>
        public string Name
        {
            get
            {
                if (title.Equals(TitleType.TaskPara))
                    return taskParaArgs.Name;
                else if (title.Equals(TitleType.ModRegCheck))
                    return modRegCheckArgs.Name;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Text serves the Sccess, Error and NewIndex titles. Most Sccess templates write it as
        /// their payload.
        /// </summary>
        public string Text
        {
            get
            {
                if (title.Equals(TitleType.Sccess))
                    return successArgs.Text;
                else if (title.Equals(TitleType.Error))
                    return errorArgs.Text;
                else if (title.Equals(TitleType.NewIndex))
                    return newIndex.Text;
                else
                    return "none";
            }
        }

        /// <summary>
        /// TargetPath spans eleven titles, including all five synchro titles. User and Pwd below do
        /// not cover MySQL or DB2.
        /// </summary>
        public string TargetPath
        {
            get
            {
                if (title.Equals(TitleType.TaskPara))
                    return taskParaArgs.TargetPath;
                else if (title.Equals(TitleType.NewIndex))
                    return newIndex.TargetPath;
                else if (title.Equals(TitleType.FullBackup))
                    return fullBackup.TargetPath;
                else if (title.Equals(TitleType.SendQlFile))
                    return sendQlFile.TargetPath;
                else if (title.Equals(TitleType.BackSynchroStart))
                    return backSynchroStart.TargetPath;
                else if (title.Equals(TitleType.Delete))
                    return delete.TargetPath;
                else if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.TargetPath;
                else if (title.Equals(TitleType.SendFile))
                    return sendFile.TargetPath;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.TargetPath;
                else if (title.Equals(TitleType.MySQLBackSynchroStart))
                    return mySQLBackSynchroStart.TargetPath;
                else if (title.Equals(TitleType.DB2BackSynchroStart))
                    return db2BackSynchroStart.TargetPath;
                else
                    return "none";
            }
        }

        /// <summary>
        /// ListenDir is defined only for NewIndex and SendQlFile, the two templates that write it.
        /// </summary>
        public string ListenDir
        {
            get
            {
                if (title.Equals(TitleType.NewIndex))
                    return newIndex.ListenDir;
                else if (title.Equals(TitleType.SendQlFile))
                    return sendQlFile.ListenDir;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Reads QlFolder from each of the five synchro objects. ToString writes the value under
        /// the attribute name QlFolder, not under this property's name.
        /// </summary>
        public string QlFolde
        {
            get
            {

                if (title.Equals(TitleType.BackSynchroStart))
                    return backSynchroStart.QlFolder;
                else if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.QlFolder;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.QlFolder;
                else if (title.Equals(TitleType.MySQLBackSynchroStart))
                    return mySQLBackSynchroStart.QlFolder;
                else if (title.Equals(TitleType.DB2BackSynchroStart))
                    return db2BackSynchroStart.QlFolder;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Dispatched for TaskPara, OracleBackSynchroStart and SQLBackSynchroStart only. The MySQL
        /// and DB2 synchro templates contain no User or Pwd attribute, so they never call this.
        /// </summary>
        public string User
        {
            get
            {
                if (title.Equals(TitleType.TaskPara))
                    return taskParaArgs.User;
                else if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.User;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.User;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Covers exactly the same three titles as User, so the two values always come from the
        /// same argument object.
        /// </summary>
        public string Pwd
        {
            get
            {
                if (title.Equals(TitleType.TaskPara))
                    return taskParaArgs.Pwd;
                else if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.Pwd;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.Pwd;
                else
                    return "none";
            }
        }

        /// <summary>
        /// Differs from CurrentId below only in letter case. This one dispatches over the four
        /// database synchro titles and falls back to "none", while CurrentId reads taskParaArgs
        /// with no check. The synchro templates use this one, and the TaskPara template uses the
        /// other.
        /// </summary>
        public string Currentid
        {
            get
            {
                if (title.Equals(TitleType.OracleBackSynchroStart))
                    return oracleBackSynchroStart.Currentid;
                else if (title.Equals(TitleType.SQLBackSynchroStart))
                    return sqlBackSynchroStart.Currentid;
                else if (title.Equals(TitleType.MySQLBackSynchroStart))
                    return mySQLBackSynchroStart.Currentid;
                else if (title.Equals(TitleType.DB2BackSynchroStart))
                    return db2BackSynchroStart.Currentid;
                else
                    return "none";
            }
        }

        /// <summary>
        /// From here on, each getter reads one fixed argument field with no title check. These
        /// first ones must be used only when title is TaskPara, because for any other input
        /// taskParaArgs was never assigned by the constructor.
        /// </summary>
        public string CurrentId
        {
            get { return taskParaArgs.CurrentId; }
        }

        public string TargetId
        {
            get { return taskParaArgs.TargetId; }
        }

        public string LocalIP
        {
            get { return taskParaArgs.LocalIP; }
        }

        public string LocalCommandPort
        {
            get { return taskParaArgs.LocalCommandPort; }
        }

        public string LocalFilePort
        {
            get { return taskParaArgs.LocalFilePort; }
        }

        public string LocalProtocolPort
        {
            get { return taskParaArgs.LocalProtocolPort; }
        }

        public string RemoteIP
        {
            get { return taskParaArgs.RemoteIP; }
        }

        public string RemoteCommandPort
        {
            get { return taskParaArgs.RemoteCommandPort; }
        }

        public string RemoteFilePort
        {
            get { return taskParaArgs.RemoteFilePort; }
        }

        public string RemoteProtocolPort
        {
            get { return taskParaArgs.RemoteProtocolPort; }
        }

        /// <summary>
        /// Cast to int, so FormatXml writes a plain integer for this attribute. SourcePattern,
        /// SwitchHostName, BackupSetManagePattern and FileRequesMode below follow the same rule.
        /// </summary>
        public int TaskPattern
        {
            get { return (int)taskParaArgs.TaskPattern; }
        }

        public string MasterHostName
        {
            get { return taskParaArgs.MasterHostName; }
        }

        public string BackupHostName
        {
            get { return taskParaArgs.BackupHostName; }
        }

        public string TaskType
        {
            get { return taskParaArgs.TaskType; }
        }

        /// <summary>
        /// Returned unconverted, unlike the int-cast getters around it. The TaskPara XML therefore
        /// carries whatever Convert.ToString renders for a BackUpPatternType rather than a number.
        /// </summary>
        public BackUpPatternType BackUpPattern
        {
            get { return taskParaArgs.BackUpPattern; }
        }

        public string PatternInterval
        {
            get { return taskParaArgs.PatternInterval; }
        }

        public int SourcePattern
        {
            get { return (int)taskParaArgs.SourcePattern; }
        }

        public string SourceData
        {
            get { return taskParaArgs.SourceData; }
        }

        public int HeartbeatInterval
        {
            get { return taskParaArgs.HeartbeatInterval; }
        }

        public string MonitService
        {
            get { return taskParaArgs.MonitService; }
        }

        public string MonitProcess
        {
            get { return taskParaArgs.MonitProcess; }
        }

        public string MonitNet
        {
            get { return taskParaArgs.MonitNet; }
        }

        public int SwitchHostName
        {
            get {return (int)taskParaArgs.SwitchHostName; }
        }

        public string SwitchService
        {
            get { return taskParaArgs.SwitchService; }
        }

        public string SwitchProcess
        {
            get { return taskParaArgs.SwitchProcess; }
        }

        public string SwitchScript
        {
            get { return taskParaArgs.SwitchScript; }
        }

        public int BackupSetManagePattern
        {
            get { return (int)taskParaArgs.BackupSetManagePattern; }
        }

        public int FileRequesMode
        {
            get { return (int)taskParaArgs.FileRequesMode; }
        }

        /// <summary>
        /// Casts to int and then calls Convert.ToBoolean, so zero gives false and any other value
        /// gives true. For example, 0 gives false and 2 gives true. FormatXml then writes "False"
        /// or "True".
        /// </summary>
        public bool FileVal
        {
            get { return Convert.ToBoolean((int)taskParaArgs.FileVal); }
        }

        /// <summary>
        /// Segmen and Content are read only by the SearchHost template and assume searchHostArgs
        /// was stored.
        /// </summary>
        public string Segmen
        {
            get { return searchHostArgs.Segmen; }
        }

        public string Content
        {
            get { return searchHostArgs.Content; }
        }

        /// <summary>
        /// Read only by the GetDBName template. Like the other getters without a title check, it
        /// relies on getDBNameArgs having been stored.
        /// </summary>
        public PropertyType Property
        {
            get { return getDBNameArgs.Property; }
        }

        /// <summary>
        /// Date1 and Date2 are passed through as the stored strings. Nothing is parsed or
        /// reformatted here.
        /// </summary>
        public string Date1
        {
            get { return getLogArgs.Date1; }
        }

        public string Date2
        {
            get { return getLogArgs.Date2; }
        }

        /// <summary>
        /// Read only by the ExeTask template. It is passed unconverted, so Convert.ToString renders
        /// the StatusType value.
        /// </summary>
        public StatusType Status
        {
            get { return exeTaskArgs.Status; }
        }

        /// <summary>
        /// DesIp, DesPath, Date, Switch and DesReplace belong to the Restore template only.
        /// </summary>
        public string DesIp
        {
            get { return restoreArgs.DesIp; }
        }

        public string DesPath
        {
            get { return restoreArgs.DesPath; }
        }

        public string Date
        {
            get { return restoreArgs.Date; }
        }

        /// <summary>
        /// Uses the same zero/non-zero rule as FileVal. A stored value of 0 is written as "False",
        /// and any other value as "True".
        /// </summary>
        public bool Switch
        {
            get { return Convert.ToBoolean((int)restoreArgs.Switch); }
        }

        /// <summary>
        /// Cast to int, so the Restore XML carries a number for DesReplace.
        /// </summary>
        public int DesReplace
        {
            get { return (int)restoreArgs.DesReplace; }
        }

        /// <summary>
        /// Reg and V_num are read only by the ModRegCheck template and assume modRegCheckArgs was
        /// stored.
        /// </summary>
        public string Reg
        {
            get { return modRegCheckArgs.Reg; }
        }

        public string V_num
        {
            get { return modRegCheckArgs.V_num; }
        }

        /// <summary>
        /// SwitchMasterIp and SwitchBackUpIp are used only with the SwitchNow title.
        /// </summary>
        public string SwitchMasterIp
        {
            get { return switchNowArgs.SwitchMasterIp; }

        }

        public string SwitchBackUpIp
        {
            get { return switchNowArgs.SwitchBackUpIp; }
        }

        /// <summary>
        /// Exposed as IndexMold but reads the IndexMode member of newIndex. The NewIndex template
        /// writes it under the IndexMold attribute.
        /// </summary>
        public IndexMoldType IndexMold
        {
            get { return newIndex.IndexMode; }
        }

        public string OldName
        {
            get { return newIndex.OldName; }
        }

        /// <summary>
        /// Read only by the FullBackup template.
        /// </summary>
        public string DirName
        {
            get { return fullBackup.DirName; }
        }

        /// <summary>
        /// OldPath, RenameMode and NewName are read only by the Rename template and assume rename
        /// was stored.
        /// </summary>
        public string OldPath
        {
            get { return rename.OldPath; }
        }

        public RenameModeType RenameMode
        {
            get { return rename.RenameMode; }
        }

        public string NewName
        {
            get { return rename.NewName; }
        }

        /// <summary>
        /// Reads the DeleteMod member of the stored object. The Delete template writes it under the
        /// attribute name DeleteMode.
        /// </summary>
        public DeleteModeType DeleteMode
        {
            get { return delete.DeleteMod; }
        }

        /// <summary>
        /// Read only by the SendFile template.
        /// </summary>
        public string Attribute
        {
            get { return sendFile.Attribute; }
        }

        /// <summary>
        /// OracleServiceName, BackOraclePort and BackComputerName exist only on the Oracle synchro
        /// object and are read with no title check.
        /// </summary>
        public string OracleServiceName
        {
            get { return oracleBackSynchroStart.OracleServiceName; }
        }

        public string BackOraclePort
        {
            get { return oracleBackSynchroStart.BackOraclePort; }
        }

        public string BackComputerName
        {
            get { return oracleBackSynchroStart.BackComputerName; }
        }

        /// <summary>
        /// Read only by the MySQLBackSynchroStart template.
        /// </summary>
        public string MySQLServiceName
        {
            get { return mySQLBackSynchroStart.MySQLServiceName; }
        }

        /// <summary>
        /// Read only by the SQLBackSynchroStart template.
        /// </summary>
        public string Database
        {
            get { return sqlBackSynchroStart.Database; }
        }

        /// <summary>
        /// Returns a TitleType value, not a string, so the StopTask XML renders it the same way it
        /// renders Title.
        /// </summary>
        public TitleType TaskName
        {
            get { return stopTask.TaskName; }
        }

        public StopTaskModeType StopTaskMode
        {
            get { return stopTask.StopTaskMode; }
        }

        /// <summary>
        /// FilePath and Length are read only by the FileLength template. Length stays a string and
        /// is written unchanged.
        /// </summary>
        public string FilePath
        {
            get { return fileLength.FilePath; }
        }

        public string Length
        {
            get { return fileLength.Length; }
        }

        /// <summary>
        /// HostName, Total and Used are read only inside the Sccess branch of ToString. HostName is
        /// used for the SearchHost and SocketTest belongs, and Total and Used for GetMediaspace.
        /// </summary>
        public string HostName
        {
            get { return successArgs.HostName; }
        }

        public string Total
        {
            get { return successArgs.Total; }
        }

        public string Used
        {
            get { return successArgs.Used; }
        }
        #endregion
    
        /// <summary>
        /// Escapes every argument for use inside a double-quoted XML attribute and then fills the
        /// template. Each value first goes through Convert.ToString, so bools become "True" or
        /// "False" and a null becomes an empty string. The template text itself is not escaped and
        /// must already be well-formed. Every placeholder index must also be below args.Length,
        /// otherwise string.Format throws a FormatException.
        /// </summary>
        private static string FormatXml(string format, params object[] args)
        {
            // Writing into a new array leaves the caller's argument array untouched.
            object[] escaped = new object[args.Length];
            // SecurityElement.Escape replaces <, >, &, " and ' with entity references. For
            // example, a"b&c becomes a&quot;b&amp;c, so a value cannot close its attribute early.
            for (int i = 0; i < args.Length; i++)
                escaped[i] = SecurityElement.Escape(Convert.ToString(args[i]));
            // string.Format parses placeholders only in the format string. Braces inside the
            // escaped values are therefore copied literally.
            return string.Format(format, escaped);
        }

        /// <summary>
        /// Each branch passes Title first and then the getters its template names, in placeholder
        /// order, and returns at once. Any title without a branch, such as none, falls through to
        /// the final return. So does an Sccess title whose Belong matches none of the inner lists.
        /// </summary>
        public override string ToString()
        {
            // Stays empty unless a branch assigns it. The empty string is the result for every
            // unsupported title.
            string str = string.Empty;

            if (title.Equals(TitleType.TaskPara))
            {
                // Has thirty-four placeholders, {0} to {33}, each filled by the argument in the
                // same position below. Adding an attribute means adding both a placeholder and an
                // argument in the same slot. The attribute named RemoteLocalFilePort is filled
                // from the RemoteFilePort getter.
                string xml = "<config><root Title=\"{0}\" CurrentId=\"{1}\" TargetId=\"{2}\" Name=\"{3}\" LocalIP=\"{4}\" LocalCommandPort=\"{5}\" LocalFilePort=\"{6}\" LocalProtocolPort=\"{7}\" RemoteIP=\"{8}\" RemoteCommandPort=\"{9}\" RemoteLocalFilePort=\"{10}\" RemoteProtocolPort=\"{11}\" TaskPattern=\"{12}\" MasterHostName=\"{13}\" BackupHostName=\"{14}\" TaskType=\"{15}\" BackUpPattern=\"{16}\" PatternInterval=\"{17}\" SourcePattern=\"{18}\" SourceData=\"{19}\" TargetPath=\"{20}\" User=\"{21}\" Pwd=\"{22}\" HeartbeatInterval=\"{23}\" MonitService=\"{24}\" MonitProcess=\"{25}\" MonitNet=\"{26}\" SwitchHostName=\"{27}\" SwitchService=\"{28}\" SwitchProcess=\"{29}\" SwitchScript=\"{30}\" BackupSetManagePattern=\"{31}\" FileRequesMode=\"{32}\" FileVal=\"{33}\"/></config>";
                // Mixes dispatching getters (Name, TargetPath, User, Pwd) with getters that read
                // taskParaArgs directly. Under the TaskPara title, both kinds read the same
                // object. For example, a stored FileVal of 1 is written as FileVal="True".
                str = FormatXml(xml, Title, CurrentId, TargetId, Name, LocalIP, LocalCommandPort, LocalFilePort, LocalProtocolPort, RemoteIP, RemoteCommandPort, RemoteFilePort, RemoteProtocolPort, TaskPattern, MasterHostName, BackupHostName, TaskType, BackUpPattern, PatternInterval, SourcePattern, SourceData, TargetPath, User, Pwd, HeartbeatInterval, MonitService, MonitProcess, MonitNet, SwitchHostName, SwitchService, SwitchProcess, SwitchScript, BackupSetManagePattern, FileRequesMode, FileVal);
                
                return str;
            }
            else if (title.Equals(TitleType.SearchHost))
            {
                // Segmen and Content come straight from searchHostArgs. This template uses no
                // dispatching getter apart from Title.
                str = FormatXml("<config><root Title=\"{0}\" Segmen=\"{1}\" Content=\"{2}\" /></config>", Title, Segmen, Content);
                
                return str;
            }
            else if (title.Equals(TitleType.SocketTest))
            {
                // Ip resolves to socketTestArgs.Ip because the title selects the SocketTest branch
                // of the Ip getter.
                str = FormatXml("<config><root Title=\"{0}\" Ip=\"{1}\" /></config>", Title, Ip);
                
                return str;
            }
            else if (title.Equals(TitleType.GetMediaspace))
            {
                // Ip and SourcePath both dispatch to getMediaspaceArgs under this title.
                str = FormatXml("<config><root Title=\"{0}\" Ip=\"{1}\" SourcePath=\"{2}\" /></config>", Title, Ip, SourcePath);
                
                return str;
            }
            else if (title.Equals(TitleType.Driver))
            {
                // Has the same attributes as the SocketTest and GetService branches. Only the
                // title differs, and with it the argument object behind Ip.
                str = FormatXml("<config><root Title=\"{0}\" Ip=\"{1}\"/></config>", Title, Ip);
                
                return str;
            }
            else if (title.Equals(TitleType.GetDir))
            {
                // Writes SourcePath before Ip, the reverse of the GetMediaspace template. Both
                // values still come from getDirArgs.
                str = FormatXml("<config><root Title=\"{0}\" SourcePath=\"{1}\" Ip=\"{2}\" /></config>", Title, SourcePath, Ip);
                
                return str;
            }
            else if (title.Equals(TitleType.GetFile))
            {
                string xml = "<config><root Title=\"{0}\" SourcePath=\"{1}\" Type=\"{2}\" Ip=\"{3}\"/></config>";
                // Type, SourcePath and Ip all dispatch to getFileArgs under the GetFile title.
                str = FormatXml(xml, Title, SourcePath, Type, Ip);

                return str;
            }
            else if (title.Equals(TitleType.GetDBName))
            {
                string xml = "<config><root Title=\"{0}\" Type=\"{1}\" Property=\"{2}\" Ip=\"{3}\"/></config>";
                // Property is passed unconverted, so Convert.ToString renders the PropertyType
                // value. Type and Ip come from getDBNameArgs.
                str = FormatXml(xml, Title, Type, Property, Ip);

                return str;
            }
            else if (title.Equals(TitleType.GetService))
            {
                // Ip dispatches to getServiceArgs. No other attribute is written.
                str = FormatXml("<config><root Title=\"{0}\" Ip=\"{1}\" /></config>", Title, Ip);

                return str;
            }
            else if (title.Equals(TitleType.GetLog))
            {
                string xml = "<config><root Title=\"{0}\" Ip=\"{1}\" Type=\"{2}\" Date1=\"{3}\" Date2=\"{4}\" /></config>";
                // Ip and Type dispatch to getLogArgs, and the two dates are written exactly as
                // stored.
                str = FormatXml(xml, Title, Ip, Type, Date1, Date2);

                return str;
            }
            else if (title.Equals(TitleType.ExeTask))
            {
                // ID dispatches to exeTaskArgs, and Status is written through Convert.ToString.
                str = FormatXml("<config><root Title=\"{0}\" ID=\"{1}\" Status=\"{2}\" /></config>", Title, ID, Status);

                return str;
            }
            else if (title.Equals(TitleType.TaskStatus))
            {
                // TaskStatus, DelTaskPara and GetBackupSetDate share this Title-plus-ID shape. ID
                // resolves to whichever of their objects was stored.
                str = FormatXml("<config><root Title=\"{0}\" ID=\"{1}\" /></config>", Title, ID);

                return str;
            }
            else if (title.Equals(TitleType.DelTaskPara))
            {
                str = FormatXml("<config><root Title=\"{0}\" ID=\"{1}\" /></config>", Title, ID);

                return str;
            }
            else if (title.Equals(TitleType.Restore))
            {
                string xml = "<config><root Title=\"{0}\" ID=\"{1}\" DesIp=\"{2}\" DesPath=\"{3}\" Date=\"{4}\" Switch=\"{5}\" DesReplace=\"{6}\" /></config>";
                // Switch is written as "True" or "False" by the zero/non-zero rule, and DesReplace
                // as a plain integer. ID dispatches to restoreArgs.
                str = FormatXml(xml, Title,ID, DesIp, DesPath, Date, Switch, DesReplace);

                return str;
            }
            else if (title.Equals(TitleType.GetBackupSetDate))
            {
                str = FormatXml("<config><root Title=\"{0}\" ID=\"{1}\" /></config>", Title, ID);

                return str;
            }
            else if (title.Equals(TitleType.ModRegCheck))
            {
                string xml = "<config><root Title=\"{0}\" Name=\"{1}\" Reg=\"{2}\" V_num=\"{3}\" /></config>";
                // Name dispatches to modRegCheckArgs under this title, and Reg and V_num read it
                // directly.
                str = FormatXml(xml, Title, Name, Reg, V_num);

                return str;
            }
            else if (title.Equals(TitleType.GetHostCode))
            {
                 // GetHostCode writes only its Title.
                 str = FormatXml("<config><root Title=\"{0}\" /></config>", Title);

                 return str;
            }
            else if (title.Equals(TitleType.SwitchNow))
            {
                string xml = "<config><root Title=\"{0}\" ID=\"{1}\" SwitchMasterIp=\"{2}\" SwitchBackUpIp=\"{3}\" /></config>";
                // ID dispatches to switchNowArgs, the same object the two switch addresses come
                // from.
                str = FormatXml(xml, Title, ID, SwitchMasterIp, SwitchBackUpIp);

                return str;
            }
            else if (title.Equals(TitleType.NewIndex))
            {
                string xml = "<config><root Title=\"{0}\" IndexMold=\"{1}\" TargetPath=\"{2}\" Text=\"{3}\" OldName=\"{4}\" ListenDir=\"{5}\" /></config>";
                // TargetPath, Text and ListenDir dispatch to newIndex, and IndexMold and OldName
                // read newIndex directly, so every value comes from one object.
                str = FormatXml(xml, Title, IndexMold, TargetPath, Text, OldName, ListenDir);

                return str;
            }
            else if (title.Equals(TitleType.FullBackup))
            {
                // DirName reads fullBackup directly, and TargetPath dispatches to the same object.
                str = FormatXml("<config><root Title=\"{0}\" DirName=\"{1}\" TargetPath=\"{2}\"/></config>", Title, DirName, TargetPath);

                return str;
            }
            else if (title.Equals(TitleType.SendQlFile))
            {
                // ListenDir and TargetPath both dispatch to sendQlFile.
                str = FormatXml("<config><root Title=\"{0}\" ListenDir=\"{1}\" TargetPath=\"{2}\"/></config>", Title, ListenDir, TargetPath);

                return str;
            }
            else if (title.Equals(TitleType.BackSynchroStart))
            {
                string xml = "<config><root Title=\"{0}\" QlFolder=\"{1}\" TargetPath=\"{2}\" SourcePath=\"{3}\"/></config>";
                // QlFolde fills the QlFolder attribute. QlFolde, TargetPath and SourcePath all
                // dispatch to backSynchroStart.
                str = FormatXml(xml, Title, QlFolde, TargetPath, SourcePath);

                return str;
            }
            else if (title.Equals(TitleType.Rename))
            {
                string xml = "<config><root Title=\"{0}\" OldPath=\"{1}\" RenameMode=\"{2}\" NewName=\"{3}\"/></config>";
                // Reads all three values from rename. RenameMode is written through
                // Convert.ToString.
                str = FormatXml(xml, Title, OldPath, RenameMode, NewName);

                return str;
            }
            else if (title.Equals(TitleType.Delete))
            {
                // DeleteMode reads delete directly, and TargetPath dispatches to the same object.
                str = FormatXml("<config><root Title=\"{0}\" DeleteMode=\"{1}\" TargetPath=\"{2}\"/></config>", Title, DeleteMode, TargetPath);

                return str;
            }
            else if (title.Equals(TitleType.OracleBackSynchroStart))
            {
                string xml = "<config><root Title=\"{0}\" QlFolder=\"{1}\" TargetPath=\"{2}\" SourcePath=\"{3}\" OracleServiceName=\"{4}\" BackOraclePort=\"{5}\" BackComputerName=\"{6}\" Currentid=\"{7}\" User=\"{8}\" Pwd=\"{9}\"/></config>";
                // Takes ten values. QlFolde, TargetPath, SourcePath, Currentid, User and Pwd
                // dispatch on the Oracle title. The three Oracle-specific getters read
                // oracleBackSynchroStart directly, so all values come from one object.
                str = FormatXml(xml, Title, QlFolde, TargetPath, SourcePath, OracleServiceName, BackOraclePort, BackComputerName,Currentid, User, Pwd);

                return str;
            }
            else if (title.Equals(TitleType.SQLBackSynchroStart))
            {
                string xml = "<config><root Title=\"{0}\" QlFolder=\"{1}\" TargetPath=\"{2}\" SourcePath=\"{3}\" Database=\"{4}\" User=\"{5}\" Pwd=\"{6}\" Currentid=\"{7}\"/></config>";
                // Database reads sqlBackSynchroStart directly. Here Currentid is the last
                // attribute, after User and Pwd, whereas the Oracle template puts it before them.
                str = FormatXml(xml, Title, QlFolde, TargetPath, SourcePath, Database, User, Pwd, Currentid);

                return str;
            }
            else if (title.Equals(TitleType.MySQLBackSynchroStart))
            {
                string xml = "<config><root Title=\"{0}\" QlFolder=\"{1}\" TargetPath=\"{2}\" SourcePath=\"{3}\" MySQLServiceName=\"{4}\" Currentid=\"{5}\"/></config>";
                // Adds MySQLServiceName to the shared synchro attributes. There is no User or Pwd,
                // because neither getter dispatches for this title.
                str = FormatXml(xml, Title, QlFolde, TargetPath, SourcePath, MySQLServiceName,Currentid);

                return str;
            }
            else if (title.Equals(TitleType.DB2BackSynchroStart))
            {
                string xml = "<config><root Title=\"{0}\" QlFolder=\"{1}\" TargetPath=\"{2}\" SourcePath=\"{3}\" Currentid=\"{4}\"/></config>";
                // Carries only the attributes shared by all synchro titles plus Currentid.
                str = FormatXml(xml, Title, QlFolde, TargetPath, SourcePath, Currentid);

                return str;
            }
            else if (title.Equals(TitleType.SendFile))
            {
                // Attribute reads sendFile directly, and TargetPath dispatches to the same object.
                str = FormatXml("<config><root Title=\"{0}\" Attribute=\"{1}\" TargetPath=\"{2}\"/></config>", Title, Attribute, TargetPath);

                return str;
            }
            else if (title.Equals(TitleType.StopTask))
            {
                // Both values come from stopTask. TaskName is rendered like Title because it has
                // the same type.
                str = FormatXml("<config><root Title=\"{0}\" TaskName=\"{1}\" StopTaskMode=\"{2}\"/></config>", Title, TaskName, StopTaskMode);
                return str;
            }
            else if (title.Equals(TitleType.FileLength))
            {
                // Both values are strings from fileLength, written after escaping.
                str = FormatXml("<config><root Title=\"{0}\" FilePath=\"{1}\" Length=\"{2}\"/></config>", Title, FilePath, Length);

                return str;
            }
            else if (title.Equals(TitleType.Sccess))
            {
                // Here the template depends on Belong, not Title. Each inner branch returns at
                // once. A Belong found in no list leaves str empty and drops to the final return.
                // For example, a SuccessArgs whose Belong is NewIndex or SendQlFile yields an
                // empty string.
                if (belong.Equals(TitleType.SearchHost))
                {
                    // SearchHost successes write Ip and HostName, both taken from successArgs
                    // through the Sccess branches of the getters.
                    string xml = "<config><root Title=\"{0}\" Belong=\"{1}\" Ip=\"{2}\" HostName=\"{3}\" /></config>";
                    str = FormatXml(xml, Title, Belong, Ip, HostName);

                    return str;
                }
                else if (belong.Equals(TitleType.SocketTest))
                {
                    // Identical in shape to the SearchHost success template.
                    string xml = "<config><root Title=\"{0}\" Belong=\"{1}\" Ip=\"{2}\" HostName=\"{3}\" /></config>";
                    str = FormatXml(xml, Title, Belong, Ip, HostName);

                    return str;
                }
                else if (belong.Equals(TitleType.GetMediaspace))
                {
                    // GetMediaspace successes write Total and Used instead of Text or Ip.
                    string xml = "<config><root Title=\"{0}\" Belong=\"{1}\" Total=\"{2}\" Used=\"{3}\" /></config>";
                    str = FormatXml(xml, Title, Belong, Total, Used);

                    return str;
                }
                else if (belong.Equals(TitleType.Driver) || belong.Equals(TitleType.GetDir) || belong.Equals(TitleType.GetFile) || belong.Equals(TitleType.GetDBName))
                {
                    // These four Belong values add Ip beside Text. Ip resolves through the Sccess
                    // branch of the Ip getter to successArgs.Ip.
                    string xml = "<config><root Title=\"{0}\" Belong=\"{1}\" Text=\"{2}\" Ip=\"{3}\"/></config>";
                    str = FormatXml(xml, Title, Belong, Text, Ip);

                    return str;
                }
                else if (belong.Equals(TitleType.GetService) || belong.Equals(TitleType.GetLog) || belong.Equals(TitleType.ExeTask) || belong.Equals(TitleType.TaskStatus)
                    || belong.Equals(TitleType.TaskPara) || belong.Equals(TitleType.DelTaskPara) || belong.Equals(TitleType.Restore) || belong.Equals(TitleType.GetBackupSetDate)
                    || belong.Equals(TitleType.ModRegCheck) || belong.Equals(TitleType.GetHostCode) || belong.Equals(TitleType.SwitchNow) || belong.Equals(TitleType.FullBackup)
                    || belong.Equals(TitleType.BackSynchroStart) || belong.Equals(TitleType.OracleBackSynchroStart) || belong.Equals(TitleType.StopTask) || belong.Equals(TitleType.none)
                    || belong.Equals(TitleType.SendFile) || belong.Equals(TitleType.SQLBackSynchroStart) || belong.Equals(TitleType.MySQLBackSynchroStart) || belong.Equals(TitleType.DB2BackSynchroStart)
                    || belong.Equals(TitleType.FileLength) || belong.Equals(TitleType.Delete) || belong.Equals(TitleType.Rename))
                {
                    // Every Belong in the long list above shares this Text-only template. A Belong
                    // missing from every list produces an empty string.
                    str = FormatXml("<config><root Title=\"{0}\" Belong=\"{1}\" Text=\"{2}\" /></config>", Title, Belong, Text);

                    return str;
                }   
            }
            else if (title.Equals(TitleType.Error))
            {
                // Text dispatches to errorArgs. No Belong is written, because only SuccessArgs
                // sets it.
                str = FormatXml("<config><root Title=\"{0}\" Text=\"{1}\" /></config>", Title, Text);
                
                return str;
            }

            else if (title.Equals(TitleType.END))
            {
                // Has the same shape as the GetHostCode output: Title alone.
                str = FormatXml("<config><root Title=\"{0}\" /></config>", Title);

                return str;
            }
            
            // Reached for TitleType.none, for any title without a branch and for an unmatched
            // Sccess Belong. The result is then an empty string, never null.
            return str;
        }
    }
}
