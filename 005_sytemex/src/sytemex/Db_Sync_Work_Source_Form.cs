/*
 * Collects the master server, login and source databases for a database sync task, one step of a
 * wizard. Load fills the server list from the iplist key of system.ini. When a task is being
 * edited, Load also restores that task's saved master settings and its databases, already checked.
 * The connect button sends a request over TCP to the chosen server and lists the database names it
 * returns. Next writes the choices to Guide~TMP.ini, then shows the next wizard form and hides
 * this one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Principal;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace sytemex
{
    public class Db_Sync_Work_Source_Form : Form
    {
        private IContainer components;
        private PictureBox pictureBox8;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Button but_Cancel;
        private Panel panel1;
        private Button but_next;
        private Label label3;
        private Label label1;
        private LinkLabel linkLabel4;
        private Label label2;
        private PictureBox pictureBox7;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel1;
        private Panel panel3;
        private PictureBox pictureBox6;
        private PictureBox pictureBox5;
        private ImageList imageList1;
        private Public_Function buff_process = new Public_Function();
        private ComboBox combox_ip;
        private Label label4;
        private CheckedListBox checkedListBox1;
        private Button button1;
        private TextBox textBox1;
        private TextBox textBox2;
        private Label label5;
        private Label label6;
       
        /// <summary>
        /// Static, so it is shared by every instance of this form and lasts across openings.
        /// treeView1_AfterCheck keeps it, holding each checked node text once.
        /// </summary>
        public static ArrayList check_db_list = new ArrayList();
        public static string local_tmp = "";
        private TextBox txt_sl;
        private CheckBox checkBox1;
        /// <summary>
        /// Used by button1_Click to open the connection and exchange the database-list request.
        /// </summary>
        private Tran_Client tct = new Tran_Client();
        public Db_Sync_Work_Source_Form()
        {
            InitializeComponent();
          
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Db_Sync_Work_Source_Form));
            this.pictureBox8 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.but_Cancel = new Button();
            this.panel1 = new Panel();
            this.but_next = new Button();
            this.label3 = new Label();
            this.label1 = new Label();
            this.linkLabel4 = new LinkLabel();
            this.label2 = new Label();
            this.pictureBox7 = new PictureBox();
            this.linkLabel2 = new LinkLabel();
            this.linkLabel1 = new LinkLabel();
            this.panel3 = new Panel();
            this.pictureBox6 = new PictureBox();
            this.pictureBox5 = new PictureBox();
            this.imageList1 = new ImageList(this.components);
            this.combox_ip = new ComboBox();
            this.label4 = new Label();
            this.checkedListBox1 = new CheckedListBox();
            this.button1 = new Button();
            this.textBox1 = new TextBox();
            this.textBox2 = new TextBox();
            this.label5 = new Label();
            this.label6 = new Label();
            this.txt_sl = new TextBox();
            this.checkBox1 = new CheckBox();
            ((ISupportInitialize)this.pictureBox8).BeginInit();
            ((ISupportInitialize)this.pictureBox3).BeginInit();
            ((ISupportInitialize)this.pictureBox2).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            ((ISupportInitialize)this.pictureBox7).BeginInit();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)this.pictureBox6).BeginInit();
            ((ISupportInitialize)this.pictureBox5).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox8
            // 
            this.pictureBox8.Image = (Image)resources.GetObject("pictureBox8.Image");
            this.pictureBox8.Location = new Point(167, 66);
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.Size = new Size(679, 21);
            this.pictureBox8.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox8.TabIndex = 44;
            this.pictureBox8.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = (Image)resources.GetObject("pictureBox3.Image");
            this.pictureBox3.Location = new Point(35, 100);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(21, 19);
            this.pictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 2;
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = Color.White;
            this.pictureBox2.Location = new Point(16, 36);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(134, 141);
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(16, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(134, 23);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // but_Cancel
            // 
            this.but_Cancel.BackColor = SystemColors.Control;
            this.but_Cancel.Location = new Point(747, 546);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new Size(75, 23);
            this.but_Cancel.TabIndex = 49;
            this.but_Cancel.Text = "取消";
            this.but_Cancel.UseVisualStyleBackColor = false;
            this.but_Cancel.Click += new EventHandler(this.but_Cancel_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Location = new Point(-5, 541);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(859, 4);
            this.panel1.TabIndex = 47;
            // 
            // but_next
            // 
            this.but_next.BackColor = SystemColors.Control;
            this.but_next.Location = new Point(666, 546);
            this.but_next.Name = "but_next";
            this.but_next.Size = new Size(75, 23);
            this.but_next.TabIndex = 48;
            this.but_next.Text = "下一步";
            this.but_next.UseVisualStyleBackColor = false;
            this.but_next.Click += new EventHandler(this.but_next_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(212, 208, 199);
            this.label3.Location = new Point(171, 71);
            this.label3.Name = "label3";
            this.label3.Size = new Size(65, 12);
            this.label3.TabIndex = 45;
            this.label3.Text = "源目录选择";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(72, 104, 106);
            this.label1.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(26, 19);
            this.label1.Name = "label1";
            this.label1.Size = new Size(63, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "任务向导";
            // 
            // linkLabel4
            // 
            this.linkLabel4.AutoSize = true;
            this.linkLabel4.BackColor = Color.White;
            this.linkLabel4.DisabledLinkColor = Color.White;
            this.linkLabel4.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel4.LinkColor = Color.Black;
            this.linkLabel4.Location = new Point(67, 103);
            this.linkLabel4.Name = "linkLabel4";
            this.linkLabel4.Size = new Size(53, 12);
            this.linkLabel4.TabIndex = 9;
            this.linkLabel4.TabStop = true;
            this.linkLabel4.Text = "任务信息";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.FromArgb(72, 104, 106);
            this.label2.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(202, 19);
            this.label2.Name = "label2";
            this.label2.Size = new Size(49, 13);
            this.label2.TabIndex = 42;
            this.label2.Text = "源目录";
            // 
            // pictureBox7
            // 
            this.pictureBox7.Image = (Image)resources.GetObject("pictureBox7.Image");
            this.pictureBox7.Location = new Point(170, 13);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new Size(676, 23);
            this.pictureBox7.TabIndex = 41;
            this.pictureBox7.TabStop = false;
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.BackColor = Color.White;
            this.linkLabel2.DisabledLinkColor = Color.White;
            this.linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel2.LinkColor = Color.Black;
            this.linkLabel2.Location = new Point(67, 78);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new Size(53, 12);
            this.linkLabel2.TabIndex = 7;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "目标目录";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = Color.White;
            this.linkLabel1.DisabledLinkColor = Color.White;
            this.linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel1.LinkColor = Color.Black;
            this.linkLabel1.Location = new Point(67, 52);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(53, 12);
            this.linkLabel1.TabIndex = 6;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "源 目 录";
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.FromArgb(191, 208, 215);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.linkLabel4);
            this.panel3.Controls.Add(this.linkLabel2);
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Controls.Add(this.pictureBox6);
            this.panel3.Controls.Add(this.pictureBox5);
            this.panel3.Controls.Add(this.pictureBox3);
            this.panel3.Controls.Add(this.pictureBox2);
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Location = new Point(-3, -1);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(169, 543);
            this.panel3.TabIndex = 40;
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = (Image)resources.GetObject("pictureBox6.Image");
            this.pictureBox6.Location = new Point(35, 48);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new Size(21, 19);
            this.pictureBox6.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox6.TabIndex = 5;
            this.pictureBox6.TabStop = false;
            // 
            // pictureBox5
            // 
            this.pictureBox5.Image = (Image)resources.GetObject("pictureBox5.Image");
            this.pictureBox5.Location = new Point(35, 75);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new Size(21, 19);
            this.pictureBox5.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox5.TabIndex = 4;
            this.pictureBox5.TabStop = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "小图标副本.jpg");
            this.imageList1.Images.SetKeyName(1, "文件夹小图标 副  本.jpg");
            this.imageList1.Images.SetKeyName(2, "1副本.jpg");
            // 
            // combox_ip
            // 
            this.combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            this.combox_ip.FormattingEnabled = true;
            this.combox_ip.Location = new Point(230, 42);
            this.combox_ip.Name = "combox_ip";
            this.combox_ip.Size = new Size(134, 20);
            this.combox_ip.TabIndex = 58;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(172, 45);
            this.label4.Name = "label4";
            this.label4.Size = new Size(59, 12);
            this.label4.TabIndex = 57;
            this.label4.Text = "主服务器:";
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new Point(168, 86);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new Size(678, 452);
            this.checkedListBox1.TabIndex = 59;
            // 
            // button1
            // 
            this.button1.Location = new Point(765, 39);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 60;
            this.button1.Text = "连接";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(548, 41);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(77, 21);
            this.textBox1.TabIndex = 61;
            // 
            // textBox2
            // 
            this.textBox2.Location = new Point(677, 41);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new Size(77, 21);
            this.textBox2.TabIndex = 62;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(507, 45);
            this.label5.Name = "label5";
            this.label5.Size = new Size(35, 12);
            this.label5.TabIndex = 63;
            this.label5.Text = "用户:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(636, 46);
            this.label6.Name = "label6";
            this.label6.Size = new Size(35, 12);
            this.label6.TabIndex = 64;
            this.label6.Text = "密码:";
            // 
            // txt_sl
            // 
            this.txt_sl.Enabled = false;
            this.txt_sl.Location = new Point(420, 41);
            this.txt_sl.Name = "txt_sl";
            this.txt_sl.Size = new Size(78, 21);
            this.txt_sl.TabIndex = 65;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(370, 44);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(54, 16);
            this.checkBox1.TabIndex = 67;
            this.checkBox1.Text = "实例:";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Click += new EventHandler(this.checkBox1_Click);
            // 
            // Db_Sync_Work_Source_Form
            // 
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(848, 574);
            this.Controls.Add(this.txt_sl);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkedListBox1);
            this.Controls.Add(this.combox_ip);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.but_next);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox7);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.pictureBox8);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Db_Sync_Work_Source_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置(源目录)--数据库同步";
            this.Load += new EventHandler(this.Db_Sync_Work_Source_Form_Load);
            ((ISupportInitialize)this.pictureBox8).EndInit();
            ((ISupportInitialize)this.pictureBox3).EndInit();
            ((ISupportInitialize)this.pictureBox2).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            ((ISupportInitialize)this.pictureBox7).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((ISupportInitialize)this.pictureBox6).EndInit();
            ((ISupportInitialize)this.pictureBox5).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void but_next_Click(object sender, EventArgs e)
        {



            // Each checked item is followed by the separator, so checking "A" and "B" gives
            // "A[*1sp1*]B[*1sp1*]". Readers that split with RemoveEmptyEntries, as Load does, drop
            // the empty trailing piece.
            string db_list = "";
            int i=0;
            for (i = 0; i < checkedListBox1.CheckedItems.Count; i++)
            {
                db_list = db_list + checkedListBox1.CheckedItems[i].ToString() + "[*1sp1*]";
            }

            // Any checked item adds at least the separator, so this string is empty only when
            // nothing is checked.
            if (db_list.Trim() == "")
            {

                MessageBox.Show("对不起,至少您要选择一个数据库来作为同步任务!", "提示");
                return;
            }
          

          

            // Everything goes under the Master section. The password is stored exactly as typed,
            // only trimmed.
            IniFile ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Guide~TMP.ini");

            ini_file1.IniWriteValue("Master", "MasterIP", combox_ip.Text.Trim());
            ini_file1.IniWriteValue("Master", "Instance", txt_sl.Text.Trim());
            ini_file1.IniWriteValue("Master", "User", textBox1.Text.Trim());
            ini_file1.IniWriteValue("Master", "Pwd", textBox2.Text.Trim());
            ini_file1.IniWriteValue("Master", "SourceData", db_list.Trim());


            // An already open next-step form is found by name and made visible again, so repeated
            // Next clicks do not stack copies. This form is hidden rather than closed, so its
            // fields keep their values.
            Form dilog1 = Application.OpenForms["Db_Sync_Create_Work_Remote_Form"];
            if (dilog1 != null)
            {
                dilog1.Visible = true;
            }
            else
            {
                Db_Sync_Create_Work_Remote_Form dilog = new Db_Sync_Create_Work_Remote_Form();
                dilog.Show();
            }
            this.Visible = false;
        }

        private void but_Cancel_Click(object sender, EventArgs e)
        {
           
            Db_Sync_Work_info_Form.close_all_work();

        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
          
        }



        private void Db_Sync_Work_Source_Form_Load(object sender, EventArgs e)
        {
            IniFile ini_file1 = new IniFile(Application.StartupPath + "\\system.ini");

            combox_ip.Items.Clear();
            string[] ipglist;
            int i;
            string[] tmp_gs;
            int j;

            // The iplist value uses the same separator as the database list. "a[*1sp1*]b[*1sp1*]"
            // yields two entries.
            ipglist = ini_file1.IniReadValue("system", "iplist").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);


            for (i = 0; i < ipglist.Length; i++)
            {

                combox_ip.Items.Add(ipglist[i].Trim());
            }



            // A non-empty edit_work_name switches to edit mode, which reads Task_<name>.ini
            // instead of starting blank.
            if (SyncController.edit_work_name.Trim() != "")
            {

                ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Task_" + SyncController.edit_work_name + ".ini");
                combox_ip.Text = ini_file1.IniReadValue("Master", "MasterIP");
                textBox1.Text = ini_file1.IniReadValue("Master", "User");
                textBox2.Text = ini_file1.IniReadValue("Master", "Pwd");
                txt_sl.Text = ini_file1.IniReadValue("Master", "Instance");
                tmp_gs = ini_file1.IniReadValue("Master", "SourceData").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);

                // The saved databases are re-added already checked. Next can therefore proceed
                // without reconnecting, and it sends only the checked names.
                checkedListBox1.Items.Clear();
                for (j = 0; j < tmp_gs.Length; j++)
                {
                    //编辑时原来的数据库是选中的，下一步只认选中的数据库
                    checkedListBox1.Items.Add(tmp_gs[j].Trim(), true);

                }
            }
        }

        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {

            // Setting Checked back to false raises AfterCheck again and takes the else branch.
            // That Remove finds nothing and does no harm.
            if (e.Node.Checked)
            {
                if (e.Node.Text.Trim() == "数据库")
                {
                    e.Node.Checked = false;
                    return;
                }


                // Removing before adding keeps the list free of duplicates if the same node is
                // checked twice.
                check_db_list.Remove(e.Node.Text.Trim());
                check_db_list.Add(e.Node.Text.Trim());
            }
            else
            {

                check_db_list.Remove(e.Node.Text.Trim());
            }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The IP, user and password are checked in that order. Each failure shows a message
            // and returns before any network call.
            if (combox_ip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择主机IP", SyncController.appTitle.Trim());
                return;
            }
            if (textBox1.Text.Trim() == "")
            {
                MessageBox.Show("填写数据库用户名称", SyncController.appTitle.Trim());
                return;
            }
            if (textBox2.Text.Trim() == "")
            {
                MessageBox.Show("填写数据库密码", SyncController.appTitle.Trim());
                return;
            }


            string reboot = "";
            TcpClient LocalCnn = tct.ConnectNet(combox_ip.Text, SyncController.port);
            // The request is sent only when the socket reports a connection; otherwise the "cannot
            // connect" message is shown.
            if (LocalCnn.Client.Connected)
            {

                string t_text = tct.Get_Ret_Info(LocalCnn, SyncController.ProcessSendTitle("[RequestSQL ServerDbList]", "f" + combox_ip.Text.Trim() + "[*1sp1*]" + txt_sl.Text.Trim()+
                    "[dbuser]" + textBox1.Text.Trim()+ "[dbpwd]" +textBox2.Text.Trim())
                    , ref reboot);
                // The list is cleared before the reply is checked. A "-1" reply therefore leaves
                // it empty, and earlier checks are lost.
                checkedListBox1.Items.Clear();

                if (t_text.Trim() != "-1")
                {

                    // The split keeps empty pieces, so blank names are skipped one by one below.
                    string[] str_ini = t_text.Split(new string[] { "[*]" }, StringSplitOptions.None);
                    int i;
                    for (i = 0; i < str_ini.Length; i++)
                    {
                        if (str_ini[i].Trim() != "")
                        {
                            checkedListBox1.Items.Add(str_ini[i].Trim());
                        }
                    }


                }
                else
                {

                    MessageBox.Show("对不起,无法连接到服务端的SQL Server数据库.", SyncController.appTitle.Trim());

                    return;
                }
            }
            else
            {
                MessageBox.Show("对不起，无法连接主服务器!", SyncController.appTitle.Trim());

                return;
            }

        }

        private void checkBox1_Click(object sender, EventArgs e)
        {
            // Unchecking clears the instance text as well as disabling it. Both the connect
            // request and Next then send an empty instance.
            if (checkBox1.Checked)
            {
                txt_sl.Enabled = true;
            }
            else
            {
                txt_sl.Text = "";
                txt_sl.Enabled = false;
            }
        }
    }
}
