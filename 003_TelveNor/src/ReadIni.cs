using TelveNor;

namespace ExecuteIni
{
    /// <summary>
    /// 读取任务配置文件(任务编号.ini)：[Task]、[Master]、[Remote] 各项存入 Par 的 Task、Master、Remote
    /// </summary>
    public class ReadIni : Par
    {
        public ReadIni(string iniPath)
        {
            Task.Tasktype = IniFile.LyIniReadValue("Task", "Tasktype", iniPath);
            Task.Datatype = IniFile.LyIniReadValue("Task", "Datatype", iniPath);

            Master.MasterIP = IniFile.LyIniReadValue("Master", "MasterIP", iniPath);
            Master.MasterHostName = IniFile.LyIniReadValue("Master", "MasterHostName", iniPath);
            Master.SourceData = IniFile.LyIniReadValue("Master", "SourceData", iniPath);
            Master.User = IniFile.LyIniReadValue("Master", "User", iniPath);
            Master.Pwd = IniFile.LyIniReadValue("Master", "Pwd", iniPath);
            Master.OraclePort = IniFile.LyIniReadValue("Master", "OraclePort", iniPath);

            Remote.BackUpIP = IniFile.LyIniReadValue("Remote", "BackUpIP", iniPath);
            Remote.BackUpPort = IniFile.LyIniReadValue("Remote", "BackUpPort", iniPath);
            Remote.TargetPath = IniFile.LyIniReadValue("Remote", "TargetPath", iniPath);
        }
    }
}
