using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 任务向导第一步(源目录)--MySQL同步，Oracle备份(Oracle_Backup_Work_Source_Form)也用它：主服务器、实例、用户、密码和
    /// 数据库(多个用逗号分开)和主服务器上的数据目录(Remote_Dir_Form)，下一步把 [Master] MasterIP、Instance、User、Pwd、
    /// SourceData(数据库[*1sp1*]数据目录，多个数据库之间[*0sp0*]) 写入 Guide~TMP.ini，进入目标目录
    /// </summary>
    public class MySQL_Work_Source_Form : Form
    {
        private IContainer components = null;
        private Panel panel3;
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
        private Label label8;
        private TextBox txt_path;
        private Button button1;
        private Panel panel1;
        private Button but_next;
        private Button but_Cancel;

        public MySQL_Work_Source_Form()
            : this("MySQL_Work_Source_Form", "系统设置(源目录)--MySQL同步")
        {
        }

        //向导按窗口名分辨任务种类(Db_Sync_Work_info_Form.work_kinds)
        protected MySQL_Work_Source_Form(string name, string text)
        {
            InitializeComponent();
            this.Name = name;
            this.Text = text;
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
            this.panel3 = Db_Sync_Work_info_Form.step_panel(0);
            this.label2 = Db_Sync_Work_info_Form.step_title("源目录");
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
            this.label8 = new Label();
            this.txt_path = new TextBox();
            this.button1 = new Button();
            this.panel1 = Db_Sync_Work_info_Form.step_line();
            this.but_next = new Button();
            this.but_Cancel = Db_Sync_Work_info_Form.cancel_button();
            this.SuspendLayout();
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
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(184, 239);
            this.label8.Name = "label8";
            this.label8.Text = "数据目录:";
            // 
            // txt_path
            // 
            this.txt_path.Location = new Point(262, 235);
            this.txt_path.Name = "txt_path";
            this.txt_path.Size = new Size(400, 21);
            // 
            // button1
            // 
            this.button1.Location = new Point(668, 234);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.Text = "浏览...";
            this.button1.Click += new EventHandler(this.button1_Click);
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
            // MySQL_Work_Source_Form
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
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txt_path);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.but_next);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.MySQL_Work_Source_Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void MySQL_Work_Source_Form_Load(object sender, EventArgs e)
        {
            Db_Sync_Work_info_Form.ip_items(combox_ip);
            //编辑任务时带出原来的设置
            if (SyncController.edit_work_name.Trim() != "")
            {
                IniFile ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Task_" + SyncController.edit_work_name + ".ini");
                combox_ip.Text = ini_file1.IniReadValue("Master", "MasterIP");
                txt_sl.Text = ini_file1.IniReadValue("Master", "Instance");
                textBox1.Text = ini_file1.IniReadValue("Master", "User");
                textBox2.Text = ini_file1.IniReadValue("Master", "Pwd");
                string[] dbs = ini_file1.IniReadValue("Master", "SourceData").Split(new string[] { "[*0sp0*]" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < dbs.Length; i++)
                {
                    string[] db_path = dbs[i].Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
                    textBox3.Text = textBox3.Text + db_path[0] + ",";
                    txt_path.Text = db_path.Length > 1 ? db_path[1] : txt_path.Text;
                }
                textBox3.Text = textBox3.Text.Trim(',');
            }
        }

        //主服务器上的数据目录
        private void button1_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择主机IP", SyncController.appTitle.Trim());
                return;
            }
            Remote_Dir_Form dir_form = new Remote_Dir_Form();
            dir_form.combox_ip.Text = combox_ip.Text.Trim();
            dir_form._port = SyncController.port;
            dir_form.TargetTextBox = txt_path;
            dir_form.ShowDialog();
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择主机IP", SyncController.appTitle.Trim());
                return;
            }
            if (txt_path.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择主服务器的数据目录!", SyncController.appTitle.Trim());
                return;
            }
            //服务端读的格式：数据库[*1sp1*]数据目录，多个数据库之间[*0sp0*]
            string db_list = "";
            string[] dbs = textBox3.Text.Split(',');
            for (int i = 0; i < dbs.Length; i++)
            {
                if (dbs[i].Trim() != "")
                {
                    db_list = db_list + (db_list == "" ? "" : "[*0sp0*]") + dbs[i].Trim() + "[*1sp1*]" + txt_path.Text.Trim();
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
    }
}
