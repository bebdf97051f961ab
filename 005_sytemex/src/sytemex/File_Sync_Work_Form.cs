using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 文件同步任务窗口：上面的任务列表和下面的任务属性(10行，第10行是详细信息)，
    /// InitDgwList 把 dataGridView1 收进任务列表集合，sync_log 按服务端状态更新它们；
    /// 文件备份、文件恢复和双机切换窗口也用它，只是窗口名和列出的任务类型不同
    /// </summary>
    public class File_Sync_Work_Form : Form
    {
        private IContainer components = null;
        private DataGridView dataGridView1;
        private DataGridView dataGridView2;
        //列出的任务类型(null：不列任务)
        private string tasktype;

        public File_Sync_Work_Form()
            : this("File_Sync_Work_Form", "1")
        {
        }

        //主窗口和 SyncController 按窗口名查找这些窗口
        protected File_Sync_Work_Form(string name, string tasktype)
        {
            InitializeComponent();
            this.Name = name;
            this.Text = name;
            this.tasktype = tasktype;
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
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            this.dataGridView2 = new DataGridView();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((ISupportInitialize)(this.dataGridView2)).BeginInit();
            this.SuspendLayout();
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(35, 140, 213);
            headerStyle.ForeColor = Color.White;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView1.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn());
            this.dataGridView1.Columns.Add("workname", "任务名称");
            this.dataGridView1.Columns.Add("data_type", "数据类型");
            this.dataGridView1.Columns.Add("work_type", "任务类型");
            this.dataGridView1.Columns.Add("work_state", "状态");
            this.dataGridView1.Columns.Add("work_start", "开始执行时间");
            this.dataGridView1.Columns[0].HeaderText = "选择";
            this.dataGridView1.Columns[0].Width = 39;
            this.dataGridView1.Columns[5].Width = 150;
            this.dataGridView1.Location = new Point(5, 5);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new Size(672, 200);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
            // 
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView2.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView2.ColumnHeadersVisible = false;
            this.dataGridView2.Columns.Add("name", "属性");
            this.dataGridView2.Columns.Add("value", "值");
            this.dataGridView2.Columns[0].Width = 120;
            this.dataGridView2.Columns[1].Width = 550;
            this.dataGridView2.Location = new Point(5, 210);
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.RowHeadersVisible = false;
            this.dataGridView2.Size = new Size(672, 326);
            this.dataGridView2.TabIndex = 1;
            // 
            // File_Sync_Work_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(680, 541);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.dataGridView2);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Load += new EventHandler(this.File_Sync_Work_Form_Load);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            ((ISupportInitialize)(this.dataGridView2)).EndInit();
            this.ResumeLayout(false);
        }

        private void File_Sync_Work_Form_Load(object sender, EventArgs e)
        {
            string[] names = { "任务名称", "主服务器IP", "源目录", "备用服务器IP", "目标目录", "任务创建者", "任务创建时间", "端口号", "端口状态", "详细信息" };
            for (int i = 0; i < names.Length; i++)
            {
                this.dataGridView2.Rows.Add(names[i], "");
            }
            //文件任务(任务类型 同步 "1"、备份 "2"、恢复 "3"，数据类型 "file"，服务端按这两项启动)，双机切换窗口不列任务
            if (tasktype != null)
            {
                new CommClass().loadTaskDgList(this.dataGridView1, tasktype, "file");
            }
        }

        //任务属性(行的 Tag 是任务 id)；第10行详细信息由 sync_log 按第1行的任务名称填写
        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                IniFile ini_work = new IniFile(CommClass.TaskconfigFilePath + "Task_" + Convert.ToString(dataGridView1.Rows[e.RowIndex].Tag).Trim() + ".ini");
                dataGridView2.Rows[0].Cells[1].Value = dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString();
                dataGridView2.Rows[1].Cells[1].Value = ini_work.IniReadValue("Master", "MasterIP");
                dataGridView2.Rows[2].Cells[1].Value = ini_work.IniReadValue("Master", "SourceData").Replace("[*1sp1*]", ",");
                dataGridView2.Rows[3].Cells[1].Value = ini_work.IniReadValue("Remote", "BackUpIP");
                dataGridView2.Rows[4].Cells[1].Value = ini_work.IniReadValue("Remote", "TargetPath");
                dataGridView2.Rows[5].Cells[1].Value = "admin";
                dataGridView2.Rows[6].Cells[1].Value = ini_work.IniReadValue("Task", "Createdate");
                dataGridView2.Rows[7].Cells[1].Value = SyncController.port;
                dataGridView2.Rows[8].Cells[1].Value = "打开";
                dataGridView2.Rows[9].Cells[1].Value = "";
            }
        }
    }
}
