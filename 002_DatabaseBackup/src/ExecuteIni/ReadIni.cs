using System;
using DatabaseBackup.TaskClass;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskExecute.Receiver.Clear;

namespace DatabaseBackup.ExecuteIni
{
    /// <summary>
    /// 读取任务配置文件（任务ID.ini）的 [Task]、[Master]、[Remote] 三节
    /// </summary>
    public class ReadIni
    {
        private Task task;
        private Master master;
        private Remote remote;

        /// <summary>
        /// 空的任务配置
        /// </summary>
        public ReadIni()
        {
            task = new Task();
            master = new Master();
            remote = new Remote();
        }

        /// <param name="path">任务配置文件</param>
        public ReadIni(string path)
        {
            TaskClass.IniFile ini = new TaskClass.IniFile(path);

            task = new Task();
            task.Tasktype = Parse(Value(ini, "Task", "Tasktype"), TaskType.unknow);
            task.Datatype = Parse(Value(ini, "Task", "Datatype"), DataType.unknow);
            task.BackUpPattern = Parse(Value(ini, "Task", "BackUpPattern"), default(BackUpPattern));
            task.DesReplace = Parse(Value(ini, "Task", "DesReplace"), default(DesReplace));
            string intervalPattern = Value(ini, "Task", "IntervalPattern");
            if (intervalPattern.Length > 0) task.IntervalPattern = new IntervalPattern(intervalPattern);
            task.BackupSetManagePattern = new BackupSetManagePattern(Value(ini, "Task", "BackupSetManagePattern"));

            // 用户名、密码按原样保存（编码文本）
            master = new Master(Value(ini, "Master", "MasterIP"), Value(ini, "Master", "MasterIPlist"),
                Value(ini, "Master", "MasterPort"), Value(ini, "Master", "MasterHostName"),
                Value(ini, "Master", "SourceData"), Value(ini, "Master", "User"), Value(ini, "Master", "Pwd"));

            remote = new Remote();
            remote.BackUpIP = Value(ini, "Remote", "BackUpIP");
            remote.BackUpPort = Value(ini, "Remote", "BackUpPort");
            remote.TargetPath = Value(ini, "Remote", "TargetPath");
        }

        public Task Task
        {
            get { return task; }
        }

        public Master Master
        {
            get { return master; }
        }

        public Remote Remote
        {
            get { return remote; }
        }

        private static string Value(TaskClass.IniFile ini, string section, string key)
        {
            return ini.Read(section, key, "").ToString().Trim();
        }

        /// <summary>
        /// 枚举值可以写成数字或名称（不区分大小写），为空或无法识别时取默认值
        /// </summary>
        private static T Parse<T>(string value, T defaultValue)
        {
            try
            {
                if (value.Length > 0) return (T)Enum.Parse(typeof(T), value, true);
            }
            catch (ArgumentException)
            {
            }
            return defaultValue;
        }
    }
}
