/*
 * Builds a lazily expanded folder tree of the local drives and a matching drive table. Form_Load
 * creates a root node named after the IP from ServerT with role '主机', then one child per drive,
 * plus a grid row with the drive's type, format, used and free size. Each drive or folder node
 * gets a dummy child "o" so it shows an expand glyph. When a node is about to expand,
 * tv_BeforeExpand works out its full path and Add_Node_Dir_File swaps the dummy for the real
 * subfolders. The path comes from node texts collected by get_parent into the shared field
 * parent_str, which must be cleared before each walk.
 */
using System;
using System.Windows.Forms;

public class Local_TreeViewInFoLoad
{
    private Tran_Client send = new Tran_Client();
    private cnn public_class = new cnn();
    /// <summary>
    /// Accumulates the folder path that get_parent builds upward from a node, such as
    /// "C:\Windows\"; it is shared between calls, so it is reset before each walk.
    /// </summary>
    private string parent_str = "";
    public Local_TreeViewInFoLoad()
    {
    }
    /// <summary>
    /// 显示树状图
    /// </summary>
    public void Form_Load(TreeView tv, DataGridView dg2)
    {
        // Any exception is only logged, so a failure partway through leaves the tree and grid
        // holding whatever was already added.
        try
        {
            local local_c = new local();
            string local_ip = local_c.GetFieldValue("select top 1 serverip from ServerT where role='主机'", "serverip");
            if (local_ip.Trim() != "")
            {
                // The root node's text is the server IP, and get_parent compares parent texts
                // against it to know where a path ends.
                tv.Nodes.Add(local_ip);
                tv.Nodes[0].ImageIndex = 2;
                tv.Nodes[0].SelectedImageIndex = 2;
                string[] drives = System.IO.Directory.GetLogicalDrives();//获取盘符
                // j counts the rows this call has added and indexes them from 0, so the values
                // land in the new rows only when dg2 starts empty.
                int j = 0;
                foreach (var s in drives)
                {
                    // Skips any drive whose root string contains "A" in either case, such as
                    // "A:\".
                    if (s.ToUpper().IndexOf("A") >= 0)
                        continue;
                    // Keeps only the drive letter, so "C:\" becomes "C".
                    string a = s.Trim().Substring(0, 1);
                    System.IO.DriveInfo drive = new System.IO.DriveInfo(a);
                    if (drive.DriveType.ToString().ToLower().Trim().IndexOf("cdrom") >= 0)
                        continue;
                    dg2.Rows.Add();
                    dg2.Rows[j].Cells[0].Value = a + "盘";
                    if (drive.DriveType.ToString().ToLower().Trim().IndexOf("removable") >= 0)
                        dg2.Rows[j].Cells[1].Value = "可移动磁盘";
                    else
                        dg2.Rows[j].Cells[1].Value = "本地磁盘";
                    // A drive that is not ready still gets its name and type row, but its format,
                    // used and free cells stay empty; used is total minus free bytes.
                    if (drive.IsReady)
                    {
                        dg2.Rows[j].Cells[2].Value = drive.DriveFormat.ToString();
                        dg2.Rows[j].Cells[3].Value = public_class._size((drive.TotalSize - drive.TotalFreeSpace).ToString());
                        dg2.Rows[j].Cells[4].Value = public_class._size(drive.TotalFreeSpace.ToString());
                    }
                    j = j + 1;
                    if (drive.DriveType.ToString().ToLower().Trim().IndexOf("removable") >= 0)
                    {
                        tv.Nodes[0].Nodes.Add("可移动磁盘 (" + s.Replace("\\", "") + ")");
                        // This dummy child only makes the node expandable; Add_Node_Dir_File
                        // clears it when the node is first expanded.
                        tv.Nodes[0].LastNode.Nodes.Add("o");
                    }
                    else
                    {
                        tv.Nodes[0].Nodes.Add("本地磁盘 (" + s.Replace("\\", "") + ")");
                        tv.Nodes[0].LastNode.Nodes.Add("o");
                    }
                }
                tv.Nodes[0].Expand();//自动展开根节点 
            } //end if
            else
            {
                System.Windows.Forms.MessageBox.Show("对不起您还未设置本地服务器ip,请设置本地服务器ip地址!", "安全管理平台提示");
            }
        }
        catch (Exception e)
        {
            cnn.write_log(e.Message.ToString());
        }
    }
    /// <summary>
    /// 显示目录和文件
    /// </summary>
    private void Add_Node_Dir_File(TreeNode node, string path, TreeView tv1)
    {
        try
        {

            // Selecting the node lets the following lines act on it. GetDirectories runs before
            // Clear, so if listing fails the dummy child stays and the error is only logged.
            tv1.SelectedNode = node;
            string[] dirs = System.IO.Directory.GetDirectories(path);
            tv1.SelectedNode.Nodes.Clear();
            foreach (string d in dirs)
            {
                if (d.ToLower().IndexOf("system volume information") >= 0)
                    continue;
                // path ends with "\", so removing it leaves the bare folder name: "C:\Windows"
                // with path "C:\" gives "Windows", which get_parent later joins back into a path.
                tv1.SelectedNode.Nodes.Add(d.Replace(path, ""));
                tv1.SelectedNode.LastNode.ImageIndex = 1;
                tv1.SelectedNode.LastNode.SelectedImageIndex = 1;
                // A new child is checked when its parent is checked, or when its full path appears
                // anywhere in cnn.edit_work_source_path.
                if (node.Checked)
                    tv1.SelectedNode.LastNode.Checked = true;
                if (cnn.edit_work_source_path.IndexOf(d.Trim()) >= 0)
                    tv1.SelectedNode.LastNode.Checked = true;
                try
                {
                    // A dummy child is added only when the folder has subfolders; a folder that
                    // refuses listing gets none and cannot be expanded.
                    if (System.IO.Directory.GetDirectories(d).Length > 0)
                    {
                        tv1.SelectedNode.LastNode.Nodes.Add("o");
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
        catch (Exception e)
        {
            cnn.write_log(e.Message.ToString());
        }

    }
    /// <summary>
    ///  递归本地磁盘（盘）节点
    /// </summary>
    public void get_parent(TreeNode node, TreeView tv1)
    {
        try
        {

            // Prepends each ancestor's text to parent_str. Example: for "System32" under "Windows"
            // under "本地磁盘 (C:)", the first step gives "Windows\", then the drive step gives
            // "C:\Windows\".
            TreeNode parent_node = node.Parent;
            if (parent_node != null)//判断父节点是否不等于空
            {
                if (tv1.TopNode != null) //判断展开tv所有节点，如果不等null
                {
                    // Stops at the root IP node, which is not part of any path.
                    if (parent_node.Text != tv1.Nodes[0].Text)
                    {
                        if (parent_node.Text.IndexOf("本地磁盘") >= 0 || parent_node.Text.IndexOf("可移动磁盘") >= 0)
                        {
                            parent_str = parent_node.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + @"\" + parent_str;
                        }
                        else
                            parent_str = parent_node.Text + @"\" + parent_str;
                        parent_str = parent_str.Trim();
                        // Recursion ends once a drive node has been added, so parent_str then
                        // begins with the drive letter.
                        if (parent_node.Text.IndexOf("本地磁盘") < 0 && (parent_node.Text.IndexOf("可移动磁盘") < 0))
                        {
                            get_parent(parent_node, tv1);

                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            cnn.write_log(e.Message.ToString());
        }
    }
    /// <summary>
    /// 点击节点时展开目录和文件
    /// </summary>
    public void tv_BeforeExpand(TreeNode tn, TreeView tv)
    {
        try
        {
            string path;

            // Drive nodes are labelled like "本地磁盘 (C:)"; the label and brackets are stripped to
            // reach the drive root.
            if (tn.Text.IndexOf("本地磁盘") >= 0 || tn.Text.IndexOf("可移动磁盘") >= 0)
            {
                path = tn.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "") + @"\";
                Add_Node_Dir_File(tn, path, tv);
            } //end if
            else
            {
                // get_parent adds to parent_str, so it must start empty for each expansion.
                parent_str = "";
                get_parent(tn, tv);
                // An empty result means no drive or folder above this node added anything, so
                // nothing is listed.
                if (parent_str.Trim() != "")
                {
                    path = parent_str + tn.Text + @"\";
                    Add_Node_Dir_File(tn, path, tv);
                }
            }
        }
        catch (Exception e)
        {
            cnn.write_log(e.Message.ToString());
        }


    }
}
