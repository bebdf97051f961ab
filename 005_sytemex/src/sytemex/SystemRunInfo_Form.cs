using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 系统运行信息：load_all_work_list 把各工作窗口的任务汇总到 dataGridView1
    /// </summary>
    public class SystemRunInfo_Form : Form
    {
        private IContainer components = null;
        private DataGridView dataGridView1;

        public SystemRunInfo_Form()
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
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(35, 140, 213);
            headerStyle.ForeColor = Color.White;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView1.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Columns.Add("workname", "任务名称");
            this.dataGridView1.Columns.Add("data_type", "数据类型");
            this.dataGridView1.Columns.Add("work_type", "任务类型");
            this.dataGridView1.Columns.Add("work_state", "状态");
            this.dataGridView1.Columns.Add("work_start", "开始执行时间");
            this.dataGridView1.Columns[1].Width = 150;
            this.dataGridView1.Columns[4].Width = 150;
            this.dataGridView1.Location = new Point(5, 5);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new Size(672, 531);
            this.dataGridView1.TabIndex = 0;
            // 
            // SystemRunInfo_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(680, 541);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SystemRunInfo_Form";
            this.Text = "SystemRunInfo_Form";
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
