using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Two servers as a user starts them: lanleTec.exe under mono-service, each from its own copy of
/// the output folder, with its own port and task-config folder (a master and a standby).
/// </summary>
public sealed class FileJobServers : IDisposable
{
    public const int MasterPort = 19700, StandbyPort = 19701;
    public readonly string Root = Path.Combine(Path.GetTempPath(), "filejobs" + Guid.NewGuid().ToString("N"));
    public readonly string Master, Standby;
    private readonly List<Process> processes = new List<Process>();

    public FileJobServers()
    {
        Master = Path.Combine(Root, "master");
        Standby = Path.Combine(Root, "standby");
        try
        {
            processes.Add(Start(Master, MasterPort));
            processes.Add(Start(Standby, StandbyPort));
            // these two answer, not a server left on the port by an earlier run
            Assert.Equal(Master, Ask(MasterPort, "[RequestHostAppPath]", ""));
            Assert.Equal(Standby, Ask(StandbyPort, "[RequestHostAppPath]", ""));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>The service as a user starts it: its port and task-config folder from lanleTec.exe.config.</summary>
    public static Process Start(string dir, int port)
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(dir, "tasks"));
        foreach (string f in Directory.GetFiles(bin))
            if (f.EndsWith(".dll") || f.EndsWith(".so") || Path.GetFileName(f) == "lanleTec.exe")
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        File.WriteAllText(Path.Combine(dir, "lanleTec.exe.config"),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
            "<add key=\"port\" value=\"" + port + "\" /><add key=\"TaskconfigFilePath\" value=\"" + dir + "/tasks/\" />" +
            "</appSettings></configuration>");
        // the README's start: mono-service.exe run through a link beside lanleTec.exe, so that
        // Application.StartupPath is this folder
        Process.Start("ln", "-s /usr/lib/mono/4.5/mono-service.exe " + dir + "/mono-service.exe").WaitForExit();
        var psi = new ProcessStartInfo("mono", dir + "/mono-service.exe -l:" + dir + "/lanleTec.lock -d:" + dir + " " + dir + "/lanleTec.exe");
        psi.UseShellExecute = false;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(psi);
    }

    /// <summary>The same task ini in both servers' task folders, as the client hands it to both.</summary>
    public void WriteTask(string task, string ini)
    {
        File.WriteAllText(Path.Combine(Master, "tasks", task + ".ini"), ini);
        File.WriteAllText(Path.Combine(Standby, "tasks", task + ".ini"), ini);
    }

    public string NewFolder(string name)
    {
        string dir = Path.Combine(Root, name + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static TcpClient Connect(int port, int timeout = 10000)
    {
        var wait = Stopwatch.StartNew();
        while (true)
        {
            var tc = new TcpClient();
            try
            {
                tc.Connect(IPAddress.Loopback, port);
                tc.ReceiveTimeout = timeout;
                return tc;
            }
            catch (SocketException)
            {
                tc.Close();
                if (wait.ElapsedMilliseconds > 20000) throw;
                Thread.Sleep(200);
            }
        }
    }

    public static string Ask(int port, string title, string body, int timeout = 10000)
    {
        using (var tc = Connect(port, timeout))
        {
            LanleTecServer.Send(tc, title, "f" + body);
            return LanleTecServer.Read(tc);
        }
    }

    /// <summary>A command the way the client sends it (label "f"); the connection stays open while the job runs.</summary>
    public static TcpClient Begin(int port, string title, string body)
    {
        var tc = Connect(port);
        LanleTecServer.Send(tc, title, "f" + body);
        return tc;
    }

    /// <summary>The server closes a command's connection when its job has ended.</summary>
    public static void AssertEnded(TcpClient tc)
    {
        tc.ReceiveTimeout = 15000;
        Assert.Equal(0, tc.GetStream().Read(new byte[4], 0, 4));
        tc.Close();
    }

    public static void StopTask(string task)
    {
        Assert.Equal("stop", Ask(MasterPort, "[RequestYqStateServer]", task + "[1*sp*1]stop"));
        Assert.Equal("stop", Ask(StandbyPort, "[RequestYqStateServer]", task + "[1*sp*1]stop"));
    }

    public void Dispose()
    {
        foreach (Process p in processes)
        {
            try { p.Kill(); p.WaitForExit(10000); } catch { }
        }
        try { Directory.Delete(Root, true); } catch { }
    }
}

public static class Tree
{
    /// <summary>Relative path of every folder and file under root, with each file's text.</summary>
    public static string Of(string root)
    {
        var lines = new List<string>();
        foreach (string d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
            lines.Add(d.Substring(root.Length) + "/");
        foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            string text = "";
            try { text = File.ReadAllText(f); } catch (IOException) { }
            lines.Add(f.Substring(root.Length) + "=" + text);
        }
        lines.Sort(StringComparer.Ordinal);
        return string.Join("\n", lines);
    }

    /// <summary>A set's or a record's time as the jobs name them.</summary>
    public static string T(DateTime t)
    {
        return t.ToString("yyyy-MM-dd@HH#mm#ss");
    }

    public static bool WaitFor(Func<bool> done, int ms = 15000)
    {
        var wait = Stopwatch.StartNew();
        while (wait.ElapsedMilliseconds < ms)
        {
            try { if (done()) return true; } catch (IOException) { }
            Thread.Sleep(100);
        }
        return done();
    }

    /// <summary>
    /// New files k0, k1, ... made in source while the master's task takes a backlog of events: while the task is
    /// suspended another program makes folders of 200 files in source and moves each out to gone, for 3 s; the
    /// task goes on, and once the master logs the first of those folders' deletes the new files come.
    /// </summary>
    public static void NewFilesWhileABacklogIsTaken(int port, string task, JobLog log, string source, string gone, int count)
    {
        Assert.Equal("suspend", FileJobServers.Ask(port, "[RequestYqStateServer]", task + "[1*sp*1]suspend"));
        Process.Start("bash", "-c 'for ((k = 0; SECONDS < 3; k++)); do mkdir $0/b$k && touch $0/b$k/f{1..200} && mv $0/b$k $1; done' " + source + " " + gone).WaitForExit();
        Assert.Equal("start", FileJobServers.Ask(port, "[RequestYqStateServer]", task + "[1*sp*1]start"));
        Assert.True(log.WaitFor(" 删除:", 20), "the master did not go on");
        for (int i = 0; i < count; i++) File.WriteAllText(Path.Combine(source, "k" + i), "");
    }

    /// <summary>How many of the names k0, k1, ... stand under root.</summary>
    public static int NewFilesIn(string root)
    {
        return Directory.GetFiles(root, "k*", SearchOption.AllDirectories).Select(Path.GetFileName).Distinct().Count();
    }

    /// <summary>Waits until target holds the same tree as source (the target may hold extra names listed in except).</summary>
    public static void AssertMirrors(string source, string target, params string[] except)
    {
        Func<string> tgt = () => string.Join("\n", Of(target).Split('\n').Where(l => !except.Any(e => l.StartsWith("/" + e))));
        WaitFor(() => Of(source) == tgt());
        Assert.Equal(Of(source), tgt());
    }
}

/// <summary>
/// The file jobs between a running master and standby, started by the commands the client sends:
/// [RequestSQLServerSync] to the master and [RequestJgServerStart] to the standby (Tasktype 1, 2, 3),
/// [autojg] m/r (Tasktype 4), stopped by [RequestYqStateServer].
/// </summary>
public partial class FileJobsTests : IClassFixture<FileJobServers>
{
    private readonly FileJobServers servers;

    public FileJobsTests(FileJobServers servers)
    {
        this.servers = servers;
    }

    private static string Ini(string tasktype, string source, int backupPort, string target, int saveCount = 0)
    {
        return "[Task]\nDatatype=file\nTasktype=" + tasktype + "\n[Master]\nMasterIP=127.0.0.1\nSourceData=" + source +
            "\nSaveCount=" + saveCount + "\n[Remote]\nBackUpIP=127.0.0.1\nBackUpPort=" + backupPort + "\nTargetPath=" + target + "\n";
    }

    private string Source(string name)
    {
        string src = servers.NewFolder(name);
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "a.txt"), "first\n");
        File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "second\n");
        return src;
    }

    [Fact]
    public void TwoServicesRunSideBySideOnTheirOwnPortsAndFolders()
    {
        servers.WriteTask("t1", "[Task]\nDatatype=file\n");
        Assert.Equal(servers.Master, FileJobServers.Ask(FileJobServers.MasterPort, "[RequestHostAppPath]", ""));
        Assert.Equal(servers.Standby, FileJobServers.Ask(FileJobServers.StandbyPort, "[RequestHostAppPath]", ""));
        Assert.Equal("successful", FileJobServers.Ask(FileJobServers.StandbyPort, "[RequestDeleteYq]", "t1"));
        Assert.True(File.Exists(Path.Combine(servers.Master, "tasks", "t1.ini")));
        Assert.False(File.Exists(Path.Combine(servers.Standby, "tasks", "t1.ini")));
    }

    [Fact]
    public void FileBackupCopiesTheSourceThenItsChangesUntilStopped()
    {
        string src = Source("src"), tgt = servers.NewFolder("tgt");
        servers.WriteTask("fb1", Ini("1", src + "[*1sp1*]", FileJobServers.StandbyPort, tgt));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fb1");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fb1");
        try
        {
            // the full copy, and the index of the source folders
            Tree.AssertMirrors(src, tgt, "bakindex");
            Assert.Equal(src + "[*1sp1*]", File.ReadAllText(Path.Combine(tgt, "bakindex")));

            // a change and a new file come through the driver's .ql records
            File.AppendAllText(Path.Combine(src, "a.txt"), "more\n");
            File.WriteAllText(Path.Combine(src, "c.txt"), "new\n");
            Tree.AssertMirrors(src, tgt, "bakindex");
            // a delete, a rename and a new folder come through the master's own event records
            File.Delete(Path.Combine(src, "sub", "b.txt"));
            File.Move(Path.Combine(src, "c.txt"), Path.Combine(src, "c2.txt"));
            Directory.CreateDirectory(Path.Combine(src, "d"));
            Tree.AssertMirrors(src, tgt, "bakindex");

            FileJobServers.StopTask("fb1");
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fb1");
            master.Close();
            standby.Close();
        }
    }

    [Fact]
    public void FileBackupTakesAFolderMadeWithAFileInItAndTheChangesAfterIt()
    {
        string src = Source("src"), tgt = servers.NewFolder("tgt");
        servers.WriteTask("fb1d", Ini("1", src + "[*1sp1*]", FileJobServers.StandbyPort, tgt));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fb1d");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fb1d");
        Func<string, bool> received = head => Directory.GetFiles(tgt, "*.ql").Any(f => File.ReadAllText(f).StartsWith(head));
        try
        {
            Tree.AssertMirrors(src, tgt, "bakindex");
            // mkdir newdir && echo x > newdir/f.txt while both sides pause, so that the master queues the
            // driver's record of the file before it numbers its own record of the folder, and the standby
            // finds both records when it goes on
            Assert.Equal("suspend", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestYqStateServer]", "fb1d[1*sp*1]suspend"));
            Assert.Equal("suspend", FileJobServers.Ask(FileJobServers.StandbyPort, "[RequestYqStateServer]", "fb1d[1*sp*1]suspend"));
            Directory.CreateDirectory(Path.Combine(src, "newdir"));
            Thread.Sleep(300);
            File.WriteAllText(Path.Combine(src, "newdir", "f.txt"), "x\n");
            Assert.True(Tree.WaitFor(() => Directory.GetFiles(Path.Combine(servers.Master, "log", "fb1d"), "*.ql").Length > 0));
            Assert.Equal("start", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestYqStateServer]", "fb1d[1*sp*1]start"));
            Assert.True(Tree.WaitFor(() => received("[*create*]d") && received("fileName:")));
            Assert.Equal("start", FileJobServers.Ask(FileJobServers.StandbyPort, "[RequestYqStateServer]", "fb1d[1*sp*1]start"));
            Tree.AssertMirrors(src, tgt, "bakindex");
            // and a later change to another file comes through
            File.AppendAllText(Path.Combine(src, "a.txt"), "more\n");
            Tree.AssertMirrors(src, tgt, "bakindex");

            FileJobServers.StopTask("fb1d");
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fb1d");
            master.Close();
            standby.Close();
        }
    }

    [Fact]
    public void FileBackupType2KeepsASetPerSourceAndTheRestorePutsItBack()
    {
        string srcA = Source("docs"), srcB = servers.NewFolder("pics"), tgt = servers.NewFolder("sets");
        File.WriteAllText(Path.Combine(srcB, "x.txt"), "picture\n");
        servers.WriteTask("fb2", Ini("2", srcA + "[*1sp1*]" + srcB, FileJobServers.StandbyPort, tgt, 1));
        string setA = Path.Combine(tgt, SWCheck.GetMd5(srcA)), setB = Path.Combine(tgt, SWCheck.GetMd5(srcB));
        string queue = Path.Combine(setA, Path.GetFileName(srcA) + ".Zalvenor");
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fb2");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fb2");
        try
        {
            // each source in its own set, named by the MD5 of its path, with its increment queue
            Tree.AssertMirrors(srcA, setA, Path.GetFileName(queue));
            Tree.AssertMirrors(srcB, setB, Path.GetFileName(srcB) + ".Zalvenor");
            Assert.Equal(srcA + "[*1sp1*]" + srcB + "[*1sp1*]", File.ReadAllText(Path.Combine(tgt, "bakindex")));

            // the newest SaveCount (1) increment stays in the queue, the older ones are applied
            File.AppendAllText(Path.Combine(srcA, "a.txt"), "more\n");
            Assert.True(Tree.WaitFor(() => Directory.Exists(queue) && Directory.GetFiles(queue, "*.ql").Length == 1));
            File.AppendAllText(Path.Combine(srcA, "a.txt"), "again\n");
            Assert.True(Tree.WaitFor(() => File.ReadAllText(Path.Combine(setA, "a.txt")).StartsWith("first\nmore\n")));
            Thread.Sleep(500);
            Assert.Single(Directory.GetFiles(queue, "*.ql"));

            FileJobServers.StopTask("fb2");
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fb2");
            master.Close();
            standby.Close();
        }

        // restore (Tasktype 3): the standby that holds the set is the master of the restore task
        string rest = servers.NewFolder("restore");
        servers.WriteTask("fr3", Ini("3", tgt + "[*1sp1*]" + srcA, FileJobServers.MasterPort, rest));
        TcpClient sender = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestSQLServerSync]", "fr3");
        TcpClient receiver = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestJgServerStart]", "fr3");
        try
        {
            FileJobServers.AssertEnded(receiver);
            FileJobServers.AssertEnded(sender);
            // the set with its queued increment applied; the queue, bakindex and restoreend are gone
            Assert.Equal(Tree.Of(srcA), Tree.Of(rest));
            Assert.Equal("stop", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestGetYqState]", "fr3"));
        }
        finally
        {
            FileJobServers.StopTask("fr3");
            sender.Close();
            receiver.Close();
        }
    }

    [Fact]
    public void FileBackupType2StandbyWritesARecordTakenWhileItCameInOnceTheNextRecordComes()
    {
        string tgt = servers.NewFolder("sets"), set = Path.Combine(tgt, SWCheck.GetMd5("/src")), queue = Path.Combine(set, "src.Zalvenor");
        servers.WriteTask("fb2r", Ini("2", "/src", FileJobServers.StandbyPort, tgt));
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fb2r");
        try
        {
            Assert.True(Tree.WaitFor(() => Directory.Exists(queue)));
            // a record that comes in in two parts, as over a slow link: the standby takes it after the first
            using (var record = new FileStream(Path.Combine(tgt, "1.ql"), FileMode.CreateNew, FileAccess.Write))
            {
                byte[] first = Encoding.ASCII.GetBytes("fileName:/src/data.binlength:8offset:0content:ABCD");
                record.Write(first, 0, first.Length);
                record.Flush();
                Assert.True(Tree.WaitFor(() => !File.Exists(Path.Combine(tgt, "1.ql"))));
                Thread.Sleep(500);
                record.Write(Encoding.ASCII.GetBytes("EFGH"), 0, 4);
            }
            // with the next record it is whole, and is written before that one
            Func<string, string, string> send = (name, text) =>
            {
                File.WriteAllBytes(Path.Combine(tgt, name), Encoding.ASCII.GetBytes("fileName:/src/data.bin" + text));
                Tree.WaitFor(() => Directory.GetFiles(tgt, "*.ql", SearchOption.AllDirectories).Length == 0);
                return File.ReadAllText(Path.Combine(set, "data.bin"));
            };
            Assert.Equal("ABCDEFGHZZ", send("2.ql", "length:2offset:8content:ZZ"));
            // a record cut off after its first part and sent again whole is written once, and the next after it
            File.WriteAllBytes(Path.Combine(tgt, "3.ql"), Encoding.ASCII.GetBytes("fileName:/src/data.binlength:2offset:0content:a"));
            Assert.True(Tree.WaitFor(() => !File.Exists(Path.Combine(tgt, "3.ql"))));
            File.WriteAllBytes(Path.Combine(tgt, "3.ql"), Encoding.ASCII.GetBytes("fileName:/src/data.binlength:2offset:0content:ab"));
            Assert.Equal("abCDEFGHZz", send("4.ql", "length:1offset:9content:z"));

            FileJobServers.StopTask("fb2r");
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fb2r");
            standby.Close();
        }
    }

    [Fact]
    public void FileBackupType2StandbyGoesOnAfterARecordSentAgainBeforeItWasTaken()
    {
        string tgt = servers.NewFolder("sets"), set = Path.Combine(tgt, SWCheck.GetMd5("/src"));
        servers.WriteTask("fb2a", Ini("2", "/src", FileJobServers.StandbyPort, tgt));
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fb2a");
        try
        {
            Assert.True(Tree.WaitFor(() => Directory.Exists(Path.Combine(set, "src.Zalvenor"))));
            // a record cut off before its content and sent again: its name is made twice before the standby takes it
            File.WriteAllBytes(Path.Combine(tgt, "1.ql"), new byte[0]);
            Thread.Sleep(500);
            File.Delete(Path.Combine(tgt, "1.ql"));
            File.WriteAllBytes(Path.Combine(tgt, "1.ql"), Encoding.ASCII.GetBytes("fileName:/src/data.binlength:2offset:0content:ab"));
            Thread.Sleep(500);
            // the next record is taken too
            File.WriteAllBytes(Path.Combine(tgt, "2.ql"), Encoding.ASCII.GetBytes("fileName:/src/data.binlength:1offset:2content:c"));
            Assert.True(Tree.WaitFor(() => Directory.GetFiles(tgt, "*.ql", SearchOption.AllDirectories).Length == 0), "a record was left");
            Assert.Equal("abc", File.ReadAllText(Path.Combine(set, "data.bin")));

            FileJobServers.StopTask("fb2a");
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fb2a");
            standby.Close();
        }
    }

    [Fact]
    public void FileSyncMirrorsCreatesChangesRenamesAndDeletes()
    {
        string src = Source("live"), tgt = servers.NewFolder("mirror");
        servers.WriteTask("fs4", Ini("4", src, FileJobServers.StandbyPort, tgt));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[autojg]", "fs4[1*sp*1]m");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[autojg]", "fs4[1*sp*1]r");
        try
        {
            Tree.AssertMirrors(src, tgt);
            File.AppendAllText(Path.Combine(src, "a.txt"), "more\n");
            Directory.CreateDirectory(Path.Combine(src, "d2"));
            Tree.AssertMirrors(src, tgt);
            File.WriteAllText(Path.Combine(src, "d2", "c.txt"), "new\n");
            Tree.AssertMirrors(src, tgt);
            File.Move(Path.Combine(src, "sub", "b.txt"), Path.Combine(src, "sub", "b2.txt"));
            Directory.Move(Path.Combine(src, "d2"), Path.Combine(src, "d3"));
            Tree.AssertMirrors(src, tgt);
            // a deleted folder goes with its content
            Directory.Delete(Path.Combine(src, "sub"), true);
            File.Delete(Path.Combine(src, "a.txt"));
            Tree.AssertMirrors(src, tgt);

            FileJobServers.StopTask("fs4");
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fs4");
            master.Close();
            standby.Close();
        }
    }

    /// <summary>
    /// The receiving side of a file sync's full copy of Source (or of a set of it sent back): a.txt, the folder sub, sub/b.txt; a scheduled
    /// backup's full set makes its folder first and sends its record after.
    /// </summary>
    private static NetworkStream TakeFullCopy(TcpClient tc, bool scheduled = false)
    {
        string name;
        NetworkStream ns = tc.GetStream();
        tc.ReceiveTimeout = 10000;
        if (scheduled) Ack(ns, "[RequestFileSync]");
        Assert.StartsWith("[RequestReceiveFile]", Title(ns));
        Receive(ns, out name);
        Assert.Contains("[*create*]d", Title(ns));
        ns.WriteByte(0);
        Assert.StartsWith("[RequestReceiveFile]", Title(ns));
        Receive(ns, out name);
        if (scheduled) Ack(ns, "[SendSqlServerDbFullBkInfo]");
        return ns;
    }

    private static void Ack(NetworkStream ns, string title)
    {
        Assert.StartsWith(title, Title(ns));
        ns.WriteByte(0);
    }

    /// <summary>A file sync of src, or a scheduled backup (a pass every 5 s: one full set, then the changes), run here.</summary>
    private void StartSync(string task, bool scheduled, string src, int port, string tgt)
    {
        LocalTask(task, scheduled ? Ini("2", src, port, tgt).Replace("[Task]\n", "[Task]\nIntervalPattern=" +
            DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*][*2sp2*]\nBackUpPattern=2\n") : Ini("4", src, port, tgt));
        new Thread(() => { if (scheduled) new FileBackUpClass(task).BackUpWork(); else new FileSyncClass(task).SyncWork(); }) { IsBackground = true }.Start();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AFileSyncOrScheduledBackupWhoseStandbyIsAwayAWhileSendsTheChangeMadeMeanwhileAndClosesOnStop(bool scheduled)
    {
        string src = Source("away"), tgt = servers.NewFolder("awaymirror"), name;
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        int port = ((IPEndPoint)standby.LocalEndpoint).Port;
        StartSync("away", scheduled, src, port, tgt);
        try
        {
            using (TcpClient first = standby.AcceptTcpClient())
            {
                TakeFullCopy(first, scheduled);
                first.Client.LingerState = new LingerOption(true, 0);
            }
            standby.Stop();
            if (scheduled) File.AppendAllText(Path.Combine(src, "a.txt"), "v1"); else File.Delete(Path.Combine(src, "sub", "b.txt"));
            Thread.Sleep(scheduled ? 12000 : 2000);
            standby = new TcpListener(IPAddress.Loopback, port);
            standby.Start();
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                if (scheduled)
                {
                    Ack(ns, "[RequestFileSync]");
                    Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                    Assert.Equal("first\nv1", Encoding.ASCII.GetString(Receive(ns, out name)));
                    Ack(ns, "[SendSqlServerDbFullBkInfo]");
                }
                else
                {
                    Assert.Contains("[*delete*]f" + Path.Combine(tgt, "sub", "b.txt"), Title(ns));
                    ns.WriteByte(0);
                }
                new PublicServerClass().YqListProcess("away", "stop");
                Assert.Equal(0, ns.Read(new byte[4], 0, 4));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("away", "stop");
            standby.Stop();
            Clean("away");
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AFileSyncOrScheduledBackupWhoseStandbyClosesItsConnectionSendsTheDeleteMadeAfterOnTheNextOne(bool scheduled)
    {
        string src = Source("closed"), tgt = servers.NewFolder("closedmirror");
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        StartSync("closed", scheduled, src, ((IPEndPoint)standby.LocalEndpoint).Port, tgt);
        try
        {
            using (TcpClient first = standby.AcceptTcpClient())
                TakeFullCopy(first, scheduled);
            File.Delete(Path.Combine(src, "sub", "b.txt"));
            var next = standby.AcceptTcpClientAsync();
            Assert.True(next.Wait(scheduled ? 20000 : 10000), "the master did not connect again");
            using (TcpClient second = next.Result)
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                if (scheduled) Ack(ns, "[RequestFileSync]");
                Assert.Contains("[*delete*]f" + Path.Combine(scheduled ? src : tgt, "sub", "b.txt"), Title(ns));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("closed", "stop");
            standby.Stop();
            Clean("closed");
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AFileSyncOrScheduledBackupSendsAFileChangedAgainWhileItsChangeIsSent(bool scheduled)
    {
        string src = Source("twice"), tgt = servers.NewFolder("twicemirror"), name, got = "";
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        StartSync("twice", scheduled, src, ((IPEndPoint)standby.LocalEndpoint).Port, tgt);
        try
        {
            using (TcpClient tc = standby.AcceptTcpClient())
            {
                NetworkStream ns = TakeFullCopy(tc, scheduled);
                File.AppendAllText(Path.Combine(src, "a.txt"), "v1");
                // the standby takes the change's name, length and content, and the file changes before its last ack
                if (scheduled) Ack(ns, "[RequestFileSync]");
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Receive(ns, out name, n =>
                {
                    Process.Start("bash", "-c 'printf v2 >> $0' " + Path.Combine(src, "a.txt")).WaitForExit();
                    Thread.Sleep(1000);
                });
                while (got != "first\nv1v2")
                {
                    if (scheduled) Ack(ns, "[SendSqlServerDbFullBkInfo]");
                    if (scheduled) Ack(ns, "[RequestFileSync]");
                    Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                    got = Encoding.ASCII.GetString(Receive(ns, out name));
                }
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("twice", "stop");
            standby.Stop();
            Clean("twice");
        }
    }

    [Fact]
    public void TheFileSyncCommandWritesAQlRecordAtItsOffset()
    {
        string tgt = servers.NewFolder("records");
        servers.WriteTask("fsc", Ini("4", "/src", FileJobServers.StandbyPort, tgt));
        File.WriteAllText(Path.Combine(tgt, "data.bin"), "0123456789");
        TcpClient standby = FileJobServers.Connect(FileJobServers.StandbyPort);
        LanleTecServer.Send(standby, "FileSync", "ffsc");
        try
        {
            // two records in the driver's layout, applied in the order of their numbers
            File.WriteAllBytes(Path.Combine(tgt, "10.ql"), Encoding.ASCII.GetBytes("fileName:/src/data.binlength:2offset:8content:ZZ"));
            File.WriteAllBytes(Path.Combine(tgt, "9.ql"), Encoding.ASCII.GetBytes("fileName:\\src\\data.binlength:3offset:4content:XYZ"));
            Assert.True(Tree.WaitFor(() => Directory.GetFiles(tgt, "*.ql").Length == 0));
            Assert.Equal("0123XYZ7ZZ", File.ReadAllText(Path.Combine(tgt, "data.bin")));

            FileJobServers.StopTask("fsc");
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            FileJobServers.StopTask("fsc");
            standby.Close();
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(-1)]
    public void AScheduledBackupThatCannotListASubfolderOrIsStoppedRecordsNoSet(int gone)
    {
        string src = Path.Combine(servers.NewFolder("src"), "docs"), tgt = servers.NewFolder("gone");
        foreach (string d in new[] { "s1", "s2" })
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(src, d)).FullName, "b.txt"), d);
        for (int i = 0; i < 1000; i++) File.WriteAllText(Path.Combine(src, "f" + i), "");
        // one run (schedule type 5) of full sets only (backup pattern 1)
        servers.WriteTask("fbg", Ini("2", src, FileJobServers.StandbyPort, tgt).Replace("[Task]\n", "[Task]\nIntervalPattern=" +
            DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]5[*2sp2*][*2sp2*]\nBackUpPattern=1\n"));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fbg");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fbg");
        try
        {
            // the source is listed once its first file comes; the first or last subfolder walked is then removed, or the task stopped
            Assert.True(Tree.WaitFor(() => Directory.GetFiles(tgt, "f*", SearchOption.AllDirectories).Length > 0), "no set");
            Assert.Equal("suspend", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestYqStateServer]", "fbg[1*sp*1]suspend"));
            if (gone >= 0) Directory.Delete(Directory.GetDirectories(src)[gone], true);
            string state = gone >= 0 ? "start" : "stop";
            Assert.Equal(state, FileJobServers.Ask(FileJobServers.MasterPort, "[RequestYqStateServer]", "fbg[1*sp*1]" + state));
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
            Assert.False(File.Exists(Path.Combine(tgt, "docs-index")), "a set that misses files is recorded");
        }
        finally
        {
            FileJobServers.StopTask("fbg");
            master.Close();
            standby.Close();
        }
    }
}
