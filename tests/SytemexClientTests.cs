using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The client (005): its start and the forms it opens, created as the client creates them, on a
/// system.ini beside the test host and task ini files in a temporary task-config folder.
/// Message boxes and modal dialogs are answered by a UI timer, as a user would click them.
/// </summary>
public class SytemexClientTests : ClientFormTests
{
    TcpListener server;

    public SytemexClientTests() : base("sytemex")
    {
        sytemex.Remote_Dir_Form.remotepath = "";
        File.WriteAllText(systemIni, "[system]\r\niplist=[*1sp1*]127.0.0.1[*1sp1*][*1sp1*]127.0.0.2[*1sp1*]\r\n"
            + "task=[*1sp1*]sync1[*1sp1*][*1sp1*]bak1[*1sp1*]\r\n");
        WriteTask("sync1", "1", "mssql", "db1[*1sp1*]db2[*1sp1*]");
        WriteTask("bak1", "2", "oracle", "orcl[*1sp1*]");
    }

    protected override void StopServers()
    {
        if (server != null)
        {
            server.Stop();
        }
    }

    void WriteTask(string name, string tasktype, string datatype, string source)
    {
        File.WriteAllText(folder + "Task_" + name + ".ini", "[task]\r\nTaskName=" + name + "\r\nTasktype=" + tasktype + "\r\n_Tasktype=" + tasktype
            + "\r\nDatatype=" + datatype + "\r\nCreatedate=2024-01-02\r\n[Master]\r\nMasterIP=127.0.0.1\r\nSourceData=" + source
            + "\r\n[Remote]\r\nBackUpIP=127.0.0.2\r\n");
    }

    static string Guide(string section, string key, string folder)
    {
        return new sytemex.IniFile(folder + "Guide~TMP.ini").IniReadValue(section, key);
    }

    //a server on 127.0.0.1 that answers each request (one per connection, UTF-32 as the client sends) from the table by its 40-character title
    List<string> Serve(Dictionary<string, string> replies)
    {
        List<string> requests = new List<string>();
        server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        SyncController.port = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
        Thread th = new Thread(delegate ()
        {
            while (true)
            {
                TcpClient c;
                try
                {
                    c = server.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                // a request it has no answer for (the start's log listener) is closed unanswered
                using (c)
                {
                    try
                    {
                        c.ReceiveTimeout = 5000;
                        byte[] buff = new byte[10000];
                        string req = Encoding.UTF32.GetString(buff, 0, c.GetStream().Read(buff, 0, buff.Length));
                        lock (requests) requests.Add(req);
                        string reply;
                        if (req.Length >= 40 && replies.TryGetValue(req.Substring(0, 40).Trim(), out reply))
                        {
                            byte[] bytes = Encoding.UTF32.GetBytes(reply);
                            c.GetStream().Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        });
        th.IsBackground = true;
        th.Start();
        return requests;
    }

    [Fact]
    public void TheStartHostsEachWorkFormWithTheTasksOfItsKindAndTheServerList()
    {
        StartClient();

        Assert.Equal(new[] { "sync1" }, Column(Grid("Db_Sync_Work_Form"), 1));
        Assert.Equal(new[] { "bak1" }, Column(Grid("Db_Backup_Work_Form"), 1));
        Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, Column(Grid("ServerForm"), 1));
        Assert.Equal(2, ((TreeView)Open("ServerForm").Controls["treeView1"]).Nodes[0].Nodes.Count);
        // InitDgwList took the grids that sync_log updates
        foreach (string name in new[] { "JG_Work_Form", "File_Sync_Work_Form", "File_Backup_Work_Form", "File_Hf_Work_Form" })
        {
            Assert.Contains(Open(name).Controls["dataGridView1"], SyncController.TaskDgwList.ToArray());
        }
    }

    [Fact]
    public void TheRunInfoTabGathersTheTasksOfTheWorkForms()
    {
        sytemex.Main_Form main = StartClient();
        TabControl tabs = (TabControl)main.Controls["tabControl1"];
        foreach (TabPage page in tabs.TabPages)
        {
            if (page.Text == "运行信息")
            {
                tabs.SelectedTab = page;
            }
        }
        Application.DoEvents();

        DataGridView runinfo = Grid("SystemRunInfo_Form");
        Assert.Equal(new[] { "sync1", "bak1" }, Column(runinfo, 0));
        Assert.Equal(new[] { "mssql", "oracle" }, Column(runinfo, 1));
    }

    [Fact]
    public void ClickingATaskShowsItsPropertiesFromItsTaskIni()
    {
        StartClient();
        Form work = Open("Db_Sync_Work_Form");
        ClickFirstRow(work);

        List<string> props = Column((DataGridView)work.Controls["dataGridView2"], 1);
        Assert.Equal("sync1", props[0]);
        Assert.Equal("127.0.0.1", props[1]);
        Assert.Equal("db1,db2,", props[2]);
        Assert.Equal("127.0.0.2", props[3]);
        Assert.Equal("2024-01-02", props[6]);
        Assert.Equal("9008", props[7]);
    }

    [Fact]
    public void AServerIsAddedThroughItsIpAndAPassingPortTest()
    {
        StartClient();
        TcpListener port = new TcpListener(IPAddress.Parse("127.0.0.3"), 0);
        port.Start();
        try
        {
            Click(Open("ServerForm"), "link_add_LinkClicked");
            Form add = Open("ServerForm_Add");
            Find<TextBox>(add, "txt_serverip").Text = "127.0.0.3";
            Find<Button>(add, "but_next").PerformClick();
            Form ftpset = Open("ServerForm_FTPset");
            Assert.False(add.Visible);

            Button finish = Find<Button>(ftpset, "but_ok");
            Assert.False(finish.Enabled);
            Find<TextBox>(ftpset, "txt_port_port").Text = ((IPEndPoint)port.LocalEndpoint).Port.ToString();
            Find<Button>(ftpset, "button1").PerformClick();
            Assert.Equal(new[] { "通信正常!" }, messages.ToArray());
            finish.PerformClick();
        }
        finally
        {
            port.Stop();
        }

        Assert.Contains("[*1sp1*]127.0.0.3[*1sp1*]", new sytemex.IniFile(systemIni).IniReadValue("system", "iplist"));
        Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", "127.0.0.3" }, Column(Grid("ServerForm"), 1));
        Assert.Null(Open("ServerForm_Add"));
        Assert.Null(Open("ServerForm_FTPset"));
    }

    [Fact]
    public void TheWizardFirstStepListsTheServerDatabasesAndWritesGuideTmpIni()
    {
        List<string> requests = Serve(new Dictionary<string, string> { { "[RequestSQL ServerDbList]", "db1[*]db2[*]" } });
        StartClient();
        Click(Open("Db_Sync_Work_Form"), "linkLabel1_LinkClicked_1");
        Form source = Open("Db_Sync_Work_Source_Form");
        Assert.True(File.Exists(folder + "Guide~TMP.ini"));

        ComboBox ip = Find<ComboBox>(source, "combox_ip");
        Assert.Equal(2, ip.Items.Count);
        ip.SelectedIndex = 0;
        Find<TextBox>(source, "textBox1").Text = "sa";
        Find<TextBox>(source, "textBox2").Text = "pw";
        Find<Button>(source, "button1").PerformClick();
        CheckedListBox dbs = Find<CheckedListBox>(source, "checkedListBox1");
        Assert.Equal(2, dbs.Items.Count);
        Assert.Equal("db2", dbs.Items[1]);
        Assert.Contains("[RequestSQL ServerDbList]".PadRight(40) + "f127.0.0.1[*1sp1*][dbuser]sa[dbpwd]pw", requests);

        dbs.SetItemChecked(1, true);
        Find<Button>(source, "but_next").PerformClick();

        Assert.Equal("127.0.0.1", Guide("Master", "MasterIP", folder));
        Assert.Equal("sa", Guide("Master", "User", folder));
        Assert.Equal("pw", Guide("Master", "Pwd", folder));
        Assert.Equal("db2[*1sp1*]", Guide("Master", "SourceData", folder));
        Assert.False(source.Visible);
        Assert.NotNull(Open("Db_Sync_Create_Work_Remote_Form"));
    }

    [Fact]
    public void TheWizardPicksTheTargetFolderOnTheServerAndCreatesTheTask()
    {
        List<string> requests = Serve(new Dictionary<string, string> {
            { "[RequestDriverList]", "C:\\*D:\\*" },
            { "[RequestDirList]", "C:\\data[exists_dir_o]*C:\\logs*" } });
        StartClient();
        Click(Open("Db_Sync_Work_Form"), "linkLabel1_LinkClicked_1");
        Form target = new sytemex.Db_Sync_Create_Work_Remote_Form();
        target.Show();
        Find<ComboBox>(target, "combox_ip").SelectedIndex = 0;

        // the folder picker: open drive C:, tick its folder "data", OK
        List<string> drives = new List<string>();
        whenShown["Remote_Dir_Form"] = delegate (Form picker)
        {
            foreach (TreeNode n in Find<TreeView>(picker, "treeView1").Nodes[0].Nodes)
            {
                drives.Add(n.Text);
            }
            TreeNode drive = Find<TreeView>(picker, "treeView1").Nodes[0].Nodes[0];
            drive.Expand();
            drive.Nodes[0].Checked = true;
            Find<Button>(picker, "button1").PerformClick();
        };
        Find<Button>(target, "button1").PerformClick();
        Assert.Equal("C:\\data", Find<TextBox>(target, "txt_remote_path").Text);
        Assert.Equal(new[] { "本地磁盘 (C:)", "本地磁盘 (D:)" }, drives.ToArray());
        Assert.Contains("[RequestDirList]".PadRight(40) + "fC:\\", requests);

        Find<Button>(target, "but_next").PerformClick();
        Assert.Equal("127.0.0.1", Guide("Remote", "BackUpIP", folder));
        Assert.Equal("C:\\data", Guide("Remote", "TargetPath", folder));

        Form info = Open("Db_Sync_Work_info_Form");
        Find<TextBox>(info, "txt_taskname").Text = "sync2";
        Find<Button>(info, "but_ok").PerformClick();

        sytemex.IniFile task = new sytemex.IniFile(folder + "Task_sync2.ini");
        Assert.Equal("sync2", task.IniReadValue("task", "TaskName"));
        Assert.Equal("1", task.IniReadValue("task", "Tasktype"));
        Assert.Equal("mssql", task.IniReadValue("task", "Datatype"));
        Assert.Equal("C:\\data", task.IniReadValue("Remote", "TargetPath"));
        Assert.Contains("[*1sp1*]sync2[*1sp1*]", new sytemex.IniFile(systemIni).IniReadValue("system", "task"));
        Assert.Equal(new[] { "sync1", "sync2" }, Column(Grid("Db_Sync_Work_Form"), 1));
        Assert.Null(Open("Db_Sync_Work_Source_Form"));
        Assert.Null(Open("Db_Sync_Work_info_Form"));
    }

    [Fact]
    public void TheMySqlAndOracleWizardsOpenFromTheirWorkFormsAndWriteTheSource()
    {
        StartClient();
        Click(Open("Oracle_Work_Form"), "link_create_LinkClicked");
        Form source = Open("MySQL_Work_Source_Form");
        Find<ComboBox>(source, "combox_ip").SelectedIndex = 1;
        Find<TextBox>(source, "textBox1").Text = "root";
        Find<TextBox>(source, "textBox3").Text = "m1, m2";
        Find<TextBox>(source, "txt_path").Text = "\\data";
        Find<Button>(source, "but_next").PerformClick();
        Assert.Equal("127.0.0.2", Guide("Master", "MasterIP", folder));
        Assert.Equal("root", Guide("Master", "User", folder));
        Assert.Equal("m1[*1sp1*]\\data[*0sp0*]m2[*1sp1*]\\data", Guide("Master", "SourceData", folder));
        Assert.NotNull(Open("Db_Sync_Create_Work_Remote_Form"));

        sytemex.Db_Sync_Work_info_Form.close_all_work();
        Click(Open("Db_Backup_Work_Form"), "linkLabel1_LinkClicked_1");
        Assert.Equal(2, Find<ComboBox>(Open("Oracle_Backup_Work_Source_Form"), "combox_ip").Items.Count);
        Assert.Null(Open("MySQL_Work_Source_Form"));
    }
}
