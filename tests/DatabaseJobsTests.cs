using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Tree;

/// <summary>
/// The second server of the two-server jobs: lanleTec.exe under mono-service in its own folder and
/// process, on a fixed port, started as the README starts it. One process serves all tests of a class.
/// </summary>
public sealed class DatabaseJobsServer : IDisposable
{
    public const int Port = 19801;
    public readonly string Dir;
    public readonly string Tasks;
    private readonly Process process;

    public DatabaseJobsServer()
    {
        Dir = Path.Combine(Path.GetTempPath(), "dbjobs-server" + Guid.NewGuid().ToString("N"));
        Tasks = Path.Combine(Dir, "tasks") + "/";
        process = FileJobServers.Start(Dir, Port);
        try
        {
            // the answer must come from this folder's server, not from one left on the port
            Assert.Equal(Dir, FileJobServers.Ask(Port, "[RequestHostAppPath]", ""));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        try { Process.Start("kill", process.Id.ToString()).WaitForExit(); } catch { }
        if (!process.WaitForExit(10000)) process.Kill();
        try { Directory.Delete(Dir, true); } catch { }
    }
}

/// <summary>Frames to a server as the client sends them, task ini files, a log viewer.</summary>
public static class DatabaseJobs
{
    /// <summary>One command, label "f", and its reply; longer than one failed SQL Server connection (15 s).</summary>
    public static string Ask(int port, string title, string body)
    {
        return FileJobServers.Ask(port, title, body, 40000);
    }

    /// <summary>One command, label "f", not waiting for the job it starts.</summary>
    public static void Start(int port, string title, string body)
    {
        FileJobServers.Begin(port, title, body).Close();
    }

    public static bool WaitFor(Func<bool> done, int seconds)
    {
        return Tree.WaitFor(done, seconds * 1000);
    }

    /// <summary>The content of a .ql change record: the bytes after its "content:" header.</summary>
    public static byte[] QlContent(string ql)
    {
        byte[] all = File.ReadAllBytes(ql);
        int at = Encoding.ASCII.GetString(all, 0, Math.Min(all.Length, 400)).IndexOf("content:");
        return at < 0 ? null : all.Skip(at + 8).ToArray();
    }

    public static string[] Fields(string line, string separator)
    {
        return line.Split(new[] { separator }, StringSplitOptions.None);
    }
}

/// <summary>What the log centre pushes to a log viewer.</summary>
public sealed class JobLog : IDisposable
{
    private readonly TcpClient[] ends;
    private readonly MemoryStream pushed = new MemoryStream();

    /// <summary>A log viewer of the server on the port ([RequestSystemLog]).</summary>
    public JobLog(int port) : this(FileJobServers.Connect(port))
    {
        LanleTecServer.Send(ends[0], "[RequestSystemLog]", "tlog");
        Thread.Sleep(300);
    }

    /// <summary>Reads what is pushed to the first end; every end is closed at the end.</summary>
    public JobLog(params TcpClient[] ends)
    {
        this.ends = ends;
        ends[0].ReceiveTimeout = 0;
        new Thread(() =>
        {
            var buffer = new byte[10000];
            int n;
            try { while ((n = ends[0].GetStream().Read(buffer, 0, buffer.Length)) > 0) lock (pushed) pushed.Write(buffer, 0, n); }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public string Text
    {
        get { lock (pushed) return Encoding.UTF32.GetString(pushed.GetBuffer(), 0, (int)pushed.Length / 4 * 4); }
    }

    public bool WaitFor(string text, int seconds)
    {
        return DatabaseJobs.WaitFor(() => Text.Contains(text), seconds);
    }

    /// <summary>Waits for a line of the task (任务名称:task) that holds the text.</summary>
    public bool WaitFor(string task, string text, int seconds)
    {
        return DatabaseJobs.WaitFor(() => Text.Split('\n').Any(line => line.StartsWith("任务名称:" + task + "[1*sp*1]") && line.Contains(text)), seconds);
    }

    /// <summary>The lines of the task that hold the text.</summary>
    public int Count(string task, string text)
    {
        return Text.Split('\n').Count(line => line.StartsWith("任务名称:" + task + "[1*sp*1]") && line.Contains(text));
    }

    public void Dispose()
    {
        foreach (TcpClient end in ends) end.Close();
    }
}

/// <summary>
/// The database jobs of the server between two servers on this machine: one TaskListen in this process,
/// one lanleTec service in its own process. The task ini is written into both task folders, the jobs
/// are started with the client's commands, and the files the jobs write are compared.
/// </summary>
public class DatabaseJobsTests : IClassFixture<LanleTecServer>, IClassFixture<DatabaseJobsServer>, IDisposable
{
    private readonly LanleTecServer here;
    private readonly DatabaseJobsServer other;
    private readonly string root;
    private readonly string task = "dbj" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public DatabaseJobsTests(LanleTecServer here, DatabaseJobsServer other)
    {
        this.here = here;
        this.other = other;
        here.UseFolder();
        root = Path.Combine(Path.GetTempPath(), "dbjobs" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
    }

    public void Dispose()
    {
        foreach (int port in new[] { here.Port, DatabaseJobsServer.Port })
            try { DatabaseJobs.Ask(port, "[RequestYqStateServer]", task + "[1*sp*1]stop"); } catch { }
        Thread.Sleep(500);
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        foreach (string dir in new[] { root, Path.Combine(Application.StartupPath, "log", task), Path.Combine(Application.StartupPath, "hc", task), Path.Combine(Application.StartupPath, "log", task + "b"),
            Path.Combine(bin, "OrclSync_" + task), Path.Combine(bin, "QlTemp_" + task), Path.Combine(bin, "Temp_" + task) })
            try { Directory.Delete(dir, true); } catch { }
    }

    private string NewDir(string name)
    {
        string dir = Path.Combine(root, name);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>The task ini in both task folders: [Task] keys, then [Master] and [Remote].</summary>
    private void WriteTask(string taskType, string dataType, string sourceData, string targetPath, int backUpPort, params string[] taskKeys)
    {
        WriteTask(task, taskType, dataType, sourceData, targetPath, backUpPort, taskKeys);
    }

    private void WriteTask(string task, string taskType, string dataType, string sourceData, string targetPath, int backUpPort, params string[] taskKeys)
    {
        string ini = "[Task]\nTaskName=" + task + "\nTasktype=" + taskType + "\nDatatype=" + dataType + "\n" + string.Join("\n", taskKeys) + "\n"
            + "[Master]\nMasterIP=127.0.0.1\nSourceData=" + sourceData + "\nUser=sa\nPwd=pwd\n"
            + "[Remote]\nBackUpIP=127.0.0.1\nBackUpPort=" + backUpPort + "\nTargetPath=" + targetPath + "\n";
        File.WriteAllText(here.Folder + task + ".ini", ini);
        File.WriteAllText(other.Tasks + task + ".ini", ini);
    }

    private static string Past(int days)
    {
        return DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>A .ql change record as the driver writes it: fileName, length, offset, then the bytes.</summary>
    private static void WriteQl(string ql, string fileName, long offset, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ql));
        byte[] header = Encoding.Default.GetBytes("fileName:" + fileName + "length:" + content.Length + "offset:" + offset + "content:");
        File.WriteAllBytes(ql, header.Concat(Encoding.ASCII.GetBytes(content)).ToArray());
    }

    [Fact]
    public void SqlServerCommandsAndMastersTakeTheirErrorPathsWithoutASqlServer()
    {
        string data = NewDir("data");
        // a sync task (SQLServerBackup) and a scheduled backup task (SQLServerBackUpClass)
        WriteTask("1", "mssql", "sales", NewDir("target"), DatabaseJobsServer.Port);
        WriteTask(task + "b", "2", "mssql", "sales", NewDir("target2"), DatabaseJobsServer.Port, "BackUpPattern=1", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]1");
        // a switch-over task (SQLServerSyncClass) and a standby's register then attach
        WriteTask(task + "c", "4", "mssql", "sales", NewDir("target3"), DatabaseJobsServer.Port);
        var asks = new[]
        {
            new[] { "[RequestSQL ServerDbList]", "127.0.0.1[dbuser]sa[dbpwd]pwd" },
            new[] { "[RequestSQL ServerDbFiles]", "127.0.0.1[*1sp1*][*1sp1*]sa[*1sp1*]pwd[*1sp1*]" + data },
            new[] { "[SqlServerDbCreate]", task + "[dbname]sales*[datafile]sales.mdf*sales_log.ldf*#" },
            new[] { "[SqlServerServiceClose]", "127.0.0.1" },
            new[] { "[ServiceStop]", task + "#MSSQLSERVER" },
            new[] { "[autojg]", task + "c[1*sp*1]m" },
            new[] { "[RequestmssqlReg]", task + "c[dbname]sales*[datafile]sales.mdf*sales_log.ldf*#", "[SqlServerLoad]", task + "c" },
        };
        var replies = new string[asks.Length];
        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task + "b");
            // each SQL Server connection fails after its 15 s timeout: the commands run side by side
            var threads = asks.Select((ask, i) => new Thread(() =>
            {
                for (int n = 0; n < ask.Length; n += 2) replies[i] += DatabaseJobs.Ask(here.Port, ask[n], ask[n + 1]);
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => Assert.True(t.Join(70000)));
            Assert.Equal(0, log.Count(task + "c", "正在连接备机"));
            Assert.True(log.WaitFor("启动任务:" + task + "b发生错误!", 20), "the scheduled backup's master did not end");
            Assert.True(log.WaitFor("启动任务:" + task + "发生错误!", 20), "the sync's master did not end");
            Assert.Contains("SQLServerBackUpClass..ctor", log.Text);
            Assert.Contains("SQLServerBackup..ctor", log.Text);
        }
        // the switch-over's master ends at its SQL Server lookup and the server closes the connection;
        // the attach fails and is answered "ok"
        Assert.Equal(new[] { "-1", "-1", "sussessull", "false", "false", "", "sussessullok" }, replies);
        // the detach failed, the database's files are kept for the attach at the end of the sync
        Assert.Equal("sales.mdf*sales_log.ldf*", ((System.Collections.Hashtable)SqlServerSyncDbFile.DataBaseHt[task])["sales"]);
    }

    [Fact]
    public void TheScheduledSqlServerBackupsStandbyKeepsEachReceivedFileOpenUntilTheTaskStops()
    {
        string target = NewDir("target");
        WriteTask("2", "mssql", "sales", target, DatabaseJobsServer.Port, "BackUpPattern=1", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]1");
        DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
        string error = "";
        Assert.True(DatabaseJobs.WaitFor(() => new TaskStateClass().GetTaskRunState(task, ref error) == "t", 10));
        // the run state is set just before the standby starts watching its folder
        Thread.Sleep(1000);
        // a backup file that is still being written when the standby sees it
        string fbk = Path.Combine(target, "sales" + T(DateTime.Now) + ".fbk");
        using (var writing = new FileStream(fbk, FileMode.CreateNew, FileAccess.Write))
        {
            writing.Write(new byte[1000], 0, 1000);
            Thread.Sleep(2000);
        }
        Assert.True(DatabaseJobs.WaitFor(() => SQLServerBackUpRemoteClass.FileStreamHandleList.Count == 1, 10), "the file was not taken");
        Assert.Equal("t", new TaskStateClass().GetTaskRunState(task, ref error));

        DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
        Assert.True(DatabaseJobs.WaitFor(() => new TaskStateClass().GetTaskRunState(task, ref error) == "f", 10), "the standby did not stop");
        Assert.Empty(SQLServerBackUpRemoteClass.FileStreamHandleList);
    }

    [Fact]
    public void SqlServerRestoreSendsTheSetAndTheStandbyMergesItsIncrementsThenEnds()
    {
        // a backup set as the SQL Server sync's standby keeps it: bakindex, data files, <db>.Zalvenor
        string set = NewDir("set"), target = NewDir("restored");
        File.WriteAllText(Path.Combine(set, "bakindex"), "sales[*2sp2*]sales.mdf[*2sp2*]sales_log.ldf[*2sp2*][*1sp1*]");
        File.WriteAllText(Path.Combine(set, "sales.mdf"), "data pages of sales");
        File.WriteAllText(Path.Combine(set, "sales_log.ldf"), "log of sales");
        // increments recorded on a Windows master
        WriteQl(Path.Combine(set, "sales.Zalvenor", "1.ql"), @"D:\Data\sales.mdf", 5, "PAGES");
        WriteQl(Path.Combine(set, "sales.Zalvenor", "2.ql"), @"D:\Data\sales.mdf", 14, "SALES, grown");
        // the master (this process) sends to the standby (the other process) on BackUpPort
        WriteTask("3", "mssql", set + "[*1sp1*]sales", target, DatabaseJobsServer.Port);

        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
            Assert.True(log.WaitFor(task, "已停止", 40), "the master did not end");
            // each data file is sent once
            Assert.Equal(1, log.Count(task, "sales.mdf(成功)!"));
            Assert.Equal(1, log.Count(task, "sales_log.ldf(成功)!"));
        }
        Assert.True(DatabaseJobs.WaitFor(() => !File.Exists(Path.Combine(target, "restoreend")), 30), "the standby did not end");
        Assert.Equal("data PAGES of SALES, grown", File.ReadAllText(Path.Combine(target, "sales.mdf")));
        Assert.Equal("log of sales", File.ReadAllText(Path.Combine(target, "sales_log.ldf")));
        Assert.Empty(Directory.GetFiles(target, "*.ql"));
        Assert.False(File.Exists(Path.Combine(target, "bakindex")));
        Assert.Equal("stop", DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestGetYqState]", task));
    }

    [Fact]
    public void DataSyncTasksStartTelveNorsMasterWhichStartsItsStandbyWithDataSync()
    {
        string src = NewDir("src"), target = NewDir("target");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "data");
        WriteTask("1", "oracle", "orcl[*1sp1*]" + src, target, DatabaseJobsServer.Port);

        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
            // the standby, started by the master's DataSync, first stops the database's Windows
            // service; that can't be done here, so it answers with its error and the master ends
            Assert.True(log.WaitFor("服务执行结果：错误：备机127.0.0.1:" + DatabaseJobsServer.Port, 30), "the master got no answer from the standby");
        }
        Assert.Empty(Directory.GetFileSystemEntries(target));
    }

    [Fact]
    public void OracleSwitchOverCopiesTheDataFilesToTheirOwnPathsThenSendsTheDriversRecords()
    {
        string src = NewDir("oradata"), target = NewDir("standby");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "users table space");
        WriteTask("4", "oracle", "orcl[*1sp1*]" + src, target, DatabaseJobsServer.Port);

        using (var masterLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[autojg]", task + "[1*sp*1]r");
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            // the standby's Oracle service can't be stopped here; each data file goes to the same
            // path on the standby (here the same machine)
            Assert.True(masterLog.WaitFor(task, "传输数据库文件" + Path.Combine(src, "users01.dbf") + "(成功)!", 20), "no full copy");
            Assert.Contains("备机正关闭OracleServiceorcl服务", masterLog.Text);
            Assert.Equal("users table space", File.ReadAllText(Path.Combine(src, "users01.dbf")));

            File.AppendAllText(Path.Combine(src, "users01.dbf"), ", changed");
            Assert.True(DatabaseJobs.WaitFor(() => Directory.GetFiles(target, "*.ql").Any(ql =>
                Encoding.ASCII.GetString(DatabaseJobs.QlContent(ql)) == "users table space, changed"), 20), "no driver record came");

            DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
            Assert.True(masterLog.WaitFor(task, "已停止", 20), "the master did not stop");
        }
        Assert.DoesNotContain(src, PublicCoreDriver.PublicDriverClass.MonitorPath.Cast<string>());
    }

    [Fact]
    public void Db2SwitchOverAsksTheStandbyToStopItsServicesCopiesTheDataAndTheManualSwitchOverStartsThem()
    {
        string src = NewDir("db2"), target = NewDir("standby");
        File.WriteAllText(Path.Combine(src, "SQL00001.dat"), "table space");
        WriteTask("4", "db2", "DB2[*1sp1*]" + src, target, DatabaseJobsServer.Port, "SwitchService=1[*1sp1*]DB2[*1sp1*]DB2DAS00");

        using (var standbyLog = new JobLog(DatabaseJobsServer.Port))
        using (var masterLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[autojg]", task + "[1*sp*1]r");
            Assert.True(standbyLog.WaitFor(task, "开启...", 20), "the standby did not start");
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            Assert.True(DatabaseJobs.WaitFor(() => File.ReadAllText(Path.Combine(target, "SQL00001.dat")) == "table space", 20), "no full copy");
            // [ServiceStop] for each switch-over service: Windows services can't be stopped here
            Assert.True(masterLog.WaitFor(task, "备机正关闭DB2DAS00服务", 5));
            Assert.Equal(2, masterLog.Count(task, "详细信息: false"));

            // the standby writes a record's bytes into the file the record names
            WriteQl(Path.Combine(target, "1.ql"), Path.Combine(target, "SQL00001.dat"), 6, "SPACE");
            Assert.True(DatabaseJobs.WaitFor(() => !File.Exists(Path.Combine(target, "1.ql")), 20), "the record was not applied");
            Assert.Equal("table SPACE", File.ReadAllText(Path.Combine(target, "SQL00001.dat")));

            // the manual switch-over on the standby stops its side, which then starts the
            // switch-over services (Windows services: the error path here)
            Assert.Equal("stop", DatabaseJobs.Ask(DatabaseJobsServer.Port, "[HandJg]", task));
            Assert.True(standbyLog.WaitFor(task, "正在启动DB2DAS00", 20), "the standby did not stop");
            DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
            Assert.True(masterLog.WaitFor(task, "已停止", 20), "the master did not stop");
        }
    }

    [Fact]
    public void ADb2ChangeWhoseSendFailsIsSentAgainUntilTheStandbyTakesIt()
    {
        string src = NewDir("db2"), target = NewDir("standby");
        File.WriteAllText(Path.Combine(src, "SQL00001.dat"), "table space");
        WriteTask("4", "db2", "DB2[*1sp1*]" + src, target, DatabaseJobsServer.Port);

        using (var masterLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            Assert.True(DatabaseJobs.WaitFor(() => File.Exists(Path.Combine(target, "SQL00001.dat")), 20), "no full copy");
            // a folder where the new file should land makes the standby drop the connection
            Directory.CreateDirectory(Path.Combine(target, "SQL00002.dat"));
            var data = new byte[2000000];
            new Random(3).NextBytes(data);
            File.WriteAllBytes(Path.Combine(src, "SQL00002.dat"), data);
            Assert.True(masterLog.WaitFor(task, "重新连接备机 127.0.0.1 成功", 20), "the send did not fail");
            Directory.Delete(Path.Combine(target, "SQL00002.dat"));
            Assert.True(DatabaseJobs.WaitFor(() => File.ReadAllBytes(Path.Combine(target, "SQL00002.dat")).SequenceEqual(data), 20), "the change was not sent again");
        }
    }

    /// <summary>
    /// A switch-over master whose standby (a listener taking its part) drops the connection at the full copy's
    /// first file while a table file is deleted: the copy goes on and the delete follows on the new connection.
    /// </summary>
    private void ADeleteWhileTheFullCopyIsCutComesOnTheNewConnection(string dataType)
    {
        string src = NewDir(dataType), target = NewDir("standby"), name;
        File.WriteAllText(Path.Combine(src, "ibdata1"), "data pages");
        Directory.CreateDirectory(Path.Combine(src, "shop"));
        File.WriteAllText(Path.Combine(src, "shop", "orders.frm"), "orders table");
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        WriteTask("4", dataType, "DB[*1sp1*]" + src, target, ((IPEndPoint)standby.LocalEndpoint).Port);
        try
        {
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            using (TcpClient first = standby.AcceptTcpClient())
            {
                first.ReceiveTimeout = 15000;
                FileJobsTests.TakeTheNameThenDrop(first);
                File.Delete(Path.Combine(src, "shop", "orders.frm"));
                Thread.Sleep(1000);
            }
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", FileJobsTests.Title(ns));
                Assert.Equal("data pages", Encoding.ASCII.GetString(FileJobsTests.Receive(ns, out name)));
                Assert.Contains("[*create*]d" + Path.Combine(target, "shop"), FileJobsTests.Title(ns));
                ns.WriteByte(0);
                Assert.Contains("[*delete*]f" + Path.Combine(target, "shop", "orders.frm"), FileJobsTests.Title(ns));
            }
        }
        finally
        {
            standby.Stop();
        }
    }

    [Fact]
    public void AMysqlMasterCutInItsFullCopySendsTheDeleteMadeMeanwhileOnTheNewConnection()
    {
        ADeleteWhileTheFullCopyIsCutComesOnTheNewConnection("mysql");
    }

    [Fact]
    public void ADb2MasterCutInItsFullCopySendsTheDeleteMadeMeanwhileOnTheNewConnection()
    {
        ADeleteWhileTheFullCopyIsCutComesOnTheNewConnection("db2");
    }

    /// <summary>A folder the full copy can't read (here: gone once the standby made it) is logged.</summary>
    [Theory]
    [InlineData("mysql")]
    [InlineData("db2")]
    public void AFolderTheFullCopyCannotReadIsLogged(string dataType)
    {
        string src = NewDir(dataType), target = NewDir("standby");
        Directory.CreateDirectory(Path.Combine(src, "shop"));
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        WriteTask("4", dataType, "DB[*1sp1*]" + src, target, ((IPEndPoint)standby.LocalEndpoint).Port);
        try
        {
            using (var log = new JobLog(here.Port))
            {
                DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
                using (TcpClient first = standby.AcceptTcpClient())
                {
                    first.ReceiveTimeout = 15000;
                    Assert.Contains("[*create*]d" + Path.Combine(target, "shop"), FileJobsTests.Title(first.GetStream()));
                    Directory.Delete(Path.Combine(src, "shop"));
                    first.GetStream().WriteByte(0);
                    Assert.True(log.WaitFor(task, "数据同步中发生错误", 10), "the folder's error is not logged");
                }
            }
        }
        finally
        {
            standby.Stop();
        }
    }

    /// <summary>
    /// The standby takes the master's sends until one names the file and gives its content; before that
    /// one's last ack it runs the action, if any.
    /// </summary>
    private static string TakeUntil(NetworkStream ns, string file, Action beforeLastAck = null)
    {
        string name = "";
        byte[] data = null;
        while (name != file)
        {
            Assert.StartsWith("[RequestReceiveFile]", FileJobsTests.Title(ns));
            data = FileJobsTests.Receive(ns, out name, n => { if (n == file && beforeLastAck != null) beforeLastAck(); });
        }
        return Encoding.ASCII.GetString(data);
    }

    /// <summary>
    /// A switch-over master (MySQL or DB2) whose standby is a listener here: the data file ibdata1 and its full
    /// copy, then the case; the change pass sends ibdata1's changes and deletes.
    /// </summary>
    [Theory]
    [InlineData("mysql", "away")]
    [InlineData("db2", "away")]
    [InlineData("mysql", "closes")]
    [InlineData("db2", "closes")]
    [InlineData("mysql", "changes")]
    [InlineData("db2", "changes")]
    public void AMastersChangePassSendsEachChange(string dataType, string standbyCase)
    {
        string src = NewDir(dataType), target = NewDir("standby"), data = Path.Combine(src, "ibdata1"), copy = Path.Combine(target, "ibdata1");
        File.WriteAllText(data, "data pages");
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        int port = ((IPEndPoint)standby.LocalEndpoint).Port;
        WriteTask("4", dataType, "DB[*1sp1*]" + src, target, port);
        try
        {
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            using (TcpClient first = standby.AcceptTcpClient())
            {
                first.ReceiveTimeout = 15000;
                TakeUntil(first.GetStream(), copy);
                // (from another process: the master's send may still hold the file open)
                Action<string> append = text => Process.Start("bash", "-c 'printf \"" + text + "\" >> $0' " + data).WaitForExit();
                if (standbyCase == "changes")
                {
                    // ibdata1 changes again while its change is sent (before the last ack): that change comes too
                    append("v1");
                    TakeUntil(first.GetStream(), copy, () => { append("v2"); Thread.Sleep(1000); });
                    string got = "";
                    while (got != "data pagesv1v2")
                        got = TakeUntil(first.GetStream(), copy);
                    return;
                }
                if (standbyCase == "away")
                {
                    // the standby is away a while: the change made meanwhile comes once it is back, and a stop closes
                    first.Client.LingerState = new LingerOption(true, 0);
                    first.Close();
                    standby.Stop();
                    append(" more");
                    Thread.Sleep(2000);
                    standby = new TcpListener(IPAddress.Loopback, port);
                    standby.Start();
                }
                else
                {
                    // the standby closes its connection: the delete made after comes on the next one
                    first.Close();
                    File.Delete(data);
                }
            }
            var next = standby.AcceptTcpClientAsync();
            Assert.True(next.Wait(10000), "the master did not connect again");
            using (TcpClient second = next.Result)
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                if (standbyCase == "closes")
                    Assert.Contains("[*delete*]f" + copy, FileJobsTests.Title(ns));
                else
                {
                    Assert.Equal("data pages more", TakeUntil(ns, copy));
                    DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
                    Assert.Equal(0, ns.Read(new byte[4], 0, 4));
                }
            }
        }
        finally
        {
            standby.Stop();
        }
    }

    [Fact]
    public void AMasterThatCannotReachItsStandbyLogsItAndEnds()
    {
        // nothing listens on BackUpPort
        WriteTask("4", "mysql", "MySQL[*1sp1*]" + NewDir("mysql"), NewDir("standby"), DatabaseJobsServer.Port + 98);
        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
            Assert.True(log.WaitFor(task, "连接备机:127.0.0.1失败!", 20), "the master did not log the failed connection");
        }
    }

    [Fact]
    public void MysqlSwitchOverMirrorsTheDataFolderAndTheStandbyAppliesRecordsInsideItsFolder()
    {
        string src = NewDir("mysql"), target = NewDir("standby");
        Directory.CreateDirectory(Path.Combine(src, "shop"));
        File.WriteAllText(Path.Combine(src, "ibdata1"), "innodb pages");
        File.WriteAllText(Path.Combine(src, "shop", "orders.frm"), "orders table");
        File.WriteAllText(Path.Combine(target, "old.frm"), "left from before");
        // the master (this process) sends to the standby (the other process) on BackUpPort
        WriteTask("4", "mysql", "MySQL[*1sp1*]" + src, target, DatabaseJobsServer.Port);

        using (var standbyLog = new JobLog(DatabaseJobsServer.Port))
        using (var masterLog = new JobLog(here.Port))
        {
            // the standby stops MySQL (its Windows service: the error path here) and empties its folder
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[autojg]", task + "[1*sp*1]r");
            Assert.True(standbyLog.WaitFor(task, "开启...", 20), "the standby did not start");
            Assert.False(File.Exists(Path.Combine(target, "old.frm")));
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");

            // the full copy, then a new file as a watcher event, then the driver's records
            Assert.True(DatabaseJobs.WaitFor(() => File.ReadAllText(Path.Combine(target, "shop", "orders.frm")) == "orders table"
                && File.ReadAllText(Path.Combine(target, "ibdata1")) == "innodb pages", 20), "no full copy");
            File.WriteAllText(Path.Combine(src, "shop", "items.frm"), "items table");
            Assert.True(DatabaseJobs.WaitFor(() => File.ReadAllText(Path.Combine(target, "shop", "items.frm")) == "items table", 20), "the new file did not come");
            Assert.True(DatabaseJobs.WaitFor(() => Directory.GetFiles(target, "*.ql").Length > 0, 20), "no driver record came");

            // a record naming a file in the standby's folder is written at its offset; records naming
            // the master's own folder (the driver's) are kept, not applied
            WriteQl(Path.Combine(target, "1.ql"), Path.Combine(target, "ibdata1"), 7, "PAGES");
            Assert.True(DatabaseJobs.WaitFor(() => !File.Exists(Path.Combine(target, "1.ql")), 20), "the record was not applied");
            Assert.Equal("innodb PAGES", File.ReadAllText(Path.Combine(target, "ibdata1")));
            Assert.Equal("innodb pages", File.ReadAllText(Path.Combine(src, "ibdata1")));
            // every new file comes while the master takes a backlog of gone ones (the driver's records of the
            // backlog, one per file made, go first: a thousand or more on a fast machine)
            NewFilesWhileABacklogIsTaken(here.Port, task, masterLog, src, NewDir("gone"), 300);
            Assert.True(DatabaseJobs.WaitFor(() => NewFilesIn(target) == 300, 120), NewFilesIn(target) + " of 300 new files came");

            foreach (int port in new[] { here.Port, DatabaseJobsServer.Port })
                DatabaseJobs.Ask(port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
            Assert.True(standbyLog.WaitFor(task, "正在启动MySQL服务", 20), "the standby did not stop");
            Assert.True(masterLog.WaitFor(task, "已停止", 20), "the master did not stop");
        }
        Assert.DoesNotContain(src, PublicCoreDriver.PublicDriverClass.MonitorPath.Cast<string>());
    }

    [Fact]
    public void OtherDatabaseBackupTasksRunDatabaseBackupsInvokerUntilTheTaskIsStopped()
    {
        string src = NewDir("mysqldata"), sets = NewDir("sets");
        File.WriteAllText(Path.Combine(src, "ibdata1"), "mysql data");
        // a MySQL backup: no 006 class backs up MySQL, so DatabaseBackup's invoker runs it and the
        // other server stores it (oraclebackupconnect, TaskClientInvoker)
        WriteTask("2", "mysql", "mysqldb[*1sp1*]" + src, sets, DatabaseJobsServer.Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]1[*2sp2*]0");

        DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
        DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
        Assert.True(DatabaseJobs.WaitFor(() => Directory.GetDirectories(sets, "mysqldb_*").Any(set =>
            File.Exists(Path.Combine(set, "0", "ibdata1")) && File.ReadAllText(Path.Combine(set, "0", "ibdata1")) == "mysql data"), 30), "no backup set");
        Assert.NotNull(DatabaseBackup.TaskExecute.TaskExecuteManager.GetInvoker(task));

        // the client's stop ends the invoker and its monitoring
        Assert.Equal("stop", DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop"));
        Assert.True(DatabaseJobs.WaitFor(() => DatabaseBackup.TaskExecute.TaskExecuteManager.GetInvoker(task) == null, 10), "the invoker still runs");
        Assert.DoesNotContain(src, PublicCoreDriver.PublicDriverClass.MonitorPath.Cast<string>());
    }

    [Fact]
    public void ADatabaseBackupRestoreThatIsRefusedOrEndsLogsTheErrorAndStopsTheTask()
    {
        // a set (DatabaseBackup's layout) whose last change lies a day before the chosen point
        string sets = NewDir("sets"), restore = NewDir("restore");
        DateTime full = DateTime.Now.AddDays(-2);
        string set = "mysqldb_" + full.ToString("yyyyMMddHHmmss");
        Directory.CreateDirectory(Path.Combine(sets, set, "0"));
        Directory.CreateDirectory(Path.Combine(sets, set, "ql_index"));
        File.WriteAllText(Path.Combine(sets, set, "0", "ibdata1"), "mysql data");
        File.WriteAllText(Path.Combine(sets, "mysqldb_index.index"), full.ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]" + set + "[*1sp1*]0[*2sp2*]" + restore + "\r\n");
        File.WriteAllText(Path.Combine(sets, set, "ql_index", "ql_index.index"), full.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1.ql\r\n");
        WriteTask("3", "mysql", "mysqldb[*1sp1*]" + restore, sets, DatabaseJobsServer.Port,
            "IntervalPattern=" + Past(3) + "[*1sp1*]5[*2sp2*]" + Past(1));
        File.WriteAllText(Path.Combine(other.Dir, "rlog"), "");
        string log = Path.Combine(other.Dir, "qz_log.log");

        // refused: the error is logged and the task stops
        DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", task);
        Assert.True(DatabaseJobs.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(task + " 发生错误:欲恢复的数据不存在"), 20), "the refusal was not logged");
        Assert.True(DatabaseJobs.WaitFor(() => DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestGetYqState]", task) == "stop", 10), "the refused restore did not stop");

        // started again for the set's own time, the restore brings the set back and stops
        File.Delete(Path.Combine(sets, set, "ql_index", "ql_index.index"));
        WriteTask("3", "mysql", "mysqldb[*1sp1*]" + restore, sets, DatabaseJobsServer.Port,
            "IntervalPattern=" + Past(3) + "[*1sp1*]5[*2sp2*]" + full.ToString("yyyy-MM-dd HH:mm:ss"));
        DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", task);
        Assert.True(DatabaseJobs.WaitFor(() => File.Exists(Path.Combine(restore, "ibdata1")), 20), "the set was not restored");
        Assert.True(DatabaseJobs.WaitFor(() => DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestGetYqState]", task) == "stop", 10), "the finished restore did not stop");
        Assert.Equal("mysql data", File.ReadAllText(Path.Combine(restore, "ibdata1")));
    }

    [Fact]
    public void AnOracleBackupWithoutASchedulePutsTheDataFolderIntoTheStandbysTargetAndFollowsItsChanges()
    {
        string src = NewDir("oradata"), sets = NewDir("sets");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "users table space");
        File.WriteAllText(Path.Combine(src, "control01.ctl"), "control file");
        // the task as the client's wizard writes it: no IntervalPattern, SourceData <name>[*1sp1*]<data folder>,
        // BackUpPort the server port (SyncController.port)
        string ini = "[Task]\nTaskName=" + task + "\nTasktype=2\nDatatype=oracle\n"
            + "[Master]\nMasterIP=127.0.0.1\nSourceData=orcl[*1sp1*]" + src + "\n"
            + "[Remote]\nBackUpIP=127.0.0.1\nBackUpPort=" + DatabaseJobsServer.Port + "\nTargetPath=" + sets + "\n";
        File.WriteAllText(here.Folder + task + ".ini", ini);
        File.WriteAllText(other.Tasks + task + ".ini", ini);

        // the standby's start starts nothing; the master's invoker starts the standby's side itself
        Assert.Equal("", DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestJgServerStart]", task));
        var log = new JobLog(here.Port);
        DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
        string set = null;
        Assert.True(DatabaseJobs.WaitFor(() => (set = Directory.GetDirectories(sets, "orcl_*").FirstOrDefault(d =>
            File.Exists(Path.Combine(d, "0", "users01.dbf")) && File.ReadAllText(Path.Combine(d, "0", "users01.dbf")) == "users table space"
            && File.Exists(Path.Combine(d, "0", "control01.ctl")))) != null, 30), "no backup set");

        // a change of the data file arrives as the driver's record in the set
        File.AppendAllText(Path.Combine(src, "users01.dbf"), ", changed");
        Assert.True(DatabaseJobs.WaitFor(() => Directory.Exists(Path.Combine(set, "ql_index")) && Directory.GetFiles(Path.Combine(set, "ql_index"), "*.ql", SearchOption.AllDirectories)
            .Any(ql => Encoding.ASCII.GetString(DatabaseJobs.QlContent(ql) ?? new byte[0]) == "users table space, changed"), 30), "the change did not arrive");

        Assert.Equal("start", DatabaseJobs.Ask(here.Port, "[RequestGetYqState]", task));
        Assert.DoesNotContain("启动任务:" + task + "发生错误", log.Text);
        log.Dispose();
        // the client's stop, sent to both servers
        Assert.Equal("stop", DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop"));
        Assert.Equal("stop", DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop"));
        Assert.True(DatabaseJobs.WaitFor(() => DatabaseBackup.TaskExecute.TaskExecuteManager.GetInvoker(task) == null, 10), "the invoker still runs");
        Assert.DoesNotContain(src, PublicCoreDriver.PublicDriverClass.MonitorPath.Cast<string>());
    }

    [Fact]
    public void SqlServerPointInTimeRestoreSendsTheBackupsUpToThePointBackToTheMaster()
    {
        // the backups as the scheduled SQL Server backup and the server's notices laid them out
        string sets = NewDir("sets"), restore = NewDir("restore");
        DateTime full = DateTime.Now.AddHours(-3), log1 = full.AddHours(1), point = log1.AddMinutes(30), log2 = full.AddHours(2);
        File.WriteAllText(Path.Combine(sets, "sales-index"), "sales[1*sp*1]" + sets + "[1*sp*1]sales_data*sales_log*[1*sp*1]" + T(full) + "[1*sp*1]" + task + "\n");
        File.WriteAllText(Path.Combine(sets, "sales" + T(full) + ".fbk"), "full backup");
        File.WriteAllText(Path.Combine(sets, "sales-" + T(full) + "-incr"),
            "sales[1*sp*1]" + sets + "[1*sp*1]sales_data*sales_log*[1*sp*1]" + T(log1) + "[1*sp*1]" + T(full) + "\n"
            + "sales[1*sp*1]" + sets + "[1*sp*1]sales_data*sales_log*[1*sp*1]" + T(log2) + "[1*sp*1]" + T(full) + "\n");
        File.WriteAllText(Path.Combine(sets, "sales" + T(log1) + ".ibk"), "log backup 1");
        File.WriteAllText(Path.Combine(sets, "sales" + T(log2) + ".ibk"), "log backup 2");
        // the standby (this process) sends to the master (the other process) on BackUpPort
        WriteTask("3", "mssql", "sales[*2sp2*]" + restore, sets, DatabaseJobsServer.Port,
            "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + point.ToString("yyyy-MM-dd HH:mm:ss"));

        using (var masterLog = new JobLog(DatabaseJobsServer.Port))
        using (var standbyLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", task);
            Assert.True(masterLog.WaitFor(task, "正在等待数据库sales恢复数据", 20), "the master does not wait");
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
            // after the end marker the master reads the sets and goes to SQL Server with RESTORE
            Assert.True(masterLog.WaitFor(task, "正在处理sales 增量集", 30), "the master did not take the sets");
            Assert.Contains("回传数据库增量备份集sales" + T(log1) + ".ibk(成功)", standbyLog.Text);
            Assert.DoesNotContain(T(log2) + ".ibk", standbyLog.Text);
        }
        Assert.Equal("full backup", File.ReadAllText(Path.Combine(restore, "sales" + T(full) + ".fbk")));
        Assert.Equal("log backup 1", File.ReadAllText(Path.Combine(restore, "sales" + T(log1) + ".ibk")));
        Assert.False(File.Exists(Path.Combine(restore, "sales" + T(log2) + ".ibk")));
        Assert.Equal("stop", DatabaseJobs.Ask(here.Port, "[RequestGetYqState]", task));

        // a database without an index, then one without a set before the point: the master still gets each end marker and goes on
        string none = task + "n", restore2 = NewDir("restore2");
        WriteTask(none, "3", "mssql", "gone[*2sp2*]" + restore2 + "[*1sp1*]sales[*2sp2*]" + restore2, sets, DatabaseJobsServer.Port,
            "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + full.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"));
        using (var masterLog = new JobLog(DatabaseJobsServer.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", none);
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", none);
            Assert.True(masterLog.WaitFor(none, "无法恢复数据库sales", 30), "the master still waits for a database the standby skipped");
        }
        // an index line the standby can't read: the error is logged
        File.WriteAllText(Path.Combine(sets, "sales-index"), "sales[1*sp*1]" + sets + "\n");
        using (var standbyLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
            Assert.True(standbyLog.WaitFor(task, "数据库恢复发生错误", 20), "the standby's error is not logged");
        }
    }

    [Fact]
    public void OracleRestoreBringsBackTheSetBeforeThePointAndReplaysItsIncrementsAtTheirOffsets()
    {
        // the master's data folder, and a data file whose name takes more bytes than characters
        string datadir = NewDir("oradata"), sets = NewDir("sets");
        string dataFile = Path.Combine(datadir, "用户01.dbf");
        File.WriteAllText(dataFile, "stale data file");
        // the sets as the Oracle backup laid them out on the standby: a full set, two increments
        DateTime full = DateTime.Now.AddHours(-3), incr1 = full.AddHours(1), point = incr1.AddMinutes(30), incr2 = full.AddHours(2);
        Directory.CreateDirectory(Path.Combine(sets, T(full)));
        File.WriteAllText(Path.Combine(sets, T(full), "用户01.dbf"), "first version of data");
        File.WriteAllText(Path.Combine(sets, T(full), "control01.ctl"), "control file");
        File.WriteAllText(Path.Combine(sets, "orcl-index"), "orcl[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(full) + "[1*sp*1]" + T(full) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n");
        File.WriteAllText(Path.Combine(sets, "incr-orcl-" + T(full) + "-index"),
            "incr-orcl-" + T(full) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(incr1) + "[1*sp*1]" + T(incr1) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n"
            + "incr-orcl-" + T(full) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(incr2) + "[1*sp*1]" + T(incr2) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n");
        WriteQl(Path.Combine(sets, T(incr1), "3.ql"), dataFile, 6, "VERSION");
        WriteQl(Path.Combine(sets, T(incr2), "4.ql"), dataFile, 0, "LATER");
        // the standby (this process) sends to the master (the other process) on BackUpPort
        WriteTask("3", "oracle", "orcl[*1sp1*]" + datadir, sets, DatabaseJobsServer.Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + point.ToString("yyyy-MM-dd HH:mm:ss"));

        using (var log = new JobLog(DatabaseJobsServer.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", task);
            Assert.True(log.WaitFor(task, "正在等待文件恢复数据", 20), "the master does not wait");
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
            Assert.True(log.WaitFor(task, "恢复完成!", 30), "the master did not restore");
            // the Windows service of the database can't be stopped here: the master logs it and goes on
            Assert.Contains("主机端OracleServiceORCL服务(false)", log.Text);
        }
        Assert.Equal("first VERSION of data", File.ReadAllText(dataFile));
        Assert.Equal("control file", File.ReadAllText(Path.Combine(datadir, "control01.ctl")));
        // the old data folder is kept aside, the received sets are cleaned up
        Assert.Equal("stale data file", File.ReadAllText(Path.Combine(Directory.GetDirectories(root, "oradata*").Single(d => d != datadir), "用户01.dbf")));
        Assert.False(Directory.Exists(Path.Combine(root, task)));
        Assert.Equal("stop", DatabaseJobs.Ask(DatabaseJobsServer.Port, "[RequestGetYqState]", task));

        // a point before the first full set brings no set back, and the live data folder stays in place
        string early = task + "e";
        WriteTask(early, "3", "oracle", "orcl[*1sp1*]" + datadir, sets, DatabaseJobsServer.Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + full.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"));
        using (var log = new JobLog(DatabaseJobsServer.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", early);
            Assert.True(log.WaitFor(early, "正在等待文件恢复数据", 20), "the master does not wait");
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", early);
            Assert.True(log.WaitFor(early, "恢复完成!", 30), "the master did not end the restore");
        }
        Assert.Equal("first VERSION of data", File.ReadAllText(dataFile));
        Assert.Equal(2, Directory.GetDirectories(root, "oradata*").Length);

        // an index line the standby can't read: the error is logged
        File.WriteAllText(Path.Combine(sets, "orcl-index"), "orcl[1*sp*1]" + sets + "\n");
        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", early);
            Assert.True(log.WaitFor(early, "数据库恢复发生错误", 20), "the standby's error is not logged");
        }
    }

    [Fact]
    public void AnOracleRestoreCutByTheMasterSendsTheEndMarkOnTheNewConnection()
    {
        string datadir = NewDir("oradata"), sets = NewDir("sets"), name;
        DateTime full = DateTime.Now.AddHours(-3);
        Directory.CreateDirectory(Path.Combine(sets, T(full)));
        File.WriteAllText(Path.Combine(sets, T(full), "users01.dbf"), "data file");
        File.WriteAllText(Path.Combine(sets, "orcl-index"), "orcl[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(full) + "[1*sp*1]" + T(full) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n");
        // the standby (this process) sends the set to the master (a listener taking its part)
        var master = new TcpListener(IPAddress.Loopback, 0);
        master.Start();
        WriteTask("3", "oracle", "orcl[*1sp1*]" + datadir, sets, ((IPEndPoint)master.LocalEndpoint).Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + full.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
        try
        {
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
            using (TcpClient first = master.AcceptTcpClient())
            {
                NetworkStream ns = first.GetStream();
                first.ReceiveTimeout = 15000;
                Assert.StartsWith("[RequestReceiveFile]", FileJobsTests.Title(ns));
                FileJobsTests.Receive(ns, out name);
                Assert.Contains("[*create*]d", FileJobsTests.Title(ns));
                ns.WriteByte(0);
                // the set's file: the master takes the request and the name, then drops
                FileJobsTests.TakeTheNameThenDrop(first);
            }
            using (TcpClient second = master.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", FileJobsTests.Title(ns));
                Assert.Equal("data file", Encoding.ASCII.GetString(FileJobsTests.Receive(ns, out name)));
                // then the end mark the master waits for
                Assert.StartsWith("[RequestReceiveFile]", FileJobsTests.Title(ns));
                Assert.Equal("end", Encoding.ASCII.GetString(FileJobsTests.Receive(ns, out name)));
                Assert.EndsWith("orcl-end-restore", name);
            }
        }
        finally
        {
            master.Stop();
        }
    }

    [Fact]
    public void AnOracleRestoreWhoseIncrementFolderIsGoneLogsTheErrorAndSendsNoEndMark()
    {
        string datadir = NewDir("oradata"), sets = NewDir("sets");
        File.WriteAllText(Path.Combine(datadir, "users01.dbf"), "stale data file");
        DateTime full = DateTime.Now.AddHours(-3), incr1 = full.AddHours(1);
        Directory.CreateDirectory(Path.Combine(sets, T(full)));
        File.WriteAllText(Path.Combine(sets, T(full), "users01.dbf"), "first version of data");
        File.WriteAllText(Path.Combine(sets, "orcl-index"), "orcl[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(full) + "[1*sp*1]" + T(full) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n");
        // the increment its index names before the point is no longer in the store
        File.WriteAllText(Path.Combine(sets, "incr-orcl-" + T(full) + "-index"), "incr-orcl-" + T(full) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "\\" + T(incr1) + "[1*sp*1]" + T(incr1) + "[1*sp*1]" + task + "[1*sp*1]" + datadir + "\n");
        WriteTask("3", "oracle", "orcl[*1sp1*]" + datadir, sets, DatabaseJobsServer.Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]5[*2sp2*]" + incr1.AddMinutes(30).ToString("yyyy-MM-dd HH:mm:ss"));

        using (var masterLog = new JobLog(DatabaseJobsServer.Port))
        using (var standbyLog = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestSQLServerSync]", task);
            Assert.True(masterLog.WaitFor(task, "正在等待文件恢复数据", 20), "the master does not wait");
            DatabaseJobs.Start(here.Port, "[RequestJgServerStart]", task);
            Assert.True(standbyLog.WaitFor(task, "数据库恢复发生错误", 20), "the standby's error is not logged");
            Assert.False(masterLog.WaitFor(task, "恢复完成!", 3), "the master restored a partial set");
        }
        Assert.Equal("stale data file", File.ReadAllText(Path.Combine(datadir, "users01.dbf")));
    }

    [Fact]
    public void OracleBackupSendsAFullSetThenTheDriversChangesWithTheirIndexLines()
    {
        string src = NewDir("oradata"), sets = NewDir("sets");
        var data = new byte[30000];
        new Random(7).NextBytes(data);
        File.WriteAllBytes(Path.Combine(src, "users01.dbf"), data);
        File.WriteAllText(Path.Combine(src, "control01.ctl"), "control file");
        // the master (this process) sends to the standby (the other process) on BackUpPort
        WriteTask("2", "oracle", "orcl[*1sp1*]" + src, sets, DatabaseJobsServer.Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]1[*2sp2*]1");

        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);

            // the full set in a folder named by its time, and its line in <db>-index
            string index = Path.Combine(sets, "orcl-index");
            Assert.True(DatabaseJobs.WaitFor(() => File.Exists(index) && File.ReadAllText(index).Length > 0, 30), "no full set index");
            string[] full = DatabaseJobs.Fields(File.ReadAllLines(index)[0], "[1*sp*1]");
            Assert.Equal("orcl", full[0]);
            Assert.Equal(task, full[4]);
            Assert.Equal(src, full[5]);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(sets, full[3], "users01.dbf")));
            Assert.Equal("control file", File.ReadAllText(Path.Combine(sets, full[3], "control01.ctl")));

            // a change of the data file, made after the first incremental pass, comes as the driver's .ql
            // record in an increment folder indexed under the full set's time
            Assert.True(DatabaseJobs.WaitFor(() => Directory.GetDirectories(sets).Length >= 3, 30), "no second incremental pass");
            File.AppendAllText(Path.Combine(src, "users01.dbf"), "changed");
            byte[] changed = File.ReadAllBytes(Path.Combine(src, "users01.dbf"));
            string incrIndex = Path.Combine(sets, "incr-orcl-" + full[3] + "-index");
            Func<string[], bool> holdsChange = line => Directory.Exists(Path.Combine(sets, line[3]))
                && Directory.GetFiles(Path.Combine(sets, line[3]), "*.ql").Any(ql => DatabaseJobs.QlContent(ql).SequenceEqual(changed));
            Assert.True(DatabaseJobs.WaitFor(() => File.Exists(incrIndex) && File.ReadAllLines(incrIndex)
                .Any(line => holdsChange(DatabaseJobs.Fields(line, "[1*sp*1]"))), 40), "no increment");
            // the increment's line names the task in field 4, as the full set's line does
            string[] incr = File.ReadAllLines(incrIndex).Select(line => DatabaseJobs.Fields(line, "[1*sp*1]")).First(holdsChange);
            Assert.Equal(task, incr[4]);
            Assert.Equal(src, incr[5]);
            // no line takes the full set's own folder for an increment
            Assert.DoesNotContain(File.ReadAllLines(incrIndex), line => DatabaseJobs.Fields(line, "[1*sp*1]")[3] == full[3]);

            DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
            Assert.True(log.WaitFor(task, "已停止", 20), "the master did not stop");
        }
        Assert.DoesNotContain(src, PublicCoreDriver.PublicDriverClass.MonitorPath.Cast<string>());
    }

    [Fact]
    public void AnOracleBackupCutByTheStandbyGoesOnOverTheNewConnection()
    {
        string src = NewDir("oradata"), sets = NewDir("sets");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "users table space");
        // between master and standby: the first connection drops at the full copy's file, the second
        // at the first increment's file
        TcpListener relay = Relay(n => n == 0 ? "[RequestReceiveFile]" : n == 1 ? "sqlserver" : null);
        WriteTask("2", "oracle", "orcl[*1sp1*]" + src, sets, ((IPEndPoint)relay.LocalEndpoint).Port,
            "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]1[*2sp2*]1");

        using (var log = new JobLog(here.Port))
        {
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
            // the full set's line is asked for on the new connection
            string index = Path.Combine(sets, "orcl-index");
            Assert.True(DatabaseJobs.WaitFor(() => File.Exists(index) && File.ReadAllText(index).Length > 0, 40), "no full set index");
            string[] full = DatabaseJobs.Fields(File.ReadAllLines(index)[0], "[1*sp*1]");
            Assert.Equal("users table space", File.ReadAllText(Path.Combine(sets, full[3], "users01.dbf")));
            Assert.Contains("重新连接备机 127.0.0.1 成功", log.Text);

            // the change is sent again over the connection the cut increment opened
            File.AppendAllText(Path.Combine(src, "users01.dbf"), ", changed");
            string incrIndex = Path.Combine(sets, "incr-orcl-" + full[3] + "-index");
            Func<string, bool> holdsChange = line => Directory.Exists(Path.Combine(sets, DatabaseJobs.Fields(line, "[1*sp*1]")[3]))
                && Directory.GetFiles(Path.Combine(sets, DatabaseJobs.Fields(line, "[1*sp*1]")[3]), "*.ql")
                .Any(ql => Encoding.ASCII.GetString(DatabaseJobs.QlContent(ql) ?? new byte[0]) == "users table space, changed");
            Assert.True(DatabaseJobs.WaitFor(() => File.Exists(incrIndex) && File.ReadAllLines(incrIndex).Any(holdsChange), 40), "no increment");
            Assert.Contains("同步失败,系统将重试同步此文件", log.Text);

            DatabaseJobs.Ask(here.Port, "[RequestYqStateServer]", task + "[1*sp*1]stop");
            Assert.True(log.WaitFor(task, "已停止", 20), "the master did not stop");
        }
        relay.Stop();
    }

    /// <summary>An Oracle backup (Tasktype 2) or switch-over (Tasktype 4) of the data folders, started as the client starts it.</summary>
    private void StartOracleJob(string taskType, string folders, string target, int backUpPort)
    {
        if (taskType == "2")
        {
            WriteTask("2", "oracle", "orcl[*1sp1*]" + folders, target, backUpPort, "BackUpPattern=2", "IntervalPattern=" + Past(1) + "[*1sp1*]1[*2sp2*]1");
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[RequestJgServerStart]", task);
            DatabaseJobs.Start(here.Port, "[RequestSQLServerSync]", task);
        }
        else
        {
            WriteTask("4", "oracle", "orcl[*1sp1*]" + folders, target, backUpPort);
            DatabaseJobs.Start(DatabaseJobsServer.Port, "[autojg]", task + "[1*sp*1]r");
            DatabaseJobs.Start(here.Port, "[autojg]", task + "[1*sp*1]m");
        }
    }

    [Theory]
    [InlineData("2")]
    [InlineData("4")]
    public void AnOracleDataFolderWithNoFilesIsPassedAndTheNextFolderSent(string taskType)
    {
        string empty = NewDir("empty"), src = NewDir("oradata");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "users table space");
        using (var log = new JobLog(here.Port))
        {
            StartOracleJob(taskType, empty + "*" + src, NewDir("sets"), DatabaseJobsServer.Port);
            Assert.True(log.WaitFor(task, "传输数据库文件" + Path.Combine(src, "users01.dbf") + "(成功)!", 20), "the copy stayed at the empty folder");
        }
    }

    [Theory]
    [InlineData("2")]
    [InlineData("4")]
    public void AnOracleDataFileWhoseTenSendsFailIsSentAgainBeforeTheCopyCounts(string taskType)
    {
        string src = NewDir("oradata");
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "users table space");
        File.WriteAllText(Path.Combine(src, "system01.dbf"), "system table space");
        // the standby drops each connection at the name of the folder's first file (not its last) until the cut ends
        string bad = Directory.GetFiles(src)[0], good = Directory.GetFiles(src)[1];
        bool cutting = true;
        TcpListener relay = Relay(n => cutting ? Path.GetFileName(bad) : null);

        using (var log = new JobLog(here.Port))
        {
            StartOracleJob(taskType, src, NewDir("sets"), ((IPEndPoint)relay.LocalEndpoint).Port);
            Func<int> failed = () => log.Count(task, "传输数据库文件" + bad + "(") - log.Count(task, "传输数据库文件" + bad + "(成功)");
            Assert.True(DatabaseJobs.WaitFor(() => failed() >= 11 || log.Count(task, "传输数据库文件" + good + "(成功)") > 0, 30), "the sends did not fail");
            cutting = false;
            Assert.True(log.WaitFor(task, "传输数据库文件" + bad + "(成功)!", 20), "the file whose sends failed was not sent again");
        }
        relay.Stop();
    }

    /// <summary>
    /// A relay between master and standby: the master's n-th connection (from 0) is cut where
    /// cutAt(n) says, when it says one.
    /// </summary>
    private static TcpListener Relay(Func<int, string> cutAt)
    {
        var relay = new TcpListener(IPAddress.Loopback, 0);
        relay.Start();
        new Thread(() =>
        {
            try
            {
                for (int n = 0; ; n++)
                {
                    TcpClient master = relay.AcceptTcpClient(), standby = new TcpClient("127.0.0.1", DatabaseJobsServer.Port);
                    Pump(standby, master, null);
                    Pump(master, standby, cutAt(n));
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        return relay;
    }

    /// <summary>Copies what one end sends to the other; a cut drops the connection at the first read that holds it.</summary>
    private static void Pump(TcpClient from, TcpClient to, string cut)
    {
        new Thread(() =>
        {
            var buffer = new byte[10000];
            int n;
            try
            {
                while ((n = from.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cut != null && Encoding.UTF32.GetString(buffer, 0, n / 4 * 4).Contains(cut))
                    {
                        from.Client.LingerState = new LingerOption(true, 0);
                        break;
                    }
                    to.GetStream().Write(buffer, 0, n);
                }
            }
            catch (Exception) { }
            from.Close();
            to.Close();
        }) { IsBackground = true }.Start();
    }
}
