namespace sytemex
{
    partial class ServerForm_FTPset
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.but_ok = new System.Windows.Forms.Button();
            this.but_Cancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.txt_port_port = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.button2 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txt_FTP_user_name = new System.Windows.Forms.TextBox();
            this.txt_Ftp_path = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txt_Ftp_psw = new System.Windows.Forms.TextBox();
            this.but_del_ftp = new System.Windows.Forms.Button();
            this.but_Ftp_add = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.txt_Ftp_username = new System.Windows.Forms.TextBox();
            this.list_FTP = new System.Windows.Forms.ListBox();
            this.button5 = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // but_ok
            // 
            this.but_ok.Enabled = false;
            this.but_ok.Location = new System.Drawing.Point(325, 283);
            this.but_ok.Name = "but_ok";
            this.but_ok.Size = new System.Drawing.Size(82, 22);
            this.but_ok.TabIndex = 25;
            this.but_ok.Text = "完成";
            this.but_ok.UseVisualStyleBackColor = true;
            this.but_ok.Click += new System.EventHandler(this.but_ok_Click);
            // 
            // but_Cancel
            // 
            this.but_Cancel.Location = new System.Drawing.Point(413, 283);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new System.Drawing.Size(82, 22);
            this.but_Cancel.TabIndex = 26;
            this.but_Cancel.Text = "关闭";
            this.but_Cancel.UseVisualStyleBackColor = true;
            this.but_Cancel.Click += new System.EventHandler(this.but_Cancel_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(-1, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(496, 281);
            this.tabControl1.TabIndex = 29;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.button1);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.txt_port_port);
            this.tabPage1.Location = new System.Drawing.Point(4, 21);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(488, 256);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "端口通信";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(164, 23);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 22);
            this.button1.TabIndex = 8;
            this.button1.Text = "测试";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 28);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(35, 12);
            this.label5.TabIndex = 2;
            this.label5.Text = "端口:";
            // 
            // txt_port_port
            // 
            this.txt_port_port.Location = new System.Drawing.Point(59, 23);
            this.txt_port_port.Name = "txt_port_port";
            this.txt_port_port.Size = new System.Drawing.Size(100, 21);
            this.txt_port_port.TabIndex = 1;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.button2);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.txt_FTP_user_name);
            this.tabPage2.Controls.Add(this.txt_Ftp_path);
            this.tabPage2.Controls.Add(this.label10);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Controls.Add(this.txt_Ftp_psw);
            this.tabPage2.Controls.Add(this.but_del_ftp);
            this.tabPage2.Controls.Add(this.but_Ftp_add);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.label8);
            this.tabPage2.Controls.Add(this.txt_Ftp_username);
            this.tabPage2.Controls.Add(this.list_FTP);
            this.tabPage2.Location = new System.Drawing.Point(4, 21);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(488, 256);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "FTP通信";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(385, 8);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 22);
            this.button2.TabIndex = 20;
            this.button2.Text = "测试";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(71, 12);
            this.label4.TabIndex = 19;
            this.label4.Text = "自定义名称:";
            // 
            // txt_FTP_user_name
            // 
            this.txt_FTP_user_name.Enabled = false;
            this.txt_FTP_user_name.Location = new System.Drawing.Point(81, 13);
            this.txt_FTP_user_name.Name = "txt_FTP_user_name";
            this.txt_FTP_user_name.Size = new System.Drawing.Size(100, 21);
            this.txt_FTP_user_name.TabIndex = 18;
            // 
            // txt_Ftp_path
            // 
            this.txt_Ftp_path.Enabled = false;
            this.txt_Ftp_path.Location = new System.Drawing.Point(81, 88);
            this.txt_Ftp_path.Name = "txt_Ftp_path";
            this.txt_Ftp_path.Size = new System.Drawing.Size(165, 21);
            this.txt_Ftp_path.TabIndex = 17;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(25, 93);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(47, 12);
            this.label10.TabIndex = 16;
            this.label10.Text = "文件夹:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(31, 66);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(47, 12);
            this.label9.TabIndex = 13;
            this.label9.Text = "密  码:";
            // 
            // txt_Ftp_psw
            // 
            this.txt_Ftp_psw.Enabled = false;
            this.txt_Ftp_psw.Location = new System.Drawing.Point(81, 63);
            this.txt_Ftp_psw.Name = "txt_Ftp_psw";
            this.txt_Ftp_psw.PasswordChar = '*';
            this.txt_Ftp_psw.Size = new System.Drawing.Size(100, 21);
            this.txt_Ftp_psw.TabIndex = 12;
            this.txt_Ftp_psw.Text = "anonymous";
            // 
            // but_del_ftp
            // 
            this.but_del_ftp.Enabled = false;
            this.but_del_ftp.Location = new System.Drawing.Point(385, 69);
            this.but_del_ftp.Name = "but_del_ftp";
            this.but_del_ftp.Size = new System.Drawing.Size(75, 22);
            this.but_del_ftp.TabIndex = 11;
            this.but_del_ftp.Text = "删除";
            this.but_del_ftp.UseVisualStyleBackColor = true;
            this.but_del_ftp.Click += new System.EventHandler(this.but_del_ftp_Click);
            // 
            // but_Ftp_add
            // 
            this.but_Ftp_add.Enabled = false;
            this.but_Ftp_add.Location = new System.Drawing.Point(385, 41);
            this.but_Ftp_add.Name = "but_Ftp_add";
            this.but_Ftp_add.Size = new System.Drawing.Size(75, 22);
            this.but_Ftp_add.TabIndex = 10;
            this.but_Ftp_add.Text = "添加";
            this.but_Ftp_add.UseVisualStyleBackColor = true;
            this.but_Ftp_add.Click += new System.EventHandler(this.but_Ftp_add_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(40, 113);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 12);
            this.label7.TabIndex = 9;
            this.label7.Text = "列表:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(31, 41);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(47, 12);
            this.label8.TabIndex = 8;
            this.label8.Text = "登录名:";
            // 
            // txt_Ftp_username
            // 
            this.txt_Ftp_username.Enabled = false;
            this.txt_Ftp_username.Location = new System.Drawing.Point(81, 38);
            this.txt_Ftp_username.Name = "txt_Ftp_username";
            this.txt_Ftp_username.Size = new System.Drawing.Size(100, 21);
            this.txt_Ftp_username.TabIndex = 7;
            this.txt_Ftp_username.Text = "anonymous";
            // 
            // list_FTP
            // 
            this.list_FTP.BackColor = System.Drawing.SystemColors.Control;
            this.list_FTP.Enabled = false;
            this.list_FTP.FormattingEnabled = true;
            this.list_FTP.ItemHeight = 12;
            this.list_FTP.Location = new System.Drawing.Point(81, 113);
            this.list_FTP.Name = "list_FTP";
            this.list_FTP.Size = new System.Drawing.Size(261, 100);
            this.list_FTP.TabIndex = 6;
            this.list_FTP.DoubleClick += new System.EventHandler(this.list_FTP_DoubleClick);
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(214, 283);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(82, 22);
            this.button5.TabIndex = 30;
            this.button5.Text = "上一步";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // ServerForm_FTPset
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 311);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.but_ok);
            this.Controls.Add(this.but_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ServerForm_FTPset";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "通信设置";
            this.Load += new System.EventHandler(this.ServerForm_FTPset_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button but_ok;
        private System.Windows.Forms.Button but_Cancel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txt_port_port;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox txt_Ftp_path;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txt_Ftp_psw;
        private System.Windows.Forms.Button but_del_ftp;
        private System.Windows.Forms.Button but_Ftp_add;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txt_Ftp_username;
        private System.Windows.Forms.ListBox list_FTP;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txt_FTP_user_name;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
    }
}
