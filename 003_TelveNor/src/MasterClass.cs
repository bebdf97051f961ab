/*
 * Starts the sending side of a sync task. The constructor reads the task's ini file and, for task
 * type "1", creates the sender for the configured database type (oracle, mysql, mssql, db2),
 * matched after ToLower. The created object is not stored; MySqlBackSynchro_main, for example,
 * does all its start-up inside its constructor.
 */
using System;
using System.IO;
using ExecuteIni;
using ProcessConfig;

namespace TelveNor
{
    public class MasterClass
    {
        public MasterClass(string currentid)
        {
            string taskConfigPath = Path.Combine(TaskStateClass.TaskconfigFilePath, currentid+ ".ini");
            ExecuteIni.ReadIni readIni = new ExecuteIni.ReadIni(taskConfigPath);
            if (readIni.Task.Tasktype.Equals("1"))
            {
                if (readIni.Task.Datatype.ToLower().Equals("oracle"))
                {
                    new OrclBackSynchro_main(currentid, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("mysql"))
                {
                    new MySqlBackSynchro_main(currentid, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("mssql"))
                {
                    new SQLBackSynchro_main(currentid, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("db2"))
                {
                    new DB2BackSynchro_main(currentid, readIni);
                }


            }
        }
    }
}
