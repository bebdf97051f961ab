/*
 * A dialog that lists the drives of a remote server over TCP and loads folder contents only when a
 * node is expanded. Loading that content is handed to Remote_TreeViewInFoLoad. The user checks one
 * node, and its full path is rebuilt from its ancestors into the static remotepath. OK copies that
 * path into TargetTextBox. The caller must set combox_ip, ChooseFile and TargetTextBox before
 * showing the form, because Load reads them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;

namespace sytemex
{
    public class Remote_Dir_Form : Form
    {
        private IContainer components;
        private TreeView treeView1;
        private Label label3;
        private PictureBox pictureBox8;
        private PictureBox pictureBox1;
        private Button button1;
        private Button button2;
        private ImageList imageList1;

        Remote_TreeViewInFoLoad rtv_load = new Remote_TreeViewInFoLoad();
        public ComboBox combox_ip = new ComboBox();
        public string _port = "";
        Tran_Client TranClient = new Tran_Client();
        SyncController PublicCnn = new SyncController();
        /// <summary>
        /// Static, so all instances share it and it keeps the last checked path after the form
        /// closes.
        /// </summary>
        public static string remotepath = "";
        public bool ChooseFile = false;
        public TextBox TargetTextBox;

        private TreeNode _TN;
        private string parent_str = "";
        TcpClient TcClient;


        public Remote_Dir_Form()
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
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Remote_Dir_Form));
            this.treeView1 = new TreeView();
            this.label3 = new Label();
            this.pictureBox8 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.imageList1 = new ImageList(this.components);
            ((ISupportInitialize)(this.pictureBox8)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.BackColor = Color.FromArgb(246, 252, 255);
            this.treeView1.CheckBoxes = true;
            this.treeView1.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Indent = 18;
            this.treeView1.ItemHeight = 19;
            this.treeView1.Location = new Point(-2, 20);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowLines = false;
            this.treeView1.Size = new Size(245, 324);
            this.treeView1.TabIndex = 62;
            this.treeView1.AfterCheck += new TreeViewEventHandler(this.treeView1_AfterCheck);
            this.treeView1.BeforeExpand += new TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = SystemColors.Control;
            this.label3.Location = new Point(4, 5);
            this.label3.Name = "label3";
            this.label3.Size = new Size(137, 12);
            this.label3.TabIndex = 61;
            this.label3.Text = "目录在:192.168.1.201上";
            // 
            // pictureBox8
            // 
            this.pictureBox8.Image = ((Image)(resources.GetObject("pictureBox8.Image")));
            this.pictureBox8.Location = new Point(110, 8);
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.Size = new Size(203, 0);
            this.pictureBox8.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox8.TabIndex = 60;
            this.pictureBox8.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(-2, -1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(245, 21);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 63;
            this.pictureBox1.TabStop = false;
            // 
            // button1
            // 
            this.button1.BackColor = SystemColors.Control;
            this.button1.Location = new Point(97, 345);
            this.button1.Name = "button1";
            this.button1.Size = new Size(69, 20);
            this.button1.TabIndex = 64;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = SystemColors.Control;
            this.button2.Location = new Point(172, 345);
            this.button2.Name = "button2";
            this.button2.Size = new Size(69, 20);
            this.button2.TabIndex = 65;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "小图标 副本0副本.jpg");
            this.imageList1.Images.SetKeyName(1, "文件夹小图标 副  本.jpg");
            this.imageList1.Images.SetKeyName(2, "小图标副本.jpg");
            this.imageList1.Images.SetKeyName(3, "00副本.jpg");
            // 
            // Remote_Dir_Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(243, 369);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox8);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "Remote_Dir_Form";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "远程机目录选择";
            this.Load += new EventHandler(this.Remote_Dir_Form_Load);
            ((ISupportInitialize)(this.pictureBox8)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Remote_Dir_Form_Load(object sender, EventArgs e)
        {
            // This is copied before the first expansion so that the loader knows whether to offer
            // files as well as folders.
            rtv_load.ChooseFile = ChooseFile;
            label3.Text = "目录在服务器:" + combox_ip.Text.Trim() + "上";
            but_connect(treeView1, combox_ip.Text.Trim(), _port);
        }

        public void but_connect(TreeView tv, string serverip, string _port)
        {
            string client_log = "";
            try
            {
                tv.Nodes.Clear();
                tv.Nodes.Add(serverip);
                tv.Nodes[0].ImageIndex = 2;
                tv.Nodes[0].SelectedImageIndex = 2;
                // The connection uses SyncController.port rather than the _port argument.
                TcClient = TranClient.ConnectNet(serverip.Trim(), SyncController.port);

                if (TcClient.Client.Connected == true)
                {
                    string infostr = TranClient.Get_Ret_Info(TcClient, SyncController.ProcessSendTitle("[RequestDriverList]", "dri"), ref client_log);
                    // The drive reply is a '*'-separated list.
                    string[] infostrarry = infostr.Split('*');
                    for (int ii = 0; ii < infostrarry.Length; ii++)
                    {
                        // Skips blank entries and any entry whose upper-cased text contains 'A'.
                        if (infostrarry[ii].Trim() != "" & infostrarry[ii].ToString().ToUpper().IndexOf("A") < 0)
                        {
                            //盘符去掉末尾的分隔符("C:\" 显示为 "C:"，Mono 上的根目录 "/" 显示为空)，展开时再加上分隔符
                            tv.Nodes[0].Nodes.Add("本地磁盘 (" + infostrarry[ii].ToString().TrimEnd('\\', '/') + ")");
                            // The dummy child "o" gives the node an expand glyph, so BeforeExpand
                            // fires and can load the real contents.
                            tv.Nodes[0].LastNode.Nodes.Add("o");
                        }
                    }
                    tv.Nodes[0].Expand();
                }

            }
            catch (Exception ex)
            {
                // A failure, such as a refused connection, is only logged, and the tree keeps just
                // the server root.
                SyncController.write_log(ex.Message.ToString());
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (remotepath.Trim() == "")
            {
                MessageBox.Show("对不起,请选择一个目录!", "提示");
                return;
            }
            // Without a TargetTextBox, OK leaves the form open.
            if (TargetTextBox != null)
            {
                TargetTextBox.Text = remotepath.Trim();
                this.Close();
            }
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            rtv_load.tv_BeforeExpand(e.Node, treeView1, combox_ip, _port);
        }

        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Checked == true)
            {
                // Unchecking the previous node keeps a single checked node. The AfterCheck it
                // raises has Checked false and is ignored here.
                if (_TN != null)
                {
                    _TN.Checked = false;
                    _TN = e.Node;
                }
                else
                {
                    _TN = e.Node;
                }
                // This is reset first because get_parent prepends to parent_str.
                parent_str = "";
                get_parent(e.Node, treeView1);
                parent_str = parent_str.Trim();
                if (parent_str.Trim() != "")
                {
                    // Example: checking "docs" under "sub" under "本地磁盘 (C:)" gives parent_str
                    // "C:\sub\" and remotepath "C:\sub\docs". Drives and the root never get here,
                    // because their parent_str stays empty.
                    remotepath = parent_str.Trim() + e.Node.Text.Trim();
                }

            }
        }
        private void get_parent(TreeNode node, TreeView tv1)
        {
            TreeNode _node = node.Parent;
            if (_node != null && tv1.TopNode != null)
            {
                // The climb stops at the server root, which is matched by its text.
                if (_node.Text != tv1.Nodes[0].Text)
                {
                    if (_node.Text.IndexOf("本地磁盘") >= 0 || _node.Text.IndexOf("可移动磁盘") >= 0)
                    {
                        // "本地磁盘 (C:)" becomes " C:" and then " C:\…". The Trim below removes the
                        // leading space.
                        parent_str = _node.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + "\\" + parent_str;

                    }
                    else
                    {
                        parent_str = _node.Text + "\\" + parent_str;
                    }
                    parent_str = parent_str.Trim();
                    // Recursion ends at a drive node, so the path starts at the drive.
                    if (_node.Text.IndexOf("本地磁盘") < 0 && _node.Text.IndexOf("可移动磁盘") < 0)
                    {
                        get_parent(_node, tv1);
                    }
                }
            }
        }
    }
}
