/*
 * Shows the MySQL sync tasks in an upper grid and the selected task's properties in a lower
 * two-column grid, and sends the create, edit, start, stop and delete links to SyncController.
 * Load fills the task grid through CommClass and writes nine fixed labels into the lower grid's
 * first column. Clicking a task row reads its Task_<id>.ini and fills the value column row by row.
 * Create and edit both overwrite Guide~TMP.ini from ~tmp.ini and open MySQL_Work_Source_Form; they
 * differ only in the static SyncController.edit_work_name, which is empty for a new task and holds
 * the checked row's id for an edit.
 */
namespace sytemex
{
    using ig;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public class MySQL_Work_Form : Form
    {
        /// <summary>
        /// Width already handed out to the grid columns beyond the 680-pixel base, so each resize
        /// adds only the change since the last one.
        /// </summary>
        private int current_frm_Width;
        private IContainer components = null;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private PictureBox pic_new_work;
        private LinkLabel link_del;
        private LinkLabel link_create;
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
        private DataGridViewCheckBoxColumn Column1;
        private DataGridViewTextBoxColumn 序号;
        private DataGridViewTextBoxColumn 协议;
        private DataGridViewTextBoxColumn 物资编码;
        private DataGridViewTextBoxColumn 物资说明;
        private DataGridViewTextBoxColumn 规格型号;
        private CommClass comm = new CommClass();
        private Public_Function buff_process = new Public_Function();
        private Tran_Client TranClient = new Tran_Client();

        /// <summary>
        /// One controller instance serves start, stop, delete and the edit check; other controller
        /// state used here is static.
        /// </summary>
        private SyncController _cnn = new SyncController();

        public MySQL_Work_Form()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Leaves edit_work_name empty, unlike the edit handler, which sets it to a task id before
        /// opening the same source form.
        /// </summary>
        private void clear_filebackup()
        {
            SyncController.edit_work_name = "";
        }

        private void Oracle_Work_Form_Load(object sender, EventArgs e)
        {
            string[] textArray1;
            int num;
            this.dataGridView2.Anchor = AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top;
            AnchorStyles anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.pictureBox2.Anchor = anchor;
            this.pictureBox1.Anchor = this.dataGridView1.Anchor = anchor;
            // The nine labels must stay in this order, because the cell-click handler writes each
            // value by fixed row index 0 to 8.
            this.comm.loadTaskDgList(this.dataGridView1, "1", "mysql");

            textArray1 = new string[] { "任务名称", "主服务器IP", "源数据库", "备用服务器IP", "目标数据库", "任务创建者", "任务创建时间", "端口号", "端口状态" };
            for (num = 0; num < 9; num++)
            {
                this.dataGridView2.Rows.Add();
                this.dataGridView2.Rows[num].Cells[0].Value = textArray1[num].ToString();
            }
        }

        private void Oracle_Work_Form_Resize(object sender, EventArgs e)
        {
            int size_length = 6;
            int original_width = 680;
            // Example: with no border the form starts 680 wide. Growing it to 700 gives (700 - 680
            // - 0) / 6 = 3 extra pixels per task column and 20 for the value column, and stores
            // 20. A later width of 710 gives (710 - 700) / 6 = 1, and integer division drops the
            // remainder. Shrinking gives negative steps.
            int fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / size_length;
            if (this.Width > 0)
            {
                // The loop assumes the task grid has exactly six columns, which matches the set
                // added in InitializeComponent.
                for (int i = 0; i < size_length; i++)
                {
                    this.dataGridView1.Columns[i].Width += fillwidth_num;
                }
                int num5 = 1;
                fillwidth_num = (this.Width - (original_width + this.current_frm_Width)) / num5;
                this.dataGridView2.Columns[1].Width += fillwidth_num;
                this.current_frm_Width = this.Width - original_width;
            }
        }

        private void link_create_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A false result from the IP check stops creation before any file is touched.
            bool hasGreenTask = SyncController.checkipcount();
            if (hasGreenTask == false)
            {
                return;
            }
            
            // The copy overwrites any existing Guide~TMP.ini, because the overwrite flag is true.
            File.Copy(CommClass.TaskconfigFilePath + "~tmp.ini", CommClass.TaskconfigFilePath + "Guide~TMP.ini", true);
            this.clear_filebackup();
            SyncController.clear_edit_filework();
            MySQL_Work_Source_Form process = new MySQL_Work_Source_Form();
            process.Show();
        }
        
        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Clicks on the header row have RowIndex -1 and are ignored.
            if (e.RowIndex >= 0)
            {
                string taskName = this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString();
                this.dataGridView2.Rows[0].Cells[1].Value = taskName;
                // Column 1 of the task grid holds the task name, and each task's settings are read
                // from Task_<id>.ini, the id kept on the row.
                IniFile file1 = new IniFile(CommClass.TaskconfigFilePath + "Task_" + Convert.ToString(this.dataGridView1.Rows[e.RowIndex].Tag).Trim() + ".ini");
                string text1 = file1.IniReadValue("Master", "MasterIP");
                string text2 = file1.IniReadValue("Remote", "BackUpIP");
                // The stored database list keeps its separators as the token [*1sp1*]; they are
                // turned back into commas here.
                string text3 = file1.IniReadValue("Master", "SourceData").Replace("[*1sp1*]", ",");
                string text4 = file1.IniReadValue("Task", "Createdate");
                

                this.dataGridView2.Rows[1].Cells[1].Value = text1;
                this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                this.dataGridView2.Rows[2].Cells[1].Value = text3;
                this.dataGridView2.Rows[3].Cells[1].Value = text2;
                this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
                this.dataGridView2.Rows[4].Cells[1].Value = text3;
                this.dataGridView2.Rows[5].Cells[1].Value = "admin";
                this.dataGridView2.Rows[6].Cells[1].Value = text4;
                this.dataGridView2.Rows[7].Cells[1].Value = SyncController.port;
                string text5 = "打开";
                this.dataGridView2.Rows[8].Cells[1].Value = text5;
            }
        }

        private void link_start_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool flag1 = SyncController.checkipcount();
            if (flag1)
            {
                this._cnn.StartTask(this.dataGridView1);
            }
        }

        private void link_close_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this._cnn.TaskStop(this.dataGridView1);
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A true result from TaskEditCheck means editing must not go ahead.
            bool flag1 = this._cnn.TaskEditCheck(this.dataGridView1);
            if (flag1)
            {
                return;
            }
            File.Copy(CommClass.TaskconfigFilePath + "~tmp.ini", CommClass.TaskconfigFilePath + "Guide~TMP.ini", true);
            SyncController.clear_edit_filework();
            int rowCount = this.dataGridView1.RowCount;
            // Only the first row whose checkbox cell reads "true" in any letter case is opened;
            // any later checked rows are ignored, and nothing opens if none is checked.
            for (int i = 0; i < rowCount; i++)
            {
                if (this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower() == "true")
                {
                    string taskId = Convert.ToString(this.dataGridView1.Rows[i].Tag);
                    SyncController.edit_work_name = taskId.Trim();
                    MySQL_Work_Source_Form process = new MySQL_Work_Source_Form();
                    process.Show();

                    return;
                }
            }
        }

        private void link_del_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this._cnn.TaskDel(this.dataGridView1);
        }


        /// <summary>
        /// Frees the designer's component container before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order matters to the handlers: in the task grid, index 0 is the selection
        /// checkbox and index 1 is the task name; in the property grid, index 0 holds the labels
        /// and index 1 the values.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle style1 = new DataGridViewCellStyle();
            DataGridViewCellStyle style2 = new DataGridViewCellStyle();
            DataGridViewCellStyle style3 = new DataGridViewCellStyle();
            ComponentResourceManager manager1 = new ComponentResourceManager(typeof(MySQL_Work_Form));
            DataGridViewCellStyle style4 = new DataGridViewCellStyle();
            DataGridViewCellStyle style5 = new DataGridViewCellStyle();
            DataGridViewCellStyle style6 = new DataGridViewCellStyle();
            DataGridViewCellStyle style7 = new DataGridViewCellStyle();
            this.dataGridView1 = new DataGridView();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.pic_new_work = new PictureBox();
            this.link_del = new LinkLabel();
            this.link_create = new LinkLabel();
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
            this.Column1 = new DataGridViewCheckBoxColumn();
            this.序号 = new DataGridViewTextBoxColumn();
            this.协议 = new DataGridViewTextBoxColumn();
            this.物资编码 = new DataGridViewTextBoxColumn();
            this.物资说明 = new DataGridViewTextBoxColumn();
            this.规格型号 = new DataGridViewTextBoxColumn();
            ((ISupportInitialize) this.dataGridView1).BeginInit();
            ((ISupportInitialize) this.pic_new_work).BeginInit();
            ((ISupportInitialize) this.pic_edit_work).BeginInit();
            ((ISupportInitialize) this.pic_start_work).BeginInit();
            ((ISupportInitialize) this.pic_close_work).BeginInit();
            ((ISupportInitialize) this.pic_del_work).BeginInit();
            ((ISupportInitialize) this.dataGridView2).BeginInit();
            ((ISupportInitialize) this.pictureBox2).BeginInit();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            this.dataGridView1.BorderStyle = BorderStyle.None;
            style1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            style1.BackColor = Color.FromArgb(0x23, 140, 0xd5);
            style1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            style1.ForeColor = Color.White;
            style1.SelectionBackColor = SystemColors.Highlight;
            style1.SelectionForeColor = SystemColors.HighlightText;
            style1.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = style1;
            this.dataGridView1.ColumnHeadersHeight = 24;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.Column1, this.序号, this.协议, this.物资编码, this.物资说明, this.规格型号 });
            this.dataGridView1.Location = new Point(4, 0x42);
            this.dataGridView1.Name = "dataGridView1";
            style2.Alignment = DataGridViewContentAlignment.MiddleCenter;
            style2.BackColor = SystemColors.Control;
            style2.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            style2.ForeColor = SystemColors.WindowText;
            style2.SelectionBackColor = SystemColors.Highlight;
            style2.SelectionForeColor = SystemColors.HighlightText;
            style2.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = style2;
            this.dataGridView1.RowHeadersVisible = false;
            style3.Alignment = DataGridViewContentAlignment.MiddleCenter;
            style3.BackColor = Color.FromArgb(0xf6, 0xfc, 0xff);
            this.dataGridView1.RowsDefaultCellStyle = style3;
            this.dataGridView1.RowTemplate.Height = 0x17;
            this.dataGridView1.Size = new Size(0x2a0, 0x8b);
            this.dataGridView1.TabIndex = 0x51;
            this.dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
            this.dataGridViewTextBoxColumn1.DataPropertyName = "workname";
            this.dataGridViewTextBoxColumn1.HeaderText = "任务名称";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 120;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "filename";
            this.dataGridViewTextBoxColumn2.HeaderText = "备份文件";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 550;
            this.pic_new_work.Cursor = Cursors.Hand;
            this.pic_new_work.Image = (Image) manager1.GetObject("pic_new_work.Image");
            this.pic_new_work.Location = new Point(0x15, 0x18);
            this.pic_new_work.Name = "pic_new_work";
            this.pic_new_work.Size = new Size(0x18, 0x18);
            this.pic_new_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_new_work.TabIndex = 0x48;
            this.pic_new_work.TabStop = false;
            this.link_del.AutoSize = true;
            this.link_del.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_del.LinkColor = Color.Black;
            this.link_del.Location = new Point(0x119, 0x33);
            this.link_del.Name = "link_del";
            this.link_del.Size = new Size(0x35, 12);
            this.link_del.TabIndex = 0x50;
            this.link_del.TabStop = true;
            this.link_del.Text = "删除任务";
            this.link_del.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_del_LinkClicked);
            this.link_create.AutoSize = true;
            this.link_create.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_create.LinkColor = Color.Black;
            this.link_create.Location = new Point(8, 50);
            this.link_create.Name = "link_create";
            this.link_create.Size = new Size(0x35, 12);
            this.link_create.TabIndex = 0x47;
            this.link_create.TabStop = true;
            this.link_create.Text = "新建任务";
            this.link_create.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_create_LinkClicked);
            this.pic_edit_work.Cursor = Cursors.Hand;
            this.pic_edit_work.Image = (Image) manager1.GetObject("pic_edit_work.Image");
            this.pic_edit_work.Location = new Point(0x55, 0x19);
            this.pic_edit_work.Name = "pic_edit_work";
            this.pic_edit_work.Size = new Size(0x18, 0x18);
            this.pic_edit_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_edit_work.TabIndex = 0x49;
            this.pic_edit_work.TabStop = false;
            this.link_close.AutoSize = true;
            this.link_close.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_close.LinkColor = Color.Black;
            this.link_close.Location = new Point(0xd0, 0x33);
            this.link_close.Name = "link_close";
            this.link_close.Size = new Size(0x35, 12);
            this.link_close.TabIndex = 0x4f;
            this.link_close.TabStop = true;
            this.link_close.Text = "关闭任务";
            this.link_close.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_close_LinkClicked);
            this.pic_start_work.Cursor = Cursors.Hand;
            this.pic_start_work.Image = (Image) manager1.GetObject("pic_start_work.Image");
            this.pic_start_work.Location = new Point(0x97, 0x19);
            this.pic_start_work.Name = "pic_start_work";
            this.pic_start_work.Size = new Size(0x18, 0x18);
            this.pic_start_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_start_work.TabIndex = 0x4a;
            this.pic_start_work.TabStop = false;
            this.link_start.AutoSize = true;
            this.link_start.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_start.LinkColor = Color.Black;
            this.link_start.Location = new Point(0x8c, 0x33);
            this.link_start.Name = "link_start";
            this.link_start.Size = new Size(0x35, 12);
            this.link_start.TabIndex = 0x4e;
            this.link_start.TabStop = true;
            this.link_start.Text = "启动任务";
            this.link_start.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_start_LinkClicked);
            this.pic_close_work.Cursor = Cursors.Hand;
            this.pic_close_work.Image = (Image) manager1.GetObject("pic_close_work.Image");
            this.pic_close_work.Location = new Point(220, 0x1a);
            this.pic_close_work.Name = "pic_close_work";
            this.pic_close_work.Size = new Size(0x18, 0x18);
            this.pic_close_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_close_work.TabIndex = 0x4b;
            this.pic_close_work.TabStop = false;
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel2.LinkColor = Color.Black;
            this.linkLabel2.Location = new Point(0x48, 0x33);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new Size(0x35, 12);
            this.linkLabel2.TabIndex = 0x4d;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "编辑任务";
            this.linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            this.pic_del_work.Cursor = Cursors.Hand;
            this.pic_del_work.Image = (Image) manager1.GetObject("pic_del_work.Image");
            this.pic_del_work.Location = new Point(0x126, 0x1a);
            this.pic_del_work.Name = "pic_del_work";
            this.pic_del_work.Size = new Size(0x18, 0x18);
            this.pic_del_work.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pic_del_work.TabIndex = 0x4c;
            this.pic_del_work.TabStop = false;
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.BackgroundColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            this.dataGridView2.BorderStyle = BorderStyle.None;
            style4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style4.BackColor = Color.FromArgb(0x23, 140, 0xd5);
            style4.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            style4.ForeColor = Color.White;
            style4.SelectionBackColor = SystemColors.Highlight;
            style4.SelectionForeColor = SystemColors.HighlightText;
            style4.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.ColumnHeadersDefaultCellStyle = style4;
            this.dataGridView2.ColumnHeadersHeight = 24;
            this.dataGridView2.ColumnHeadersVisible = false;
            this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] { this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2 });
            this.dataGridView2.Location = new Point(5, 0xe4);
            this.dataGridView2.Name = "dataGridView2";
            style5.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style5.BackColor = SystemColors.Control;
            style5.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            style5.ForeColor = SystemColors.WindowText;
            style5.SelectionBackColor = SystemColors.Highlight;
            style5.SelectionForeColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            style5.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.RowHeadersDefaultCellStyle = style5;
            this.dataGridView2.RowHeadersVisible = false;
            style6.BackColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            style6.SelectionBackColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            style6.SelectionForeColor = Color.Black;
            this.dataGridView2.RowsDefaultCellStyle = style6;
            this.dataGridView2.RowTemplate.Height = 0x17;
            this.dataGridView2.Size = new Size(0x29f, 0x138);
            this.dataGridView2.TabIndex = 0x46;
            this.label4.AutoSize = true;
            this.label4.BackColor = SystemColors.Control;
            this.label4.Location = new Point(10, 0xd4);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x1d, 12);
            this.label4.TabIndex = 0x45;
            this.label4.Text = "属性";
            this.pictureBox2.Image = (Image) manager1.GetObject("pictureBox2.Image");
            this.pictureBox2.Location = new Point(4, 0xcf);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(0x2a1, 0x15);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 0x44;
            this.pictureBox2.TabStop = false;
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(0xd4, 0xd0, 0xc7);
            this.label3.Location = new Point(10, 5);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x35, 12);
            this.label3.TabIndex = 0x43;
            this.label3.Text = "任务管理";
            this.pictureBox1.Image = (Image) manager1.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(5, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x2a0, 0x15);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0x42;
            this.pictureBox1.TabStop = false;
            this.Column1.DataPropertyName = "aaa";
            this.Column1.HeaderText = "选择";
            this.Column1.Name = "Column1";
            this.Column1.Width = 0x27;
            this.序号.DataPropertyName = "workname";
            style7.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.序号.DefaultCellStyle = style7;
            this.序号.HeaderText = "任务名称";
            this.序号.Name = "序号";
            this.序号.ReadOnly = true;
            this.协议.DataPropertyName = "backup_dbs";
            this.协议.HeaderText = "源数据库";
            this.协议.Name = "协议";
            this.协议.ReadOnly = true;
            this.协议.Width = 150;
            this.物资编码.DataPropertyName = "work_type";
            this.物资编码.HeaderText = "任务类型";
            this.物资编码.Name = "物资编码";
            this.物资编码.ReadOnly = true;
            this.物资编码.Width = 110;
            this.物资说明.DataPropertyName = "物资说明";
            this.物资说明.HeaderText = "状态";
            this.物资说明.Name = "物资说明";
            this.物资说明.ReadOnly = true;
            this.物资说明.Width = 120;
            this.规格型号.DataPropertyName = "work_start";
            this.规格型号.HeaderText = "开始执行时间";
            this.规格型号.Name = "规格型号";
            this.规格型号.ReadOnly = true;
            this.规格型号.Width = 150;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            base.ClientSize = new Size(680, 0x21d);
            base.Controls.Add(this.dataGridView1);
            base.Controls.Add(this.pic_new_work);
            base.Controls.Add(this.link_del);
            base.Controls.Add(this.link_create);
            base.Controls.Add(this.pic_edit_work);
            base.Controls.Add(this.link_close);
            base.Controls.Add(this.pic_start_work);
            base.Controls.Add(this.link_start);
            base.Controls.Add(this.pic_close_work);
            base.Controls.Add(this.linkLabel2);
            base.Controls.Add(this.pic_del_work);
            base.Controls.Add(this.dataGridView2);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.pictureBox2);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.pictureBox1);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "Oracle_Work_Form";
            this.Text = "Oracle_Work_Form";
            base.Resize += new EventHandler(this.Oracle_Work_Form_Resize);
            base.Load += new EventHandler(this.Oracle_Work_Form_Load);
            ((ISupportInitialize) this.dataGridView1).EndInit();
            ((ISupportInitialize) this.pic_new_work).EndInit();
            ((ISupportInitialize) this.pic_edit_work).EndInit();
            ((ISupportInitialize) this.pic_start_work).EndInit();
            ((ISupportInitialize) this.pic_close_work).EndInit();
            ((ISupportInitialize) this.pic_del_work).EndInit();
            ((ISupportInitialize) this.dataGridView2).EndInit();
            ((ISupportInitialize) this.pictureBox2).EndInit();
            ((ISupportInitialize) this.pictureBox1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
