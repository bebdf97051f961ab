/*
 * Keeps one SqlConnection to a named SQL Server database using a login and password. It opens the
 * connection in the constructor and issues maintenance commands: checkpoint, taking the database
 * offline or online, and killing its sessions. Each command method reopens the connection if it is
 * not open. It returns false only when no connection object exists, and SQL failures propagate as
 * SqlException. Dispose closes and disposes the connection.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace DatabaseBackup.Utilities.DB
{
    /// <summary>
    /// SQLServer2005 数据库操作类
    /// 公共方法
    /// </summary>
    public class SqlDbOperate : IDatabaseOperation, IDisposable
    {
        private String ip = "127.0.0.1";
        private String uid;
        private String password;
        private String dbName;
        private SqlConnection sqlConnection;
            
        //构造函数
        public SqlDbOperate(String ip, String dbName, String uid, String password)
        {
            this.ip = ip;
            this.uid = uid;
            this.password = password;
            this.dbName = dbName;

            // A server or login failure throws from the constructor, so no instance is created.
            OpenDatabase();
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        public void OpenDatabase()
        {
            // The connection is built when missing or disposed by CloseDatabase (its connection
            // string is then cleared); otherwise it is only reopened.
            if (sqlConnection == null || string.IsNullOrEmpty(sqlConnection.ConnectionString))
            {
                // uid, pwd, Server and database are accepted synonyms for User ID, Password, Data
                // Source and Initial Catalog, so this builds a SQL-login connection string.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder["database"] = dbName;
                builder["uid"] = uid;
                builder["pwd"] = password;
                builder["Server"] = ip;
                string sqlConnStr = builder.ConnectionString;
                sqlConnection = new SqlConnection();
                sqlConnection.ConnectionString = sqlConnStr;
            }
            // Open throws InvalidOperationException on a connection that is already open. The
            // command methods only call this when State is not Open.
            sqlConnection.Open();

        }
        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseDatabase()
        {
            // The field is not cleared, so later command methods still find a connection object
            // and take the reopen path.
            if (sqlConnection != null)
            {
                sqlConnection.Close();
                sqlConnection.Dispose();
            }
        }

        public bool CheckPoint()
        {

            bool success = false;
            if (sqlConnection != null)
            {
                if (sqlConnection.State != ConnectionState.Open)
                {
                    OpenDatabase();
                }
                SqlCommand comm = sqlConnection.CreateCommand();
                // CHECKPOINT writes the current database's dirty pages to disk.
                comm.CommandText = "checkpoint";
                comm.ExecuteNonQuery();

                success = true;
            }
            return success;
        }

        public bool SetDbOffLine()
        {
            // Single quotes in the name are doubled so the name stays inside the string literal.
            string sql = "exec sp_dboption '" + (dbName ?? string.Empty).Replace("'", "''") + "', 'offline', 'true'";

            bool success = false;

            if (sqlConnection != null)
            {
                if (sqlConnection.State != ConnectionState.Open)
                {
                    OpenDatabase();
                }
                // The session leaves the target database before it is taken offline. The
                // connection then stays in master, so later commands run there unless it is
                // rebuilt.
                sqlConnection.ChangeDatabase("master");
                SqlCommand comm = sqlConnection.CreateCommand();
                comm.CommandText = sql;
                int res = comm.ExecuteNonQuery();

                success = true;
            }
            return success;
        }

        public bool SetDbOnLine()
        {
            // A closing bracket in the name is doubled so the name stays one bracket-quoted
            // identifier.
            string sql = "alter database [" + (dbName ?? string.Empty).Replace("]", "]]") + "] set online";

            bool success = false;

            if (sqlConnection != null)
            {
                if (sqlConnection.State != ConnectionState.Open)
                {
                    OpenDatabase();
                }
                SqlCommand comm = sqlConnection.CreateCommand();
                comm.CommandText = sql;
                int res = comm.ExecuteNonQuery();

                success = true;
            }

            return success;
        }

        public bool CloseAllConnect()
        {
            // A cursor walks the sysprocesses rows whose database name matches, and runs a dynamic
            // KILL on each session ID. Quotes in the name are doubled.
            string sql = "use master go declare @i int declare cur cursor for select spid from sysprocesses where db_name(dbid)= '" + (dbName ?? string.Empty).Replace("'", "''") + "' open cur fetch next from cur into @i while @@fetch_status=0 begin exec('kill '+@i) fetch next from cur into @i end close cur deallocate cur";

            bool success = false;

            if (sqlConnection != null)
            {
                if (sqlConnection.State != ConnectionState.Open)
                {
                    OpenDatabase();
                }
                SqlCommand comm = sqlConnection.CreateCommand();
                comm.CommandText = sql;
                int res = comm.ExecuteNonQuery();
                success = true;
            }
            return success;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            //释放非托管资源
            this.CloseDatabase();
        }

        #endregion
    }
}
