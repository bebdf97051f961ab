using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 任务向导第一步(源目录)--Oracle备份：主服务器、实例、用户、密码和数据库(多个用逗号分开)，
    /// 下一步把 [Master] MasterIP、Instance、User、Pwd、SourceData 写入 Guide~TMP.ini，进入目标目录
    /// </summary>
    public class Oracle_Backup_Work_Source_Form : Form
    {
        private IContainer components = null;
        private Panel panel3;
        private Label label1;
        private LinkLabel linkLabel1;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel4;
        private Label label2;
        private Label label4;
        private ComboBox combox_ip;
        private Label label3;
        private TextBox txt_sl;
        private Label label5;
        private TextBox textBox1;
        private Label label6;
        private TextBox textBox2;
        private Label label7;
        private TextBox textBox3;
        private Panel panel1;
        private Button but_next;
        private Button but_Cancel;

        public Oracle_Backup_Work_Source_Form()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel3 = new Panel();
            this.label1 = new Label();
            this.linkLabel1 = new LinkLabel();
            this.linkLabel2 = new LinkLabel();
            this.linkLabel4 = new LinkLabel();
            this.label2 = new Label();
            this.label4 = new Label();
            this.combox_ip = new ComboBox();
            this.label3 = new Label();
            this.txt_sl = new TextBox();
            this.label5 = new Label();
            this.textBox1 = new TextBox();
            this.label6 = new Label();
            this.textBox2 = new TextBox();
            this.label7 = new Label();
            this.textBox3 = new TextBox();
            this.panel1 = new Panel();
            this.but_next = new Button();
            this.but_Cancel = new Button();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(72, 104, 106);
            this.label1.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(26, 19);
            this.label1.Name = "label1";
            this.label1.Text = "任务向导";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = Color.White;
            this.linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel1.LinkColor = Color.Black;
            this.linkLabel1.Location = new Point(67, 52);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Text = "源 目 录";
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel2.LinkColor = Color.Black;
            this.linkLabel2.Location = new Point(67, 78);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Text = "目标目录";
            // 
            // linkLabel4
            // 
            this.linkLabel4.AutoSize = true;
            this.linkLabel4.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel4.LinkColor = Color.Black;
            this.linkLabel4.Location = new Point(67, 103);
            this.linkLabel4.Name = "linkLabel4";
            this.linkLabel4.Text = "任务信息";
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.FromArgb(191, 208, 215);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Controls.Add(this.linkLabel2);
            this.panel3.Controls.Add(this.linkLabel4);
            this.panel3.Location = new Point(-3, -1);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(169, 543);
            this.panel3.TabIndex = 40;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.FromArgb(72, 104, 106);
            this.label2.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(202, 19);
            this.label2.Name = "label2";
            this.label2.Text = "源目录";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(184, 64);
            this.label4.Name = "label4";
            this.label4.Text = "主服务器:";
            // 
            // combox_ip
            // 
            this.combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            this.combox_ip.FormattingEnabled = true;
            this.combox_ip.Location = new Point(262, 60);
            this.combox_ip.Name = "combox_ip";
            this.combox_ip.Size = new Size(134, 20);
            this.combox_ip.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(184, 99);
            this.label3.Name = "label3";
            this.label3.Text = "实例:";
            // 
            // txt_sl
            // 
            this.txt_sl.Location = new Point(262, 95);
            this.txt_sl.Name = "txt_sl";
            this.txt_sl.Size = new Size(134, 21);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(184, 134);
            this.label5.Name = "label5";
            this.label5.Text = "用户:";
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(262, 130);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(134, 21);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(184, 169);
            this.label6.Name = "label6";
            this.label6.Text = "密码:";
            // 
            // textBox2
            // 
            this.textBox2.Location = new Point(262, 165);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new Size(134, 21);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(184, 204);
            this.label7.Name = "label7";
            this.label7.Text = "数据库:";
            // 
            // textBox3
            // 
            this.textBox3.Location = new Point(262, 200);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new Size(400, 21);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Location = new Point(-5, 541);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(859, 4);
            // 
            // but_next
            // 
            this.but_next.Location = new Point(666, 546);
            this.but_next.Name = "but_next";
            this.but_next.Size = new Size(75, 23);
            this.but_next.TabIndex = 5;
            this.but_next.Text = "下一步";
            this.but_next.Click += new EventHandler(this.but_next_Click);
            // 
            // but_Cancel
            // 
            this.but_Cancel.Location = new Point(747, 546);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new Size(75, 23);
            this.but_Cancel.TabIndex = 6;
            this.but_Cancel.Text = "取消";
            this.but_Cancel.Click += new EventHandler(this.but_Cancel_Click);
            // 
            // Oracle_Backup_Work_Source_Form
            // 
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(848, 574);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.combox_ip);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txt_sl);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.but_next);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "Oracle_Backup_Work_Source_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置(源目录)--Oracle备份";
            this.Load += new EventHandler(this.Oracle_Backup_Work_Source_Form_Load);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Oracle_Backup_Work_Source_Form_Load(object sender, EventArgs e)
        {
            IniFile ini_file1 = new IniFile(Application.StartupPath + "\\system.ini");
            string[] ipglist = ini_file1.IniReadValue("system", "iplist").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            combox_ip.Items.Clear();
            for (int i = 0; i < ipglist.Length; i++)
            {
                combox_ip.Items.Add(ipglist[i].Trim());
            }
            //编辑任务时带出原来的设置
            if (SyncController.edit_work_name.Trim() != "")
            {
                ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Task_" + SyncController.edit_work_name + ".ini");
                combox_ip.Text = ini_file1.IniReadValue("Master", "MasterIP");
                txt_sl.Text = ini_file1.IniReadValue("Master", "Instance");
                textBox1.Text = ini_file1.IniReadValue("Master", "User");
                textBox2.Text = ini_file1.IniReadValue("Master", "Pwd");
                textBox3.Text = ini_file1.IniReadValue("Master", "SourceData").Replace("[*1sp1*]", ",").Trim(',');
            }
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择主机IP", SyncController.appTitle.Trim());
                return;
            }
            //数据库列表按向导的格式存放：每个名称后面带[*1sp1*]
            string db_list = "";
            string[] dbs = textBox3.Text.Split(',');
            for (int i = 0; i < dbs.Length; i++)
            {
                if (dbs[i].Trim() != "")
                {
                    db_list = db_list + dbs[i].Trim() + "[*1sp1*]";
                }
            }
            if (db_list == "")
            {
                MessageBox.Show("对不起,至少您要填写一个数据库来作为任务!", "提示");
                return;
            }

            IniFile ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Guide~TMP.ini");
            ini_file1.IniWriteValue("Master", "MasterIP", combox_ip.Text.Trim());
            ini_file1.IniWriteValue("Master", "Instance", txt_sl.Text.Trim());
            ini_file1.IniWriteValue("Master", "User", textBox1.Text.Trim());
            ini_file1.IniWriteValue("Master", "Pwd", textBox2.Text.Trim());
            ini_file1.IniWriteValue("Master", "SourceData", db_list);

            Form dilog1 = Application.OpenForms["Db_Sync_Create_Work_Remote_Form"];
            if (dilog1 != null)
            {
                dilog1.Visible = true;
            }
            else
            {
                new Db_Sync_Create_Work_Remote_Form().Show();
            }
            this.Visible = false;
        }

        private void but_Cancel_Click(object sender, EventArgs e)
        {
            Db_Sync_Work_info_Form.close_all_work();
        }
    }
}
