using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 主窗口：每个工作窗口放在一个标签页里(按名称查找的窗口都要打开)，
    /// 初始化任务列表集合，并向各任务的主机/备机请求运行日志，收到的状态交给 sync_log 更新列表
    /// </summary>
    public class Main_Form : Form
    {
        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage tab_run_info;
        private SyncController _cnn = new SyncController();
        private CommClass comm = new CommClass();
        private Public_Function buff_process = new Public_Function();
        private Tran_Client TranClient = new Tran_Client();

        public Main_Form()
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
            this.tabControl1 = new TabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(690, 570);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // Main_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(690, 570);
            this.Controls.Add(this.tabControl1);
            this.Name = "Main_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "sytemex";
            this.Load += new EventHandler(this.Main_Form_Load);
            this.Shown += new EventHandler(this.Main_Form_Shown);
            this.ResumeLayout(false);
        }

        //把工作窗口放进一个标签页
        private TabPage AddWorkForm(string title, Form frm)
        {
            TabPage page = new TabPage(title);
            page.BackColor = Color.FromArgb(236, 235, 231);
            frm.TopLevel = false;
            frm.FormBorderStyle = FormBorderStyle.None;
            frm.Dock = DockStyle.Fill;
            page.Controls.Add(frm);
            this.tabControl1.TabPages.Add(page);
            frm.Show();
            return page;
        }

        private void Main_Form_Load(object sender, EventArgs e)
        {
            AddWorkForm("数据库同步", new Db_Sync_Work_Form());
            AddWorkForm("数据库备份", new Oracle_Backup_Work_Form());
            AddWorkForm("MySQL同步", new MySQL_Work_Form());
            AddWorkForm("双机切换", new JG_Work_Form());
            AddWorkForm("文件同步", new File_Sync_Work_Form());
            AddWorkForm("文件备份", new File_Backup_Work_Form());
            AddWorkForm("文件恢复", new File_Hf_Work_Form());
            this.tab_run_info = AddWorkForm("运行信息", new SystemRunInfo_Form());
            AddWorkForm("服务器设置", new ServerForm());

            //任务列表集合(sync_log 按它更新状态)
            _cnn.InitDgwList();

            //向每个任务的主机和备机请求运行日志
            ArrayList ips = comm.getAllTaskIpList();
            for (int i = 0; i < ips.Count; i++)
            {
                Thread th = new Thread(new ParameterizedThreadStart(this.LogListen));
                th.IsBackground = true;
                th.Start(ips[i].ToString());
            }
        }

        //标签页第一次显示时工作窗口才加载(Load)它的任务列表：每页显示一次，最后回到第一页
        private void Main_Form_Shown(object sender, EventArgs e)
        {
            for (int i = this.tabControl1.TabCount - 1; i >= 0; i--)
            {
                this.tabControl1.SelectedIndex = i;
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedTab == this.tab_run_info)
            {
                SyncController.load_all_work_list();
            }
        }

        /// <summary>
        /// 运行日志监听：连接服务端发送[RequestSystemLog]，之后服务端推送的每行状态
        /// (任务名称:..[1*sp*1]任务状态:..[1*sp*1]运行时间:..[1*sp*1]详细信息:..)都交给 sync_log
        /// </summary>
        private void LogListen(object serverip)
        {
            try
            {
                TcpClient tcpc = TranClient.ConnectNet(serverip.ToString(), SyncController.port);
                if (!tcpc.Connected)
                {
                    return;
                }
                CommClass.logTcpcHt[serverip.ToString()] = tcpc;
                //标签 "t"：服务端读完命令后连接保持打开(没有标签的命令服务端读不出，连接被关闭)
                buff_process.Send_tcpc_Client(tcpc, 10000, SyncController.ProcessSendTitle("[RequestSystemLog]", "t"));
                NetworkStream ns = tcpc.GetStream();
                string log;
                while ((log = buff_process.get_NS_str(ns, 10000)) != "")
                {
                    string[] lines = log.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        this.BeginInvoke(new Action<string>(_cnn.sync_log), lines[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                SyncController.write_log(ex.Message.ToString());
            }
        }
    }
}
