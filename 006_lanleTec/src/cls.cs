/*
 * Serves a WinForms backup and sync tool as a shared helper. It keeps static state that the edit
 * and run forms read and write, and it fills grids and lists from a system SQL database through
 * local. It also exports or deletes log ranges behind a progress form and runs an endless loop
 * that backs up sytemex_sys_db and sends it to a remote host. Most methods catch their own
 * exceptions and pass the message to write_log, which writes only when a file named rlog exists
 * beside the executable. Forms are found by name through Application.OpenForms, so the named forms
 * and their dataGridView1 controls must be open for the grid methods to do anything.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using DatabaseBackup;
using System.Data.OleDb;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.ServiceProcess;

public class cnn
{
    public static string appTitle = "";

    public static int allbreak_Sig = 0;
    public static string _FormName1 = "";
    public static string _FormName2 = "";
    public static string _username = "";
    public static string closeFormName = "";//标识主窗体关闭条件,就是文件同步或文件备份窗体

    public static ArrayList sync_datalist = new ArrayList();

    public static string edit_serverip = "";

    public static ArrayList run_sync_data_list = new ArrayList();

    public static ArrayList run_backup_data_list = new ArrayList();

    public static ArrayList edit_work_source_path = new ArrayList();

    public static string edit_work_remote_path = "";

    public static string edit_work_name = "";

    /// <summary>
    /// backup_work checks this on every pass and runs the database backup only when it is non-empty
    /// after trimming, so any text enables it.
    /// </summary>
    public static string _backup_sytemex_sys_db_flag = "";

    public static string number = "0123456789";

    /// <summary>
    /// Resets the three edit_work fields together so the next add or edit starts from blank values.
    /// </summary>
    public static void clear_edit_filework()
    {
        edit_work_remote_path = "";
        edit_work_source_path.Clear();
        edit_work_name = "";
    }

    public cnn() { }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, for
    /// example a'b becomes a''b; null becomes an empty string.
    /// </summary>
    private static string sql_str(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    /// <summary>
    /// Registers this machine as the '主机' row in ServerT and then rebuilds the grid and the tree
    /// from every ServerT row. Any exception, including a tree with no node at index 0, is logged
    /// and leaves the controls partly filled.
    /// </summary>
    public void Load_dg_tv1(DataGridView dg, TreeView tv1)
    {
        try
        {
            tv1.Nodes[0].Nodes.Clear();
            dg.Rows.Clear();
            local l = new local();
            //得服务器的IP
            String serverip = "";
            // Only the first address that the resolver returns for the host name is used, so the
            // order of addresses decides which IP is stored.
            System.Net.IPHostEntry hostInfo = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
            System.Net.IPAddress[] IPAd = hostInfo.AddressList;


            serverip = IPAd[0].ToString();

            if (serverip.Trim() != "")
            {
                local.master_conn.Replace(local.local_ip, serverip.Trim());

                //插入数据库
                String id = l.GetFieldValue("select max(id) as mid from ServerT", "mid");
                // A blank maximum is treated as an empty table, so the first id is 1; otherwise
                // the next id is max plus one, for example "7" gives "8".
                if (id.Trim() == "")
                    id = "1";
                else
                    id = Convert.ToString(Convert.ToInt32(id.Trim()) + 1);

                // A blank serverip means no '主机' row exists yet, so one is inserted; otherwise
                // only its IP is updated when it has changed.
                string temp_serverip = l.GetFieldValue("select top 1 * from ServerT where role='主机'", "serverip");
                if (temp_serverip.Trim() == "")
                {
                    l.ExecuteSysDbNonQuery("insert into ServerT(id,serverip,role,username,psw)values('" + id + "','" + serverip.Trim() + "','主机','" + sql_str(local.sql_username.Trim()) + "','" + sql_str(local.sql_psw.Trim()) + "')");
                }
                else
                {
                    if (temp_serverip.Trim() != serverip)
                    {
                        l.ExecuteSysDbNonQuery("update  ServerT set serverip='" + serverip + "' where role='主机'");
                    }
                }

            }

            ArrayList arr = l.GetFieldValueList("select id from ServerT order by id", "id");
            for (int i = 0; i < arr.Count; i++)
            {
                string s1 = l.GetFieldValue("select role from ServerT where id='" + arr[i].ToString().Trim() + "'", "role");
                if (dg.RowCount <= arr.Count)
                    dg.Rows.Add();
                // Shows role plus id, for example role '备机' with id 3 gives '备机3'. The tree nodes
                // use the same text, which lets ServerForm_del_server_info strip '备机' to get back
                // the id.
                dg.Rows[i].Cells[0].Value = s1 + arr[i].ToString();
                dg.Rows[i].Cells[1].Value = l.GetFieldValue("select serverip from ServerT where id='" + arr[i].ToString().Trim() + "'", "serverip");
                dg.Rows[i].Cells[2].Value = s1;
                dg.Rows[i].Cells[3].Value = "TCP/IP";
                // Each row costs three more single-field queries, one each for role, serverip and
                // port.
                dg.Rows[i].Cells[4].Value = l.GetFieldValue("select port from ServerT where id='" + arr[i].ToString().Trim() + "'", "port");
                if (s1.Trim() == "备机")
                    tv1.Nodes[0].Nodes.Add("备机" + arr[i].ToString());
            }

        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    /// <summary>
    /// Deletes the backup server selected in the tree. It strips '备机' from the node text to get the
    /// id, then reads that row's IP. A null SelectedNode throws, and the exception is logged.
    /// </summary>
    public void ServerForm_del_server_info(TreeView tv1)
    {
        try
        {
            local l = new local();
            String serverip = l.GetFieldValue("select serverip from ServerT where id='" + sql_str(tv1.SelectedNode.Text.Replace("备机", "")) + "'", "serverip");

            // Deletion is keyed by IP rather than id, so every ServerT row with that IP goes,
            // along with its FTP, port and SQL transfer rows.
            l.ExecuteSysDbNonQuery("delete from ServerT where serverip='" + serverip + "'");
            l.ExecuteSysDbNonQuery("delete from FTP_Tran_Info where serverip='" + serverip + "'");
            l.ExecuteSysDbNonQuery("delete from Port_Tran_Info where serverip='" + serverip + "'");
            l.ExecuteSysDbNonQuery("delete from SQL_Tran_Info where serverip='" + serverip + "'");
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    // 数据转换
    public ArrayList get_dbs(String dbs_str)
    {
        ArrayList DbArrayList = new ArrayList();

        if (dbs_str.IndexOf("[***]") >= 0)
        {
            dbs_str = dbs_str.Replace("[***]", "*");

            String DbName = "";

            for (int i = 0; i < dbs_str.Length; i++)
            {
                if (dbs_str.Substring(i, 1) == "*")
                {
                    DbArrayList.Add(DbName);
                    DbName = "";
                    continue;
                }
                DbName += dbs_str.Substring(i, 1);
            }
        }
        else
        {
            DbArrayList.Add(dbs_str);
        }

        return DbArrayList;
    }

    /// <summary>
    /// Fills the list box with one line per log id whose date lies in the inclusive BETWEEN range
    /// and whose class matches. Each line is the content, a run of spaces, then the date. Each id
    /// needs two more queries.
    /// </summary>
    public void log_search(String time1, String time2, ListBox lb1, string log_class)
    {
        try
        {
            local l = new local();
            // The query selects every column, but only the id values are collected.
            ArrayList arr_t = l.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + sql_str(time1) + "' AND '" + sql_str(time2) + "')  and log_class='" + sql_str(log_class.Trim()) + "'", "id");

            lb1.Items.Clear();
            for (int i = 0; i < arr_t.Count; i++)
            {
                string s1 = l.GetFieldValue("select logcontent from log_table where id=" + arr_t[i].ToString(), "logcontent");
                string s2 = l.GetFieldValue("select m_date from log_table where id=" + arr_t[i].ToString(), "m_date");
                lb1.Items.Add(s1 + "             " + s2);

            }
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }
    /// <summary>
    /// The form passed in must be the one registered as "jd" with a progressBar1 control, because
    /// the bar is looked up by that name. Rows go through Jet OLE DB into Sheet1 of 日志导出.xls, a
    /// relative path resolved against the current directory. With HDR=YES that sheet needs header
    /// cells named id, 日志 and 日期.
    /// </summary>
    public void export_log(Form jd, String time1, String time2, string log_class)
    {
        try
        {
            jd.Show();
            ProgressBar pg = (ProgressBar)Application.OpenForms["jd"].Controls["progressBar1"];
            local l = new local();
            ArrayList arr_t = l.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + sql_str(time1) + "' AND '" + sql_str(time2) + "') and  log_class='" + sql_str(log_class.Trim()) + "'", "id");

            String conn;
            conn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=日志导出.xls;Extended Properties=\"Excel 8.0;HDR=YES;\"";
            OleDbConnection mycon = new OleDbConnection(conn);
            // Setting Maximum to count plus one and adding one step before the loop lets the bar
            // move even with no rows. For 3 ids, Maximum is 4 and Value goes 1, 2, 3, 4, which
            // assumes the bar starts at 0.
            pg.Maximum = arr_t.Count + 1;
            pg.Value += 1;
            for (int i = 0; i < arr_t.Count; i++)
            {
                string s1 = l.GetFieldValue("select logcontent from log_table where id=" + arr_t[i].ToString(), "logcontent");
                string s2 = l.GetFieldValue("select m_date from log_table where id=" + arr_t[i].ToString(), "m_date");


                // OleDb binds the ? placeholders by position, so the order of the AddWithValue
                // calls must match id, 日志, 日期; the parameter names are not used for matching.
                OleDbCommand mycom = new OleDbCommand("insert into [Sheet1$](id,日志,日期)values(?,?,?)", mycon);
                mycom.Parameters.AddWithValue("@id", arr_t[i].ToString());
                mycom.Parameters.AddWithValue("@logcontent", s1 ?? "");
                mycom.Parameters.AddWithValue("@m_date", s2 ?? "");
                // The connection is closed and reopened around every insert. Close on a connection
                // that was never opened does nothing, so the first pass is fine.
                mycon.Close();
                mycon.Open();
                int bb = mycom.ExecuteNonQuery();

                pg.Value += 1;
            }
            mycon.Close();
            jd.Close();

            // With no ids, the workbook is never opened and only the no-log message is shown.
            if (arr_t.Count >= 1)
                MessageBox.Show("导出成功!");
            else
                MessageBox.Show("没有日志!", "安全管理平台提示");
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    /// <summary>
    /// Uses the same id query as log_search and then deletes each row by id one at a time. The
    /// progress bar counts exactly as in export_log.
    /// </summary>
    public void del_log(Form jd, String time1, String time2, string log_class)
    {
        try
        {
            jd.Show();
            ProgressBar pg = (ProgressBar)Application.OpenForms["jd"].Controls["progressBar1"];
            local l = new local();
            ArrayList arr_t = l.GetFieldValueList("SELECT * FROM log_table WHERE (m_date BETWEEN '" + sql_str(time1) + "' AND '" + sql_str(time2) + "')  and log_class='" + sql_str(log_class.Trim()) + "'", "id");
            pg.Maximum = arr_t.Count + 1;
            pg.Value += 1;
            for (int i = 0; i < arr_t.Count; i++)
            {
                l.ExecuteSysDbNonQuery("delete from log_table where id=" + arr_t[i].ToString());
                pg.Value += 1;
            }
            jd.Close();
            if (arr_t.Count >= 1)
                MessageBox.Show("删除成功!");
            else
                MessageBox.Show("没有日志!", "安全管理平台提示");



        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    /// <summary>
    /// Supplies only logcontent and log_class and leaves every other column to the table.
    /// </summary>
    public static void add_log(string log_class, String log_content)
    {
        try
        {
            local l = new local();
            l.ExecuteSysDbNonQuery("insert into  log_table(logcontent,log_class)values('" + sql_str(log_content.Trim()) + "','" + sql_str(log_class.Trim()) + "')");
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }
    /// <summary>
    /// Rows are appended after a clear, so row i matches id i. The checkbox column starts false, so
    /// no user is selected.
    /// </summary>
    public void load_user(DataGridView dg)
    {
        try
        {
            local l = new local();
            ArrayList arr = l.GetFieldValueList("select id from usertable order by id", "id");
            dg.Rows.Clear();
            for (int i = 0; i < arr.Count; i++)
            {
                string s1 = l.GetFieldValue("select username from usertable where id='" + arr[i].ToString().Trim() + "'", "username");
                string s2 = l.GetFieldValue("select reg_date from usertable where id='" + arr[i].ToString().Trim() + "'", "reg_date");
                dg.Rows.Add();
                dg.Rows[i].Cells[0].Value = false;
                dg.Rows[i].Cells[1].Value = s1;
                dg.Rows[i].Cells[2].Value = s2;
            }
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    /// <summary>
    /// Copies columns 1 to 5 of each work form's grid into columns 0 to 4 of the SystemRunInfo
    /// grid. All five forms must be open: a missing form makes the Controls lookup throw, which is
    /// logged, and nothing is copied.
    /// </summary>
    public static void load_all_work_list()
    {
        try
        {
            ArrayList string_list = new ArrayList();

            DataGridView dg = (DataGridView)Application.OpenForms["File_Sync_Work_Form"].Controls["dataGridView1"];
            if (dg != null)
                string_list.Add(dg);

            dg = (DataGridView)Application.OpenForms["File_Backup_Work_Form"].Controls["dataGridView1"];
            if (dg != null)
                string_list.Add(dg);

            dg = (DataGridView)Application.OpenForms["Db_Sync_Work_Form"].Controls["dataGridView1"];
            if (dg != null)
                string_list.Add(dg);



            dg = (DataGridView)Application.OpenForms["Db_Backup_Work_Form"].Controls["dataGridView1"];
            if (dg != null)
                string_list.Add(dg);



            DataGridView yg = (DataGridView)Application.OpenForms["SystemRunInfo_Form"].Controls["dataGridView1"];
            if (dg != null)
                yg.Rows.Clear();

            for (int j = 0; j < string_list.Count; j++)
            {
                DataGridView temp_dg = (DataGridView)string_list[j];
                for (int i = 0; i < temp_dg.Rows.Count; i++)
                {
                    yg.Rows.Add();
                    yg.Rows[yg.Rows.Count - 1].Cells[0].Value = temp_dg.Rows[i].Cells[1].Value;
                    yg.Rows[yg.Rows.Count - 1].Cells[1].Value = temp_dg.Rows[i].Cells[2].Value;
                    yg.Rows[yg.Rows.Count - 1].Cells[2].Value = temp_dg.Rows[i].Cells[3].Value;
                    yg.Rows[yg.Rows.Count - 1].Cells[3].Value = temp_dg.Rows[i].Cells[4].Value;
                    yg.Rows[yg.Rows.Count - 1].Cells[4].Value = temp_dg.Rows[i].Cells[5].Value;
                }
            }
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    // 数据转换
    public ArrayList dbs_list(String dbs_str)
    {
        String dbs_str_temp = "";
        ArrayList dbs_arr = new ArrayList();
        for (int i = 0; i < dbs_str.Length; i++)
        {
            if (dbs_str.Substring(i, 1) == ",")
            {
                dbs_arr.Add(dbs_str_temp);
                dbs_str_temp = "";
                continue;
            }
            dbs_str_temp = dbs_str_temp + dbs_str.Substring(i, 1);
        }
        if (dbs_str_temp.Length > 0)
            dbs_arr.Add(dbs_str_temp);

        return dbs_arr;
    }

    /// <summary>
    /// Each larger unit overwrites the text when its quotient falls in [1, 1024). "1536" gives
    /// 1.5K, "500" gives 500B, and 1024^4 bytes gives 1T with no decimal. At 1024^5 or more, no
    /// range matches and the B text stays. Non-numeric input throws to the caller.
    /// </summary>
    public String _size(String s)
    {
        double a = Convert.ToDouble(s);
        double b = 0;
        b = a / 1024;
        String size = a.ToString("0") + "B";
        if (b >= 1 && b < 1024)
            size = b.ToString("0.0") + "K";
        b = a / 1024 / 1024;
        if (b >= 1 && b < 1024)
            size = b.ToString("0.0") + "M";
        b = a / 1024 / 1024 / 1024;
        if (b >= 1 && b < 1024)
            size = b.ToString("0.0") + "G";
        b = a / 1024 / 1024 / 1024 / 1024;
        if (b >= 1 && b < 1024)
            size = b.ToString("0") + "T";
        return size;
    }

    /// <summary>
    /// Reads the work's remoteip from sql_backup_sync_t, then the port of the ServerT row with that
    /// IP. There is no try/catch here, so errors reach the caller.
    /// </summary>
    public void get_serverip_port(string workname, out string _serverip, out string _port)
    {
        local l = new local();
        _serverip = l.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remoteip");

        _port = l.GetFieldValue("select port from ServerT where serverip='" + _serverip + "'", "port");

    }
    /// <summary>
    /// Runs forever on the calling thread, so it must be started on its own thread. While the flag
    /// is non-empty, each pass backs up sytemex_sys_db and sends it to the remote host of the first
    /// database or file backup work found. It then sleeps for run_time.
    /// </summary>
    public void backup_work()
    {
        // The try wraps the whole while loop, so one exception, such as a null grid cell Value, is
        // logged and ends the loop for good.
        try
        {
            // One minute in milliseconds; it changes only after a backup file has been measured.
            int run_time = 60000;

            local l = new local();
            Tran_Client tmp = new Tran_Client();
            while (true)
            {

                //自动备份eubase_sys_db数据库
                if (_backup_sytemex_sys_db_flag.Trim() != "")
                {
                    //获取当前备份任务的远程的IP
                    ArrayList string_list = new ArrayList();
                    // Unlike load_all_work_list, a missing form is skipped here rather than
                    // throwing.
                    Form form = Application.OpenForms["File_Backup_Work_Form"];
                    DataGridView temp = form == null ? null : (DataGridView)form.Controls["dataGridView1"];
                    if (temp != null)
                        string_list.Add(temp);
                    form = Application.OpenForms["Db_Backup_Work_Form"];
                    temp = form == null ? null : (DataGridView)form.Controls["dataGridView1"];
                    if (temp != null)
                        string_list.Add(temp);
                    bool flag = false;
                    for (int j = 0; j < string_list.Count; j++)
                    {
                        temp = (DataGridView)string_list[j];
                        for (int i = 0; i < temp.Rows.Count; i++)
                        {

                            // Column 1 holds the work name and column 4 the work type. Only rows
                            // whose type contains "数据库" or "文件" are used.
                            string workname = temp.Rows[i].Cells[1].Value.ToString();//工作名
                            string type = temp.Rows[i].Cells[4].Value.ToString();
                            if (type.IndexOf("数据库") >= 0 || type.IndexOf("文件") >= 0)
                            {
                                String remote_ip = l.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remoteip").Trim();
                                String port = l.GetFieldValue("select port from ServerT where serverip='" + remote_ip.Trim() + "'", "port").Trim();
                                String remote_tmp = l.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remote_tmp").Trim();
                                //备份前删除本机的
                                try
                                {
                                    // BACKUP DATABASE TO DISK without INIT appends a new backup
                                    // set to an existing file, so deleting the file first keeps
                                    // only the newest backup in it.
                                    File.Delete(Application.StartupPath + "\\sytemex_sys_db.sytemex");
                                }
                                catch
                                {
                                }

                                // Clears the backup history that msdb holds for sytemex_sys_db
                                // before taking the new backup.
                                l.ExecuteMasterNonQuery("use msdb exec sp_delete_database_backuphistory  'sytemex_sys_db'");
                                //备份数据库
                                l.ExecuteMasterNonQuery("backup database sytemex_sys_db to disk='" + Application.StartupPath + "\\sytemex_sys_db.sytemex'");

                                //用来判断发送超时间
                                try
                                {
                                    FileInfo fileinfo = new FileInfo(Application.StartupPath + "\\sytemex_sys_db.sytemex");
                                    // Picks the next wait from the backup size in whole megabytes:
                                    // under 30 gives 1 minute, under 100 gives 10 minutes, under
                                    // 600 gives 30 minutes, and under 100000 gives 2 hours. For
                                    // example, 250 MB gives 1800000 ms. Larger files keep the
                                    // previous value.
                                    if (fileinfo.Length / 1024 / 1024 < 30)
                                        run_time = 60000;
                                    else if (fileinfo.Length / 1024 / 1024 < 100)
                                        run_time = 600000;
                                    else if (fileinfo.Length / 1024 / 1024 < 600)
                                        run_time = 1800000;
                                    else if (fileinfo.Length / 1024 / 1024 < 100000)
                                        run_time = 7200000;
                                }
                                catch
                                { }

                                //发送备份数据消息信息
                                tmp.Send_dbs_file(Application.StartupPath + "\\sytemex_sys_db.sytemex", remote_tmp + "\\sytemex_sys_db.sytemex", remote_ip, port, "[get_full_mssql_backup_db]" );

                                // Only the first matching row across both grids is sent on each
                                // pass; the flag ends the outer loop too.
                                flag = true;
                                break;
                            }
                        }

                        if (flag)
                            break;
                    }
                }


                // The sleep runs even when the flag is empty, so a change to the flag is noticed
                // at most one run_time later.
                System.Threading.Thread.Sleep(run_time);

            }
        }
        catch (Exception ex)
        {
            write_log(ex.Message.ToString());
        }
    }

    /// <summary>
    /// Turns text such as "5分钟" into a millisecond string, 300000 in that case, or "2天" into
    /// 172800000. IndexOf &gt; 0 requires at least one character before the unit. A number that
    /// fails to parse is caught and leaves "60000".
    /// </summary>
    public string time_result(String get_txt_time)
    {
        String run_time = "60000";
        try
        {
            String _txt_time = get_txt_time.Trim();
            if (get_txt_time.Trim().IndexOf("秒") > 0)
            {
                run_time = Convert.ToString(Convert.ToInt64(_txt_time.Trim().Replace("秒", "").Trim()) * 1000);
            }
            if (get_txt_time.Trim().IndexOf("分钟") > 0)
            {
                run_time = Convert.ToString(Convert.ToInt64(_txt_time.Replace("分钟", "").Trim()) * 60000);
            }
            if (get_txt_time.Trim().IndexOf("小时") > 0)
            {
                run_time = Convert.ToString(Convert.ToInt64(_txt_time.Replace("小时", "").Trim()) * 3600000);
            }
            if (get_txt_time.Trim().IndexOf("天") > 0)
            {
                run_time = Convert.ToString(Convert.ToInt64(_txt_time.Replace("天", "").Trim()) * 24 * 3600000);
            }
        }
        catch { }
        return run_time;
    }

    /// <summary>
    /// Acts as the sink for the other catch blocks, so it swallows its own errors. Each line is the
    /// message followed by the current time. After writing, a file over 80 whole MB, meaning 81 MB
    /// or more by integer division, is deleted, which starts the log again.
    /// </summary>
    public static void write_log(String s)
    {
        if (File.Exists(Application.StartupPath + "\\rlog"))
        {
            try
            {
                StreamWriter swtext = File.AppendText(Application.StartupPath + "\\qz_log.log");
                swtext.WriteLine(s.Trim() + " " + DateTime.Now.ToString().Trim());
                swtext.Flush();
                swtext.Close();

                FileStream fs = new FileStream(Application.StartupPath + "\\qz_log.log", FileMode.Open, FileAccess.Read);
                long ll = fs.Length;
                fs.Close();
                if (ll / 1024 / 1024 > 80)
                {
                    try
                    {
                        File.Delete(Application.StartupPath + "\\qz_log.log");
                    }
                    catch
                    {

                    }
                }

            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Appends one trimmed line; File.AppendText creates the file if it is missing, and errors are
    /// ignored.
    /// </summary>
    public static void write_addoredit_f(String filename, String data)
    {
        try
        {
            StreamWriter swtext = File.AppendText(filename);
            swtext.WriteLine(data.Trim());
            swtext.Flush();
            swtext.Close();
        }
        catch
        {

        }
    }


    /// <summary>
    /// Returns every line in order. A missing file gives an empty list, and an error partway
    /// through returns the lines read so far.
    /// </summary>
    public static ArrayList read_all(String filename)
    {
        ArrayList arr = new ArrayList();
        try
        {
            if (File.Exists(filename.Trim()))
            {
                StreamReader sr = File.OpenText(filename.Trim());
                string s;

                while ((s = sr.ReadLine()) != null)
                {
                    arr.Add(s);
                }

                sr.Close();
            }
        }
        catch (Exception)
        {

        }
        return arr;
    }

    /// <summary>
    /// Same append as write_addoredit_f, but a failure is shown in a message box rather than
    /// ignored.
    /// </summary>
    public static void insert_m(String data, String filename)
    {
        try
        {
            StreamWriter stmcopy = File.AppendText(filename.Trim());
            stmcopy.WriteLine(data.Trim());
            stmcopy.Flush();
            stmcopy.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message.ToString());
        }
    }
    /// <summary>
    /// Rewrites the file without any line that contains data as a substring. It copies the kept
    /// lines into log_tmp.log and then overwrites the original with it. Blank data leaves the file
    /// untouched.
    /// </summary>
    public static void del(String data, String filename)
    {
        try
        {
            if (data.Trim().Length > 0)
            {
                //写入除要删除字符串以外的字符串到新的文件
                StreamWriter stmcopy = File.AppendText(Application.StartupPath + "\\log_tmp.log");
                try
                {

                    StreamReader sr = File.OpenText(filename.Trim());
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {

                        if (s.IndexOf(data) < 0)
                            stmcopy.WriteLine(s);

                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
                stmcopy.Flush();
                stmcopy.Close();
                File.Copy(Application.StartupPath + "\\log_tmp.log", filename.Trim(), true);
                File.Delete(Application.StartupPath + "\\log_tmp.log");
            }

        }
        catch
        {


        }
    }

    /// <summary>
    /// Works the same way as read_all: lines in order, an empty list for a missing file, and a
    /// partial list on a read error.
    /// </summary>
    public static ArrayList read_log_all(String filename)
    {
        ArrayList arr = new ArrayList();
        try
        {
            if (File.Exists(filename.Trim()))
            {
                StreamReader sr = File.OpenText(filename.Trim());
                string s;

                while ((s = sr.ReadLine()) != null)
                {
                    arr.Add(s);
                }

                sr.Close();
            }
        }
        catch (Exception)
        {

        }
        return arr;
    }
    /// <summary>
    /// Returns the MD5 as 32 uppercase hex characters, because BitConverter gives "AB-CD…" and the
    /// dashes are removed. Any failure, such as a missing file or one opened without read sharing,
    /// returns an empty string.
    /// </summary>
    public static string Get_FileMD5(String path)
    {
        try
        {
            FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            string FileMd5 = BitConverter.ToString(retVal);
            FileMd5 = FileMd5.Replace("-", "");
            file.Close();
            return FileMd5;
        }
        catch (Exception)
        {
            return "";

        }
    }

    /// <summary>
    /// Appends one trimmed line to the named file and ignores errors.
    /// </summary>
    public static void write_del_f(String s, String filename)
    {
        try
        {
            StreamWriter swtext = File.AppendText(filename.Trim());
            swtext.WriteLine(s.Trim());
            swtext.Flush();
            swtext.Close();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Pads the title with spaces to 40 characters and then appends the content, so a 4-character
    /// title gets 36 spaces. A title longer than 40 returns "-1".
    /// </summary>
    public String FormatTitleInfo(String _Title, String _TitleContent)
    {
        string _StringTitleInfo = "-1";
        if (_Title.Length <= 40)
        {
            _StringTitleInfo = _Title;
            int nIndex = _StringTitleInfo.Length;
            for (int i = nIndex; i < 40; i++)
            {
                _StringTitleInfo += " ";
            }
            _StringTitleInfo += _TitleContent;
        }
        return _StringTitleInfo;
    }

    /// <summary>
    /// Tries each non-blank, trimmed pattern in order and replaces every occurrence. It stops at
    /// the first replacement that changes the length. For example, with source C:\a, patterns D:
    /// and C:, and new text X, the result is X\a. A same-length replacement does not stop the loop,
    /// so later patterns act on the changed text.
    /// </summary>
    public static string replace_str_lt(String source, String[] oldstr_lt, String newstr)
    {
        String resultstr = "";
        string old_s = source;
        for (int i = 0; i < oldstr_lt.Length; i++)
        {
            if (oldstr_lt[i].Trim() == "")
                continue;
            source = source.Replace(oldstr_lt[i].ToString().Trim(), newstr);
            if (old_s.Length != source.Length)
            {
                break;
            }
        }

        resultstr = source;
        return resultstr;

    }


    /// <summary>
    /// Matches without regard to case. The last list entry found in source wins and is returned
    /// trimmed in its own case. For example, source D:\Data\x with entries d:\ and D:\Data gives
    /// D:\Data.
    /// </summary>
    public static string GetParentPath(string source, string[] ParentPathList)
    {
        string ParentPath = "";
        source = source.ToLower();
        for (int i = 0; i < ParentPathList.Length; i++)
        {
            if (ParentPathList[i].Trim() == "")
                continue;
            if (source.IndexOf(ParentPathList[i].ToString().Trim().ToLower()) >= 0)
            {
                ParentPath = ParentPathList[i].ToString().Trim();
            }
        }
        return ParentPath;
    }

    /// <summary>
    /// Returns the whole file trimmed, or an empty string on any read error.
    /// </summary>
    public static string getFileContent(string filename)
    {
        string fileString = "";
        try
        {
            StreamReader sr = new StreamReader(filename);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            fileString = fileContent.Trim();
        }
        catch
        {

        }
        return fileString;
    }
}

internal struct OracleDbStruct
{
    public string dbname;
    public string dbpathFile;
    public string dbuser;
    public string dbpwd;
    /// <summary>
    /// Parameters arrive as server, user, password, name and path, an order that differs from the
    /// field order, so callers must follow the parameter order.
    /// </summary>
    public OracleDbStruct(string _dbserver, string _dbuser, string _dbpwd, string _dbname, string _dbpathFile)
    {
        dbname = _dbname;//获取使用数据库名
        dbpathFile = _dbpathFile;//数据库路径
        dbuser = _dbuser;//用户名
        dbpwd = _dbpwd;//密码
    }
}
