using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 添加服务器第一步：填写服务器IP，下一步进入通信设置(ServerForm_FTPset)，
    /// 通信设置按名称从 groupBox1 里取 txt_serverip
    /// </summary>
    public class ServerForm_Add : Form
    {
        private IContainer components = null;
        private GroupBox groupBox1;
        private Label label1;
        private TextBox txt_serverip;
        private Button but_next;
        private Button but_Cancel;

        public ServerForm_Add()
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
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this.txt_serverip = new TextBox();
            this.but_next = new Button();
            this.but_Cancel = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(18, 31);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "服务器IP:";
            // 
            // txt_serverip
            // 
            this.txt_serverip.Location = new Point(89, 27);
            this.txt_serverip.Name = "txt_serverip";
            this.txt_serverip.Size = new Size(150, 21);
            this.txt_serverip.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txt_serverip);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(472, 70);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "服务器信息";
            // 
            // but_next
            // 
            this.but_next.Location = new Point(314, 95);
            this.but_next.Name = "but_next";
            this.but_next.Size = new Size(82, 22);
            this.but_next.TabIndex = 1;
            this.but_next.Text = "下一步";
            this.but_next.Click += new EventHandler(this.but_next_Click);
            // 
            // but_Cancel
            // 
            this.but_Cancel.Location = new Point(402, 95);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new Size(82, 22);
            this.but_Cancel.TabIndex = 2;
            this.but_Cancel.Text = "关闭";
            this.but_Cancel.Click += new EventHandler(this.but_Cancel_Click);
            // 
            // ServerForm_Add
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(496, 129);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.but_next);
            this.Controls.Add(this.but_Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ServerForm_Add";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "添加服务器";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (txt_serverip.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请填写服务器IP!", SyncController.appTitle);
                return;
            }
            //通信设置的"上一步"会把本窗口重新显示出来
            new ServerForm_FTPset().Show();
            this.Visible = false;
        }

        private void but_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
