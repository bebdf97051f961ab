using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The client's jobs against a real TaskListen (in this process, on an ephemeral port that the
/// test gives the client as SyncController.port). The client dials every server on that one port,
/// so the task's master (127.0.0.1) and standby (127.0.0.2) both reach this one server, which takes
/// both roles; it keeps its own task-config folder with its copy of the task ini, as a server on
/// another host would. Message boxes are answered OK by a UI timer, as a user would click them.
/// </summary>
public class ClientJobsTests : ClientFormTests
{
    readonly string id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
    LanleTecServer server;

    public ClientJobsTests() : base("clientjobs")
    {
        SyncController.TaskDgwList.Clear();
        SystemIni(2, id);
    }

    protected override void StopServers()
    {
        foreach (TcpClient c in sytemex.CommClass.logTcpcHt.Values)
        {
            c.Close();
        }
        sytemex.CommClass.logTcpcHt.Clear();
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
        if (server != null)
        {
            server.Dispose();
        }
        // the server's SQL Server jobs keep their caches in <StartupPath>/log/<task>
        try { Directory.Delete(Path.Combine(Application.StartupPath, "log", "Task_" + id), true); } catch { }
    }

    // system.ini as the client writes it: n servers 127.0.0.1.. and the task ids
    void SystemIni(int servers, params string[] tasks)
    {
        string ips = "", list = "";
        for (int i = 1; i <= servers; i++) ips += "[*1sp1*]127.0.0." + i + "[*1sp1*]";
        foreach (string t in tasks) list += "[*1sp1*]" + t + "[*1sp1*]";
        File.WriteAllText(systemIni, "[system]\r\niplist=" + ips + "\r\ntask=" + list + "\r\n");
    }

    // a task ini as the wizard writes it, Task_<id>.ini in the given folder
    static void WriteTask(string dir, string taskid, string name, string tasktype, string datatype)
    {
        File.WriteAllText(dir + "Task_" + taskid + ".ini", "[task]\r\nTaskName=" + name + "\r\nTasktype=" + tasktype + "\r\n_Tasktype=" + tasktype
            + "\r\nDatatype=" + datatype + "\r\nCreatedate=2024-01-02\r\n[Master]\r\nMasterIP=127.0.0.1\r\nUser=sa\r\nPwd=pw\r\nSourceData=db1[*1sp1*]db2[*1sp1*]"
            + "\r\n[Remote]\r\nBackUpIP=127.0.0.2\r\n");
    }

    // the server's copy: no databases or target folder, so the SQL Server jobs that a start runs
    // there end at once (SQL Server can't run here)
    void WriteServerTask(string name, string tasktype, string datatype)
    {
        File.WriteAllText(server.Folder + "Task_" + id + ".ini", "[task]\r\nTaskName=" + name + "\r\nTasktype=" + tasktype + "\r\n_Tasktype=" + tasktype
            + "\r\nDatatype=" + datatype + "\r\n[Master]\r\nMasterIP=127.0.0.1\r\n[Remote]\r\nBackUpIP=127.0.0.2\r\n");
    }

    void StartServer()
    {
        server = new LanleTecServer();
        SyncController.port = server.Port.ToString();
    }

    static void WaitFor(Func<bool> done)
    {
        Stopwatch wait = Stopwatch.StartNew();
        while (!done() && wait.ElapsedMilliseconds < 10000)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    string ServerState()
    {
        return server.Ask("[RequestGetYqState]", "Task_" + id);
    }

    [Fact]
    public void EachWorkFormListsTheTasksOfItsTypeAndDataTypeUnderTheirNames()
    {
        SystemIni(2, id, "my1", "fs1", "fb1", "fh1");
        WriteTask(folder, id, "销售库同步", "1", "mssql");
        WriteTask(folder, "my1", "my1", "1", "mysql");
        WriteTask(folder, "fs1", "fs1", "1", "file");
        WriteTask(folder, "fb1", "fb1", "2", "file");
        WriteTask(folder, "fh1", "fh1", "3", "file");
        StartClient();

        Assert.Equal(new[] { "销售库同步" }, Column(Grid("Db_Sync_Work_Form"), 1));
        Assert.Equal(new[] { "my1" }, Column(Grid("Oracle_Work_Form"), 1));
        Assert.Equal(new[] { "fs1" }, Column(Grid("File_Sync_Work_Form"), 1));
        Assert.Equal(new[] { "fb1" }, Column(Grid("File_Backup_Work_Form"), 1));
        Assert.Equal(new[] { "fh1" }, Column(Grid("File_Hf_Work_Form"), 1));

        // the row keeps the task id: a click shows the properties from Task_<id>.ini
        Form work = Open("Db_Sync_Work_Form");
        ClickFirstRow(work);
        List<string> props = Column((DataGridView)work.Controls["dataGridView2"], 1);
        Assert.Equal("销售库同步", props[0]);
        Assert.Equal("db1,db2,", props[2]);
        Assert.Equal("127.0.0.2", props[3]);
    }

    [Fact]
    public void StartAndStopAskTheMasterAndTheStandbyAndFollowTheStateTheyAnswer()
    {
        WriteTask(folder, id, "销售库同步", "1", "mssql");
        // no server yet: the start stops at the master
        SyncController.port = "19901";
        StartClient();
        DataGridView dg = Grid("Db_Sync_Work_Form");
        dg.Rows[0].Cells[0].Value = true;
        Form work = Open("Db_Sync_Work_Form");
        Click(work, "link_start_LinkClicked");
        Assert.Equal(new[] { "确定要执行任务吗?", "对不起,无法与主机服务通信!" }, messages.ToArray());

        StartServer();
        WriteServerTask("销售库同步", "1", "mssql");
        messages.Clear();
        Click(work, "link_start_LinkClicked");
        Assert.Equal(new[] { "确定要执行任务吗?" }, messages.ToArray());
        // [RequestSQLServerSync] and [RequestJgServerStart] for Task_<id> set it running
        WaitFor(() => ServerState() == "start");
        Click(work, "link_start_LinkClicked");
        Assert.Equal("当前任务运行中...停止任务才能重新启动!", messages[messages.Count - 1]);

        messages.Clear();
        Click(work, "link_close_LinkClicked");
        Assert.Equal(new[] { "确定要停止任务吗?" }, messages.ToArray());
        Assert.Equal("stop", ServerState());
        Click(work, "link_close_LinkClicked");
        Assert.Equal("任务已经停止!", messages[messages.Count - 1]);
    }

    [Fact]
    public void EditAndDeleteRemoveTheTaskOnTheServersOnlyWhenItIsStopped()
    {
        StartServer();
        WriteTask(folder, id, "销售库同步", "1", "mssql");
        string serverCopy = server.Folder + "Task_" + id + ".ini";
        WriteServerTask("销售库同步", "1", "mssql");
        StartClient();
        Form work = Open("Db_Sync_Work_Form");
        Grid("Db_Sync_Work_Form").Rows[0].Cells[0].Value = true;

        // a running task is neither edited nor deleted
        Assert.Equal("start", server.Ask("[RequestYqStateServer]", "Task_" + id + "[1*sp*1]start"));
        Click(work, "linkLabel2_LinkClicked");
        Click(work, "link_del_LinkClicked");
        Assert.Equal(new[] { "当前任务运行中...停止任务才能编辑!", "确定要删除任务吗?", "当前任务运行中...停止任务才能删除!" }, messages.ToArray());
        Assert.Null(Open("Db_Sync_Work_Source_Form"));
        Assert.True(File.Exists(serverCopy));

        // stopped: the edit deletes it on the servers and opens the wizard on the task, its databases ticked
        Assert.Equal("stop", server.Ask("[RequestYqStateServer]", "Task_" + id + "[1*sp*1]stop"));
        Click(work, "linkLabel2_LinkClicked");
        WaitFor(() => !File.Exists(serverCopy));
        Form source = Open("Db_Sync_Work_Source_Form");
        Assert.Equal("127.0.0.1", Find<ComboBox>(source, "combox_ip").Text);
        Assert.Equal("sa", Find<TextBox>(source, "textBox1").Text);
        Assert.Equal(new object[] { "db1", "db2" }, Cast(Find<CheckedListBox>(source, "checkedListBox1").CheckedItems).ToArray());
        sytemex.Db_Sync_Work_info_Form.close_all_work();

        WriteServerTask("销售库同步", "1", "mssql");
        messages.Clear();
        Click(work, "link_del_LinkClicked");
        Assert.Equal(new[] { "确定要删除任务吗?" }, messages.ToArray());
        WaitFor(() => !File.Exists(serverCopy));
        Assert.False(File.Exists(folder + "Task_" + id + ".ini"));
        Assert.Equal("", new sytemex.IniFile(systemIni).IniReadValue("system", "task"));
        Assert.Equal(0, Grid("Db_Sync_Work_Form").RowCount);
    }

    static List<object> Cast(System.Collections.IEnumerable items)
    {
        List<object> list = new List<object>();
        foreach (object o in items) list.Add(o);
        return list;
    }

    [Fact]
    public void ThePickerBrowsesTheStandbysFoldersAndPutsTheChosenOneInTheTargetBox()
    {
        StartServer();
        StartClient();
        Form target = new sytemex.Db_Sync_Create_Work_Remote_Form();
        target.Show();
        Find<ComboBox>(target, "combox_ip").SelectedIndex = 1;

        List<string> drives = new List<string>();
        List<string> folders = new List<string>();
        List<string> subfolders = new List<string>();
        whenShown["Remote_Dir_Form"] = delegate (Form picker)
        {
            TreeView tv = Find<TreeView>(picker, "treeView1");
            Assert.Equal("127.0.0.2", tv.Nodes[0].Text);
            foreach (TreeNode n in tv.Nodes[0].Nodes) drives.Add(n.Text);
            // Mono's root "/" is the drive; the server lists its folders
            TreeNode root = tv.Nodes[0].Nodes[drives.IndexOf("本地磁盘 ()")];
            root.Expand();
            foreach (TreeNode n in root.Nodes) folders.Add(n.Text);
            TreeNode usr = root.Nodes[folders.IndexOf("usr")];
            usr.Expand();
            foreach (TreeNode n in usr.Nodes) subfolders.Add(n.Text);
            usr.Nodes[subfolders.IndexOf("local")].Checked = true;
            Find<Button>(picker, "button1").PerformClick();
        };
        Find<Button>(target, "button1").PerformClick();

        Assert.Contains("本地磁盘 ()", drives);
        Assert.Equal(Names("/"), folders);
        Assert.Equal(Names("/usr"), subfolders);
        string chosen = Find<TextBox>(target, "txt_remote_path").Text;
        Assert.Equal("\\usr\\local", chosen);
        Assert.True(Directory.Exists(chosen));

        Find<Button>(target, "but_next").PerformClick();
        sytemex.IniFile guide = new sytemex.IniFile(folder + "Guide~TMP.ini");
        Assert.Equal("127.0.0.2", guide.IniReadValue("Remote", "BackUpIP"));
        Assert.Equal("\\usr\\local", guide.IniReadValue("Remote", "TargetPath"));
    }

    [Fact]
    public void TheDatabaseBackupWizardTakesTheDataFolderOnTheMasterThroughThePicker()
    {
        // a data folder the picker lists whole (a busy /tmp is listed in part), removed with the server's caches
        string data = Path.Combine(Application.StartupPath, "log", "Task_" + id, "oradata"), sets = folder + "sets";
        Directory.CreateDirectory(data);
        Directory.CreateDirectory(sets);
        File.WriteAllText(data + "/users01.dbf", "users");
        File.WriteAllText(data + "/control01.ctl", "control");
        StartServer();
        StartClient();
        Form work = Open("Db_Backup_Work_Form");
        Click(work, "linkLabel1_LinkClicked_1");
        Form source = Open("Oracle_Backup_Work_Source_Form");
        Find<ComboBox>(source, "combox_ip").SelectedIndex = 0;
        Find<TextBox>(source, "textBox3").Text = "orcl";
        whenShown["Remote_Dir_Form"] = delegate (Form picker)
        {
            foreach (TreeNode drive in Find<TreeView>(picker, "treeView1").Nodes[0].Nodes)
            {
                if (drive.Text == "本地磁盘 ()")
                {
                    TreeNode node = drive;
                    foreach (string name in data.Trim('/').Split('/'))
                    {
                        node.Expand();
                        foreach (TreeNode n in node.Nodes) if (n.Text == name) node = n;
                    }
                    node.Checked = true;
                }
            }
            Find<Button>(picker, "button1").PerformClick();
        };
        Find<Button>(source, "button1").PerformClick();
        Find<Button>(source, "but_next").PerformClick();
        Form target = Open("Db_Sync_Create_Work_Remote_Form");
        Find<ComboBox>(target, "combox_ip").SelectedIndex = 1;
        Find<TextBox>(target, "txt_remote_path").Text = sets;
        Find<Button>(target, "but_next").PerformClick();
        Form info = Open("Db_Sync_Work_info_Form");
        Find<TextBox>(info, "txt_taskname").Text = id;
        Find<Button>(info, "but_ok").PerformClick();

        // the servers read <database>[*1sp1*]<data folder>
        Assert.Equal("orcl[*1sp1*]" + data.Replace('/', '\\'), new sytemex.IniFile(folder + "Task_" + id + ".ini").IniReadValue("Master", "SourceData"));

        // ticked and started from the work form's picture as a user does: the standby gets the data folder, then a change
        File.Copy(folder + "Task_" + id + ".ini", server.Folder + "Task_" + id + ".ini");
        DataGridView dg = Grid("Db_Backup_Work_Form");
        dg.CurrentCell = dg.Rows[0].Cells[0];
        dg.BeginEdit(false);
        ((IDataGridViewEditingCell)dg.CurrentCell).EditingCellFormattedValue = true;
        dg.NotifyCurrentCellDirty(true);
        Click(work, "pic_start_work_Click");
        WaitFor(() => Directory.GetFiles(sets, "users01.dbf", SearchOption.AllDirectories).Length == 1
            && Directory.GetFiles(sets, "control01.ctl", SearchOption.AllDirectories).Length == 1);
        File.AppendAllText(data + "/users01.dbf", " changed");
        WaitFor(() => Array.Exists(Directory.GetFiles(sets, "*.ql", SearchOption.AllDirectories), ql => File.ReadAllText(ql).EndsWith("users changed")));
        Click(work, "pic_close_work_Click");
        Assert.Equal("stop", ServerState());

        // the edit shows the database and the folder again
        Click(work, "linkLabel2_LinkClicked");
        source = Open("Oracle_Backup_Work_Source_Form");
        Assert.Equal("orcl", Find<TextBox>(source, "textBox3").Text);
        Assert.Equal(data.Replace('/', '\\'), Find<TextBox>(source, "txt_path").Text);
    }

    static List<string> Names(string dir)
    {
        List<string> names = new List<string>();
        foreach (string d in Directory.GetDirectories(dir)) names.Add(Path.GetFileName(d));
        return names;
    }

    [Fact]
    public void TheServersStatusLinesUpdateTheTaskListsAndTheRunInfo()
    {
        StartServer();
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
        WriteTask(folder, id, "文件同步1", "1", "file");
        WriteServerTask("文件同步1", "1", "file");
        StartClient();
        // the start asks the master and the standby for their log lines
        WaitFor(() => LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Count == 2);
        DataGridView dg = Grid("File_Sync_Work_Form");
        Assert.Equal("无", dg[4, 0].Value);
        // the clicked task's properties; its detail line follows the server's lines
        ClickFirstRow(Open("File_Sync_Work_Form"));
        DataGridView props = (DataGridView)Open("File_Sync_Work_Form").Controls["dataGridView2"];
        Assert.Equal("文件同步1", props[1, 0].Value);

        // a line the server's task logs, with the state the server holds for it
        new LogProcessCenterClass.LogProcessCenterClass().LogProcessWork("Task_" + id, "备机连接成功");
        WaitFor(() => "任务停止." == Convert.ToString(dg[4, 0].Value));
        Assert.Equal(DateTime.Now.Date, Convert.ToDateTime(dg[5, 0].Value).Date);
        Assert.Equal("备机连接成功", props[1, 9].Value);

        SyncController.load_all_work_list();
        Assert.Equal(new[] { "任务停止." }, Column(Grid("SystemRunInfo_Form"), 3));
    }

    [Fact]
    public void TheLicenceCapRefusesNewAndStartFromATenthServerUntilOneIsDeleted()
    {
        StartServer();
        SystemIni(10, id);
        WriteTask(folder, id, "销售库同步", "1", "mssql");
        StartClient();
        Form work = Open("Db_Sync_Work_Form");
        Grid("Db_Sync_Work_Form").Rows[0].Cells[0].Value = true;
        Click(work, "link_start_LinkClicked");
        Click(work, "linkLabel1_LinkClicked_1");
        Assert.Equal(new[] { "对不起,请在合法授权内,添加客户端IP!", "对不起,请在合法授权内,添加客户端IP!" }, messages.ToArray());
        Assert.Null(Open("Db_Sync_Work_Source_Form"));
        Assert.False(File.Exists(folder + "Guide~TMP.ini"));
        Assert.Equal("stop", ServerState());

        // the server list: delete the tenth server, selected in the tree
        Form servers = Open("ServerForm");
        TreeView tv = (TreeView)servers.Controls["treeView1"];
        tv.SelectedNode = tv.Nodes[0].Nodes[9];
        Click(servers, "link_del_LinkClicked");
        Assert.Equal(9, ((DataGridView)servers.Controls["dataGridView1"]).RowCount);
        Assert.DoesNotContain("127.0.0.10[", new sytemex.IniFile(systemIni).IniReadValue("system", "iplist"));

        Click(work, "linkLabel1_LinkClicked_1");
        Assert.NotNull(Open("Db_Sync_Work_Source_Form"));
    }
}
