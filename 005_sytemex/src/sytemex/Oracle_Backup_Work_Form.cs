/*
 * Hosts the Oracle backup task list: the upper grid is filled by CommClass.loadTaskDgList, and
 * clicking a row fills the lower two-column property grid from that task's Task_<Tag>.ini file.
 * The toolbar picture boxes forward to the matching link handlers. Those handlers pass
 * dataGridView1 to SyncController for start, stop, delete and the edit check. New and edit copy
 * the template ini to Guide~TMP.ini, reset static wizard state and open
 * Oracle_Backup_Work_Source_Form. Load must run first, because it creates the nine property rows
 * that the row-click handler writes into.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace sytemex
{
    public class Oracle_Backup_Work_Form : Form
    {
        private IContainer components = null;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private PictureBox pic_new_work;
        private LinkLabel link_del;
        private LinkLabel linkLabel1;
        private PictureBox pic_edit_work;
        private LinkLabel link_close;
        private PictureBox pic_start_work;
        private LinkLabel link_start;
        private PictureBox pic_close_work;
        private LinkLabel linkLabel2;
        private PictureBox pic_del_work;
        private DataGridView dataGridView2;
        private Label label4;
        private PictureBox pictureBox2;
        private Label label3;
        private PictureBox pictureBox1;
        private DataGridView dataGridView1;
        private DataGridViewCheckBoxColumn Column1;
        /// <summary>
        /// Grid column names do not match their bindings, so go by DataPropertyName: this one binds
        /// workname and is read as Cells[1] in the handlers below.
        /// </summary>
        private DataGridViewTextBoxColumn 序号;
        private DataGridViewTextBoxColumn 协议;
        private DataGridViewTextBoxColumn 物资编码;
        private DataGridViewTextBoxColumn 物资说明;
        private DataGridViewTextBoxColumn 规格型号;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Oracle_Backup_Work_Form));
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.pic_new_work = new PictureBox();
            this.link_del = new LinkLabel();
            this.linkLabel1 = new LinkLabel();
            this.pic_edit_work = new PictureBox();
            this.link_close = new LinkLabel();
            this.pic_start_work = new PictureBox();
            this.link_start = new LinkLabel();
            this.pic_close_work = new PictureBox();
            this.linkLabel2 = new LinkLabel();
            this.pic_del_work = new PictureBox();
            this.dataGridView2 = new DataGridView();
            this.label4 = new Label();
            this.pictureBox2 = new PictureBox();
            this.label3 = new Label();
            this.pictureBox1 = new PictureBox();
            this.dataGridView1 = new DataGridView();
            this.Column1 = new DataGridViewCheckBoxColumn();
            this.序号 = new DataGridViewTextBoxColumn();
            this.协议 = new DataGridViewTextBoxColumn();
            this.物资编码 = new DataGridViewTextBoxColumn();
            this.物资说明 = new DataGridViewTextBoxColumn();
            this.规格型号 = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.pic_new_work)).BeginInit();
            ((ISupportInitialize)(this.pic_edit_work)).BeginInit();
            ((ISupportInitialize)(this.pic_start_work)).BeginInit();
            ((ISupportInitialize)(this.pic_close_work)).BeginInit();
            ((ISupportInitialize)(this.pic_del_work)).BeginInit();
            ((ISupportInitialize)(this.dataGridView2)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "filename";
            this.dataGridViewTextBoxColumn2.HeaderText = "备份文件";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 550;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "workname";
            this.dataGridViewTextBoxColumn1.HeaderText = "任务名称";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 120;
            // 
            // pic_new_work
            // 
            this.pic_new_work.Cursor = Cursors.Hand;
            this.pic_new_work.Image = ((Image)(resources.GetObject("pic_new_work.Image")));
            this.pic_new_work.Location = new Point(21, 24);
            this.pic_new_work.Name = "pic_new_work";
            this.pic_new_work.Size = new Size(24, 24);
            this.pic_new_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_new_work.TabIndex = 66;
            this.pic_new_work.TabStop = false;
            this.pic_new_work.Click += new EventHandler(this.pic_new_work_Click);
            // 
            // link_del
            // 
            this.link_del.AutoSize = true;
            this.link_del.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_del.LinkColor = Color.Black;
            this.link_del.Location = new Point(281, 51);
            this.link_del.Name = "link_del";
            this.link_del.Size = new Size(53, 12);
            this.link_del.TabIndex = 76;
            this.link_del.TabStop = true;
            this.link_del.Text = "删除任务";
            this.link_del.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_del_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel1.LinkColor = Color.Black;
            this.linkLabel1.Location = new Point(8, 50);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(53, 12);
            this.linkLabel1.TabIndex = 65;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "新建任务";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked_1);
            // 
            // pic_edit_work
            // 
            this.pic_edit_work.Cursor = Cursors.Hand;
            this.pic_edit_work.Image = ((Image)(resources.GetObject("pic_edit_work.Image")));
            this.pic_edit_work.Location = new Point(85, 25);
            this.pic_edit_work.Name = "pic_edit_work";
            this.pic_edit_work.Size = new Size(24, 24);
            this.pic_edit_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_edit_work.TabIndex = 67;
            this.pic_edit_work.TabStop = false;
            this.pic_edit_work.Click += new EventHandler(this.pic_edit_work_Click);
            // 
            // link_close
            // 
            this.link_close.AutoSize = true;
            this.link_close.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_close.LinkColor = Color.Black;
            this.link_close.Location = new Point(208, 51);
            this.link_close.Name = "link_close";
            this.link_close.Size = new Size(53, 12);
            this.link_close.TabIndex = 74;
            this.link_close.TabStop = true;
            this.link_close.Text = "关闭任务";
            this.link_close.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_close_LinkClicked);
            // 
            // pic_start_work
            // 
            this.pic_start_work.Cursor = Cursors.Hand;
            this.pic_start_work.Image = ((Image)(resources.GetObject("pic_start_work.Image")));
            this.pic_start_work.Location = new Point(151, 25);
            this.pic_start_work.Name = "pic_start_work";
            this.pic_start_work.Size = new Size(24, 24);
            this.pic_start_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_start_work.TabIndex = 68;
            this.pic_start_work.TabStop = false;
            this.pic_start_work.Click += new EventHandler(this.pic_start_work_Click);
            // 
            // link_start
            // 
            this.link_start.AutoSize = true;
            this.link_start.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_start.LinkColor = Color.Black;
            this.link_start.Location = new Point(140, 51);
            this.link_start.Name = "link_start";
            this.link_start.Size = new Size(53, 12);
            this.link_start.TabIndex = 73;
            this.link_start.TabStop = true;
            this.link_start.Text = "启动任务";
            this.link_start.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_start_LinkClicked);
            // 
            // pic_close_work
            // 
            this.pic_close_work.Cursor = Cursors.Hand;
            this.pic_close_work.Image = ((Image)(resources.GetObject("pic_close_work.Image")));
            this.pic_close_work.Location = new Point(219, 26);
            this.pic_close_work.Name = "pic_close_work";
            this.pic_close_work.Size = new Size(24, 24);
            this.pic_close_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_close_work.TabIndex = 69;
            this.pic_close_work.TabStop = false;
            this.pic_close_work.Click += new EventHandler(this.pic_close_work_Click);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel2.LinkColor = Color.Black;
            this.linkLabel2.Location = new Point(72, 51);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new Size(53, 12);
            this.linkLabel2.TabIndex = 72;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "编辑任务";
            this.linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // pic_del_work
            // 
            this.pic_del_work.Cursor = Cursors.Hand;
            this.pic_del_work.Image = ((Image)(resources.GetObject("pic_del_work.Image")));
            this.pic_del_work.Location = new Point(294, 26);
            this.pic_del_work.Name = "pic_del_work";
            this.pic_del_work.Size = new Size(24, 24);
            this.pic_del_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_del_work.TabIndex = 71;
            this.pic_del_work.TabStop = false;
            this.pic_del_work.Click += new EventHandler(this.pic_del_work_Click);
            // 
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView2.BorderStyle = BorderStyle.None;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = Color.FromArgb(35, 140, 213);
            dataGridViewCellStyle1.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = Color.White;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView2.ColumnHeadersHeight = 24;
            this.dataGridView2.ColumnHeadersVisible = false;
            this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.dataGridView2.Location = new Point(5, 228);
            this.dataGridView2.Name = "dataGridView2";
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Control;
            dataGridViewCellStyle2.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = Color.FromArgb(236, 235, 231);
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView2.RowHeadersVisible = false;
            dataGridViewCellStyle3.BackColor = Color.FromArgb(236, 235, 231);
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(236, 235, 231);
            dataGridViewCellStyle3.SelectionForeColor = Color.Black;
            this.dataGridView2.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridView2.RowTemplate.Height = 23;
            this.dataGridView2.Size = new Size(671, 312);
            this.dataGridView2.TabIndex = 63;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = SystemColors.Control;
            this.label4.Location = new Point(10, 212);
            this.label4.Name = "label4";
            this.label4.Size = new Size(29, 12);
            this.label4.TabIndex = 62;
            this.label4.Text = "属性";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new Point(4, 207);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(673, 21);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 61;
            this.pictureBox2.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(212, 208, 199);
            this.label3.Location = new Point(10, 5);
            this.label3.Name = "label3";
            this.label3.Size = new Size(53, 12);
            this.label3.TabIndex = 60;
            this.label3.Text = "任务管理";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(5, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(672, 21);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 59;
            this.pictureBox1.TabStop = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView1.BorderStyle = BorderStyle.None;
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = Color.FromArgb(35, 140, 213);
            dataGridViewCellStyle4.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle4.ForeColor = Color.White;
            dataGridViewCellStyle4.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridView1.ColumnHeadersHeight = 24;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.序号,
            this.协议,
            this.物资编码,
            this.物资说明,
            this.规格型号});
            this.dataGridView1.Location = new Point(5, 66);
            this.dataGridView1.Name = "dataGridView1";
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.BackColor = SystemColors.Control;
            dataGridViewCellStyle5.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle5.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.dataGridView1.RowHeadersVisible = false;
            dataGridViewCellStyle6.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.BackColor = Color.FromArgb(246, 252, 255);
            this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new Size(672, 139);
            this.dataGridView1.TabIndex = 64;
            this.dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
            // 
            // Column1
            // 
            this.Column1.DataPropertyName = "aaa";
            this.Column1.HeaderText = "选择";
            this.Column1.Name = "Column1";
            this.Column1.Width = 39;
            // 
            // 序号
            // 
            this.序号.DataPropertyName = "workname";
            dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.序号.DefaultCellStyle = dataGridViewCellStyle7;
            this.序号.HeaderText = "任务名称";
            this.序号.Name = "序号";
            this.序号.ReadOnly = true;
            // 
            // 协议
            // 
            this.协议.DataPropertyName = "backup_dbs";
            this.协议.HeaderText = "数据类型";
            this.协议.Name = "协议";
            this.协议.ReadOnly = true;
            this.协议.Width = 150;
            // 
            // 物资编码
            // 
            this.物资编码.DataPropertyName = "work_type";
            this.物资编码.HeaderText = "任务类型";
            this.物资编码.Name = "物资编码";
            this.物资编码.ReadOnly = true;
            this.物资编码.Width = 110;
            // 
            // 物资说明
            // 
            this.物资说明.DataPropertyName = "物资说明";
            this.物资说明.HeaderText = "同步状态";
            this.物资说明.Name = "物资说明";
            this.物资说明.ReadOnly = true;
            this.物资说明.Width = 120;
            // 
            // 规格型号
            // 
            this.规格型号.DataPropertyName = "work_start";
            this.规格型号.HeaderText = "开始执行时间";
            this.规格型号.Name = "规格型号";
            this.规格型号.ReadOnly = true;
            this.规格型号.Width = 150;
            // 
            // Db_Backup_Work_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(680, 541);
            this.Controls.Add(this.pic_new_work);
            this.Controls.Add(this.link_del);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.pic_edit_work);
            this.Controls.Add(this.link_close);
            this.Controls.Add(this.pic_start_work);
            this.Controls.Add(this.link_start);
            this.Controls.Add(this.pic_close_work);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.pic_del_work);
            this.Controls.Add(this.dataGridView2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Db_Backup_Work_Form";
            this.Text = "Db_Sync_Work_Form";
            this.Load += new EventHandler(this.Db_Sync_Work_Form_Load);
            this.Resize += new EventHandler(this.Db_Sync_Work_Form_Resize);
            ((ISupportInitialize)(this.pic_new_work)).EndInit();
            ((ISupportInitialize)(this.pic_edit_work)).EndInit();
            ((ISupportInitialize)(this.pic_start_work)).EndInit();
            ((ISupportInitialize)(this.pic_close_work)).EndInit();
            ((ISupportInitialize)(this.pic_del_work)).EndInit();
            ((ISupportInitialize)(this.dataGridView2)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CommClass comm = new CommClass();
        private Public_Function buff_process = new Public_Function();
        private Tran_Client TranClient = new Tran_Client();
        public Oracle_Backup_Work_Form()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Receives dataGridView1 for delete, start, stop and the edit check, so those actions work
        /// on whatever rows the grid holds at click time.
        /// </summary>
        private SyncController _taskHelper = new SyncController();

        /// <summary>
        /// Resets static fields shared with the wizard forms, so a new task starts without the
        /// database selection or remote settings left from an earlier run.
        /// </summary>
        private void clear_filebackup()
        {
            Db_Sync_Work_Source_Form.check_db_list.Clear();
            Db_Sync_Work_Source_Form.local_tmp = "";
            Db_Sync_Create_Work_Remote_Form.remote_tmp = "";
            Db_Sync_Create_Work_Remote_Form.remoteip = "";
        }


        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
           
        }

        /// <summary>
        /// The nine labels are added in a fixed order, and dataGridView1_CellMouseClick writes
        /// values by row index 0 to 8. Adding or reordering a label means changing the array, the
        /// loop bound of 9 and those indexes together.
        /// </summary>
        private void Db_Sync_Work_Form_Load(object sender, EventArgs e)
        {
            // The lower grid stretches in every direction, while the upper grid and the header
            // bars only widen.
            this.dataGridView2.Anchor |= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView1.Anchor = this.pictureBox1.Anchor = this.pictureBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            //加载任务列表
            comm.loadTaskDgList(this.dataGridView1, "2", "oracle");
            string[] Resources = { "任务名称", "主服务器IP", "源数据库", "备用服务器IP", "目标数据库", "任务创建者", "任务创建时间", "端口号", "端口状态" };
            for (int i = 0; i < 9; i++)
            {
                dataGridView2.Rows.Add();
                dataGridView2.Rows[i].Cells[0].Value = @Resources[i].ToString();
            }
        }

        /// <summary>
        /// Spreads width growth over the columns, with current_frm_Width holding the growth already
        /// applied. At Width 740 from the start: fill = (740-680-0)/6 = 10, so each upper column
        /// gains 10, the lower value column gains 60 and current_frm_Width becomes 60. Shrinking to
        /// 710 then gives (710-740)/6 = -5. Integer division drops remainders in the upper grid
        /// (65/6 = 10), while current_frm_Width still records the full 65.
        /// </summary>
        private void Db_Sync_Work_Form_Resize(object sender, EventArgs e)
        {
            int size_length = 6;//列数
            int original_width = 680;//原始宽度
            int fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / size_length;
            if (this.Width > 0)
            {
                for (int i = 0; i < size_length; i++)
                {
                    dataGridView1.Columns[i].Width = dataGridView1.Columns[i].Width + fillwidth_num;
                }
                int jj = 1;
                fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / jj;
                dataGridView2.Columns[1].Width = dataGridView2.Columns[1].Width + fillwidth_num;

                current_frm_Width = this.Width - original_width;
            }
        }

        /// <summary>
        /// Starts at 0 to match the designed width of 680.
        /// </summary>
        private int current_frm_Width = 0;
        /// <summary>
        /// 新建任务 开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {


            //2014-09-10修改：控制任务的最大进程数
            bool ff = SyncController.checkipcount();
            // The new-task wizard opens only when checkipcount allows another task. The template
            // copy overwrites any existing Guide~TMP.ini before state is cleared and the wizard is
            // shown.
            if (ff)
            {
                File.Copy(CommClass.TaskconfigFilePath + "~tmp.ini", CommClass.TaskconfigFilePath + "Guide~TMP.ini", true);
               

                clear_filebackup();
                SyncController.clear_edit_filework();
                Oracle_Backup_Work_Source_Form work = new Oracle_Backup_Work_Source_Form();
                work.Show();

            }
        }
        private void pic_new_work_Click(object sender, EventArgs e)
        {
            // Toolbar images call the link handlers with null sender and args, so those handlers
            // must not use either parameter.
            linkLabel1_LinkClicked_1(null,null);
        }

        private void link_del_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _taskHelper.TaskDel(this.dataGridView1);
        }

        private void pic_del_work_Click(object sender, EventArgs e)
        {
            link_del_LinkClicked(null,null);
        }

        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header clicks give RowIndex -1 and are ignored.
            if (e.RowIndex >= 0)
            {
                new local();

                // Requires the workname cell of the clicked row to hold a value, because ToString
                // is called on it directly.
                string Task_name = dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString();
                dataGridView2.Rows[0].Cells[1].Value = Task_name;

                // Column 1 of dataGridView1 is bound to workname, the name shown. The task id kept
                // on the row picks the settings file Task_<id>.ini.
                IniFile ini_work = new IniFile(CommClass.TaskconfigFilePath + "Task_" + Convert.ToString(dataGridView1.Rows[e.RowIndex].Tag).Trim() + ".ini");
                //主服务器ip
                string master_ip = ini_work.IniReadValue("Master", "MasterIP");
                //备用服务器ip
                string remote_ip = ini_work.IniReadValue("Remote", "BackUpIP");


                //源库
                string source_db = ini_work.IniReadValue("Master", "SourceData").Replace("[*1sp1*]", ",");
                //当前任务创建时间
                string create_time = ini_work.IniReadValue("Task","Createdate");

                dataGridView2.Rows[1].Cells[1].Value = master_ip;

                string server_type = dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                // source_db has each [*1sp1*] marker replaced by a comma, so a multi-database list
                // shows as a comma-separated string.
                dataGridView2.Rows[2].Cells[1].Value = source_db;

                dataGridView2.Rows[3].Cells[1].Value = remote_ip;

                string backup_type = dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                dataGridView2.Rows[4].Cells[1].Value = source_db;

                // The creator and port-state rows are filled with fixed text, not values read from
                // the task file.
                dataGridView2.Rows[5].Cells[1].Value = "admin";
                dataGridView2.Rows[6].Cells[1].Value = create_time;
                // The port comes from the static SyncController.port, not from the task's ini, so
                // it is the same for every row clicked.
                dataGridView2.Rows[7].Cells[1].Value = SyncController.port;

                string task_state = "打开";

                dataGridView2.Rows[8].Cells[1].Value = task_state;


            }
        }

        private void link_start_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            //2014-09-10修改：控制任务的最大进程数
            bool ff = SyncController.checkipcount();
            // Starting is gated by the same process-count check as creating a task.
            if (ff)
                _taskHelper.StartTask(this.dataGridView1);
        }

        private void pic_start_work_Click(object sender, EventArgs e)
        {
            link_start_LinkClicked(null,null);
        }

        private void link_close_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _taskHelper.TaskStop(this.dataGridView1);
        }

        private void pic_close_work_Click(object sender, EventArgs e)
        {
            link_close_LinkClicked(null,null);
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A true result from TaskEditCheck aborts the edit before any file is copied or state
            // is cleared.
            bool jg = _taskHelper.TaskEditCheck(this.dataGridView1);
            if (jg)
                return;


            File.Copy(CommClass.TaskconfigFilePath + "~tmp.ini", CommClass.TaskconfigFilePath + "Guide~TMP.ini", true);

            SyncController.clear_edit_filework();
            // Opens the wizard for the first row whose checkbox cell reads "true", passing that
            // row's Tag as the task to edit. The break keeps later checked rows from opening more
            // wizards. Every checkbox cell up to that row must hold a value, because each is
            // converted with ToString.
            for (int i = this.dataGridView1.RowCount, rr = 0; rr < i; rr++)
            {
                if (this.dataGridView1.Rows[rr].Cells[0].Value.ToString().ToLower() == "true")
                {

                    string name = Convert.ToString(this.dataGridView1.Rows[rr].Tag);
                    SyncController.edit_work_name = name.Trim();
                    

                    Oracle_Backup_Work_Source_Form work = new Oracle_Backup_Work_Source_Form();
                    work.Show();

                    break;
                }
            }

        }

        private void pic_edit_work_Click(object sender, EventArgs e)
        {
            linkLabel2_LinkClicked(null, null);
        }
    }
}
