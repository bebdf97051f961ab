/*
 * Runs SQL text against two databases on one SQL Server: master, reached through master_conn, and
 * sytemex_sys_db, reached through a string derived from it. Each Execute or Get method builds a
 * new connection in the conn or conn1 field, opens it, runs one command, then closes and disposes
 * it before returning, so callers need no separate open or close step. The getters read one named
 * column from the first row or from every row and return the values as text. ConnOpen and
 * ConnClose act on whichever connection objects those fields last held.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;

public class local
{
    private SqlConnection conn;
    private SqlConnection conn1;
    private SqlDataReader dr;
    private SqlDataAdapter da;
    private DataSet ds;
    private SqlCommand cmd;

    public local()
    {
    }

    public void ConnClose()
    {
        conn.Close();
    }

    public void ConnOpen()
    {
        conn.Open();
        conn1.Open();
    }

    public int ExecuteSysDbNonQuery(string sql)
    {
        int ok = 0;
        // Replace changes every "master" substring in master_conn; with the shown template only
        // "database=master" matches, giving "database=sytemex_sys_db".
        conn = new SqlConnection(master_conn.Replace("master", "sytemex_sys_db").Trim());
        conn.Open();
        cmd = new SqlCommand(sql, conn);
        // A timeout of zero lets the command run with no time limit.
        cmd.CommandTimeout = 0;
        // ExecuteNonQuery returns the number of rows affected, or -1 for statements such as DDL
        // that report no count.
        ok = cmd.ExecuteNonQuery();
        conn.Close();
        cmd.Dispose();
        conn.Dispose();
        return ok;
    }

    public int ExecuteMasterNonQuery(string sql)
    {
        int ok = 0;
        conn1 = new SqlConnection(master_conn);
        conn1.Open();
        cmd = new SqlCommand(sql, conn1);
        cmd.CommandTimeout = 0;
        ok = cmd.ExecuteNonQuery();
        cmd.Dispose();
        conn1.Close();
        conn1.Dispose();
        return ok;
    }

    public String GetFieldValue(string Sql, string Field)
    {
        conn = new SqlConnection(master_conn.Replace("master", "sytemex_sys_db").Trim());
        conn.Open();
        String s = "";
        SqlCommand objcommand = new SqlCommand(Sql, conn);
        SqlDataReader dr = objcommand.ExecuteReader();
        if (dr.Read())
        {
            // Brackets are stripped so a field given as "[Name]" is looked up as the plain column
            // "Name".
            if (Field.IndexOf("[") >= 0)
            {
                Field = Field.Replace("[", "").Replace("]", "");
            }
            // Only the first row is read; a query with no rows leaves s as "", and a DB null also
            // yields "".
            s = dr[Field].ToString().Trim();
        }
        dr.Dispose();
        conn.Close();
        conn.Dispose();
        return s;
    }

    public ArrayList GetFieldValueList(String Sql, string Field)
    {
        conn = new SqlConnection(master_conn.Replace("master", "sytemex_sys_db").Trim());
        conn.Open();
        ArrayList ArrayL = new ArrayList();
        SqlCommand objcommand = new SqlCommand(Sql, conn);
        SqlDataReader dr = objcommand.ExecuteReader();
        while (dr.Read())
        {
            if (Field.IndexOf("[") >= 0)
            {
                Field = Field.Replace("[", "").Replace("]", "");
            }
            // Unlike the single-value getter, values here are not trimmed; an empty result returns
            // an empty list.
            ArrayL.Add(dr[Field].ToString());
        }
        dr.Dispose();
        conn.Close();
        conn.Dispose();
        return ArrayL;
    }

    public ArrayList GetMasterFieldValueList(String Sql, string Field)
    {
        conn1 = new SqlConnection(master_conn);
        conn1.Open();
        ArrayList ArrayL = new ArrayList();
        SqlCommand objcommand = new SqlCommand(Sql, conn1);
        SqlDataReader dr = objcommand.ExecuteReader();
        while (dr.Read())
        {
            if (Field.IndexOf("[") >= 0)
            {
                Field = Field.Replace("[", "").Replace("]", "");
            }
            ArrayL.Add(dr[Field].ToString());
        }
        dr.Dispose();
        conn1.Close();
        conn1.Dispose();
        return ArrayL;
    }

    public String GetMasterFieldValue(string Sql, string Field)
    {
        conn1 = new SqlConnection(master_conn);
        conn1.Open();
        String s = "";
        SqlCommand objcommand = new SqlCommand(Sql, conn1);
        SqlDataReader dr = objcommand.ExecuteReader();
        // Same as GetFieldValue but against master through conn1.
        if (dr.Read())
        {
            if (Field.IndexOf("[") >= 0)
            {
                Field = Field.Replace("[", "").Replace("]", "");
            }
            s = dr[Field].ToString().Trim();
        }
        dr.Dispose();
        conn1.Close();
        conn1.Dispose();
        return s;
    }

    public static string sql_username = "";
    public static string sql_psw = "";
    public static String local_ip = "";
    /// <summary>
    /// Every method builds its connections from this static string.
    /// </summary>
    public static String master_conn = "server=[serverip];database=master;uid=[username];pwd=[psw];Max Pool Size=512";
}
