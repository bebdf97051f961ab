/*
 * Collects the communication settings for a server whose IP was typed on the ServerForm_Add form.
 * The finish, FTP and test handlers read that IP by walking Application.OpenForms to groupBox1 and
 * txt_serverip, so that form must still be open when they run. On the port tab, a successful TCP
 * test enables the finish button; finishing appends the IP to the iplist key of system.ini,
 * refreshes ServerForm, then closes both wizard forms. FTP entries are Port_Tran_Info rows with
 * tran_type 'ftp', keyed by custom name and server IP, and a passing FTP round-trip test enables
 * adding one.
 */
using System;
using System.Windows.Forms;




using System.Data;
using System.Net.Sockets;
using System.ServiceProcess;
using System.IO;

using System.Runtime.CompilerServices;

using System.Collections;
using ig;

namespace sytemex
{
    public partial class ServerForm_FTPset : Form
    {
        private CommClass comm = new CommClass();
        Public_Function buff_process = new Public_Function();
        /// <summary>
        /// Used only by the port test to open the TCP connection.
        /// </summary>
        Tran_Client TranClient = new Tran_Client();
    

        ArrayList[,] ftp_list_info = new ArrayList[200, 4];
        ArrayList[,] port_list_info = new ArrayList[200, 2];

        public ServerForm_FTPset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL string literal, e.g.
        /// O'Neil becomes O''Neil; every query on this form passes user text and the server IP
        /// through it.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Cancelling also closes the ServerForm_Add step if it is open, so the whole wizard ends
        /// instead of going back a step.
        /// </summary>
        private void but_Cancel_Click(object sender, EventArgs e)
        {
            Form fm = System.Windows.Forms.Application.OpenForms["ServerForm_Add"];
            if (fm != null)
            {
                fm.Close();
            }


            Close();
        }

        /// <summary>
        /// Back step: makes ServerForm_Add visible again and closes only this form.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            Form fm = System.Windows.Forms.Application.OpenForms["ServerForm_Add"];
            if (fm != null)
            {
                fm.Visible = true;
            }
            Close();
        }

        /// <summary>
        /// Finish runs in two try blocks: a failure while updating system.ini is logged and returns
        /// with both forms left open, while a failure refreshing ServerForm is only logged and the
        /// forms still close.
        /// </summary>
        private void but_ok_Click(object sender, EventArgs e)
        {
            //修改设置文件
            try
            {
                TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];

                // An empty IP only shows the message in the else branch; execution then continues
                // to the refresh and close steps below without writing system.ini.
                if (txt_serverip.Text.Trim() != "")
                {

                    if (txt_port_port.Text.Trim() == "")
                    {
                        System.Windows.Forms.MessageBox.Show("对不起,请设置端口号!", "提示");
                        return;
                    }

                    IniFile setfile = new IniFile(Application.StartupPath + "\\system.ini");
                    string iplist;
                    iplist=setfile.IniReadValue("system", "iplist");
                    // Each IP is wrapped in the [*1sp1*] marker on both sides and appended, so
                    // with an empty key and IP A the value becomes [*1sp1*]A[*1sp1*], and adding B
                    // later gives [*1sp1*]A[*1sp1*][*1sp1*]B[*1sp1*]; an IP already in the list is
                    // not checked for here.
                    iplist = iplist + "[*1sp1*]" + txt_serverip.Text.Trim() + "[*1sp1*]";
                    setfile.IniWriteValue("system", "iplist", iplist);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("对不起,上一步中您未认真填写必要信息!", "提示");

                }
            }
            catch (Exception ex)
            {
                SyncController.write_log(ex.Message.ToString());
                return;
            }

            //重新读去设置数据
            try
            {
                // ServerForm's grid and tree are found by control name and handed to
                // SyncController.Load_dg_tv1 to be refilled; a missing form or control throws and
                // is logged below.
                DataGridView dataGridView1 = (DataGridView)System.Windows.Forms.Application.OpenForms["ServerForm"].Controls["dataGridView1"];
                TreeView treeView1 = (TreeView)System.Windows.Forms.Application.OpenForms["ServerForm"].Controls["treeView1"];
                
                SyncController cnn1 = new SyncController();
                cnn1.Load_dg_tv1(dataGridView1, treeView1);
            }
            catch (Exception ex)
            {
                SyncController.write_log(ex.Message.ToString());
            }



            Form fm = System.Windows.Forms.Application.OpenForms["ServerForm_Add"];
            if (fm != null)
            {
                fm.Close();
            }
            Close();


        }

        /// <summary>
        /// Saves one FTP target for the current server: all four fields must be non-blank after
        /// trimming, and neither the folder nor the custom name may already be stored for the same
        /// server IP.
        /// </summary>
        private void but_Ftp_add_Click(object sender, EventArgs e)
        {
            TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
            if (txt_serverip.Text.Trim() == "")
            {
                System.Windows.Forms.MessageBox.Show("对不起,上一步中您未认真填写必要信息!", "提示");
                return;
            
            }

            if (txt_FTP_user_name.Text.Trim() != ""
                && txt_Ftp_username.Text.Trim() != ""
                && txt_Ftp_psw.Text.Trim() != ""
                && txt_Ftp_path.Text.Trim() != "")
            {

                local local1 = new local();

                string v_path, v_uername;
                v_path = local1.GetFieldValue("select path from Port_Tran_Info where tran_type='ftp' and path='"
                + SqlText(txt_Ftp_path.Text.Trim())  +"' and serverip='"+ SqlText(txt_serverip.Text.Trim())+"'", "path");
                v_uername = local1.GetFieldValue("select port_user_name from Port_Tran_Info where tran_type='ftp' and port_user_name='"
                 + SqlText(txt_FTP_user_name.Text.Trim()) + "' and serverip='" + SqlText(txt_serverip.Text.Trim()) + "'", "port_user_name");

                // Both lookups are compared as trimmed empty strings, so a match on either the
                // path query or the name query blocks the insert and shows the already-used
                // message.
                if (v_path.Trim()=="" && v_uername.Trim()=="")
                {
                    // Trimmed values are stored and tran_type is fixed to 'ftp', the same value
                    // the lookup, double-click and delete queries filter on.
                    local1.ExecuteSysDbNonQuery("insert into Port_Tran_Info(serverip,port_user_name,path,username,psw,tran_type)"
                    + "values('" + SqlText(txt_serverip.Text.Trim())
                    + "','" + SqlText(txt_FTP_user_name.Text.Trim()) + "','" + SqlText(txt_Ftp_path.Text.Trim())
                     + "','" + SqlText(txt_Ftp_username.Text.Trim())
                     + "','" + SqlText(txt_Ftp_psw.Text.Trim())
                     + "','ftp')");


                    list_FTP.Items.Add(txt_FTP_user_name.Text.Trim());

                    txt_FTP_user_name.Text = "";
                    txt_Ftp_username.Text = "";
                    txt_Ftp_psw.Text = "";
                    txt_Ftp_path.Text = "";
                    // Disabling add after a successful insert means the FTP test must pass again
                    // before another entry can be added.
                    but_Ftp_add.Enabled = false;

                    return;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("对不起，FTP设置已被使用,请更换路径或自定义名称", "提示");
                    return;
                }



            }
            else
            {
                MessageBox.Show("对不起,请添写必要信息!", "提示");
                return;
            }
        }

        /// <summary>
        /// Loads the selected entry back into the edit boxes with one query per column; nothing
        /// happens when no item is selected.
        /// </summary>
        private void list_FTP_DoubleClick(object sender, EventArgs e)
        {
            if (list_FTP.SelectedIndex >= 0)
            {



                TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];

                local local1 = new local();

                txt_FTP_user_name.Text = list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim();
                // These lookups match on the FTP type, custom name and server IP.
                txt_Ftp_path.Text = local1.GetFieldValue("select path from Port_Tran_Info where tran_type='ftp' and port_user_name='"
                    + SqlText(list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim()) + "' and serverip='" + SqlText(txt_serverip.Text.Trim()) + "'", "path");
                txt_Ftp_username.Text = local1.GetFieldValue("select username from Port_Tran_Info where tran_type='ftp' and port_user_name='"
                     + SqlText(list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim()) + "' and serverip='" + SqlText(txt_serverip.Text.Trim()) + "'", "username");
                txt_Ftp_psw.Text = local1.GetFieldValue("select psw from Port_Tran_Info where tran_type='ftp' and port_user_name='"
                     + SqlText(list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim()) + "' and serverip='" + SqlText(txt_serverip.Text.Trim()) + "'", "psw");
            }
        }

        private void but_del_ftp_Click(object sender, EventArgs e)
        {
            try
            {
                local local1 = new local();
                if (list_FTP.SelectedIndex >= 0)
                {
                    TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
                    // Deletes every FTP row with this custom name and server IP, then removes the
                    // list item at the same index and clears the edit boxes; any error goes to a
                    // message box.
                    local1.ExecuteSysDbNonQuery("delete from Port_Tran_Info where tran_type='ftp' and port_user_name='"
                        + SqlText(list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim()) + "' and serverip='" + SqlText(txt_serverip.Text.Trim()) + "'");

                    list_FTP.Items.RemoveAt(list_FTP.SelectedIndex);
                    txt_FTP_user_name.Text = "";
                    txt_Ftp_username.Text = "";
                    txt_Ftp_psw.Text = "";
                    txt_Ftp_path.Text = "";
                }
                else
                {
                    MessageBox.Show("请选择您要删除的自定义FTP名称!", "提示");
                }
            }
            catch (Exception ew)
            {
                MessageBox.Show(ew.Message.ToString());
            }

        }

        private void ServerForm_FTPset_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The button is disabled while ConnectNet runs and re-enabled afterwards; only a connected
        /// result enables the finish button, which starts out disabled.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {

            TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
            if (txt_serverip.Text.Trim() == "")
            {
                System.Windows.Forms.MessageBox.Show("对不起,上一步中请写服务器ip信息,否则无法测试!", "提示");
                return;
            }
            button1.Text = "测试...";
            button1.Enabled = false;
            TcpClient client = TranClient.ConnectNet(txt_serverip.Text.Trim(), txt_port_port.Text.Trim());
            if (client.Client.Connected)
            {
                MessageBox.Show("通信正常!", "提示");
                but_ok.Enabled = true;
                client.Close();
            }
            else
            {
                MessageBox.Show("无法连接服务器!", "提示");
            }
            button1.Text = "测试";
            button1.Enabled = true;

        }

        /// <summary>
        /// FTP round-trip test: writes "0" into check.txt under the startup folder, uploads it to
        /// the entered folder, deletes the local copy, then downloads folder\check.txt back into
        /// the startup folder.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
            if (txt_serverip.Text.Trim() == "")
            {
                System.Windows.Forms.MessageBox.Show("对不起,上一步中请写服务器ip信息,否则无法测试!", "提示");
                return;
            }

            FtpUpDown ftp = new FtpUpDown(txt_serverip.Text.Trim(),txt_Ftp_username.Text.Trim(),txt_Ftp_psw.Text.Trim());
            try
            {
                // A failed write is ignored and the upload is still attempted.
                System.IO.File.WriteAllText(Application.StartupPath + "\\check.txt", "0");
            }
            catch (Exception ex)
            {
            }
            ftp.Upload(Application.StartupPath + "\\check.txt", txt_Ftp_path.Text.Trim(),txt_serverip.Text.Trim());

            try { System.IO.File.Delete(Application.StartupPath + "\\check.txt"); }
            catch { }

            string backflag = "";
            ftp.Download(Application.StartupPath + "\\",txt_Ftp_path.Text.Trim()+"\\check.txt",out backflag);
            // Only the exact success text returned through backflag enables the add button; any
            // other result shows no message.
            if (backflag.Trim() == "下载成功")
            {
                System.Windows.Forms.MessageBox.Show("FTP通信正常!", "提示");
                but_Ftp_add.Enabled = true;
            }

        }

        private void but_test_link_Click(object sender, EventArgs e)
        {
        }
    }
}
