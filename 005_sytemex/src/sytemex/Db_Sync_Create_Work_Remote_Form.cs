using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 任务向导第二步(目标目录)：选择备用服务器和它上面的目标目录(Remote_Dir_Form)，
    /// 下一步把 [Remote] BackUpIP、BackUpPort、TargetPath 写入 Guide~TMP.ini
    /// </summary>
    public class Db_Sync_Create_Work_Remote_Form : Form
    {
        private IContainer components = null;
        private Panel panel3;
        private Label label2;
        private Label label4;
        private ComboBox combox_ip;
        private Label label5;
        private TextBox txt_remote_path;
        private Button button1;
        private Panel panel1;
        private Button but_back;
        private Button but_next;
        private Button but_Cancel;

        //备用服务器的目标目录和IP
        public static string remote_tmp = "";
        public static string remoteip = "";

        public Db_Sync_Create_Work_Remote_Form()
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
            this.panel3 = Db_Sync_Work_info_Form.step_panel(1);
            this.label2 = Db_Sync_Work_info_Form.step_title("目标目录");
            this.label4 = new Label();
            this.combox_ip = new ComboBox();
            this.label5 = new Label();
            this.txt_remote_path = new TextBox();
            this.button1 = new Button();
            this.panel1 = Db_Sync_Work_info_Form.step_line();
            this.but_back = new Button();
            this.but_next = new Button();
            this.but_Cancel = Db_Sync_Work_info_Form.cancel_button();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(184, 64);
            this.label4.Name = "label4";
            this.label4.Text = "备用服务器:";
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
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(184, 99);
            this.label5.Name = "label5";
            this.label5.Text = "目标目录:";
            // 
            // txt_remote_path
            // 
            this.txt_remote_path.Location = new Point(262, 95);
            this.txt_remote_path.Name = "txt_remote_path";
            this.txt_remote_path.Size = new Size(400, 21);
            this.txt_remote_path.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Location = new Point(668, 94);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "浏览...";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // but_back
            // 
            this.but_back.Location = new Point(585, 546);
            this.but_back.Name = "but_back";
            this.but_back.Size = new Size(75, 23);
            this.but_back.TabIndex = 4;
            this.but_back.Text = "上一步";
            this.but_back.Click += new EventHandler(this.but_back_Click);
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
            // Db_Sync_Create_Work_Remote_Form
            // 
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(848, 574);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.combox_ip);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txt_remote_path);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.but_back);
            this.Controls.Add(this.but_next);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "Db_Sync_Create_Work_Remote_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置(目标目录)";
            this.Load += new EventHandler(this.Db_Sync_Create_Work_Remote_Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Db_Sync_Create_Work_Remote_Form_Load(object sender, EventArgs e)
        {
            Db_Sync_Work_info_Form.ip_items(combox_ip);
            //编辑任务时带出原来的备机和目标目录
            if (SyncController.edit_work_name.Trim() != "")
            {
                IniFile ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Task_" + SyncController.edit_work_name + ".ini");
                combox_ip.Text = ini_file1.IniReadValue("Remote", "BackUpIP");
                txt_remote_path.Text = ini_file1.IniReadValue("Remote", "TargetPath");
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择备用服务器IP", SyncController.appTitle.Trim());
                return;
            }
            Remote_Dir_Form dir_form = new Remote_Dir_Form();
            dir_form.combox_ip.Text = combox_ip.Text.Trim();
            dir_form._port = SyncController.port;
            dir_form.TargetTextBox = txt_remote_path;
            dir_form.ShowDialog();
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text.Trim() == "" || txt_remote_path.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择备用服务器和目标目录!", SyncController.appTitle.Trim());
                return;
            }
            remoteip = combox_ip.Text.Trim();
            remote_tmp = txt_remote_path.Text.Trim();

            IniFile ini_file1 = new IniFile(CommClass.TaskconfigFilePath + "Guide~TMP.ini");
            ini_file1.IniWriteValue("Remote", "BackUpIP", remoteip);
            ini_file1.IniWriteValue("Remote", "BackUpPort", SyncController.port);
            ini_file1.IniWriteValue("Remote", "TargetPath", remote_tmp);

            Form dilog1 = Application.OpenForms["Db_Sync_Work_info_Form"];
            if (dilog1 != null)
            {
                dilog1.Visible = true;
            }
            else
            {
                new Db_Sync_Work_info_Form().Show();
            }
            this.Visible = false;
        }

        private void but_back_Click(object sender, EventArgs e)
        {
            Form source = Db_Sync_Work_info_Form.source_form();
            if (source != null)
            {
                source.Visible = true;
            }
            this.Visible = false;
        }
    }
}
