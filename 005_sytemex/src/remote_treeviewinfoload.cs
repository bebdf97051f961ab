/*
 * Fills a TreeView and a DataGridView with a remote machine's drives, folders and files by sending
 * bracketed commands through Tran_Client and parsing the replies. but_connect lists the drives
 * under a root node named after the IP, and gives each drive a placeholder child "o" so it can be
 * expanded. When a node is expanded, tv_BeforeExpand rebuilds its full remote path, using
 * get_parent to collect ancestor names in the parent_str field. Add_Node_Dir_File then replaces
 * the node's children with the listing for that path. Errors are written to the sync log instead
 * of being raised.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;



    public class Remote_TreeViewInFoLoad
    {

        TcpClient TcClient;                           //建立一个TcpClient对象
        /// <summary>
        /// When true, Add_Node_Dir_File also requests the files of a path and adds them after its
        /// folders.
        /// </summary>
        public bool ChooseFile = false;
        Tran_Client send = new Tran_Client();

        Tran_Client TranClient = new Tran_Client();     //发送文件树目录给客户端
 

        SyncController PublicCnn = new SyncController();

        /// <summary>
        /// Path prefix that get_parent builds across its recursive calls; tv_BeforeExpand resets it
        /// before each use.
        /// </summary>
        string parent_str = "";


        //驱动面板
        public void but_connect(TreeView tv, ComboBox combox_ip, string _port)
        {
            try
            {
                tv.Nodes.Clear();

                tv.Nodes.Add(combox_ip.Text.Trim());
                // The root node shows the IP text with image 2.
                tv.Nodes[0].ImageIndex = 2;  
                tv.Nodes[0].SelectedImageIndex = 2;  

                // Cleared first so that drives from an earlier request are not listed again.
                Tran_Client.info_list.Clear(); 
                send.Start_Send(combox_ip.Text.Trim(),_port, "[get_driver]");
                for (int i = 0; i < Tran_Client.info_list.Count; i++)
                {
                    // Entries containing "A" in upper case are skipped; "C:\" is kept and shown as
                    // "本地磁盘 (C:)" once its backslash is removed.
                    if (Tran_Client.info_list[i].ToString().ToUpper().IndexOf("A") < 0)
                    {
                        tv.Nodes[0].Nodes.Add("本地磁盘 (" + Tran_Client.info_list[i].ToString().Replace("\\", "") + ")");
                        // This placeholder gives the drive an expand box, and it is cleared when
                        // the node's real contents are loaded.
                        tv.Nodes[0].LastNode.Nodes.Add("o"); 
                    }
                }
                tv.Nodes[0].Expand();
            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()) ;
            }
        }
        //到服务器上取磁盘分区属性
        public void load_remote_driver(ComboBox combox_ip, string _port, DataGridView dg)
        {
            try
            { 
                Tran_Client.Driver_info_list.Clear();
                //removeable,localdisk,NetworkDrive,CDRom 
                send.Start_Send(combox_ip.Text.Trim(), _port, "[get_driver]");
                for (int i = 0; i < Tran_Client.Driver_info_list.Count; i++)
                {
                    string perstr = Tran_Client.Driver_info_list[i].ToString();
                    // Each entry reads name[type]t[driveformat]f[use_space]u[freespace]s, and 6,
                    // 13 and 11 are the tag lengths.
                    // "C:\[type]Fixed[driveformat]NTFS[use_space]10[freespace]20" fills a row with
                    // "C盘", "Fixed", "NTFS", "10" and "20".
                    string driver_name = perstr.Substring(0, perstr.IndexOf("[type]"));
                    string typeinfo = perstr.Substring(perstr.IndexOf("[type]") + 6, perstr.IndexOf("[driveformat]") - perstr.IndexOf("[type]") - 6);
                    string driveformat = perstr.Substring(perstr.IndexOf("[driveformat]") + 13, perstr.IndexOf("[use_space]") - perstr.IndexOf("[driveformat]") - 13);
                    string use_space = perstr.Substring(perstr.IndexOf("[use_space]") + 11, perstr.IndexOf("[freespace]") - perstr.IndexOf("[use_space]") - 11);
                    string freespace = perstr.Substring(perstr.IndexOf("[freespace]") + 11);

                    dg.Rows.Add();
                    dg.Rows[i].Cells[0].Value = driver_name.Replace(":", "").Replace("\\", "") + "盘";
                    dg.Rows[i].Cells[1].Value = typeinfo;
                    dg.Rows[i].Cells[2].Value = driveformat;
                    dg.Rows[i].Cells[3].Value = use_space;
                    dg.Rows[i].Cells[4].Value = freespace; 
                } 
            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()) ;
            }
        }


       
    #region 加入文件树
        public void Add_Node_Dir_File(TreeNode node, string path, TreeView tv1, ComboBox combox_ip, string _port)
        {
            try
            {
                // The node is selected first because every later addition goes through
                // tv1.SelectedNode.
                tv1.SelectedNode = node;

                string UIDname = "";
                //创建对象
                TcClient = TranClient.ConnectNet(combox_ip.Text.Trim(), SyncController.port);       //制定要打开的端口


                // The connection uses SyncController.port. The children, including any "o"
                // placeholder, are cleared, then the folder list for "f" plus the path is
                // requested and split on '*'.
                if (TcClient.Client.Connected)
                {
                    //  获取目录树
                    tv1.SelectedNode.Nodes.Clear();
                    string lists = TranClient.Get_Ret_Info(TcClient, SyncController.ProcessSendTitle("[RequestDirList]", "f" + path), ref UIDname);
                    foreach (string dirs in lists.Split('*'))
                    {
                        string dfh = dirs.ToString().Trim();
                        // Blank entries and System Volume Information are left out.
                        if (dfh != "" && dfh.ToLower().IndexOf("system volume information") < 0)
                        {
                            int exists_dir_o = 0;
                            // A "[exists_dir_o]" marker means the folder has subfolders; the
                            // marker is stripped and the new node gets an "o" placeholder so it
                            // can be expanded later.
                            if (dfh.Trim().IndexOf("[exists_dir_o]") > 0)
                            {
                                exists_dir_o = 1;
                                dfh = dfh.Replace("[exists_dir_o]", "");
                            }

                            // The parent path is stripped as given, in upper case and in lower
                            // case, so only the leaf name is shown. A server under Mono joins the
                            // name to the path with "/", which is stripped too.
                            tv1.SelectedNode.Nodes.Add(dfh.Replace(path, "").Replace(path.ToUpper(), "").Replace(path.ToLower(), "").TrimStart('/'));  
                            // Folders use image 1 and files use image 3.
                            tv1.SelectedNode.LastNode.ImageIndex = 1; 
                            tv1.SelectedNode.LastNode.SelectedImageIndex = 1; 

                            // A child of a checked node starts out checked.
                            if (node.Checked)
                                tv1.SelectedNode.LastNode.Checked = true;

                            if (exists_dir_o == 1)
                                tv1.SelectedNode.LastNode.Nodes.Add("o");

                        }
                    }
                }

                //获取文件
                if (ChooseFile)
                {
                    // A second connection is opened for the file list.
                    TcClient = TranClient.ConnectNet(combox_ip.Text.Trim(), SyncController.port);       //制定要打开的端口
                     
                    if (TcClient.Client.Connected)
                    {
                        string liststr = TranClient.Get_Ret_Info(TcClient, SyncController.ProcessSendTitle("[RequestFilesList]", "f" + path), ref UIDname);
                        foreach (string dirs in liststr.Split('*'))
                        {
                            string dfh = dirs.ToString().Trim();
                            if (dfh.ToLower().IndexOf("system volume information") < 0 && dfh.Trim() != "")
                            {
                                tv1.SelectedNode.Nodes.Add(dfh.Replace(path, "").Replace(path.ToUpper(), "").Replace(path.ToLower(), "").TrimStart('/'));  //名称
                                tv1.SelectedNode.LastNode.ImageIndex = 3;
                                tv1.SelectedNode.LastNode.SelectedImageIndex = 3;
                            }
                        }
                    }                   
                }

            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()); 
            }
        }
        #endregion
    #region 取得相对位置
        /// <summary>
        /// Walks up from node, prepending each ancestor's name and "\" to parent_str, and stops at
        /// a drive node or the root. For "b" under "a" under "本地磁盘 (C:)", parent_str becomes "a\"
        /// and then "C:\a\".
        /// </summary>
        public void get_parent(TreeNode node , TreeView tv1)
        {
            try
            {
                TreeNode parent_node = node.Parent;
                if (parent_node != null && tv1.TopNode != null)
                {
                    if (parent_node.Text != tv1.Nodes[0].Text)
                    {
                        // The drive text loses its label and parentheses, so "本地磁盘 (C:)" becomes
                        // "C:" after the Trim.
                        if (parent_node.Text.IndexOf("本地磁盘") >= 0 || parent_node.Text.IndexOf("可移动磁盘") >= 0)
                            parent_str = parent_node.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + "\\" + parent_str;
                        else
                            parent_str = parent_node.Text + "\\" + parent_str;
                        parent_str = parent_str.Trim();
                        if (parent_node.Text.IndexOf("本地磁盘") < 0 && parent_node.Text.IndexOf("可移动磁盘") < 0)
                        {
                            // Recursion continues only above non-drive nodes.
                            get_parent(parent_node , tv1);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()); 
            }
        }
        #endregion

    #region 树形列表菜单操作区
        //为列表内容加入文件选项
        public void tv_BeforeExpand(TreeNode tn,TreeView tv,ComboBox combox_ip,string _port)
        {
            try
            {
                //判断树是在根目录下添加(有可能是盘符，有可能是文件)
                if (tn.Text.IndexOf("本地磁盘") >= 0 || tn.Text.IndexOf("可移动磁盘") >= 0)
                {
                    //直接是盘符加入
                    //形成实际目录才后面的是盘符得要求
                    string disk = tn.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + "\\";
                    //Mono 上的根目录 "/" 盘符显示为空，请求 "/"(请求 "\" 时返回的 "\/usr" 这类路径 Mono 当作 UNC 路径打不开)
                    if (disk.Trim() == "\\")
                        disk = "/";
                    // A drive node is loaded from its root path, such as "C:\".
                    Add_Node_Dir_File(tn, disk.Trim(), tv, combox_ip, _port);

                }
                else
                {
                    //那就要找父亲将其结合，然后将结果返回
                    parent_str = "";
                    // parent_str must be empty before get_parent, because get_parent only prepends
                    // to it.
                    get_parent(tn , tv);
                    // An empty prefix means no ancestor between the node and the root was found,
                    // so nothing is loaded.
                    if (parent_str.Trim() != "")
                    {
                        // A prefix of "C:\a\" and a node "b" give "C:\a\b\".
                        string pathstr = parent_str + tn.Text + "\\";
                        Add_Node_Dir_File(tn, pathstr.Trim(), tv, combox_ip, _port);
                    }

                }
            }
            catch (Exception e)
            {
                SyncController.write_log(e.Message.ToString()); 
            }

        }

      #endregion
    }
