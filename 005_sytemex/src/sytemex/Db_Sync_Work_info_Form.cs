using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 任务向导第三步(任务信息)：填写任务名称，完成时把任务类型、数据类型、名称和创建时间写入
    /// Guide~TMP.ini，复制成 Task_&lt;名称&gt;.ini，名称加入 system.ini 的任务列表，刷新工作窗口的任务列表
    /// (向导三步共用的步骤栏、标题、分隔线、取消按钮和服务器列表也在这里)
    /// </summary>
    public class Db_Sync_Work_info_Form : Form
    {
        private IContainer components = null;
        private Panel panel3;
        private Label label2;
        private Label label4;
        private TextBox txt_taskname;
        private Panel panel1;
        private Button but_back;
        private Button but_ok;
        private Button but_Cancel;
        private CommClass comm = new CommClass();

        //向导第一步的窗口名 -> 任务类型、数据类型、工作窗口名
        private static string[,] work_kinds = {
            { "Db_Sync_Work_Source_Form", "1", "mssql", "Db_Sync_Work_Form" },
            { "MySQL_Work_Source_Form", "1", "mysql", "Oracle_Work_Form" },
            { "Oracle_Backup_Work_Source_Form", "2", "oracle", "Db_Backup_Work_Form" } };

        public Db_Sync_Work_info_Form()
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
            this.panel3 = step_panel(2);
            this.label2 = step_title("任务信息");
            this.label4 = new Label();
            this.txt_taskname = new TextBox();
            this.panel1 = step_line();
            this.but_back = new Button();
            this.but_ok = new Button();
            this.but_Cancel = cancel_button();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(184, 64);
            this.label4.Name = "label4";
            this.label4.Text = "任务名称:";
            // 
            // txt_taskname
            // 
            this.txt_taskname.Location = new Point(262, 60);
            this.txt_taskname.Name = "txt_taskname";
            this.txt_taskname.Size = new Size(200, 21);
            this.txt_taskname.TabIndex = 1;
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
            // but_ok
            // 
            this.but_ok.Location = new Point(666, 546);
            this.but_ok.Name = "but_ok";
            this.but_ok.Size = new Size(75, 23);
            this.but_ok.TabIndex = 5;
            this.but_ok.Text = "完成";
            this.but_ok.Click += new EventHandler(this.but_ok_Click);
            // 
            // Db_Sync_Work_info_Form
            // 
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(848, 574);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txt_taskname);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.but_back);
            this.Controls.Add(this.but_ok);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "Db_Sync_Work_info_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置(任务信息)";
            this.Load += new EventHandler(this.Db_Sync_Work_info_Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 当前向导的种类(work_kinds 的行，没有打开的第一步窗口返回-1)
        /// </summary>
        static int source_kind()
        {
            for (int i = 0; i < work_kinds.GetLength(0); i++)
            {
                if (Application.OpenForms[work_kinds[i, 0]] != null)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 当前向导的第一步窗口(没有打开的返回null)
        /// </summary>
        public static Form source_form()
        {
            int kind = source_kind();
            return kind < 0 ? null : Application.OpenForms[work_kinds[kind, 0]];
        }

        /// <summary>
        /// 关闭向导的所有窗口
        /// </summary>
        public static void close_all_work()
        {
            string[] names = { "Db_Sync_Work_Source_Form", "MySQL_Work_Source_Form", "Oracle_Backup_Work_Source_Form", "Db_Sync_Create_Work_Remote_Form", "Db_Sync_Work_info_Form" };
            for (int i = 0; i < names.Length; i++)
            {
                Form fm = Application.OpenForms[names[i]];
                if (fm != null)
                {
                    fm.Close();
                }
            }
        }

        /// <summary>
        /// 向导窗口左边的步骤栏：源目录、目标目录、任务信息，当前一步(step 0、1、2)白底
        /// </summary>
        public static Panel step_panel(int step)
        {
            Panel panel3 = new Panel();
            Label label1 = new Label();
            panel3.SuspendLayout();
            label1.AutoSize = true;
            label1.BackColor = Color.FromArgb(72, 104, 106);
            label1.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            label1.ForeColor = Color.White;
            label1.Location = new Point(26, 19);
            label1.Name = "label1";
            label1.Text = "任务向导";
            panel3.BackColor = Color.FromArgb(191, 208, 215);
            panel3.Controls.Add(label1);
            string[] names = { "linkLabel1", "linkLabel2", "linkLabel4" };
            string[] texts = { "源 目 录", "目标目录", "任务信息" };
            int[] tops = { 52, 78, 103 };
            for (int i = 0; i < names.Length; i++)
            {
                LinkLabel link = new LinkLabel();
                link.AutoSize = true;
                if (i == step)
                {
                    link.BackColor = Color.White;
                }
                link.LinkBehavior = LinkBehavior.NeverUnderline;
                link.LinkColor = Color.Black;
                link.Location = new Point(67, tops[i]);
                link.Name = names[i];
                link.Text = texts[i];
                panel3.Controls.Add(link);
            }
            panel3.Location = new Point(-3, -1);
            panel3.Name = "panel3";
            panel3.Size = new Size(169, 543);
            panel3.TabIndex = 40;
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            return panel3;
        }

        /// <summary>
        /// 向导窗口右边的标题
        /// </summary>
        public static Label step_title(string text)
        {
            Label label2 = new Label();
            label2.AutoSize = true;
            label2.BackColor = Color.FromArgb(72, 104, 106);
            label2.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 134);
            label2.ForeColor = Color.White;
            label2.Location = new Point(202, 19);
            label2.Name = "label2";
            label2.Text = text;
            return label2;
        }

        /// <summary>
        /// 向导窗口下面按钮上方的分隔线
        /// </summary>
        public static Panel step_line()
        {
            Panel panel1 = new Panel();
            panel1.BorderStyle = BorderStyle.Fixed3D;
            panel1.Location = new Point(-5, 541);
            panel1.Name = "panel1";
            panel1.Size = new Size(859, 4);
            return panel1;
        }

        /// <summary>
        /// 向导窗口的取消按钮：关闭向导的所有窗口
        /// </summary>
        public static Button cancel_button()
        {
            Button but_Cancel = new Button();
            but_Cancel.Location = new Point(747, 546);
            but_Cancel.Name = "but_Cancel";
            but_Cancel.Size = new Size(75, 23);
            but_Cancel.TabIndex = 6;
            but_Cancel.Text = "取消";
            but_Cancel.Click += delegate { close_all_work(); };
            return but_Cancel;
        }

        /// <summary>
        /// system.ini 的服务器列表(iplist)放进选择框
        /// </summary>
        public static void ip_items(ComboBox combox_ip)
        {
            IniFile ini_file1 = new IniFile(Application.StartupPath + "\\system.ini");
            string[] ipglist = ini_file1.IniReadValue("system", "iplist").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
            combox_ip.Items.Clear();
            for (int i = 0; i < ipglist.Length; i++)
            {
                combox_ip.Items.Add(ipglist[i].Trim());
            }
        }

        private void Db_Sync_Work_info_Form_Load(object sender, EventArgs e)
        {
            txt_taskname.Text = SyncController.edit_work_name.Trim();
        }

        private void but_back_Click(object sender, EventArgs e)
        {
            Form fm = Application.OpenForms["Db_Sync_Create_Work_Remote_Form"];
            if (fm != null)
            {
                fm.Visible = true;
            }
            this.Visible = false;
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            string taskname = txt_taskname.Text.Trim();
            if (taskname == "")
            {
                MessageBox.Show("对不起,请填写任务名称!", SyncController.appTitle.Trim());
                return;
            }
            int kind = Math.Max(source_kind(), 0);

            IniFile guide = new IniFile(CommClass.TaskconfigFilePath + "Guide~TMP.ini");
            guide.IniWriteValue("task", "TaskName", taskname);
            guide.IniWriteValue("task", "Tasktype", work_kinds[kind, 1]);
            guide.IniWriteValue("task", "_Tasktype", work_kinds[kind, 1]);
            guide.IniWriteValue("task", "Datatype", work_kinds[kind, 2]);
            guide.IniWriteValue("Task", "Createdate", DateTime.Now.ToString());
            System.IO.File.Copy(CommClass.TaskconfigFilePath + "Guide~TMP.ini", CommClass.TaskconfigFilePath + "Task_" + taskname + ".ini", true);

            //任务列表里每个名称前后都带[*1sp1*]
            IniFile system = new IniFile(Application.StartupPath + "\\system.ini");
            string tasklist = system.IniReadValue("system", "task");
            if (tasklist.IndexOf("[*1sp1*]" + taskname + "[*1sp1*]") < 0)
            {
                system.IniWriteValue("system", "task", tasklist + "[*1sp1*]" + taskname + "[*1sp1*]");
            }

            Form work = Application.OpenForms[work_kinds[kind, 3]];
            if (work != null)
            {
                comm.loadTaskDgList((DataGridView)work.Controls["dataGridView1"], work_kinds[kind, 1], work_kinds[kind, 2]);
            }
            close_all_work();
        }

    }
}
