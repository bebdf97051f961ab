using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Tree;

/// <summary>
/// A real TaskListen on an ephemeral port, with its task-config folder in a temporary folder, as
/// the service's start sets them.
/// </summary>
public sealed class LanleTecServer : IDisposable
{
    public readonly int Port;
    public readonly string Folder;
    private readonly Thread thread;

    public LanleTecServer()
    {
        Folder = Path.Combine(Path.GetTempPath(), "lanletec" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(Folder);
        UseFolder();
        TaskListen.TaskWorkState = "false";
        var listen = new TaskListen(0);
        thread = new Thread(listen.TaskListenWork) { IsBackground = true };
        thread.Start();
        WaitFor(() => TaskListen.TaskWorkState == "true", 10000);
        Assert.Equal("true", TaskListen.TaskWorkState);
        Port = ((IPEndPoint)TaskListen.listen.LocalEndpoint).Port;
    }

    public void UseFolder()
    {
        TaskStateClass.TaskconfigFilePath = Folder;
        PublicServerClass.TaskconfigFilePath = Folder;
    }

    public TcpClient Connect()
    {
        return FileJobServers.Connect(Port);
    }

    /// <summary>Both ends of a loopback connection: [0] the caller's, [1] the one handed to the code.</summary>
    public static TcpClient[] Pair()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var a = new TcpClient();
        a.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        TcpClient b = listener.AcceptTcpClient();
        listener.Stop();
        a.ReceiveTimeout = 10000;
        return new[] { a, b };
    }

    /// <summary>One frame as the client sends it: 40-character title, label, body, UTF-32.</summary>
    public static void Send(TcpClient tc, string title, string labelAndBody)
    {
        new Public_Function().Send_tcpc_Client(tc, 10000, new cnn().FormatTitleInfo(title, labelAndBody));
    }

    public static string Read(TcpClient tc)
    {
        return new Public_Function().get_NS_str(tc.GetStream(), 10000);
    }

    /// <summary>One command on a new connection, label "f", and its reply.</summary>
    public string Ask(string title, string body)
    {
        return FileJobServers.Ask(Port, title, body);
    }

    public void Dispose()
    {
        TaskListen.TaskListenStop();
        thread.Join(5000);
        try { Directory.Delete(Folder, true); } catch { }
    }
}

public class LanleTecServerTests : IClassFixture<LanleTecServer>
{
    private readonly LanleTecServer server;

    public LanleTecServerTests(LanleTecServer server)
    {
        this.server = server;
        server.UseFolder();
    }

    private string NewFolder(string name)
    {
        string dir = Path.Combine(server.Folder, name + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>lanleTec.exe under mono-service (as the README starts it) in a new folder, on a free port.</summary>
    private Process StartService(out string dir, out int port)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        dir = NewFolder("service");
        Process p = FileJobServers.Start(dir, port);
        Assert.Equal(dir, FileJobServers.Ask(port, "[RequestHostAppPath]", ""));
        return p;
    }

    [Fact]
    public void AFreshServiceMakesTheLogFolderItsLogLinesGoTo()
    {
        Process p = StartService(out string dir, out int port);
        try
        {
            Assert.True(Directory.Exists(Path.Combine(dir, "log")));
        }
        finally
        {
            p.Kill();
            p.WaitForExit(10000);
        }
    }

    [Fact]
    public void StoppingTheServiceEndsItWhileALogViewerIsConnected()
    {
        Process p = StartService(out string dir, out int port);
        try
        {
            using (var viewer = FileJobServers.Connect(port))
            {
                // the client's log viewer: [RequestSystemLog] labelled "t", the connection stays open
                LanleTecServer.Send(viewer, "[RequestSystemLog]", "t");
                Thread.Sleep(1000);
                Process.Start("kill", p.Id.ToString()).WaitForExit();
                Assert.True(p.WaitForExit(15000), "the service did not end while a log viewer was connected");
            }
        }
        finally
        {
            if (!p.HasExited) p.Kill();
            p.WaitForExit(10000);
        }
    }

    [Fact]
    public void ConnectionChecksAnswerAndLabelFClosesTheConnection()
    {
        using (var tc = server.Connect())
        {
            LanleTecServer.Send(tc, "[TestInfo]", "t");
            Assert.Equal("ok", LanleTecServer.Read(tc));
            LanleTecServer.Send(tc, "[RequestConnectSig]", "f");
            Assert.Equal("true", LanleTecServer.Read(tc));
            // after a command labelled "f" the server closes the connection
            Assert.Equal(0, tc.GetStream().Read(new byte[4], 0, 4));
        }
    }

    [Fact]
    public void BrowsingListsTheServersDrivesFoldersFilesAndAddresses()
    {
        string root = NewFolder("browse");
        Directory.CreateDirectory(Path.Combine(root, "full"));
        File.WriteAllText(Path.Combine(root, "full", "inner.txt"), "x");
        Directory.CreateDirectory(Path.Combine(root, "empty"));
        File.WriteAllText(Path.Combine(root, "a.txt"), "a");
        File.WriteAllText(Path.Combine(root, "b.dat"), "b");

        var dirs = new List<string>(server.Ask("[RequestDirList]", root).Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries));
        dirs.Sort();
        Assert.Equal(new[] { Path.Combine(root, "empty"), Path.Combine(root, "full") + "[exists_dir_o]" }, dirs);

        var files = new List<string>(server.Ask("[RequestFilesList]", root).Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries));
        files.Sort();
        Assert.Equal(new[] { Path.Combine(root, "a.txt"), Path.Combine(root, "b.dat") }, files);

        Assert.EndsWith("*", server.Ask("[RequestDriverList]", ""));
        Assert.Equal(Dns.GetHostName(), server.Ask("[RequestHostName]", ""));
        Assert.Equal(Application.StartupPath, server.Ask("[RequestHostAppPath]", ""));
        string ips = server.Ask("[getiplist]", "");
        Assert.EndsWith("[*1sp1*]", ips);
        foreach (string ip in ips.Split(new[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries))
            Assert.True(IPAddress.TryParse(ip, out _), ip);

        // ServiceController is not implemented under Mono: the handler throws and the server
        // closes the connection without a reply, then goes on serving
        Assert.Equal("", server.Ask("[RequestServiceList]", ""));
        Assert.Equal("ok", server.Ask("[TestInfo]", ""));
    }

    [Fact]
    public void ReceiveFileStoresTheBytesSent()
    {
        string root = NewFolder("receive");
        var data = new byte[25000];
        new Random(6).NextBytes(data);
        string source = Path.Combine(root, "source.bin");
        File.WriteAllBytes(source, data);
        string target = Path.Combine(root, "new", "target.bin");
        string second = Path.Combine(root, "new", "empty.bin");
        File.WriteAllBytes(Path.Combine(root, "empty-source"), new byte[0]);

        using (var tc = server.Connect())
        {
            var sender = new PublicServerClass();
            LanleTecServer.Send(tc, "[RequestReceiveFile]", "sqlserver");
            Assert.Equal("true", sender.SendFile(tc, tc.GetStream(), source, target));
            // the connection stays open for the next file
            LanleTecServer.Send(tc, "[RequestReceiveFile]", "while");
            Assert.Equal("true", sender.SendFile(tc, tc.GetStream(), Path.Combine(root, "empty-source"), second));
        }
        Assert.Equal(data, File.ReadAllBytes(target));
        Assert.Equal(0, new FileInfo(second).Length);
    }

    [Fact]
    public void ReceiveFileEndsAndClosesTheFileWhenTheSenderDrops()
    {
        string target = Path.Combine(NewFolder("drop"), "part.bin");
        using (var tc = server.Connect())
        {
            var ns = tc.GetStream();
            var ack = new byte[1];
            LanleTecServer.Send(tc, "[RequestReceiveFile]", "sqlserver");
            Assert.Equal(1, ns.Read(ack, 0, 1));
            tc.Client.Send(Encoding.UTF32.GetBytes(target));
            Assert.Equal(1, ns.Read(ack, 0, 1));
            tc.Client.Send(Encoding.UTF32.GetBytes("100000"));
            Assert.Equal(1, ns.Read(ack, 0, 1));
            tc.Client.Send(new byte[1000]);
            Thread.Sleep(200);
        }
        // the receiver stops reading and closes the file, so the bytes that came are written out
        WaitFor(() => File.Exists(target) && new FileInfo(target).Length >= 1000, 5000);
        Assert.Equal(1000, new FileInfo(target).Length);
        Assert.Equal("ok", server.Ask("[TestInfo]", ""));
    }

    [Fact]
    public void TaskStateIsSetReadStoppedAndTheTaskDeleted()
    {
        string task = "state" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Assert.Equal("start", server.Ask("[RequestYqStateServer]", task + "[1*sp*1]start"));
        Assert.Equal("start", server.Ask("[RequestGetYqState]", task));
        Assert.Equal("suspend", server.Ask("[RequestYqStateServer]", task + "[1*sp*1]suspend"));
        Assert.Equal("stop", server.Ask("[RequestGetYqState]", "never-started"));

        // [updateIp] stops the task before it changes the address (WMI, which Mono lacks, so the
        // connection then closes)
        Assert.Equal("", server.Ask("[updateIp]", task));
        Assert.Equal("stop", server.Ask("[RequestGetYqState]", task));

        string ini = server.Folder + task + ".ini";
        IniFile.IniWriteValue("Task", "Datatype", "file", ini);
        Assert.True(File.Exists(ini));
        Assert.Equal("successful", server.Ask("[RequestDeleteYq]", task));
        Assert.False(File.Exists(ini));
    }

    [Fact]
    public void SystemLogPushesTaskLinesAndSelectLogReturnsTheLoggedOnes()
    {
        string task = "log" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string rlog = Path.Combine(Application.StartupPath, "rlog");
        Directory.CreateDirectory(Path.Combine(Application.StartupPath, "log"));
        File.WriteAllText(rlog, "");
        try
        {
            using (var viewer = server.Connect())
            {
                LanleTecServer.Send(viewer, "[RequestSystemLog]", "t" + task);
                WaitFor(() => LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Count > 0, 5000);
                var log = new LogProcessCenterClass.LogProcessCenterClass();
                log.LogProcessWork(task, "备机连接成功");
                Assert.Contains("详细信息:备机连接成功", LanleTecServer.Read(viewer));
                log.LogProcessWork("other" + task, "其他任务的日志");
            }

            string from = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
            string to = DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss");
            string reply = "";
            using (var tc = server.Connect())
            {
                LanleTecServer.Send(tc, "[selectLog]", "f" + task + "[1*sp*1]" + from + "[1*sp*1]" + to);
                while (reply.IndexOf("*end*") < 0)
                {
                    string part = LanleTecServer.Read(tc);
                    if (part == "") break;
                    reply += part;
                }
            }
            Assert.Contains("备机连接成功", reply);
            Assert.DoesNotContain("其他任务的日志", reply);
            Assert.DoesNotContain("无日志信息", reply);
            Assert.EndsWith("*end*\r\n", reply);
        }
        finally
        {
            File.Delete(rlog);
            LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
        }
    }

    [Fact]
    public void IndexTextCountAndDeleteAnswerOnTheFolder()
    {
        string root = NewFolder("index");
        File.WriteAllText(Path.Combine(root, "bakindex"), "db1[*2sp2*]db1.mdf[*2sp2*][*1sp1*]");
        File.WriteAllText(Path.Combine(root, "1.ql"), "q");
        File.WriteAllText(Path.Combine(root, "2.ql"), "q");
        Directory.CreateDirectory(Path.Combine(root, "set.ql"));

        Assert.Equal("db1[*2sp2*]db1.mdf[*2sp2*][*1sp1*]", server.Ask("[RequestBakIndexTxt]", Path.Combine(root, "bakindex")));
        Assert.Equal("", server.Ask("[RequestBakIndexTxt]", Path.Combine(root, "missing")));
        Assert.Equal("3", server.Ask("[RequestBakIncrSaveCount]", root));
        Assert.Equal("true", server.Ask("[RequestDelDirFiles]", root + "[*1sp1*]*.ql"));
        Assert.Equal(new[] { Path.Combine(root, "bakindex") }, Directory.GetFileSystemEntries(root));
    }

    [Fact]
    public void AFullSetNoticeIsIndexedAndPrunesTheOldestSets()
    {
        string task = "prune" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string target = NewFolder("target");
        string ini = server.Folder + task + ".ini";
        IniFile.IniWriteValue("Task", "Datatype", "file", ini);
        IniFile.IniWriteValue("Task", "BackupSetManagePattern", "1[*1sp1*]0[*1sp1*]0[*2sp2*]2", ini);
        IniFile.IniWriteValue("Remote", "TargetPath", target, ini);
        var t0 = new DateTime(2024, 3, 1, 8, 0, 0);
        for (int i = 0; i < 3; i++)
        {
            string time = T(t0.AddDays(i));
            string set = Path.Combine(target, "docs-" + time);
            Directory.CreateDirectory(set);
            File.WriteAllText(Path.Combine(set, "a.txt"), "a");
            if (i == 0)
            {
                // an increment of the oldest set, as FileBackUpClass announces it
                string incr = Path.Combine(target, "docs-" + time + "-incr1");
                Directory.CreateDirectory(incr);
                Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "incr-docs-" + time + "[1*sp*1]" + target + "[1*sp*1]" + incr + "[2*sp*2][*create*]f/src/docs/a.txt[1*sp*1]" + T(t0.AddHours(1)) + "[1*sp*1]/src/docs"));
            }
            Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "docs[1*sp*1]" + target + "[1*sp*1]" + set + "[1*sp*1]" + time + "[1*sp*1]" + task + "[1*sp*1]/src/docs"));
        }
        // two sets are kept: the oldest, its increment and their index lines are gone
        Assert.False(Directory.Exists(Path.Combine(target, "docs-" + T(t0))));
        Assert.False(Directory.Exists(Path.Combine(target, "docs-" + T(t0) + "-incr1")));
        Assert.False(File.Exists(Path.Combine(target, "incr-docs-" + T(t0) + "-index")));
        Assert.True(Directory.Exists(Path.Combine(target, "docs-" + T(t0.AddDays(1)))));
        Assert.True(Directory.Exists(Path.Combine(target, "docs-" + T(t0.AddDays(2)))));
        string[] lines = File.ReadAllLines(Path.Combine(target, "docs-index"));
        Assert.Equal(2, lines.Length);
        Assert.Contains(T(t0.AddDays(1)), lines[0]);
        Assert.Contains(T(t0.AddDays(2)), lines[1]);
    }

    [Fact]
    public void AnOracleSetNoticePrunesEachDatabasesSetsApart()
    {
        string task = "oprune" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string target = NewFolder("otarget");
        string ini = server.Folder + task + ".ini";
        IniFile.IniWriteValue("Task", "Datatype", "oracle", ini);
        IniFile.IniWriteValue("Task", "BackupSetManagePattern", "1[*1sp1*]0[*1sp1*]0[*2sp2*]2", ini);
        IniFile.IniWriteValue("Remote", "TargetPath", target, ini);
        var t0 = new DateTime(2024, 3, 1, 8, 0, 0);
        // orcl has two sets and orcl2 one: with two kept, neither database loses a set
        foreach (string[] set in new[] { new[] { "orcl", "0" }, new[] { "orcl", "1" }, new[] { "orcl2", "2" } })
        {
            string time = T(t0.AddDays(int.Parse(set[1])));
            Directory.CreateDirectory(Path.Combine(target, time));
            Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", set[0] + "[1*sp*1]" + target + "[1*sp*1]" + Path.Combine(target, time) + "[1*sp*1]" + time + "[1*sp*1]" + task + "[1*sp*1]/u01/" + set[0]));
        }
        Assert.True(Directory.Exists(Path.Combine(target, T(t0))));
        Assert.Equal(2, File.ReadAllLines(Path.Combine(target, "orcl-index")).Length);
    }

    [Fact]
    public void ASqlServerSetNoticePrunesEachDatabasesSetsApart()
    {
        string task = "sprune" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string target = NewFolder("starget");
        string ini = server.Folder + task + ".ini";
        IniFile.IniWriteValue("Task", "Datatype", "mssql", ini);
        IniFile.IniWriteValue("Task", "BackupSetManagePattern", "1[*1sp1*]0[*1sp1*]0[*2sp2*]2", ini);
        IniFile.IniWriteValue("Remote", "TargetPath", target, ini);
        var t0 = new DateTime(2024, 3, 1, 8, 0, 0);
        // sales and stock take turns, two sets each: with two kept, neither database loses a set
        string[] heads = { "sales", "stock", "sales", "stock" };
        for (int d = 0; d < heads.Length; d++)
        {
            File.WriteAllText(Path.Combine(target, heads[d] + T(t0.AddDays(d)) + ".fbk"), "full");
            Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", heads[d] + "[1*sp*1]" + target + "[1*sp*1]" + heads[d] + "_data*" + heads[d] + "_log[1*sp*1]" + T(t0.AddDays(d)) + "[1*sp*1]" + task));
        }
        for (int d = 0; d < heads.Length; d++)
            Assert.True(File.Exists(Path.Combine(target, heads[d] + T(t0.AddDays(d)) + ".fbk")), heads[d] + " lost a set");
        Assert.Equal(2, File.ReadAllLines(Path.Combine(target, "sales-index")).Length);
        Assert.Equal(2, File.ReadAllLines(Path.Combine(target, "stock-index")).Length);
    }

    [Fact]
    public void BackupSetQueriesAnswerFromTheIndexesTheNoticesWrite()
    {
        string target = NewFolder("sets");
        var full = new DateTime(2024, 5, 2, 10, 0, 0);
        var incr1 = full.AddMinutes(30);
        var incr2 = full.AddMinutes(60);

        // file sets
        Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "docs[1*sp*1]" + target + "[1*sp*1]" + target + "/docs-" + T(full) + "[1*sp*1]" + T(full) + "[1*sp*1]task[1*sp*1]/src/docs"));
        Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "incr-docs-" + T(full) + "[1*sp*1]" + target + "[1*sp*1]" + target + "/i1[2*sp*2][*change*]f/src/docs/a.txt[1*sp*1]" + T(incr1) + "[1*sp*1]/src/docs"));
        Assert.Equal("docs[*1sp1*]", server.Ask("[GetFilesBkSetPathNameList]", "file[*1sp1*]2[*1sp1*]" + target));
        Assert.Equal("2024-05-02 10:00:00</src/docs>[*1sp1*]", server.Ask("[GetFileBkSetFullTimePoint]", target));
        Assert.Equal("2024-05-02 10:30:00</src/docs>[*1sp1*]", server.Ask("[GetFileBkSetIncrTimePoint]", target + "[*1sp1*]2024-05-02 10:00:00</src/docs>"));

        // SQL Server sets: full backups in <db>-index, log backups in <db>-<full time>-incr
        string mssql = NewFolder("mssql");
        Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "sales[1*sp*1]" + mssql + "[1*sp*1]sales_data*sales_log[1*sp*1]" + T(full) + "[1*sp*1]task"));
        Assert.Equal("successful", server.Ask("[SendSqlServerDbincrBkInfo]", "sales[1*sp*1]" + mssql + "[1*sp*1]sales_data*sales_log[1*sp*1]" + T(incr1) + "[1*sp*1]" + T(full)));
        Assert.Equal("successful", server.Ask("[SendSqlServerDbincrBkInfo]", "sales[1*sp*1]" + mssql + "[1*sp*1]sales_data*sales_log[1*sp*1]" + T(incr2) + "[1*sp*1]" + T(full)));
        Assert.Equal(2, File.ReadAllLines(Path.Combine(mssql, "sales-" + T(full) + "-incr")).Length);
        Assert.Equal("sales[*1sp1*]", server.Ask("[GetDataBkSetDbList]", "mssql[*1sp1*]2[*1sp1*]" + mssql));
        Assert.Equal("2024-05-02 10:00:00[*1sp1*]2024-05-02 11:00:00", server.Ask("[GetDataBkSetTimePoint]", "mssql[*1sp1*]2[*1sp1*]" + mssql + "[*1sp1*]sales"));
        Assert.StartsWith("error", server.Ask("[GetDataBkSetTimePoint]", "mssql[*1sp1*]2[*1sp1*]" + mssql + "[*1sp1*]nosuchdb"));

        // Oracle sets: full sets in <name>-index, increments in incr-<name>-<time>-index
        string oracle = NewFolder("oracle");
        Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "orcl[1*sp*1]" + oracle + "[1*sp*1]" + oracle + "/" + T(full) + "[1*sp*1]" + T(full) + "[1*sp*1]task[1*sp*1]/u01/oradata/orcl"));
        Assert.Equal("successful", server.Ask("[SendSqlServerDbFullBkInfo]", "incr-orcl-" + T(full) + "[1*sp*1]" + oracle + "[1*sp*1]" + oracle + "/i1[1*sp*1]" + T(incr2)));
        Assert.Equal("orcl[*1sp1*]/u01/oradata/orcl", server.Ask("[GetOracleDataBkSetDbList]", "oracle[*1sp1*]2[*1sp1*]" + oracle));
        Assert.Equal("2024-05-02 10:00:00[*1sp1*]2024-05-02 11:00:00", server.Ask("[GetOracleDataBkSetTimePoint]", "oracle[*1sp1*]2[*1sp1*]" + oracle + "[*1sp1*]orcl"));
    }

    [Fact]
    public void TheSystemDatabaseBackupLoopGoesOnWithNoBackupWorkFormOpen()
    {
        // the server opens no backup work form: a pass finds no work and the loop waits for the next
        var loop = new Thread(new cnn().backup_work) { IsBackground = true };
        cnn._backup_sytemex_sys_db_flag = "1";
        try
        {
            loop.Start();
            Assert.False(loop.Join(3000), "the backup loop ended");
        }
        finally
        {
            cnn._backup_sytemex_sys_db_flag = "";
        }
    }

    [Fact]
    public void AFrameWithoutLabelClosesTheConnectionAndAnUnknownTitleIsIgnored()
    {
        using (var tc = server.Connect())
        {
            // exactly 40 characters: no label, no body
            tc.Client.Send(Encoding.UTF32.GetBytes("[TestInfo]".PadRight(40)));
            Assert.Equal(0, tc.GetStream().Read(new byte[4], 0, 4));
        }
        using (var tc = server.Connect())
        {
            LanleTecServer.Send(tc, "[NoSuchCommand]", "tbody");
            // no reply, and the connection stays open
            Assert.False(tc.Client.Poll(500000, SelectMode.SelectRead));
            LanleTecServer.Send(tc, "[TestInfo]", "f");
            Assert.Equal("ok", LanleTecServer.Read(tc));
        }
        Assert.Equal("ok", server.Ask("[TestInfo]", ""));
    }
}
