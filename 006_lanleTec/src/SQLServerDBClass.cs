using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// SQL Server 数据库操作类：数据库列表、数据文件、分离、附加、执行脚本
/// </summary>
public class SQLServerDBClass
{
    /// <summary>
    /// ENQCC 所用的 master 连接串，由调用者在执行前设置
    /// </summary>
    public class _SQLServerDBClass
    {
        public static string master_conn = "";
    }

    public SQLServerDBClass()
    {
    }

    private static string ConnStr(string server, string user, string pwd, string dbname)
    {
        return "server=" + server.Trim() + ";database=" + dbname + ";uid=" + user.Trim() + ";pwd=" + pwd.Trim() + ";Max Pool Size=512;pooling=false";
    }

    //数据库名去掉两边的方括号
    public static string PlainName(string dbname)
    {
        return dbname.Trim().TrimStart('[').TrimEnd(']');
    }

    private static ArrayList Query(string server, string user, string pwd, string sql, string dbname)
    {
        ArrayList list = new ArrayList();
        SqlConnection conn = new SqlConnection(ConnStr(server, user, pwd, "master"));
        try
        {
            conn.Open();
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@dbname", PlainName(dbname));
            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                list.Add(dr[0].ToString().Trim());
            dr.Close();
        }
        finally
        {
            conn.Close();
        }
        return list;
    }

    /// <summary>
    /// 得到数据库列表，以[*]分隔；连接失败返回-1
    /// </summary>
    public string GetSQLServerDBList(string server, string user, string pwd)
    {
        try
        {
            ArrayList dbs = Query(server, user, pwd, "select name from master..sysdatabases where name not in ('master','model','msdb','tempdb') order by name", "");
            string s = "";
            for (int i = 0; i < dbs.Count; i++)
                s = s + dbs[i].ToString() + "[*]";
            return s;
        }
        catch (Exception e)
        {
            cnn.write_log("取数据库列表失败:" + e.Message);
            return "-1";
        }
    }

    /// <summary>
    /// 得到位于path目录下的数据库文件
    /// </summary>
    public ArrayList GetSQLServerDbFiles(string server, string user, string pwd, string path)
    {
        ArrayList files = new ArrayList();
        try
        {
            ArrayList all = Query(server, user, pwd, "select filename from master..sysaltfiles", "");
            for (int i = 0; i < all.Count; i++)
            {
                if (path.Trim() == "" || all[i].ToString().ToLower().StartsWith(path.Trim().ToLower()))
                    files.Add(all[i].ToString());
            }
        }
        catch (Exception e)
        {
            cnn.write_log("取数据库文件失败:" + e.Message);
        }
        return files;
    }

    /// <summary>
    /// 数据库数据文件的全路径，以*分隔
    /// </summary>
    public string GetSQLServerDBDataFilePath(string server, string user, string pwd, string dbname)
    {
        return JoinStar(Query(server, user, pwd, "select filename from master..sysaltfiles where dbid=db_id(@dbname) order by fileid", dbname));
    }

    /// <summary>
    /// 数据库文件的逻辑名：数据文件*日志文件
    /// </summary>
    public string GetSQLServerLogicName(string server, string user, string pwd, string dbname)
    {
        return JoinStar(Query(server, user, pwd, "select name from master..sysaltfiles where dbid=db_id(@dbname) order by fileid", dbname));
    }

    //每项后加*
    private static string JoinStar(ArrayList all)
    {
        string s = "";
        for (int i = 0; i < all.Count; i++)
            s = s + all[i].ToString() + "*";
        return s;
    }

    private string NonQuery(string connstr, string sql, SqlParameter[] paras)
    {
        SqlConnection conn = new SqlConnection(connstr);
        try
        {
            conn.Open();
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.CommandTimeout = 0;
            if (paras != null)
                cmd.Parameters.AddRange(paras);
            cmd.ExecuteNonQuery();
            return "successful";
        }
        catch (Exception e)
        {
            return e.Message;
        }
        finally
        {
            conn.Close();
        }
    }

    /// <summary>
    /// 分离数据库，使其文件可被覆盖
    /// </summary>
    public string delSQLdb(string server, string user, string pwd, string dbname, string files, string path)
    {
        return NonQuery(ConnStr(server, user, pwd, "master"), "exec sp_detach_db @dbname", new SqlParameter[] { new SqlParameter("@dbname", PlainName(dbname)) });
    }

    /// <summary>
    /// 用path目录下的文件（以*分隔）附加数据库
    /// </summary>
    public string GreateSQLServerDB(string server, string user, string pwd, string dbname, string files, string path)
    {
        string[] arr = files.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
        ArrayList paras = new ArrayList();
        paras.Add(new SqlParameter("@dbname", PlainName(dbname)));
        string sql = "exec sp_attach_db @dbname";
        for (int i = 0; i < arr.Length && i < 16; i++)
        {
            sql = sql + ",@filename" + (i + 1);
            paras.Add(new SqlParameter("@filename" + (i + 1), System.IO.Path.Combine(path.Trim(), arr[i].Trim())));
        }
        return NonQuery(ConnStr(server, user, pwd, "master"), sql, (SqlParameter[])paras.ToArray(typeof(SqlParameter)));
    }

    /// <summary>
    /// 在指定数据库上执行脚本
    /// </summary>
    public string ExecSql(string server, string user, string pwd, string dbname, string sql)
    {
        return ExecDbSql(server, user, pwd, dbname, sql, false);
    }

    /// <summary>
    /// 执行脚本，master为true时在master上执行
    /// </summary>
    public string ExecDbSql(string server, string user, string pwd, string dbname, string sql, bool master)
    {
        return NonQuery(ConnStr(server, user, pwd, master ? "master" : PlainName(dbname)), sql, null);
    }

    /// <summary>
    /// 在 _SQLServerDBClass.master_conn 上执行
    /// </summary>
    public int ENQCC(string sql)
    {
        SqlConnection conn = new SqlConnection(_SQLServerDBClass.master_conn);
        conn.Open();
        SqlCommand cmd = new SqlCommand(sql, conn);
        cmd.CommandTimeout = 0;
        int ok = cmd.ExecuteNonQuery();
        cmd.Dispose();
        conn.Close();
        return ok;
    }
}
