/*
 * Turns one XML message string into an InitConfig that holds a typed args object. The constructor
 * loads the text into an XmlDocument, keeps its outermost element, and takes that element's child
 * named root as the node that holds all of the data. getConfig reads the Title attribute of that
 * node, converts it through the shared g helper, and tests the result against each branch in turn.
 * Each branch fills one args object from the node's attributes, converts some of the values
 * through g, int.Parse or bool.Parse, and wraps the object in InitConfig. Failures inside a branch
 * are re-thrown as a plain Exception carrying only the original message. A Title that no branch
 * matches yields an InitConfig built from null.
 */
using System;
using System.Xml;

namespace ProcessConfig
{
    /// <summary>
    /// Parses one command or reply message. The constructor loads the XML. getConfig
    /// picks the args type from the Title attribute and copies the matching attributes into it. An
    /// instance holds exactly one message, and getConfig can be called on it again.
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// node is the element named root directly under the document element, and getConfig reads
        /// every attribute from it. When the message has no such child, node stays null and every
        /// getConfig call on this instance fails.
        /// </summary>
        private XmlNode node;
        /// <summary>
        /// root is the outermost element of the message, whatever its name. It is used only to
        /// locate node.
        /// </summary>
        private XmlNode root;
        /// <summary>
        /// g does the string-to-value conversions in getConfig for Title, the patterns, the modes,
        /// the status and the other converted fields. The same instance is reused by every call on
        /// this helper.
        /// </summary>
        private GetType g;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="config">XML文件内容</param>
        public ConfigHelper(string config)
        {
            // A new XmlDocument is created for each instance, so each ConfigHelper parses one
            // message and shares no document with other instances.
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources, such as a DTD, that the
            // message text refers to. Parsing depends only on the string itself.
            doc.XmlResolver = null;

            try
            {
                // Malformed text throws XmlException at this call, and the catch below turns it
                // into a plain Exception. A ConfigHelper is never constructed from text that fails
                // to parse.
                doc.LoadXml(filterXmlStr(config));
            }
            catch (Exception ex)
            {
                // The new Exception keeps only the message. The original type, such as
                // XmlException for malformed input, and its stack trace are dropped, so callers
                // can only catch Exception. An empty string or a null config fails here in
                // LoadXml.
                throw new Exception(ex.Message);
            }

            // DocumentElement is the outermost element, and its name is not checked. For example,
            // <msg><root Title="x"/></msg> and <a><root Title="x"/></a> load the same way.
            root = doc.DocumentElement;
            // The relative XPath "root" matches only a direct child element named root, and takes
            // the first one if there are several. For <root Title="x"/> alone, the outermost
            // element is root itself but has no root child, so node is null.
            node = root.SelectSingleNode("root");
            // g is created once here and then used by every getConfig call. getConfig therefore
            // needs no further setup after the constructor returns.
            g = new GetType();
        }

        /// <summary>
        /// 转义字符串内容中的特殊字符
        /// </summary>
        /// <param name="str">字符串内容</param>
        private string filterXmlStr(string str)
        {
            // A null str is passed on as well and fails in LoadXml.
            try
            {
                // InitConfig already escapes every attribute value (SecurityElement.Escape), so
                // the text is passed on as it came; escaping it again would change every value
                // holding & ' < > or ".
                return str;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 根据标题解析出对应的参数
        /// </summary>
        public InitConfig getConfig()
        {
            // This read sits outside any try block. A null node or a missing Title attribute
            // therefore surfaces as an unwrapped NullReferenceException rather than the plain
            // Exception the branches throw. The branches below are tested in order, and the first
            // one that equals name returns.
            TitleType name = g.getTitle(node.Attributes["Title"].Value.ToString());
            if (name.Equals(TitleType.TaskPara))
            {
                // Every attribute read in this branch is mandatory. Attributes[...] returns null
                // for a missing name, so the first absent attribute throws inside the try, and the
                // attributes after it are not read.
                TaskParaArgs taskPara = new TaskParaArgs();
                try
                {
                    // This branch assigns Title from name, which was already converted. Every
                    // other branch reads the Title attribute again.
                    taskPara.Title = name;
                    taskPara.CurrentId = node.Attributes["CurrentId"].Value.ToString();
                    taskPara.TargetId = node.Attributes["TargetId"].Value.ToString();
                    taskPara.Name = node.Attributes["Name"].Value.ToString();
                    taskPara.LocalIP = node.Attributes["LocalIP"].Value.ToString();
                    taskPara.LocalCommandPort = node.Attributes["LocalCommandPort"].Value.ToString();
                    taskPara.LocalFilePort = node.Attributes["LocalFilePort"].Value.ToString();
                    taskPara.LocalProtocolPort = node.Attributes["LocalProtocolPort"].Value.ToString();
                    taskPara.RemoteIP = node.Attributes["RemoteIP"].Value.ToString();
                    taskPara.RemoteCommandPort = node.Attributes["RemoteCommandPort"].Value.ToString();
                    // RemoteFilePort is filled from the attribute named RemoteLocalFilePort, so
                    // the message must use that name. An attribute called RemoteFilePort would not
                    // be read.
                    taskPara.RemoteFilePort = node.Attributes["RemoteLocalFilePort"].Value.ToString();
                    taskPara.RemoteProtocolPort = node.Attributes["RemoteProtocolPort"].Value.ToString();
                    // TaskPattern, BackUpPattern, SourcePattern, SwitchHostName,
                    // BackupSetManagePattern and FileRequesMode pass through g. The other fields
                    // here keep the raw attribute text, ports included, with no numeric check.
                    taskPara.TaskPattern = g.getTaskPattern(node.Attributes["TaskPattern"].Value.ToString());
                    taskPara.MasterHostName = node.Attributes["MasterHostName"].Value.ToString();
                    taskPara.BackupHostName = node.Attributes["BackupHostName"].Value.ToString();
                    taskPara.TaskType = node.Attributes["TaskType"].Value.ToString();
                    taskPara.BackUpPattern = g.getBackUpPattern(node.Attributes["BackUpPattern"].Value.ToString());
                    taskPara.PatternInterval = node.Attributes["PatternInterval"].Value.ToString();
                    taskPara.SourcePattern = g.getSourcePattern(node.Attributes["SourcePattern"].Value.ToString());
                    taskPara.SourceData = node.Attributes["SourceData"].Value.ToString();
                    taskPara.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    taskPara.User = node.Attributes["User"].Value.ToString();
                    taskPara.Pwd = node.Attributes["Pwd"].Value.ToString();
                    // int.Parse uses the current culture. For example, "30" gives 30, "" or "30s"
                    // throws FormatException, and "99999999999" throws OverflowException. The
                    // catch below turns each of these into a plain Exception.
                    taskPara.HeartbeatInterval = int.Parse(node.Attributes["HeartbeatInterval"].Value.ToString());
                    taskPara.MonitService = node.Attributes["MonitService"].Value.ToString();
                    taskPara.MonitProcess = node.Attributes["MonitProcess"].Value.ToString();
                    taskPara.MonitNet = node.Attributes["MonitNet"].Value.ToString();
                    taskPara.SwitchHostName = g.getSwitchHostName(node.Attributes["SwitchHostName"].Value.ToString());
                    taskPara.SwitchService = node.Attributes["SwitchService"].Value.ToString();
                    taskPara.SwitchProcess = node.Attributes["SwitchProcess"].Value.ToString();
                    taskPara.SwitchScript = node.Attributes["SwitchScript"].Value.ToString();
                    taskPara.BackupSetManagePattern = g.getBackupSetManagePattern(node.Attributes["BackupSetManagePattern"].Value.ToString());
                    taskPara.FileRequesMode = g.getFileRequesMode(node.Attributes["FileRequesMode"].Value.ToString());
                    // bool.Parse accepts only "True" or "False" in any letter case, with
                    // surrounding white space allowed. "1" or "yes" throws FormatException. The
                    // parsed bool, not the string, is what g.getFileVal receives.
                    taskPara.FileVal = g.getFileVal(bool.Parse(node.Attributes["FileVal"].Value.ToString()));

                }
                catch (Exception ex)
                {
                    // Only ex.Message is kept. For a missing attribute, the caller sees the
                    // generic null-reference message, which names no attribute, and the original
                    // exception type and stack trace are lost.
                    throw new Exception(ex.Message);
                }
                // The return sits after the try, so it is reached only when every attribute above
                // was read and converted.
                return new InitConfig(taskPara);
            }
            else if (name.Equals(TitleType.SearchHost))
            {
                // A SearchHost request needs Segmen and Content in addition to Title. Both are
                // kept as raw text.
                SearchHostArgs searchInfo = new SearchHostArgs();
                try
                {
                    // Title is read from the attribute again and passed through getTitle instead
                    // of reusing name. The same pattern repeats in every branch below.
                    searchInfo.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    searchInfo.Segmen = node.Attributes["Segmen"].Value.ToString();
                    searchInfo.Content = node.Attributes["Content"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(searchInfo);
            }
            else if (name.Equals(TitleType.SocketTest))
            {

                // SocketTest, Driver and GetService each read only Title and Ip, but each fills
                // its own args type.
                SocketTestArgs socketTest = new SocketTestArgs();
                try
                {
                    socketTest.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    socketTest.Ip = node.Attributes["Ip"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(socketTest);
            }
            else if (name.Equals(TitleType.GetMediaspace))
            {

                // GetMediaspace reads SourcePath in addition to Ip, both as raw strings.
                GetMediaspaceArgs mediaspace = new GetMediaspaceArgs();
                try
                {
                    mediaspace.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    mediaspace.Ip = node.Attributes["Ip"].Value.ToString();
                    mediaspace.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(mediaspace);
            }
            else if (name.Equals(TitleType.Driver))
            {

                DriverArgs driver = new DriverArgs();
                try
                {
                    driver.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    driver.Ip = node.Attributes["Ip"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(driver);
            }
            else if (name.Equals(TitleType.GetDir))
            {
                // GetDir reads SourcePath and Ip. GetFile, below, reads the same two attributes
                // plus Type.
                GetDirArgs getDir = new GetDirArgs();
                try
                {
                    getDir.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getDir.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    getDir.Ip = node.Attributes["Ip"].Value.ToString();

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getDir);
            }
            else if (name.Equals(TitleType.GetFile))
            {
                GetFileArgs getFile = new GetFileArgs();
                try
                {
                    getFile.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getFile.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    getFile.Type = node.Attributes["Type"].Value.ToString();
                    getFile.Ip = node.Attributes["Ip"].Value.ToString();

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getFile);
            }
            else if (name.Equals(TitleType.GetDBName))
            {
                GetDBNameArgs getDBName = new GetDBNameArgs();
                try
                {
                    getDBName.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getDBName.Type = node.Attributes["Type"].Value.ToString();
                    // Property is converted through g.getProperty, while Type and Ip stay raw
                    // strings.
                    getDBName.Property = g.getProperty(node.Attributes["Property"].Value.ToString());
                    getDBName.Ip = node.Attributes["Ip"].Value.ToString();

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getDBName);
            }
            else if (name.Equals(TitleType.GetService))
            {
                GetServiceArgs getService = new GetServiceArgs();
                try
                {
                    getService.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getService.Ip = node.Attributes["Ip"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getService);
            }
            else if (name.Equals(TitleType.GetLog))
            {
                // Date1 and Date2 are copied as text with no date parsing here, so any value is
                // accepted at this stage.
                GetLogArgs getLog = new GetLogArgs();
                try
                {
                    getLog.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getLog.Ip = node.Attributes["Ip"].Value.ToString();
                    getLog.Type = node.Attributes["Type"].Value.ToString();
                    getLog.Date1 = node.Attributes["Date1"].Value.ToString();
                    getLog.Date2 = node.Attributes["Date2"].Value.ToString();

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getLog);
            }
            else if (name.Equals(TitleType.ExeTask))
            {
                ExeTaskArgs exeTask = new ExeTaskArgs();
                try
                {
                    exeTask.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    exeTask.ID = node.Attributes["ID"].Value.ToString();
                    // Status goes through g.getStatus. ID stays the raw attribute text.
                    exeTask.Status = g.getStatus(node.Attributes["Status"].Value.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(exeTask);
            }
            else if (name.Equals(TitleType.TaskStatus))
            {
                // TaskStatus, DelTaskPara and GetBackupSetDate each read only Title and ID.
                TaskStatusArgs taskStatus = new TaskStatusArgs();
                try
                {
                    taskStatus.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    taskStatus.ID = node.Attributes["ID"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(taskStatus);
            }
            else if (name.Equals(TitleType.DelTaskPara))
            {
                DelTaskParaArgs delTaskPara = new DelTaskParaArgs();
                try
                {
                    delTaskPara.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    delTaskPara.ID = node.Attributes["ID"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(delTaskPara);
            }
            else if (name.Equals(TitleType.Restore))
            {
                RestoreArgs restore = new RestoreArgs();
                try
                {
                    restore.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    restore.ID = node.Attributes["ID"].Value.ToString();
                    restore.DesIp = node.Attributes["DesIp"].Value.ToString();
                    restore.DesPath = node.Attributes["DesPath"].Value.ToString();
                    restore.Date = node.Attributes["Date"].Value.ToString();
                    // Switch must be a literal that bool.Parse accepts, such as "true" or "False",
                    // before g.getSwitch sees it. DesReplace is converted from its string form,
                    // and Date stays raw.
                    restore.Switch = g.getSwitch(bool.Parse(node.Attributes["Switch"].Value.ToString()));
                    restore.DesReplace = g.getDesReplace(node.Attributes["DesReplace"].Value.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(restore);
            }
            else if (name.Equals(TitleType.GetBackupSetDate))
            {
                GetBackupSetDateArgs getBackupSetDate = new GetBackupSetDateArgs();
                try
                {
                    getBackupSetDate.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    getBackupSetDate.ID = node.Attributes["ID"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getBackupSetDate);
            }
            else if (name.Equals(TitleType.ModRegCheck))
            {
                ModRegCheckArgs modRegCheck = new ModRegCheckArgs();
                try
                {
                    modRegCheck.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    modRegCheck.Name = node.Attributes["Name"].Value.ToString();
                    modRegCheck.Reg = node.Attributes["Reg"].Value.ToString();
                    // Name, Reg and V_num are all copied as raw text with no conversion.
                    modRegCheck.V_num = node.Attributes["V_num"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(modRegCheck);
            }
            else if (name.Equals(TitleType.GetHostCode))
            {
                GetHostCodeArgs getHostCode = new GetHostCodeArgs();
                try
                {
                    // GetHostCode requires only Title. END, further below, has the same shape.
                    getHostCode.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(getHostCode);
            }
            else if (name.Equals(TitleType.SwitchNow))
            {
                SwitchNowArgs switchNow = new SwitchNowArgs();
                try
                {
                    switchNow.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // ID, SwitchMasterIp and SwitchBackUpIp are kept as raw strings, with no
                    // address parsing here.
                    switchNow.ID = node.Attributes["ID"].Value.ToString();
                    switchNow.SwitchMasterIp = node.Attributes["SwitchMasterIp"].Value.ToString();
                    switchNow.SwitchBackUpIp = node.Attributes["SwitchBackUpIp"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(switchNow);
            }
            else if (name.Equals(TitleType.NewIndex))
            {
                NewIndexArgs newIndex = new NewIndexArgs();
                try
                {
                    newIndex.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // IndexMode is filled from the attribute named IndexMold through
                    // g.getIndexMold, so the message must use the IndexMold spelling.
                    newIndex.IndexMode = g.getIndexMold(node.Attributes["IndexMold"].Value.ToString());
                    newIndex.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    newIndex.Text = node.Attributes["Text"].Value.ToString();
                    newIndex.OldName = node.Attributes["OldName"].Value.ToString();
                    newIndex.ListenDir = node.Attributes["ListenDir"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(newIndex);
            }
            else if (name.Equals(TitleType.FullBackup))
            {
                FullBackupArgs fullBackup = new FullBackupArgs();
                try
                {
                    fullBackup.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    fullBackup.DirName = node.Attributes["DirName"].Value.ToString();
                    fullBackup.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(fullBackup);
            }
            else if (name.Equals(TitleType.SendQlFile))
            {
                SendQlFileArgs sendQlFile = new SendQlFileArgs();
                try
                {
                    sendQlFile.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // SendQlFile reads ListenDir and TargetPath, the same two path attributes that
                    // NewIndex also carries.
                    sendQlFile.ListenDir = node.Attributes["ListenDir"].Value.ToString();
                    sendQlFile.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(sendQlFile);
            }
            else if(name.Equals(TitleType.BackSynchroStart))
            {
                BackSynchroStartArgs backSynchroStart = new BackSynchroStartArgs();
                try
                {
                    backSynchroStart.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // BackSynchroStart and the four database variants below share QlFolder,
                    // TargetPath and SourcePath. Each database variant then adds its own
                    // attributes.
                    backSynchroStart.QlFolder = node.Attributes["QlFolder"].Value.ToString();
                    backSynchroStart.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    backSynchroStart.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(backSynchroStart);
            }
            else if(name.Equals(TitleType.Rename))
            {
                RenameArgs renameArgs = new RenameArgs();
                try
                {
                    renameArgs.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    renameArgs.OldPath = node.Attributes["OldPath"].Value.ToString();
                    // RenameMode is converted through g.getRenameMode. OldPath and NewName stay
                    // raw.
                    renameArgs.RenameMode = g.getRenameMode(node.Attributes["RenameMode"].Value.ToString());
                    renameArgs.NewName = node.Attributes["NewName"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(renameArgs);
            }
            else if (name.Equals(TitleType.Delete))
            {
                DeleteArgs deteleArgs = new DeleteArgs();
                try
                {
                    deteleArgs.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // The DeleteMod field is filled from the attribute named DeleteMode through
                    // g.getDeleteMode.
                    deteleArgs.DeleteMod = g.getDeleteMode(node.Attributes["DeleteMode"].Value.ToString());
                    deteleArgs.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(deteleArgs);
            }
            else if (name.Equals(TitleType.OracleBackSynchroStart))
            {
                // The Oracle variant reads service name, port, computer name, Currentid, User and
                // Pwd as raw strings. Its attribute is spelled Currentid, not the CurrentId that
                // TaskPara reads.
                OracleBackSynchroStartArgs oracleBackSynchroStart = new OracleBackSynchroStartArgs();
                try
                {
                    oracleBackSynchroStart.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    oracleBackSynchroStart.QlFolder = node.Attributes["QlFolder"].Value.ToString();
                    oracleBackSynchroStart.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    oracleBackSynchroStart.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    oracleBackSynchroStart.OracleServiceName = node.Attributes["OracleServiceName"].Value.ToString();
                    oracleBackSynchroStart.BackOraclePort=node.Attributes["BackOraclePort"].Value.ToString();
                    oracleBackSynchroStart.BackComputerName=node.Attributes["BackComputerName"].Value.ToString();
                    oracleBackSynchroStart.Currentid = node.Attributes["Currentid"].Value.ToString();
                    oracleBackSynchroStart.User = node.Attributes["User"].Value.ToString();
                    oracleBackSynchroStart.Pwd = node.Attributes["Pwd"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(oracleBackSynchroStart);
            }
            else if (name.Equals(TitleType.SQLBackSynchroStart))
            {
                // The SQL variant adds Database, User and Pwd to the shared attributes and
                // Currentid.
                SQLBackSynchroStartArgs sQLBackSynchroStart = new SQLBackSynchroStartArgs();
                try
                {
                    sQLBackSynchroStart.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    sQLBackSynchroStart.QlFolder = node.Attributes["QlFolder"].Value.ToString();
                    sQLBackSynchroStart.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    sQLBackSynchroStart.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    sQLBackSynchroStart.Currentid = node.Attributes["Currentid"].Value.ToString();
                    sQLBackSynchroStart.Database = node.Attributes["Database"].Value.ToString();
                    sQLBackSynchroStart.User = node.Attributes["User"].Value.ToString();
                    sQLBackSynchroStart.Pwd = node.Attributes["Pwd"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(sQLBackSynchroStart);
            }
            else if (name.Equals(TitleType.MySQLBackSynchroStart))
            {
                // The MySQL variant adds MySQLServiceName and Currentid and reads no User or Pwd.
                MySQLBackSynchroStartArgs mySQLBackSynchroStart = new MySQLBackSynchroStartArgs();
                try
                {
                    mySQLBackSynchroStart.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    mySQLBackSynchroStart.QlFolder = node.Attributes["QlFolder"].Value.ToString();
                    mySQLBackSynchroStart.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    mySQLBackSynchroStart.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    mySQLBackSynchroStart.MySQLServiceName = node.Attributes["MySQLServiceName"].Value.ToString();
                    mySQLBackSynchroStart.Currentid = node.Attributes["Currentid"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(mySQLBackSynchroStart);
            }
            else if (name.Equals(TitleType.DB2BackSynchroStart))
            {
                // The DB2 variant reads only the three shared attributes plus Currentid.
                DB2BackSynchroStartArgs dB2BackSynchroStart = new DB2BackSynchroStartArgs();
                try
                {
                    dB2BackSynchroStart.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    dB2BackSynchroStart.QlFolder = node.Attributes["QlFolder"].Value.ToString();
                    dB2BackSynchroStart.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    dB2BackSynchroStart.SourcePath = node.Attributes["SourcePath"].Value.ToString();
                    dB2BackSynchroStart.Currentid = node.Attributes["Currentid"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(dB2BackSynchroStart);
            }
            else if (name.Equals(TitleType.SendFile))
            {
                SendFileArgs sendFile = new SendFileArgs();
                try
                {
                    sendFile.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    sendFile.TargetPath = node.Attributes["TargetPath"].Value.ToString();
                    // Attribute here is an XML attribute literally named Attribute, and it is
                    // copied as text.
                    sendFile.Attribute = node.Attributes["Attribute"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(sendFile);
            }
            else if (name.Equals(TitleType.StopTask))
            {
                StopTaskArgs stopTask = new StopTaskArgs();
                try
                {
                    stopTask.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    // TaskName goes through getTitle, the same conversion as Title, so it holds a
                    // converted title value rather than raw text.
                    stopTask.TaskName = g.getTitle(node.Attributes["TaskName"].Value.ToString());
                    stopTask.StopTaskMode = g.getStopTaskMode(node.Attributes["StopTaskMode"].Value.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(stopTask);
            }
            else if (name.Equals(TitleType.FileLength))
            {
                FileLengthArgs fileLength = new FileLengthArgs();
                try
                {
                    fileLength.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    fileLength.FilePath = node.Attributes["FilePath"].Value.ToString();
                    // Length is copied as a string, and no numeric check happens here.
                    fileLength.Length = node.Attributes["Length"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(fileLength);
            }
            else if (name.Equals(TitleType.Sccess))
            {
                // In a success reply, Belong names the request being answered and decides which
                // extra attributes are read. This read is outside any try, so a missing Belong
                // throws an unwrapped NullReferenceException.
                TitleType title = g.getTitle(node.Attributes["Belong"].Value.ToString());
                SuccessArgs success = new SuccessArgs();
                // Title and Belong are set before any of the optional blocks. Both reads are
                // outside a try, so their failures are not wrapped.
                success.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                success.Belong = g.getTitle(node.Attributes["Belong"].Value.ToString());
                // The blocks below are separate if statements, not else-if, and each tests the
                // same title value. For example, Belong="SearchHost" requires Ip and HostName.
                if (title.Equals(TitleType.SearchHost))
                {
                    try
                    {
                        success.Ip = node.Attributes["Ip"].Value.ToString();
                        success.HostName = node.Attributes["HostName"].Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
                if (title.Equals(TitleType.SocketTest))
                {
                    try
                    {
                        success.Ip = node.Attributes["Ip"].Value.ToString();
                        success.HostName = node.Attributes["HostName"].Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
                // A GetMediaspace reply carries Total and Used as raw strings.
                if (title.Equals(TitleType.GetMediaspace))
                {
                    try
                    {
                        success.Total = node.Attributes["Total"].Value.ToString();
                        success.Used = node.Attributes["Used"].Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
                // Replies to Driver, GetDir, GetFile and GetDBName need both Text and Ip.
                if (title.Equals(TitleType.Driver) || title.Equals(TitleType.GetDir) || title.Equals(TitleType.GetFile) || title.Equals(TitleType.GetDBName))
                {
                    try
                    {
                        success.Text = node.Attributes["Text"].Value.ToString();
                        success.Ip = node.Attributes["Ip"].Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
                // Replies listed here need only Text. A Belong of NewIndex, SendQlFile, Rename,
                // Delete, FileLength, Error or END matches no block, so success keeps only Title
                // and Belong and needs no further attributes.
                if (title.Equals(TitleType.GetService)
                    || title.Equals(TitleType.GetLog)
                    || title.Equals(TitleType.ExeTask)
                    || title.Equals(TitleType.TaskStatus)
                    || title.Equals(TitleType.TaskPara)
                    || title.Equals(TitleType.DelTaskPara)
                    || title.Equals(TitleType.Restore)
                    || title.Equals(TitleType.GetBackupSetDate)
                    || title.Equals(TitleType.ModRegCheck)
                    || title.Equals(TitleType.GetHostCode)
                    || title.Equals(TitleType.SwitchNow)
                    || title.Equals(TitleType.FullBackup)
                    || title.Equals(TitleType.BackSynchroStart)
                    || title.Equals(TitleType.OracleBackSynchroStart)
                    || title.Equals(TitleType.SQLBackSynchroStart)
                    || title.Equals(TitleType.MySQLBackSynchroStart)
                    || title.Equals(TitleType.DB2BackSynchroStart)
                    || title.Equals(TitleType.StopTask)
                    || title.Equals(TitleType.SendFile)
                    || title.Equals(TitleType.none))
                {
                    try
                    {
                        success.Text = node.Attributes["Text"].Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
                // This return is reached for every Belong value, whether or not an extra block
                // ran.
                return new InitConfig(success);
            }
            else if (name.Equals(TitleType.Error))
            {
                // An Error reply requires Title and Text.
                ErrorArgs error = new ErrorArgs();
                try
                {
                    error.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                    error.Text = node.Attributes["Text"].Value.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(error);

            }
            else if (name.Equals(TitleType.END))
            {
                EndArgs end = new EndArgs();
                try
                {
                    end.Title = g.getTitle(node.Attributes["Title"].Value.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                return new InitConfig(end);
            }

            // This line is reached when name matches no branch, for example TitleType.none. The
            // caller then gets an InitConfig built from null and must not assume it holds args.
            return new InitConfig(null);
        }
    }
}
