using System.Data.SqlClient;

namespace TelveNor
{
    /// <summary>
    /// 本机SQL Server数据库操作类
    /// </summary>
    public class SQLHelper
    {
        private string connStr;

        public SQLHelper(string database, string user, string pwd)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder["Server"] = "127.0.0.1";
            builder["database"] = database;
            builder["uid"] = user;
            builder["pwd"] = pwd;
            connStr = builder.ConnectionString;
        }

        /// <summary>
        /// 执行SQL语句，返回受影响的行数
        /// </summary>
        public int ExecuteQuery(string sql)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                SqlCommand comm = conn.CreateCommand();
                comm.CommandText = sql;
                return comm.ExecuteNonQuery();
            }
        }
    }
}
