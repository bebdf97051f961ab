/*
 * Wraps an Oracle connection opened with the SYSDBA privilege to list the database's physical
 * files. OpenDatabase must be called before GetDBFiles. GetDBFiles queries v$datafile,
 * v$controlfile, v$logfile and v$recovery_file_dest in turn, mapping each file name to its full
 * path. CloseDatabase and Dispose both close the connection and swallow close errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Oracle.DataAccess.Client;
using System.Data;
using DatabaseBackup.LogClass;

namespace DatabaseBackup.Utilities.DB
{
    class OracleDbOperate : IDisposable
    {
        private string userID;
        private string password;
        private string dataSource;
        private OracleConnection oracleConnection;

        private Dictionary<string, string> dbFiles;

        private ILog log;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="sId"></param>
        /// <param name="dataSource"></param>
        public OracleDbOperate(string userId, string password, string sId, string dataSource, ILog log)
        {
            userID = userId;
            this.password = password;
            this.dataSource = dataSource;

            this.log = log;
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        public void OpenDatabase()
        {
            // Builds the connection string from the values given to the constructor. Without this
            // call, oracleConnection stays null and GetDBFiles fails inside its try block.
            oracleConnection = new OracleConnection(@"Data Source=" + dataSource + ";User Id="
                    + userID + ";password=" + password + ";DBA Privilege=SYSDBA");
            oracleConnection.Open();
        }
        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseDatabase()
        {
            Dispose();
        }

        /// <summary>
        /// 获取这个数据库的物理文件列表
        /// </summary>
        /// <returns>文件key，路径为value! key为文件名</returns>
        public Dictionary<string, string> GetDBFiles()
        {
            try
            {
                // When the connection is not open, the method returns whatever dbFiles holds from
                // an earlier call, or null if there was none.
                if (oracleConnection.State == System.Data.ConnectionState.Open)
                {
                    // A fresh dictionary is made on each call. Because the whole body sits in a
                    // try, a failure partway returns this partly filled dictionary.
                    dbFiles = new Dictionary<string, string>();

                    OracleCommand cmd = oracleConnection.CreateCommand();
                    //1.datafile
                    cmd.CommandText = @"select name from v$datafile";
                    OracleDataReader reader1 = cmd.ExecuteReader();
                    string path = string.Empty;
                    while (reader1.Read())
                    {
                        path = reader1.GetString(0);
                        if (path == null)
                            continue;
                        // The key is the path from its last backslash on, backslash included:
                        // C:\oradata\SYSTEM01.DBF gives \SYSTEM01.DBF. Two files with the same
                        // name in different folders make Add throw, and a path with no backslash
                        // makes Substring(-1) throw. Either one ends collection early.
                        dbFiles.Add(path.Substring(path.LastIndexOf("\\")), path);
                    }

                    //2. controlfile
                    cmd.CommandText = @"select name from v$controlfile";
                    OracleDataReader reader2 = cmd.ExecuteReader();
                    path = string.Empty;
                    while (reader2.Read())
                    {
                        path = reader2.GetString(0);
                        if (path == null)
                            continue;
                        dbFiles.Add(path.Substring(path.LastIndexOf("\\")), path);
                    }

                    //3. logfile
                    cmd.CommandText = @"select MEMBER from v$logfile";
                    OracleDataReader reader3 = cmd.ExecuteReader();
                    path = string.Empty;
                    while (reader3.Read())
                    {
                        path = reader3.GetString(0);
                        if (path == null)
                            continue;
                        dbFiles.Add(path.Substring(path.LastIndexOf("\\")), path);
                    }

                    // 4. backupPath
                    cmd.CommandText = @"select * from v$recovery_file_dest";
                    // Takes the first column of each row of v$recovery_file_dest as the path.
                    OracleDataReader reader4 = cmd.ExecuteReader();
                    path = string.Empty;
                    while (reader4.Read())
                    {
                        path = reader4.GetString(0);
                        if (path == null)
                            continue;
                        dbFiles.Add(path.Substring(path.LastIndexOf("\\")), path);
                    }
                }
            }
            catch
            {// 获取路径出错时不通知调用者，这个过程是非阻断的
            }
            return dbFiles;
        }



        #region IDisposable 成员

        /// <summary>
        /// Closes the connection but keeps the connection object; CloseDatabase calls this too.
        /// </summary>
        public void Dispose()
        {
            if (oracleConnection != null)
            {
                try
                {
                    oracleConnection.Close();
                }
                catch
                {
                }
            }
        }
        #endregion


    }


}
