using System;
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
/// The scheduled backup and the point-in-time restore (file tasks with IntervalPattern), started
/// by the client's commands on the running servers. And the master's file copy when the standby
/// drops the connection, run here as the dispatcher runs a job (state "start", then the call).
/// </summary>
public partial class FileJobsTests
{
    private string tasks;

    /// <summary>A task ini for the jobs run in this process, in this process's task-config folder.</summary>
    private void LocalTask(string task, string ini)
    {
        if (tasks == null)
        {
            tasks = servers.NewFolder("calltasks") + "/";
        }
        TaskStateClass.TaskconfigFilePath = tasks;
        PublicServerClass.TaskconfigFilePath = tasks;
        File.WriteAllText(tasks + task + ".ini", ini);
        new PublicServerClass().YqListProcess(task, "start");
    }

    private static void Clean(string task)
    {
        try { Directory.Delete(Path.Combine(Application.StartupPath, "log", task), true); } catch { }
        try { Directory.Delete(Path.Combine(Application.StartupPath, "log", task + "incrql"), true); } catch { }
        try { Directory.Delete(Path.Combine(Application.StartupPath, "hc", task), true); } catch { }
    }

    [Fact]
    public void ScheduledBackupAddsATimedSetPerSourceIndexesItAndPrunesEachHead()
    {
        string docs = Path.Combine(Source("src"), "docs"), pics = Path.Combine(Path.GetDirectoryName(docs), "pics"), tgt = servers.NewFolder("timed");
        Directory.CreateDirectory(Path.Combine(docs, "sub"));
        File.WriteAllText(Path.Combine(docs, "sub", "b.txt"), "second\n");
        Directory.CreateDirectory(pics);
        File.WriteAllText(Path.Combine(pics, "x.txt"), "picture\n");
        // two older sets of each source, indexed as earlier runs left them; two sets are kept
        var old = new[] { new DateTime(2024, 3, 1, 8, 0, 0), new DateTime(2024, 3, 2, 8, 0, 0), new DateTime(2024, 4, 1, 8, 0, 0), new DateTime(2024, 4, 2, 8, 0, 0) };
        for (int i = 0; i < 4; i++)
        {
            string head = i < 2 ? "docs" : "pics";
            Directory.CreateDirectory(Path.Combine(tgt, head + "-" + T(old[i])));
            File.AppendAllText(Path.Combine(tgt, head + "-index"), head + "[1*sp*1]" + tgt + "[1*sp*1]" + tgt + "/" + T(old[i]) + "[1*sp*1]" + T(old[i]) + "[1*sp*1]fbk[1*sp*1]/old/" + head + "\n");
        }
        // schedule type 5: one run, started a minute ago; backup pattern 1: full sets only; two sets are kept
        servers.WriteTask("fbk", Ini("2", docs + "[*1sp1*]" + pics, FileJobServers.StandbyPort, tgt).Replace("[Task]\n",
            "[Task]\nIntervalPattern=" + DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]5[*2sp2*][*2sp2*]\nBackUpPattern=1\n" +
            "BackupSetManagePattern=1[*1sp1*]0[*1sp1*]0[*2sp2*]2\n"));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fbk");
        // the standby side of the scheduled backup only waits for the stop
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fbk");
        try
        {
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);

            foreach (string src in new[] { docs, pics })
            {
                string head = Path.GetFileName(src);
                string[] lines = File.ReadAllLines(Path.Combine(tgt, head + "-index"));
                Assert.Equal(2, lines.Length);
                string[] f = lines[1].Split(new[] { "[1*sp*1]" }, StringSplitOptions.None);
                Assert.Equal(new[] { head, tgt, tgt + "\\" + head + "-" + f[3], f[3], "fbk", src }, f);
                Assert.Equal(Tree.Of(src), Tree.Of(Path.Combine(tgt, head + "-" + f[3])));
                Assert.Contains(T(old[head == "docs" ? 1 : 3]), lines[0]);
                Assert.Equal(new[] { head + "-" + T(old[head == "docs" ? 1 : 3]), head + "-" + f[3] },
                    Directory.GetDirectories(tgt, head + "-*").Select(Path.GetFileName).OrderBy(n => n).ToArray());
            }
            // the run stops the task on both sides
            Assert.Equal("stop", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestGetYqState]", "fbk"));
            Assert.Equal("stop", FileJobServers.Ask(FileJobServers.StandbyPort, "[RequestGetYqState]", "fbk"));
        }
        finally
        {
            FileJobServers.StopTask("fbk");
            master.Close();
            standby.Close();
        }
    }

    [Fact]
    public void ScheduledBackupWithChangesSendsEveryNewFileWhileItTakesABacklogOfGoneOnes()
    {
        string src = Source("docs"), tgt = servers.NewFolder("incr");
        // schedule type 1: a pass every 5 s; backup pattern 2: one full set, then the changes
        servers.WriteTask("fbi", Ini("2", src, FileJobServers.StandbyPort, tgt).Replace("[Task]\n", "[Task]\nIntervalPattern=" +
            DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*][*2sp2*]\nBackUpPattern=2\n"));
        using (var log = new JobLog(FileJobServers.MasterPort))
        {
            TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fbi");
            TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fbi");
            try
            {
                Assert.True(WaitFor(() => Directory.GetFiles(tgt, "b.txt", SearchOption.AllDirectories).Length > 0), "no full set");
                NewFilesWhileABacklogIsTaken(FileJobServers.MasterPort, "fbi", log, src, servers.NewFolder("gone"), 300);
                Assert.True(WaitFor(() => NewFilesIn(tgt) == 300, 30000), NewFilesIn(tgt) + " of 300 new files came");

                FileJobServers.StopTask("fbi");
                FileJobServers.AssertEnded(master);
                FileJobServers.AssertEnded(standby);
            }
            finally
            {
                FileJobServers.StopTask("fbi");
                master.Close();
                standby.Close();
            }
        }
    }

    /// <summary>
    /// Backup sets as the scheduled backup lays them out on the standby: full sets docs-T1 and
    /// docs-T2 in docs-index, increments of T1 (a change at I1, a new file at I2) in
    /// incr-docs-T1-index, each in its folder.
    /// </summary>
    private string TimedSets(DateTime t1, DateTime i1, DateTime i2, DateTime t2)
    {
        string sets = servers.NewFolder("held");
        foreach (DateTime t in new[] { t1, t2 })
        {
            Directory.CreateDirectory(Path.Combine(sets, "docs-" + T(t), "sub"));
            File.WriteAllText(Path.Combine(sets, "docs-" + T(t), "a.txt"), "a at " + T(t));
            File.WriteAllText(Path.Combine(sets, "docs-" + T(t), "sub", "b.txt"), "b at " + T(t));
            File.AppendAllText(Path.Combine(sets, "docs-index"), "docs[1*sp*1]" + sets + "[1*sp*1]" + sets + "/" + T(t) + "[1*sp*1]" + T(t) + "[1*sp*1]pit[1*sp*1]/src/docs\n");
        }
        Directory.CreateDirectory(Path.Combine(sets, "docs-" + T(i1)));
        File.WriteAllText(Path.Combine(sets, "docs-" + T(i1), "a.txt"), "a changed");
        Directory.CreateDirectory(Path.Combine(sets, "docs-" + T(i2)));
        File.WriteAllText(Path.Combine(sets, "docs-" + T(i2), "c.txt"), "c");
        File.WriteAllText(Path.Combine(sets, "incr-docs-" + T(t1) + "-index"),
            "incr-docs-" + T(t1) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "/docs-" + T(i1) + "[2*sp*2][*change*]f/src/docs/a.txt[1*sp*1]" + T(i1) + "[1*sp*1]/src/docs\n" +
            "incr-docs-" + T(t1) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "/docs-" + T(i2) + "[2*sp*2][*create*]f/src/docs/c.txt[1*sp*1]" + T(i2) + "[1*sp*1]/src/docs\n");
        return sets;
    }

    private string PointInTimeTask(string sets, string restore, DateTime at, DateTime full, string source = "/src/docs")
    {
        return "[Task]\nDatatype=file\nTasktype=3\nBackUpPattern=2\nIntervalPattern=docs-" + at.ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*]" +
            full.ToString("yyyy-MM-dd HH:mm:ss") + "<" + source + ">\n[Master]\nMasterIP=127.0.0.1\nSourceData=" + restore +
            "\n[Remote]\nBackUpIP=127.0.0.1\nBackUpPort=" + FileJobServers.MasterPort + "\nTargetPath=" + sets + "\n";
    }

    /// <summary>
    /// The point-in-time restore of the sets at time at, started on both servers as the client starts it, into a
    /// new restore folder; check gets that folder once both sides have ended.
    /// </summary>
    private void PointInTimeRestore(string task, string sets, DateTime at, DateTime full, Action<string> check, string source = "/src/docs")
    {
        string restore = Path.Combine(servers.NewFolder("site"), "docs");
        Directory.CreateDirectory(restore);
        servers.WriteTask(task, PointInTimeTask(sets, restore, at, full, source));
        // the master waits for the sets; the standby that holds them sends them to the master's server
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", task);
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", task);
        try
        {
            FileJobServers.AssertEnded(standby);
            // the master applies the increments before the chosen time to the full set
            FileJobServers.AssertEnded(master);
            check(restore);
        }
        finally
        {
            FileJobServers.StopTask(task);
            master.Close();
            standby.Close();
        }
    }

    [Fact]
    public void PointInTimeRestoreSendsTheSetBeforeTheTimeAndReplaysItsIncrementsUpToIt()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t1.AddDays(1));
        PointInTimeRestore("pit", sets, t1.AddMinutes(15), t1, restore =>
        {
            Assert.Equal("/a.txt=a changed\n/sub/\n/sub/b.txt=b at " + T(t1), Tree.Of(restore));
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(restore), "pit")));
            Assert.Equal("stop", FileJobServers.Ask(FileJobServers.MasterPort, "[RequestGetYqState]", "pit"));
        });
    }

    [Fact]
    public void PointInTimeRestoreAfterTwoChangesOfAFileBringsTheLaterOne()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t1.AddDays(1));
        // a later increment changes a.txt again
        var i3 = t1.AddMinutes(30);
        Directory.CreateDirectory(Path.Combine(sets, "docs-" + T(i3)));
        File.WriteAllText(Path.Combine(sets, "docs-" + T(i3), "a.txt"), "a changed again");
        File.AppendAllText(Path.Combine(sets, "incr-docs-" + T(t1) + "-index"),
            "incr-docs-" + T(t1) + "[1*sp*1]" + sets + "[1*sp*1]" + sets + "/docs-" + T(i3) + "[2*sp*2][*change*]f/src/docs/a.txt[1*sp*1]" + T(i3) + "[1*sp*1]/src/docs\n");
        PointInTimeRestore("pit3", sets, t1.AddMinutes(40), t1, restore =>
            Assert.Equal("/a.txt=a changed again\n/c.txt=c\n/sub/\n/sub/b.txt=b at " + T(t1), Tree.Of(restore)));
    }

    [Fact]
    public void PointInTimeRestoreAfterAScheduledBackupOfAFolderDeleteLeavesTheFolderOut()
    {
        string src = Path.Combine(servers.NewFolder("src"), "docs"), sets = servers.NewFolder("bks");
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "a.txt"), "a");
        File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
        servers.WriteTask("fbd", Ini("2", src, FileJobServers.StandbyPort, sets).Replace("[Task]\n", "[Task]\nIntervalPattern=" +
            DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*][*2sp2*]\nBackUpPattern=2\n"));
        TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "fbd");
        TcpClient standby = FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "fbd");
        try
        {
            Assert.True(WaitFor(() => Directory.GetFiles(sets, "b.txt", SearchOption.AllDirectories).Length > 0), "no full set");
            // a pass of deletes alone: the folder's file and the folder, which the watcher records as a file
            Directory.Delete(Path.Combine(src, "sub"), true);
            Assert.True(WaitFor(() => Directory.GetFiles(sets, "incr-*").Any(f => File.ReadAllText(f).Contains("sub[1*sp*1]"))), "no delete record");
            FileJobServers.StopTask("fbd");
            FileJobServers.AssertEnded(master);
            FileJobServers.AssertEnded(standby);
        }
        finally
        {
            master.Close();
            standby.Close();
        }
        string full = File.ReadAllText(Path.Combine(sets, "docs-index")).Split(new[] { "[1*sp*1]" }, StringSplitOptions.None)[3];
        PointInTimeRestore("pitd", sets, DateTime.Now.AddMinutes(1), DateTime.ParseExact(full, "yyyy-MM-dd@HH#mm#ss", null),
            restore => Assert.Equal("/a.txt=a", Tree.Of(restore)), src);
    }

    [Fact]
    public void PointInTimeRestoreAtAFullSetsOwnTimeSendsThatSetOnly()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        var t2 = t1.AddDays(1);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t2);
        string restore = Path.Combine(servers.NewFolder("site"), "docs");
        Directory.CreateDirectory(restore);
        servers.WriteTask("pit2", PointInTimeTask(sets, restore, t2, t1));

        // the sending side alone: the set and the end marker arrive in the restore folder
        FileJobServers.AssertEnded(FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "pit2"));

        Assert.Equal("/a.txt=a at " + T(t2) + "\n/docs-end-restore=end\n/sub/\n/sub/b.txt=b at " + T(t2), Tree.Of(restore));
    }

    [Fact]
    public void PointInTimeRestoreBeforeEverySetSendsNoSet()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t1.AddDays(1));
        string site = servers.NewFolder("site"), restore = Path.Combine(site, "docs");
        Directory.CreateDirectory(restore);
        LocalTask("pit", PointInTimeTask(sets, restore, t1.AddDays(-1), t1));

        new Side(() => new FileBackUpRestoreRemoteClass("pit").DoWork()).EndsCleanly("the job");

        // nothing but the end mark, and no set or index of the store beside the restore folder
        Assert.Equal("/docs-end-restore=end", Tree.Of(restore));
        Assert.Equal(new[] { "docs", "pit" }, Directory.GetFileSystemEntries(site).Select(Path.GetFileName).OrderBy(n => n).ToArray());
    }

    [Fact]
    public void PointInTimeRestoreSendsTheRestOfAFolderPastAFileItCannotRead()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        var t2 = t1.AddDays(1);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t2);
        string set = Path.Combine(sets, "docs-" + T(t2));
        for (int i = 0; i < 3; i++)
            File.WriteAllText(Path.Combine(set, "f" + i + ".txt"), "f" + i);
        string restore = Path.Combine(servers.NewFolder("site"), "docs");
        Directory.CreateDirectory(restore);
        LocalTask("pit", PointInTimeTask(sets, restore, t2, t1));

        // the first file of the set's folder is held open by another writer
        string locked = Directory.GetFiles(set)[0];
        using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            new Side(() => new FileBackUpRestoreRemoteClass("pit").DoWork()).EndsCleanly("the job");

        File.Delete(locked);
        Assert.Equal(Tree.Of(set), Tree.Of(restore).Replace("/docs-end-restore=end\n", ""));
    }

    [Fact]
    public void PointInTimeRestoreWithAnIncrementFolderGoneLogsTheErrorAndSendsNoEndMark()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t1.AddDays(1));
        // the increment its index names before the chosen time is no longer in the store
        Directory.Delete(Path.Combine(sets, "docs-" + T(t1.AddMinutes(10))), true);
        string restore = Path.Combine(servers.NewFolder("site"), "docs");
        Directory.CreateDirectory(restore);
        servers.WriteTask("pit4", PointInTimeTask(sets, restore, t1.AddMinutes(15), t1));

        using (var log = new JobLog(FileJobServers.StandbyPort))
        {
            FileJobServers.AssertEnded(FileJobServers.Begin(FileJobServers.StandbyPort, "[RequestJgServerStart]", "pit4"));
            Assert.True(log.WaitFor("文件恢复发生错误", 10), "the standby's error is not logged");
        }
        Assert.False(File.Exists(Path.Combine(restore, "docs-end-restore")), "the master is told the restore is complete");
    }

    [Fact]
    public void AFileBackupWithNoStandbyEndsAndMarksTheTaskStopped()
    {
        LocalTask("nostandby", Ini("1", Source("lonely"), 19702, servers.NewFolder("none")));
        try
        {
            new Side(() => new FileBackup("nostandby").DoWork()).EndsCleanly("the job");
            Assert.Equal("f", TaskStateClass.YqRunHtable["nostandby"]);
        }
        finally
        {
            Clean("nostandby");
        }
    }

    /// <summary>A standby's receive, as PublicServerClass.ReceiveFile answers the sender.</summary>
    internal static byte[] Receive(NetworkStream ns, out string name, Action<string> beforeLastAck = null)
    {
        var buf = new byte[10000];
        ns.WriteByte(0);
        name = Encoding.UTF32.GetString(buf, 0, ns.Read(buf, 0, buf.Length));
        ns.WriteByte(0);
        long length = Convert.ToInt64(Encoding.UTF32.GetString(buf, 0, ns.Read(buf, 0, buf.Length)));
        ns.WriteByte(0);
        var data = new MemoryStream();
        while (data.Length < length)
            data.Write(buf, 0, ns.Read(buf, 0, (int)Math.Min(buf.Length, length - data.Length)));
        if (beforeLastAck != null) beforeLastAck(name);
        if (length > 0) ns.WriteByte(0);
        return data.ToArray();
    }

    internal static string Title(NetworkStream ns)
    {
        var buf = new byte[10000];
        return Encoding.UTF32.GetString(buf, 0, ns.Read(buf, 0, buf.Length));
    }

    /// <summary>The standby takes a file's receive request and its name; it drops the connection when it closes it.</summary>
    internal static void TakeTheNameThenDrop(TcpClient standby)
    {
        NetworkStream ns = standby.GetStream();
        Assert.StartsWith("[RequestReceiveFile]", Title(ns));
        ns.WriteByte(0);
        Title(ns);
        standby.Client.LingerState = new LingerOption(true, 0);
    }

    [Fact]
    public void AFileCopyCutByTheStandbyIsSentAgainWithItsReceiveRequestOnTheNewConnection()
    {
        string src = servers.NewFolder("cut");
        File.WriteAllText(Path.Combine(src, "a.txt"), "payload");
        string tgt = servers.NewFolder("cuttarget");
        var standby = new TcpListener(IPAddress.Loopback, 19702);
        standby.Start();
        LocalTask("cut", Ini("1", src, 19702, tgt));
        var job = new Thread(() => new FileBackup("cut").DoWork()) { IsBackground = true };
        job.Start();
        try
        {
            string name;
            using (TcpClient first = standby.AcceptTcpClient())
            {
                NetworkStream ns = TakeBakindex(first, out name);
                Assert.Equal(Path.Combine(tgt, "bakindex"), name);
                // the copy of a.txt: the standby takes the request and the name, then drops
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                ns.WriteByte(0);
                Assert.Equal(Path.Combine(tgt, "a.txt"), Title(ns));
                first.Client.LingerState = new LingerOption(true, 0);
            }
            // the master connects again and starts the file over with its receive request
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("payload", Encoding.ASCII.GetString(Receive(ns, out name)));
                Assert.Equal(Path.Combine(tgt, "a.txt"), name);
                new PublicServerClass().YqListProcess("cut", "stop");
                Assert.True(job.Join(10000));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("cut", "stop");
            standby.Stop();
            Clean("cut");
        }
    }

    [Fact]
    public void AScheduledBackupCutByTheStandbySendsTheSetsNoticeOnTheNewConnection()
    {
        string src = servers.NewFolder("cutset");
        File.WriteAllText(Path.Combine(src, "a.txt"), "payload");
        string tgt = servers.NewFolder("cutsets");
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        // schedule type 5: one run; backup pattern 1: a full set only
        LocalTask("cutset", Ini("2", src, ((IPEndPoint)standby.LocalEndpoint).Port, tgt).Replace("[Task]\n", "[Task]\nIntervalPattern=" +
            DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]5[*2sp2*][*2sp2*]\nBackUpPattern=1\n"));
        var job = new Thread(() => new FileBackUpClass("cutset").BackUpWork()) { IsBackground = true };
        job.Start();
        try
        {
            string name;
            using (TcpClient first = standby.AcceptTcpClient())
            {
                NetworkStream ns = first.GetStream();
                first.ReceiveTimeout = 15000;
                Assert.StartsWith("[RequestFileSync]", Title(ns));
                ns.WriteByte(0);
                // the copy of a.txt: the standby takes the request and the name, then drops
                TakeTheNameThenDrop(first);
            }
            // the file again on the new connection, then the set's notice on the same connection
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("payload", Encoding.ASCII.GetString(Receive(ns, out name)));
                string notice = Title(ns);
                Assert.StartsWith("[SendSqlServerDbFullBkInfo]", notice);
                Assert.EndsWith("[1*sp*1]cutset[1*sp*1]" + src, notice);
            }
            Assert.True(job.Join(20000));
        }
        finally
        {
            new PublicServerClass().YqListProcess("cutset", "stop");
            standby.Stop();
            Clean("cutset");
        }
    }

    [Fact]
    public void AFileSyncCutByTheStandbyInItsFullCopySendsTheDeleteMadeMeanwhileOnTheNewConnection()
    {
        string src = Source("cutsync"), tgt = servers.NewFolder("cutmirror"), name;
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        LocalTask("cutsync", Ini("4", src, ((IPEndPoint)standby.LocalEndpoint).Port, tgt));
        var job = new Thread(() => new FileSyncClass("cutsync").SyncWork()) { IsBackground = true };
        job.Start();
        try
        {
            using (TcpClient first = standby.AcceptTcpClient())
            {
                first.ReceiveTimeout = 15000;
                TakeTheNameThenDrop(first);
                File.Delete(Path.Combine(src, "sub", "b.txt"));
                Thread.Sleep(1000);
            }
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("first\n", Encoding.ASCII.GetString(Receive(ns, out name)));
                Assert.Contains("[*create*]d" + Path.Combine(tgt, "sub"), Title(ns));
                ns.WriteByte(0);
                Assert.Contains("[*delete*]f" + Path.Combine(tgt, "sub", "b.txt"), Title(ns));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("cutsync", "stop");
            standby.Stop();
            Clean("cutsync");
        }
    }

    /// <summary>The standby side of a file backup's start: the store emptied, then bakindex.</summary>
    private static NetworkStream TakeBakindex(TcpClient tc, out string name)
    {
        NetworkStream ns = tc.GetStream();
        tc.ReceiveTimeout = 10000;
        Assert.StartsWith("[RequestDelDirFiles]", Title(ns));
        new Public_Function().Send_tcpc_Client(tc, 10000, "true");
        Assert.StartsWith("[RequestReceiveFile]", Title(ns));
        Receive(ns, out name);
        return ns;
    }

    [Fact]
    public void AFileBackupWhoseStandbyIsAwayAWhileSendsTheDeleteMadeMeanwhileAndClosesOnStop()
    {
        string src = Source("awaybk"), tgt = servers.NewFolder("awaybktarget"), name;
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        int port = ((IPEndPoint)standby.LocalEndpoint).Port;
        LocalTask("awaybk", Ini("1", src, port, tgt));
        new Thread(() => new FileBackup("awaybk").DoWork()) { IsBackground = true }.Start();
        try
        {
            using (TcpClient first = standby.AcceptTcpClient())
            {
                NetworkStream ns = TakeBakindex(first, out name);
                TakeFullCopy(first);
                first.Client.LingerState = new LingerOption(true, 0);
            }
            standby.Stop();
            File.Delete(Path.Combine(src, "sub", "b.txt"));
            Thread.Sleep(2000);
            standby = new TcpListener(IPAddress.Loopback, port);
            standby.Start();
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("[*delete*]f" + Path.Combine(tgt, "sub", "b.txt"), Encoding.UTF8.GetString(Receive(ns, out name)));
                new PublicServerClass().YqListProcess("awaybk", "stop");
                Assert.Equal(0, ns.Read(new byte[4], 0, 4));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("awaybk", "stop");
            standby.Stop();
            Clean("awaybk");
        }
    }

    [Fact]
    public void AFileBackupFolderThatTheFullCopyCannotListIsLogged()
    {
        string src = Source("gonebk"), name;
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        servers.WriteTask("gonebk", Ini("1", src, ((IPEndPoint)standby.LocalEndpoint).Port, servers.NewFolder("gonebktarget")));
        using (var log = new JobLog(FileJobServers.MasterPort))
        using (TcpClient master = FileJobServers.Begin(FileJobServers.MasterPort, "[RequestSQLServerSync]", "gonebk"))
        using (TcpClient first = standby.AcceptTcpClient())
        {
            NetworkStream ns = TakeBakindex(first, out name);
            Assert.StartsWith("[RequestReceiveFile]", Title(ns));
            Receive(ns, out name);
            Assert.Contains("[*create*]d", Title(ns));
            Directory.Delete(Path.Combine(src, "sub"), true);
            ns.WriteByte(0);
            Assert.True(log.WaitFor("Could not find a part of the path", 10), "the folder's error is not logged");
            FileJobServers.StopTask("gonebk");
            standby.Stop();
        }
    }

    [Fact]
    public void APointInTimeRestoreCutByTheMasterSendsTheEndMarkOnTheNewConnection()
    {
        var t1 = new DateTime(2024, 5, 2, 10, 0, 0);
        string sets = TimedSets(t1, t1.AddMinutes(10), t1.AddMinutes(20), t1.AddDays(1)), name;
        var master = new TcpListener(IPAddress.Loopback, 0);
        master.Start();
        LocalTask("pitcut", PointInTimeTask(sets, Path.Combine(servers.NewFolder("site"), "docs"), t1.AddDays(1), t1)
            .Replace("BackUpPort=" + FileJobServers.MasterPort, "BackUpPort=" + ((IPEndPoint)master.LocalEndpoint).Port));
        var job = new Side(() => new FileBackUpRestoreRemoteClass("pitcut").DoWork());
        try
        {
            using (TcpClient first = master.AcceptTcpClient())
            {
                NetworkStream ns = first.GetStream();
                first.ReceiveTimeout = 15000;
                Assert.Contains("[*create*]d", Title(ns));
                ns.WriteByte(0);
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Receive(ns, out name);
                // the set's a.txt: the master takes the request and the name, then drops
                TakeTheNameThenDrop(first);
            }
            // the rest of the set, then the end mark on the new connection
            using (TcpClient second = master.AcceptTcpClient())
            {
                NetworkStream ns = TakeFullCopy(second);
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("end", Encoding.ASCII.GetString(Receive(ns, out name)));
                Assert.EndsWith("docs-end-restore", name);
            }
            job.EndsCleanly("the job");
        }
        finally
        {
            master.Stop();
        }
    }

    [Fact]
    public void AFileBackupCutByTheStandbySendsAFileMadeMeanwhileOnTheNewConnection()
    {
        string src = servers.NewFolder("cutnew"), tgt = servers.NewFolder("cutnewtarget"), name;
        File.WriteAllText(Path.Combine(src, "a.txt"), "payload");
        var standby = new TcpListener(IPAddress.Loopback, 0);
        standby.Start();
        LocalTask("cutnew", Ini("1", src, ((IPEndPoint)standby.LocalEndpoint).Port, tgt));
        var job = new Thread(() => new FileBackup("cutnew").DoWork()) { IsBackground = true };
        job.Start();
        try
        {
            using (TcpClient first = standby.AcceptTcpClient())
            {
                NetworkStream ns = TakeBakindex(first, out name);
                // the copy of a.txt: the standby takes the request and the name, then drops, while a file is made
                TakeTheNameThenDrop(first);
                File.WriteAllText(Path.Combine(src, "c.txt"), "new");
                Thread.Sleep(1000);
            }
            // a.txt again, then the new file's record on the same connection
            using (TcpClient second = standby.AcceptTcpClient())
            {
                NetworkStream ns = second.GetStream();
                second.ReceiveTimeout = 10000;
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Equal("payload", Encoding.ASCII.GetString(Receive(ns, out name)));
                Assert.StartsWith("[RequestReceiveFile]", Title(ns));
                Assert.Contains("c.txt", Encoding.ASCII.GetString(Receive(ns, out name)));
            }
        }
        finally
        {
            new PublicServerClass().YqListProcess("cutnew", "stop");
            standby.Stop();
            Clean("cutnew");
        }
    }
}
