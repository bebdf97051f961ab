/*
 * Starts the receiving side of a sync task. workStart reads the task's ini file and, for task type
 * "1", builds a receiver for the configured database type: oracle, mysql, mssql or db2. One
 * receiver is kept per type, and a new call for the same type flags the old receiver to stop
 * before replacing it. Each receiver gets that type's queue by reference, so all receivers of one
 * type share the same queue.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using ExecuteIni;
using System.Threading;
namespace TelveNor
{
    public class BackupClass
    {
        private int temp = 0;
        /// <summary>
        /// One queue per database type, created once in the constructor. It is handed by reference
        /// to every receiver of that type, so it outlives receiver replacement.
        /// </summary>
        private Queue<string> taskList_oracle;
        private Queue<string> taskList_sql;
        private Queue<string> taskList_mysql;
        private Queue<string> taskList_db2;
        public BackupClass()
        {
            this.taskList_oracle = new Queue<string>();
            this.taskList_sql = new Queue<string>();
            this.taskList_mysql = new Queue<string>();
            this.taskList_db2 = new Queue<string>();

        }

        /// <summary>
        /// The current receiver for each database type, null until the first task of that type
        /// arrives.
        /// </summary>
        private OrclBackSynchro_back oracleBack = null;
        private MySqlBackSynchro_back mysqlBack = null;
        private SQLlBackSynchro_back sqlBack = null;
        private DB2BackSynchro_back db2Back = null;
        public void workStart(TcpClient tc, string currentid)
        {

            temp++;
            // The ini file is named after the task id; for example, id 7 reads 7.ini under
            // TaskconfigFilePath.
            string taskConfigPath = Path.Combine(TaskStateClass.TaskconfigFilePath, currentid + ".ini");
            ExecuteIni.ReadIni readIni = new ExecuteIni.ReadIni(taskConfigPath);
            // Only task type "1" is handled. Any other type, or an unmatched data type, returns
            // without creating anything. The data type is compared after ToLower, so "MySQL"
            // matches "mysql".
            if (readIni.Task.Tasktype.Equals("1"))
            {
                if (readIni.Task.Datatype.ToLower().Equals("oracle"))
                {
                    if (oracleBack != null)
                    {
                        // The old receiver is flagged before the new one is built. The 10 ms sleep
                        // gives it a moment to see IsStop, but nothing waits for it to finish.
                        oracleBack.IsStop = true;
                        System.Threading.Thread.Sleep(10);
                    }
                    oracleBack = new OrclBackSynchro_back(tc, currentid, ref this.taskList_oracle, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("mysql"))
                {
                    if (mysqlBack != null)
                    {
                        mysqlBack.IsStop = true;
                        System.Threading.Thread.Sleep(10);
                    }
                    mysqlBack = new MySqlBackSynchro_back(tc, currentid, ref this.taskList_mysql, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("mssql"))
                {
                    if (sqlBack != null)
                    {
                        sqlBack.IsStop = true;
                        System.Threading.Thread.Sleep(10);
                    }
                    sqlBack = new SQLlBackSynchro_back(tc, currentid, ref this.taskList_sql, readIni);
                }
                else if (readIni.Task.Datatype.ToLower().Equals("db2"))
                {
                    if (db2Back != null)
                    {
                        db2Back.IsStop = true;
                        System.Threading.Thread.Sleep(10);
                    }
                    db2Back = new DB2BackSynchro_back(tc, currentid, ref this.taskList_db2, readIni);
                }
            }
        }
    }
}
