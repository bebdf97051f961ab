/*
 * Lists database sync tasks in a grid, shows the clicked task's settings in a second two-column
 * grid, and passes the toolbar actions to SyncController. On load, CommClass.loadTaskDgList fills
 * the task grid with the arguments "1" and "mssql". The property grid then gets nine fixed label
 * rows, whose second cells are filled from the task's ini file when a task row is clicked. Each
 * picture button calls the matching link handler with null arguments, so both controls run the
 * same logic. New and edit first copy ~tmp.ini over Guide~TMP.ini and clear the wizard's static
 * fields, then open Db_Sync_Work_Source_Form.
 */
namespace sytemex
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Management;
    using System.Net.Sockets;
    using System.ServiceProcess;
    using System.Windows.Forms;

    public class Db_Sync_Work_Form : Form
    {
        private CommClass comm = new CommClass();
        private Public_Function buff_process = new Public_Function();
        /// <summary>
        /// Width beyond the base 680 that has already been spread into the grid columns. Resize
        /// uses it to add only the change since the last resize.
        /// </summary>
        private int current_frm_Width;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewCheckBoxColumn Column1;
        private DataGridViewTextBoxColumn 序号;
        private DataGridViewTextBoxColumn 协议;
        private DataGridViewTextBoxColumn 物资编码;
        private DataGridViewTextBoxColumn 物资说明;
        private DataGridViewTextBoxColumn 规格型号;
        private IContainer components = null;
        private DataGridView dataGridView1;
        private DataGridView dataGridView2;
        private Label label3;
        private Label label4;
        private LinkLabel link_close;
        private LinkLabel link_del;
        private LinkLabel link_start;
        private LinkLabel linkLabel1;
        private LinkLabel linkLabel2;
        private PictureBox pic_close_work;
        private PictureBox pic_del_work;
        private PictureBox pic_edit_work;
        private PictureBox pic_new_work;
        private PictureBox pic_start_work;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private Tran_Client TranClient = new Tran_Client();
        /// <summary>
        /// Start, stop, delete and edit-check all receive dataGridView1 and work on its rows.
        /// </summary>
        private SyncController _taskHelper = new SyncController();

        public Db_Sync_Work_Form()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Db_Sync_Work_Form));
            DataGridViewCellStyle propertyHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle propertyRowHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle propertyRowsStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle taskHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle taskRowHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle taskRowsStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle nameCellStyle = new DataGridViewCellStyle();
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
            ((ISupportInitialize)this.pic_new_work).BeginInit();
            ((ISupportInitialize)this.pic_edit_work).BeginInit();
            ((ISupportInitialize)this.pic_start_work).BeginInit();
            ((ISupportInitialize)this.pic_close_work).BeginInit();
            ((ISupportInitialize)this.pic_del_work).BeginInit();
            ((ISupportInitialize)this.dataGridView2).BeginInit();
            ((ISupportInitialize)this.pictureBox2).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            ((ISupportInitialize)this.dataGridView1).BeginInit();
            this.SuspendLayout();
            // dataGridViewTextBoxColumn2
            this.dataGridViewTextBoxColumn2.DataPropertyName = "filename";
            this.dataGridViewTextBoxColumn2.HeaderText = "备份文件";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 550;
            // dataGridViewTextBoxColumn1
            this.dataGridViewTextBoxColumn1.DataPropertyName = "workname";
            this.dataGridViewTextBoxColumn1.HeaderText = "任务名称";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 120;
            // pic_new_work
            this.pic_new_work.Cursor = Cursors.Hand;
            this.pic_new_work.Image = (Image)resources.GetObject("pic_new_work.Image");
            this.pic_new_work.Location = new Point(21, 24);
            this.pic_new_work.Name = "pic_new_work";
            this.pic_new_work.Size = new Size(24, 24);
            this.pic_new_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_new_work.TabIndex = 66;
            this.pic_new_work.TabStop = false;
            this.pic_new_work.Click += new EventHandler(this.pic_new_work_Click);
            // link_del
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
            // linkLabel1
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
            // pic_edit_work
            this.pic_edit_work.Cursor = Cursors.Hand;
            this.pic_edit_work.Image = (Image)resources.GetObject("pic_edit_work.Image");
            this.pic_edit_work.Location = new Point(85, 25);
            this.pic_edit_work.Name = "pic_edit_work";
            this.pic_edit_work.Size = new Size(24, 24);
            this.pic_edit_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_edit_work.TabIndex = 67;
            this.pic_edit_work.TabStop = false;
            this.pic_edit_work.Click += new EventHandler(this.pic_edit_work_Click);
            // link_close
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
            // pic_start_work
            this.pic_start_work.Cursor = Cursors.Hand;
            this.pic_start_work.Image = (Image)resources.GetObject("pic_start_work.Image");
            this.pic_start_work.Location = new Point(151, 25);
            this.pic_start_work.Name = "pic_start_work";
            this.pic_start_work.Size = new Size(24, 24);
            this.pic_start_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_start_work.TabIndex = 68;
            this.pic_start_work.TabStop = false;
            this.pic_start_work.Click += new EventHandler(this.pic_start_work_Click);
            // link_start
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
            // pic_close_work
            this.pic_close_work.Cursor = Cursors.Hand;
            this.pic_close_work.Image = (Image)resources.GetObject("pic_close_work.Image");
            this.pic_close_work.Location = new Point(219, 26);
            this.pic_close_work.Name = "pic_close_work";
            this.pic_close_work.Size = new Size(24, 24);
            this.pic_close_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_close_work.TabIndex = 69;
            this.pic_close_work.TabStop = false;
            this.pic_close_work.Click += new EventHandler(this.pic_close_work_Click);
            // linkLabel2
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
            // pic_del_work
            this.pic_del_work.Cursor = Cursors.Hand;
            this.pic_del_work.Image = (Image)resources.GetObject("pic_del_work.Image");
            this.pic_del_work.Location = new Point(294, 26);
            this.pic_del_work.Name = "pic_del_work";
            this.pic_del_work.Size = new Size(24, 24);
            this.pic_del_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_del_work.TabIndex = 71;
            this.pic_del_work.TabStop = false;
            this.pic_del_work.Click += new EventHandler(this.pic_del_work_Click);
            // dataGridView2
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView2.BorderStyle = BorderStyle.None;
            propertyHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            propertyHeaderStyle.BackColor = Color.FromArgb(35, 140, 213);
            propertyHeaderStyle.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            propertyHeaderStyle.ForeColor = Color.White;
            propertyHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            propertyHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            propertyHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.ColumnHeadersDefaultCellStyle = propertyHeaderStyle;
            this.dataGridView2.ColumnHeadersHeight = 24;
            this.dataGridView2.ColumnHeadersVisible = false;
            this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] { this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2 });
            this.dataGridView2.Location = new Point(5, 228);
            this.dataGridView2.Name = "dataGridView2";
            propertyRowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            propertyRowHeaderStyle.BackColor = SystemColors.Control;
            propertyRowHeaderStyle.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            propertyRowHeaderStyle.ForeColor = SystemColors.WindowText;
            propertyRowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            propertyRowHeaderStyle.SelectionForeColor = Color.FromArgb(236, 235, 231);
            propertyRowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.RowHeadersDefaultCellStyle = propertyRowHeaderStyle;
            this.dataGridView2.RowHeadersVisible = false;
            propertyRowsStyle.BackColor = Color.FromArgb(236, 235, 231);
            propertyRowsStyle.SelectionBackColor = Color.FromArgb(236, 235, 231);
            propertyRowsStyle.SelectionForeColor = Color.Black;
            this.dataGridView2.RowsDefaultCellStyle = propertyRowsStyle;
            this.dataGridView2.RowTemplate.Height = 23;
            this.dataGridView2.Size = new Size(671, 312);
            this.dataGridView2.TabIndex = 63;
            // label4
            this.label4.AutoSize = true;
            this.label4.BackColor = SystemColors.Control;
            this.label4.Location = new Point(10, 212);
            this.label4.Name = "label4";
            this.label4.Size = new Size(29, 12);
            this.label4.TabIndex = 62;
            this.label4.Text = "属性";
            // pictureBox2
            this.pictureBox2.Image = (Image)resources.GetObject("pictureBox2.Image");
            this.pictureBox2.Location = new Point(4, 207);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(673, 21);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 61;
            this.pictureBox2.TabStop = false;
            // label3
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(212, 208, 199);
            this.label3.Location = new Point(10, 5);
            this.label3.Name = "label3";
            this.label3.Size = new Size(53, 12);
            this.label3.TabIndex = 60;
            this.label3.Text = "任务管理";
            // pictureBox1
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(5, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(672, 21);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 59;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
            // dataGridView1
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView1.BorderStyle = BorderStyle.None;
            taskHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            taskHeaderStyle.BackColor = Color.FromArgb(35, 140, 213);
            taskHeaderStyle.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            taskHeaderStyle.ForeColor = Color.White;
            taskHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            taskHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            taskHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = taskHeaderStyle;
            this.dataGridView1.ColumnHeadersHeight = 24;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.Column1, this.序号, this.协议, this.物资编码, this.物资说明, this.规格型号 });
            this.dataGridView1.Location = new Point(5, 66);
            this.dataGridView1.Name = "dataGridView1";
            taskRowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            taskRowHeaderStyle.BackColor = SystemColors.Control;
            taskRowHeaderStyle.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            taskRowHeaderStyle.ForeColor = SystemColors.WindowText;
            taskRowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            taskRowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            taskRowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = taskRowHeaderStyle;
            this.dataGridView1.RowHeadersVisible = false;
            taskRowsStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            taskRowsStyle.BackColor = Color.FromArgb(246, 252, 255);
            this.dataGridView1.RowsDefaultCellStyle = taskRowsStyle;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new Size(672, 139);
            this.dataGridView1.TabIndex = 64;
            this.dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
            // Column1
            this.Column1.DataPropertyName = "aaa";
            this.Column1.HeaderText = "选择";
            this.Column1.Name = "Column1";
            this.Column1.Width = 39;
            // 序号
            this.序号.DataPropertyName = "workname";
            nameCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.序号.DefaultCellStyle = nameCellStyle;
            this.序号.HeaderText = "任务名称";
            this.序号.Name = "序号";
            this.序号.ReadOnly = true;
            // 协议
            this.协议.DataPropertyName = "backup_dbs";
            this.协议.HeaderText = "数据类型";
            this.协议.Name = "协议";
            this.协议.ReadOnly = true;
            this.协议.Width = 150;
            // 物资编码
            this.物资编码.DataPropertyName = "work_type";
            this.物资编码.HeaderText = "任务类型";
            this.物资编码.Name = "物资编码";
            this.物资编码.ReadOnly = true;
            this.物资编码.Width = 110;
            // 物资说明
            this.物资说明.DataPropertyName = "物资说明";
            this.物资说明.HeaderText = "同步状态";
            this.物资说明.Name = "物资说明";
            this.物资说明.ReadOnly = true;
            this.物资说明.Width = 120;
            // 规格型号
            this.规格型号.DataPropertyName = "work_start";
            this.规格型号.HeaderText = "开始执行时间";
            this.规格型号.Name = "规格型号";
            this.规格型号.ReadOnly = true;
            this.规格型号.Width = 150;
            // Db_Sync_Work_Form
            this.AutoScaleDimensions = new SizeF(6f, 12f);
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
            this.Name = "Db_Sync_Work_Form";
            this.Text = "Db_Sync_Work_Form";
            this.Load += new EventHandler(this.Db_Sync_Work_Form_Load);
            this.Resize += new EventHandler(this.Db_Sync_Work_Form_Resize);
            ((ISupportInitialize)this.pic_new_work).EndInit();
            ((ISupportInitialize)this.pic_edit_work).EndInit();
            ((ISupportInitialize)this.pic_start_work).EndInit();
            ((ISupportInitialize)this.pic_close_work).EndInit();
            ((ISupportInitialize)this.pic_del_work).EndInit();
            ((ISupportInitialize)this.dataGridView2).EndInit();
            ((ISupportInitialize)this.pictureBox2).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            ((ISupportInitialize)this.dataGridView1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Clears the static fields that Db_Sync_Work_Source_Form and
        /// Db_Sync_Create_Work_Remote_Form share. This keeps a new task from starting with the
        /// database list, paths or remote IP left over from an earlier one.
        /// </summary>
        private void clear_filebackup()
        {
            Db_Sync_Work_Source_Form.check_db_list.Clear();
            Db_Sync_Work_Source_Form.local_tmp = "";
            Db_Sync_Create_Work_Remote_Form.remote_tmp = "";
            Db_Sync_Create_Work_Remote_Form.remoteip = "";
        }

        private void Db_Sync_Work_Form_Load(object sender, EventArgs e)
        {
            // The property grid stretches in both directions. The header image and the task grid
            // stretch only horizontally, which matches the column widening in Resize.
            this.dataGridView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            AnchorStyles left = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox2.Anchor = left;
            this.pictureBox1.Anchor = this.dataGridView1.Anchor = anchor;
            this.comm.loadTaskDgList(this.dataGridView1, "1", "mssql");
            // Row order matters: the click handler writes values into these rows by index 0 to 8.
            string[] strArray = new string[] { "任务名称", "主服务器IP", "源数据库", "备用服务器IP", "目标数据库", "任务创建者", "任务创建时间", "端口号", "端口状态" };
            for (int i = 0; i < 9; i++)
            {
                this.dataGridView2.Rows.Add();
                this.dataGridView2.Rows[i].Cells[0].Value = strArray[i].ToString();
            }
        }

        private void Db_Sync_Work_Form_Resize(object sender, EventArgs e)
        {
            // Worked example: the form grows from 680 to 740 with current_frm_Width at 0.
            // (740-680)/6 = 10, so each of the six task columns gains 10 and property column 1
            // gains 60. Shrinking to 710 then gives (710-740)/6 = -5 per column. Integer division
            // drops any remainder, but current_frm_Width still records the full difference.
            int size_length = 6;
            int original_width = 680;
            int fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / size_length;
            if (this.Width > 0)
            {
                for (int i = 0; i < size_length; i++)
                {
                    this.dataGridView1.Columns[i].Width += fillwidth_num;
                }
                int num4 = 1;
                fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / num4;
                this.dataGridView2.Columns[1].Width += fillwidth_num;
                this.current_frm_Width = this.Width - original_width;
            }
        }

        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A RowIndex of -1 is a header click and leaves the property grid unchanged.
            if (e.RowIndex >= 0)
            {
                new local();
                // Cell 1 is the column bound to "workname". Each task's settings are read from its
                // own file named after the task id the row keeps (CommClass.adddg).
                string workName = this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString();
                this.dataGridView2.Rows[0].Cells[1].Value = workName;
                IniFile taskFile = new IniFile(CommClass.TaskconfigFilePath + "Task_" + Convert.ToString(this.dataGridView1.Rows[e.RowIndex].Tag).Trim() + ".ini");
                string masterIp = taskFile.IniReadValue("Master", "MasterIP");
                string backupIp = taskFile.IniReadValue("Remote", "BackUpIP");
                // The file stores the database list with this token in place of commas. Commas are
                // restored before display.
                string sourceData = taskFile.IniReadValue("Master", "SourceData").Replace("[*1sp1*]", ",");
                string createDate = taskFile.IniReadValue("Task", "Createdate");
                this.dataGridView2.Rows[1].Cells[1].Value = masterIp;
                this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                this.dataGridView2.Rows[2].Cells[1].Value = sourceData;
                this.dataGridView2.Rows[3].Cells[1].Value = backupIp;
                this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                this.dataGridView2.Rows[4].Cells[1].Value = sourceData;
                this.dataGridView2.Rows[5].Cells[1].Value = "admin";
                this.dataGridView2.Rows[6].Cells[1].Value = createDate;
                // The port and the state shown here come from the shared static on SyncController
                // and a fixed string, not from the task file, so every task shows the same values.
                this.dataGridView2.Rows[7].Cells[1].Value = SyncController.port;
                string portState = "打开";
                this.dataGridView2.Rows[8].Cells[1].Value = portState;
            }
        }

        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The new-task wizard opens only when checkipcount returns true.
            bool flag = SyncController.checkipcount();
            if (flag)
            {
                // The copy overwrites any existing guide file, so the wizard starts from the
                // template and not from an earlier session.
                File.Copy(CommClass.TaskconfigFilePath + @"~tmp.ini", CommClass.TaskconfigFilePath + @"Guide~TMP.ini", true);
                this.clear_filebackup();
                SyncController.clear_edit_filework();
                new Db_Sync_Work_Source_Form().Show();
            }
        }

        private void link_close_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this._taskHelper.TaskStop(this.dataGridView1);
        }

        private void link_del_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this._taskHelper.TaskDel(this.dataGridView1);
        }

        private void link_start_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool flag = SyncController.checkipcount();
            if (flag)
            {
                this._taskHelper.StartTask(this.dataGridView1);
            }
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Editing goes ahead only when TaskEditCheck returns false.
            bool flag = this._taskHelper.TaskEditCheck(this.dataGridView1);
            if (!flag)
            {
                File.Copy(CommClass.TaskconfigFilePath + @"~tmp.ini", CommClass.TaskconfigFilePath + @"Guide~TMP.ini", true);
                SyncController.clear_edit_filework();
                int rowCount = this.dataGridView1.RowCount;
                for (int i = 0; i < rowCount; i++)
                {
                    // The checkbox value is compared as text, and only the first checked row is
                    // opened. Its Tag, the task id, goes into SyncController.edit_work_name before
                    // the form is shown so the form can load that task.
                    if (this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower() == "true")
                    {
                        string str = Convert.ToString(this.dataGridView1.Rows[i].Tag);
                        SyncController.edit_work_name = str.Trim();
                        new Db_Sync_Work_Source_Form().Show();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The link handlers ignore their arguments, so passing null is enough here.
        /// </summary>
        private void pic_close_work_Click(object sender, EventArgs e)
        {
            this.link_close_LinkClicked(null, null);
        }

        private void pic_del_work_Click(object sender, EventArgs e)
        {
            this.link_del_LinkClicked(null, null);
        }

        private void pic_edit_work_Click(object sender, EventArgs e)
        {
            this.linkLabel2_LinkClicked(null, null);
        }

        private void pic_new_work_Click(object sender, EventArgs e)
        {
            this.linkLabel1_LinkClicked_1(null, null);
        }

        private void pic_start_work_Click(object sender, EventArgs e)
        {
            this.link_start_LinkClicked(null, null);
        }

        /// <summary>
        /// Wired to the header image's Click event, but does nothing.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
        }
    }
}
