using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 服务器设置：树和列表显示 system.ini 的 iplist(Load_dg_tv1)，
    /// 添加经 ServerForm_Add、ServerForm_FTPset 两步写入 iplist，删除去掉树上选中的 IP
    /// </summary>
    public class ServerForm : Form
    {
        private IContainer components = null;
        private TreeView treeView1;
        private DataGridView dataGridView1;
        private LinkLabel link_add;
        private LinkLabel link_del;
        private SyncController _cnn = new SyncController();

        public ServerForm()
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
            this.treeView1 = new TreeView();
            this.dataGridView1 = new DataGridView();
            this.link_add = new LinkLabel();
            this.link_del = new LinkLabel();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(35, 140, 213);
            headerStyle.ForeColor = Color.White;
            // 
            // link_add
            // 
            this.link_add.AutoSize = true;
            this.link_add.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_add.LinkColor = Color.Black;
            this.link_add.Location = new Point(8, 10);
            this.link_add.Name = "link_add";
            this.link_add.Size = new Size(53, 12);
            this.link_add.TabIndex = 0;
            this.link_add.TabStop = true;
            this.link_add.Text = "添加服务器";
            this.link_add.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_add_LinkClicked);
            // 
            // link_del
            // 
            this.link_del.AutoSize = true;
            this.link_del.LinkBehavior = LinkBehavior.NeverUnderline;
            this.link_del.LinkColor = Color.Black;
            this.link_del.Location = new Point(90, 10);
            this.link_del.Name = "link_del";
            this.link_del.Size = new Size(53, 12);
            this.link_del.TabIndex = 1;
            this.link_del.TabStop = true;
            this.link_del.Text = "删除服务器";
            this.link_del.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_del_LinkClicked);
            // 
            // treeView1
            // 
            this.treeView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.treeView1.BackColor = Color.FromArgb(246, 252, 255);
            this.treeView1.HideSelection = false;
            this.treeView1.Location = new Point(5, 30);
            this.treeView1.Name = "treeView1";
            this.treeView1.Nodes.Add("服务器");
            this.treeView1.Size = new Size(160, 506);
            this.treeView1.TabIndex = 2;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView1.BackgroundColor = Color.FromArgb(236, 235, 231);
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Columns.Add("no", "序号");
            this.dataGridView1.Columns.Add("serverip", "服务器IP");
            this.dataGridView1.Columns.Add("role", "类型");
            this.dataGridView1.Columns.Add("protocol", "协议");
            this.dataGridView1.Columns.Add("port", "端口");
            this.dataGridView1.Columns[0].Width = 50;
            this.dataGridView1.Columns[1].Width = 150;
            this.dataGridView1.Location = new Point(170, 30);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new Size(507, 506);
            this.dataGridView1.TabIndex = 3;
            // 
            // ServerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(680, 541);
            this.Controls.Add(this.link_add);
            this.Controls.Add(this.link_del);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ServerForm";
            this.Text = "ServerForm";
            this.Load += new EventHandler(this.ServerForm_Load);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ServerForm_Load(object sender, EventArgs e)
        {
            _cnn.Load_dg_tv1(this.dataGridView1, this.treeView1);
            this.treeView1.ExpandAll();
        }

        private void link_add_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new ServerForm_Add().Show();
        }

        private void link_del_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //只能删除树上选中的服务器IP(根节点不是IP)
            if (this.treeView1.SelectedNode == null || this.treeView1.SelectedNode.Parent == null)
            {
                MessageBox.Show("请选择要删除的服务器!", SyncController.appTitle);
                return;
            }
            _cnn.ServerForm_del_server_info(this.treeView1);
            _cnn.Load_dg_tv1(this.dataGridView1, this.treeView1);
            this.treeView1.ExpandAll();
        }
    }
}
