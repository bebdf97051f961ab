/*
 * Fills a WinForms tree and grid with a remote machine's drives and folders. Each public method
 * clears a static result list on Tran_Client, sends a bracketed command through the shared send
 * instance, then reads that list, so it relies on Start_Send having filled the list by the time it
 * returns. but_connect builds the root and drive nodes. tv_BeforeExpand turns a node into a path,
 * using get_parent to walk up into the shared parent_str field, and Add_Node_Dir_File replaces the
 * node's placeholder children with the returned folders. Exceptions are logged through
 * cnn.write_log, not rethrown.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// 载入远程机器的资源树状类
/// </summary>
public class Remote_TreeViewInFoLoad
{
   
    private Tran_Client send = new Tran_Client();                //发送命令给远程机器，并接受返回值
    /// <summary>
    /// Built right to left by get_parent, so tv_BeforeExpand resets it before each walk; otherwise
    /// the previous path would stay as a prefix.
    /// </summary>
    private string parent_str = "";                                        //往上找父节点的缓存变量

    /// <summary>
    /// 远程连接机器，load目录结构程序块
    /// </summary>
    /// <param name="tv">树状控件</param>
    /// <param name="combox_ip">ip连接地址</param>
    /// <param name="_port">端口</param>
    public  void but_connect(TreeView tv,ComboBox combox_ip,string _port)
    {
        try
        {
            tv.Nodes.Clear();
            tv.Nodes.Add(combox_ip.Text.Trim());
            tv.Nodes[0].ImageIndex = 2;
            tv.Nodes[0].SelectedImageIndex = 2;
            // Cleared before sending so entries left by an earlier command are not read back as
            // drives.
            Tran_Client.info_list.Clear();
            send.Start_Send(combox_ip.Text.Trim(),_port, "[get_driver]");

           for (int i = 0; i < Tran_Client.info_list.Count; i++)
            {
                // Entries whose upper-cased text contains A are skipped, so "A:\" is dropped while
                // "C:\" becomes the node "本地磁盘 (C:)".
                if (Tran_Client.info_list[i].ToString().ToUpper().IndexOf("A") < 0)
                {
                    tv.Nodes[0].Nodes.Add("本地磁盘 (" + Tran_Client.info_list[i].ToString().Replace("\\", "") + ")");
                    // Placeholder child that gives the drive an expand glyph; Add_Node_Dir_File
                    // clears it when real folders load.
                    tv.Nodes[0].LastNode.Nodes.Add("o");     
                }    
            }
            tv.Nodes[0].Expand();
        }
        catch (Exception err)
        {
            cnn.write_log(err.Message.ToString());
        }
    
    
    }

    public void load_remote_driver(ComboBox combox_ip, string _port, DataGridView dg)
    {
        try
        {
            Tran_Client.Driver_info_list.Clear();
            send.Start_Send(combox_ip.Text.Trim(), _port, "[get_driver]");

            for (int i = 0; i < Tran_Client.Driver_info_list.Count; i++)
            {
                string sss = Tran_Client.Driver_info_list[i].ToString();
                // Each entry has the form path[type]…[driveformat]…[use_space]…[freespace]…, and
                // the added 6, 13 and 11 are the tag lengths;
                // "C:\[type]Fixed[driveformat]NTFS[use_space]10[freespace]5" gives C:\, Fixed,
                // NTFS, 10 and 5.
                string driver_path = sss.Substring(0, sss.IndexOf("[type]"));
                string driver_type = sss.Substring(sss.IndexOf("[type]") + 6, sss.IndexOf("[driveformat]") - sss.IndexOf("[type]") - 6);
                string driver_driveformat = sss.Substring(sss.IndexOf("[driveformat]") + 13, sss.IndexOf("[use_space]") - sss.IndexOf("[driveformat]") - 13);
                string driver_use_space = sss.Substring(sss.IndexOf("[use_space]") + 11, sss.IndexOf("[freespace]") - sss.IndexOf("[use_space]") - 11);
                string driver_free_space = sss.Substring(sss.IndexOf("[freespace]") + 11);
                // Rows[i] is the row just added only when the grid held no rows before the loop.
                dg.Rows.Add();
                dg.Rows[i].Cells[0].Value = driver_path.Replace(":", "").Replace("\\","") + "盘";
                dg.Rows[i].Cells[1].Value = driver_type;
                dg.Rows[i].Cells[2].Value = driver_driveformat;
                dg.Rows[i].Cells[3].Value = driver_use_space;
                dg.Rows[i].Cells[4].Value = driver_free_space;
            }
        }
        catch (Exception err)
        {
            cnn.write_log(err.Message.ToString());
        }
    
    }

    /// <summary>
    /// 加载子节点和文件
    /// </summary>
    /// <param name="node"></param>
    /// <param name="path"></param>
    /// <param name="tv1"></param>
    /// <param name="combox_ip"></param>
    /// <param name="_port"></param>
    public  void Add_Node_Dir_File(TreeNode node,string path,TreeView tv1, ComboBox combox_ip, string _port)
    {
        try
        {
        
            tv1.SelectedNode = node;
             Tran_Client.info_list.Clear();
            send.Start_Send(combox_ip.Text.Trim(), _port, "[get_path_dir]" + path);
            // Clearing after the send removes the placeholder "o" and any children from an earlier
            // expand.
            tv1.SelectedNode.Nodes.Clear();               
                       for (int i = 0; i < Tran_Client.info_list.Count; i++)
                      {
                          string dir_name = Tran_Client.info_list[i].ToString().Trim();

                          if (dir_name.ToLower().IndexOf("system volume information") < 0)//排除系统自带目录
                          {
                              
                              int flag = 0;
                              // The marker counts only after the first character; it is stripped
                              // and later makes the folder get its own placeholder child.
                              if (dir_name.Trim().IndexOf("[exists_dir_o]") > 0)
                              {
                                  flag = 1;
                                  dir_name = dir_name.Replace("[exists_dir_o]", "");                         
                              }
                              // The request path is stripped in its given, upper and lower case,
                              // so path "C:\" and entry "C:\Windows" give the node "Windows".
                              tv1.SelectedNode.Nodes.Add(dir_name.Replace(path, "").Replace(path.ToUpper(), "").Replace(path.ToLower(), ""));
                              tv1.SelectedNode.LastNode.ImageIndex = 1;
                              tv1.SelectedNode.LastNode.SelectedImageIndex = 1;
                              if (node.Checked)
                                  tv1.SelectedNode.LastNode.Checked = true;

                              // Substring test: any folder whose full name appears inside
                              // cnn.edit_work_remote_path starts checked.
                              if (cnn.edit_work_remote_path.IndexOf(dir_name.Trim()) >= 0)
                               {
                                   tv1.SelectedNode.LastNode.Checked = true;
                               }
                              //如果是[exists_dir_o]标识符，则产生假子节点
                              if (flag == 1)
                              {
                                  tv1.SelectedNode.LastNode.Nodes.Add("o");
                              }

                          }

                      }

         
        }
        catch (Exception err)
        {
            cnn.write_log(err.Message.ToString());
        }
    }

    /// <summary>
    /// 获取当期目录节点的父节点全部--递归--往上直到取得 1 主节点 2 驱动器
    /// </summary>
    /// <param name="node">选中的目录节点</param>
    /// <param name="tv1">树状控件</param>

    public void get_parent(TreeNode node,TreeView tv1)
    {
        try
        {
            TreeNode node_parent = node.Parent;

            if (node_parent != null && tv1.TopNode != null)
            {
                // Stops at the root, whose text is the IP, so the machine name never enters the
                // path.
                if (node_parent.Text != tv1.Nodes[0].Text)//非根节点
                {
                    if (node_parent.Text.IndexOf("本地磁盘") >= 0 || node_parent.Text.IndexOf("可移动磁盘") >= 0)//驱动器
                    {
                        // For root > 本地磁盘 (C:) > Windows > System32, expanding System32 yields
                        // "Windows\" and then, after the trim below, "C:\Windows\".
                        parent_str = node_parent.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + "\\" + parent_str;
                    }
                    else
                        parent_str = node_parent.Text + "\\" + parent_str;

                    parent_str = parent_str.Trim();

                    // Recursion ends at a drive node, because its letter already begins the path.
                    if (node_parent.Text.IndexOf("本地磁盘") < 0 && node_parent.Text.IndexOf("可移动磁盘") < 0)
                    {
                        get_parent(node_parent, tv1);
                    }

                }

            }
        }
        catch (Exception err)
        {
            cnn.write_log(err.Message.ToString());
        }
    }

    public void tv_BeforeExpand(TreeNode tn,TreeView tv,ComboBox combox_ip,string _port)
    {
        try
        {
            string node_path;
            if (tn.Text.IndexOf("本地磁盘") >= 0 || tn.Text.IndexOf("可移动磁盘") >= 0)
            {
                node_path = tn.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + "\\";
                Add_Node_Dir_File(tn, node_path.Trim(), tv, combox_ip, _port);
            }
            else
            {
                
                parent_str = "";
                get_parent(tn, tv);
                // An empty result means no drive ancestor was found, for example a non-drive node
                // directly under the root, so nothing is loaded.
                if (parent_str.Trim() != "")
                {
                    node_path = parent_str + tn.Text + "\\";
                    Add_Node_Dir_File(tn, node_path.Trim(), tv, combox_ip, _port);
                }
            }

        }
        catch (Exception err)
        {
            cnn.write_log(err.Message.ToString());
        }
    
    }
}
