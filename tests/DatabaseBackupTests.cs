using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DatabaseBackup.LogClass;
using DatabaseBackup.TaskExecute;
using DatabaseBackup.TaskExecute.Base;
using DatabaseBackup.TaskExecute.Invoker;
using DatabaseBackup.Transmission;
using DatabaseBackup.Utilities;
using Xunit;

/// <summary>
/// The backup server's side: a listener that, like 006 MyTask on the "oraclebackupconnect" command,
/// reads the 10000-byte request and runs TaskClientInvoker(client, id) on the connection.
/// </summary>
public sealed class BackupServerSide : IDisposable
{
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<Thread> workers = new List<Thread>();
    public readonly int Port;

    public BackupServerSide()
    {
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread worker = new Thread(() => Worker(client)) { IsBackground = true };
                lock (workers) workers.Add(worker);
                worker.Start();
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }

    private static void Worker(TcpClient Tclient)
    {
        NetworkStream Nstream = Tclient.GetStream();
        byte[] buffer = new byte[10000];
        int read = 0, n;
        while (read < buffer.Length && (n = Nstream.Read(buffer, read, buffer.Length - read)) > 0) read += n;
        string buff_all_str = Encoding.UTF32.GetString(buffer, 0, read);
        string system_request = buff_all_str.Substring(0, 40).Trim();
        string buff_str = buff_all_str.Substring(41).Trim();
        if (system_request.Trim().ToLower() == "oraclebackupconnect")
        {
            string Pzname = buff_str.Trim(new char[] { '\0' });
            TaskClientInvoker _taskinvoker = new TaskClientInvoker(Tclient, Pzname);
            _taskinvoker.Start();
        }
    }

    public void WaitForConnectionsToEnd()
    {
        Thread[] all;
        lock (workers) all = workers.ToArray();
        foreach (Thread worker in all) Assert.True(worker.Join(15000), "the backup server's TaskClientInvoker did not end");
    }

    public void Dispose()
    {
        listener.Stop();
    }
}

/// <summary>
/// One backup run over loopback, as the production side runs it: TaskServerInvoker(id).Start() with the
/// task ini in the task-config folder, the source folder monitored through the driver's stand-in.
/// </summary>
public sealed class DatabaseBackupRun : IDisposable
{
    public readonly string Root;
    public readonly string Source;
    public readonly string Target;
    public readonly string TaskId = "bak" + Guid.NewGuid().ToString("N").Substring(0, 8);
    public string SetDir;
    public string IndexText;
    public byte[] ChangedContent;
    public byte[] QlContent;
    public DateTime QlPoint;
    public bool RegisteredWhileRunning;
    public bool RegisteredAfterStop;
    public bool MonitoredAfterStop;
    private readonly List<string> workFolders = new List<string>();

    public DatabaseBackupRun()
    {
        Root = Path.Combine(Path.GetTempPath(), "dbbackup" + Guid.NewGuid().ToString("N"));
        Source = Path.Combine(Root, "oradata");
        Target = Path.Combine(Root, "backupsets");
        Directory.CreateDirectory(Source);
        Directory.CreateDirectory(Target);
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        TaskStateClass.TaskconfigFilePath = Path.Combine(Root, "config") + "/";

        File.WriteAllText(Path.Combine(Source, "users.dbf"), new string('u', 70000));
        File.WriteAllText(Path.Combine(Source, "control01.ctl"), "control file");
        File.WriteAllBytes(Path.Combine(Source, "temp.log"), new byte[0]);

        using (BackupServerSide server = new BackupServerSide())
        {
            // the source folder written as a user enters it, with a trailing \
            WriteTaskIni(TaskId, "2", "orcl[*1sp1*]" + Source + "\\", server.Port,
                DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*]0");
            TaskServerInvoker invoker = new TaskServerInvoker(TaskId);
            workFolders.Add(invoker.QlTempPath);
            workFolders.Add(invoker.TempPath);
            Thread run = new Thread(invoker.Start) { IsBackground = true };
            run.Start();
            try
            {
                SetDir = WaitFor(() => Directory.GetDirectories(Target, "orcl_*").FirstOrDefault(d =>
                    Directory.GetFiles(Source).All(f => SameFile(f, Path.Combine(d, "0", Path.GetFileName(f))))));
                RegisteredWhileRunning = TaskExecuteManager.GetInvoker(TaskId) != null;

                // two changes after the full copy, each arriving as .ql records
                string qlIndex = Path.Combine(SetDir, "ql_index");
                foreach (string change in new[] { "first change", "second change" })
                {
                    File.AppendAllText(Path.Combine(Source, "users.dbf"), change);
                    ChangedContent = File.ReadAllBytes(Path.Combine(Source, "users.dbf"));
                    QlContent = WaitFor(() => !Directory.Exists(qlIndex) ? null : Directory.GetFiles(qlIndex, "*.ql", SearchOption.AllDirectories)
                        .Select(ReadQlContent).FirstOrDefault(c => c != null && c.SequenceEqual(ChangedContent)));
                }
            }
            finally
            {
                invoker.Stop();
                Assert.True(run.Join(15000), "TaskServerInvoker.Start did not return after Stop");
                server.WaitForConnectionsToEnd();
            }
            RegisteredAfterStop = TaskExecuteManager.GetInvoker(TaskId) != null;
            MonitoredAfterStop = PublicCoreDriver.PublicDriverClass.MonitorPath.Contains(Source);
        }
        IndexText = File.ReadAllText(Path.Combine(Target, "orcl_index.index"));
        string lastPoint = File.ReadAllLines(Path.Combine(SetDir, "ql_index", "ql_index.index")).Last(l => l.Length > 0);
        QlPoint = Convert.ToDateTime(lastPoint.Split(new[] { "[*1sp1*]" }, StringSplitOptions.None)[0]);
    }

    public void WriteTaskIni(string id, string taskType, string sourceData, int port, string intervalPattern)
    {
        var ini = new DatabaseBackup.TaskClass.IniFile(TaskStateClass.TaskconfigFilePath + id + ".ini");
        ini.Write("Task", "TaskName", id);
        ini.Write("Task", "Tasktype", taskType);
        ini.Write("Task", "Datatype", "0");
        ini.Write("Task", "BackUpPattern", "2");
        if (intervalPattern != null) ini.Write("Task", "IntervalPattern", intervalPattern);
        ini.Write("Master", "MasterIP", "127.0.0.1");
        ini.Write("Master", "SourceData", sourceData);
        ini.Write("Remote", "BackUpIP", "127.0.0.1");
        ini.Write("Remote", "BackUpPort", port.ToString());
        ini.Write("Remote", "TargetPath", Target);
    }

    public static T WaitFor<T>(Func<T> probe) where T : class
    {
        DateTime end = DateTime.Now.AddSeconds(40);
        while (DateTime.Now < end)
        {
            T value = probe();
            if (value != null) return value;
            Thread.Sleep(200);
        }
        throw new TimeoutException("waited 40 s");
    }

    private static bool SameFile(string a, string b)
    {
        return File.Exists(b) && File.ReadAllBytes(a).SequenceEqual(File.ReadAllBytes(b));
    }

    private static byte[] ReadQlContent(string ql)
    {
        try
        {
            using (QlFile file = new QlFile(File.OpenRead(ql))) return file.Getcontent();
        }
        catch (IOException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        workFolders.Add(Root);
        foreach (string folder in workFolders)
        {
            try { Directory.Delete(folder, true); } catch (Exception) { }
        }
    }
}

public class DatabaseBackupTests : IClassFixture<DatabaseBackupRun>
{
    private readonly DatabaseBackupRun backup;

    public DatabaseBackupTests(DatabaseBackupRun backup)
    {
        this.backup = backup;
        TaskStateClass.TaskconfigFilePath = Path.Combine(backup.Root, "config") + "/";
    }

    [Fact]
    public void BackupStoresTheFullSetItsIndexAndTheChangesThatFollow()
    {
        string setName = Path.GetFileName(backup.SetDir);
        Assert.Matches(@"^orcl_\d{14}$", setName);
        // one index line: set time, set folder, the source folders of the set
        Assert.Equal(DateTime.ParseExact(setName.Substring(5), "yyyyMMddHHmmss", null).ToString("yyyy-MM-dd HH:mm:ss")
            + "[*1sp1*]" + setName + "[*1sp1*]0[*2sp2*]" + backup.Source + "\\\r\n", backup.IndexText);
        Assert.Equal(0, new FileInfo(Path.Combine(backup.SetDir, "0", "temp.log")).Length);
        // the change arrived as a .ql record under a checkpoint of the set
        Assert.Equal(backup.ChangedContent, backup.QlContent);
        Assert.True(backup.QlPoint >= DateTime.ParseExact(setName.Substring(5), "yyyyMMddHHmmss", null));
        // TaskExecuteManager keeps the running task, and lets it go when it stops
        Assert.True(backup.RegisteredWhileRunning);
        Assert.False(backup.RegisteredAfterStop);
        // the source folder is no longer monitored once the task stops
        Assert.False(backup.MonitoredAfterStop);
    }

    [Fact]
    public void BackupCopiesASourceFolderWithCapitalLettersInItsPath()
    {
        string source = Path.Combine(backup.Root, "OraData");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "system01.dbf"), "system");
        string id = "cap" + Guid.NewGuid().ToString("N").Substring(0, 8);
        using (BackupServerSide server = new BackupServerSide())
        {
            backup.WriteTaskIni(id, "2", "OrclCap[*1sp1*]" + source, server.Port,
                DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]1[*2sp2*]0");
            TaskServerInvoker invoker = new TaskServerInvoker(id);
            Thread run = new Thread(invoker.Start) { IsBackground = true };
            run.Start();
            try
            {
                // the set is named by the lower-cased set name, its files come from the path as written
                DatabaseBackupRun.WaitFor(() => Directory.GetDirectories(backup.Target, "orclcap_*")
                    .FirstOrDefault(d => File.Exists(Path.Combine(d, "0", "system01.dbf"))));
            }
            finally
            {
                invoker.Stop();
                Assert.True(run.Join(15000), "TaskServerInvoker.Start did not return after Stop");
                server.WaitForConnectionsToEnd();
                foreach (string folder in new[] { invoker.QlTempPath, invoker.TempPath })
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }

    [Fact]
    public void TheSendQueueSpillsToDiskPastItsCacheSizeAndKeepsTheOrder()
    {
        TaskExecuteBase task = new TaskExecuteBase();
        for (int n = 0; n < 100000; n++) task.EnQueue(new SendData("spill", SendDataType.Files, n.ToString(), null, Cmd.Backup));
        // past 99999 queued items the queue writes them to a DiskCache file in the folder BaseDirectory + a Guid
        string cache = AppDomain.CurrentDomain.BaseDirectory + "*";
        Assert.Contains(Directory.GetDirectories(Path.GetDirectoryName(cache), Path.GetFileName(cache)), d => File.Exists(Path.Combine(d, "DiskCache-1")));
        for (int n = 0; n < 100000; n++) Assert.Equal(n.ToString(), task.DeQueue().Source);
        Assert.Null(task.DeQueue());
    }

    [Fact]
    public void StoppingABackupKeepsAnotherMonitorOfTheSameFolder()
    {
        string source = Path.Combine(backup.Root, "shared");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "sysaux01.dbf"), "sysaux");
        string otherSave = Path.Combine(backup.Root, "other_ql");
        // another job monitors the same folder, as 006's Oracle backup registers its data file
        PublicCoreDriver.PublicDriverClass.MonitorPath.Add(source);
        PublicCoreDriver.PublicDriverClass.SavePath.Add(otherSave);
        string id = "shr" + Guid.NewGuid().ToString("N").Substring(0, 8);
        try
        {
            using (BackupServerSide server = new BackupServerSide())
            {
                backup.WriteTaskIni(id, "2", "shared[*1sp1*]" + source, server.Port, null);
                TaskServerInvoker invoker = new TaskServerInvoker(id);
                Thread run = new Thread(invoker.Start) { IsBackground = true };
                run.Start();
                DatabaseBackupRun.WaitFor(() => Directory.GetDirectories(backup.Target, "shared_*")
                    .FirstOrDefault(d => File.Exists(Path.Combine(d, "0", "sysaux01.dbf"))));
                invoker.Stop();
                Assert.True(run.Join(15000), "TaskServerInvoker.Start did not return after Stop");
                server.WaitForConnectionsToEnd();
                foreach (string folder in new[] { invoker.QlTempPath, invoker.TempPath })
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            // the other job's path stays monitored, paired with its own save path
            int at = PublicCoreDriver.PublicDriverClass.MonitorPath.IndexOf(source);
            Assert.True(at >= 0, "the other job's path is no longer monitored");
            Assert.Equal(otherSave, PublicCoreDriver.PublicDriverClass.SavePath[at]);
        }
        finally
        {
            PublicCoreDriver.PublicDriverClass.MonitorPath.Remove(source);
            PublicCoreDriver.PublicDriverClass.SavePath.Remove(otherSave);
        }
    }

    [Fact]
    public void LocalRestoreMergesTheSetAndItsChangesIntoTheTargetFolder()
    {
        string restoreTo = Path.Combine(backup.Root, "restore_local");
        TaskRestoreLocalInvoker invoker = new TaskRestoreLocalInvoker("orcl", backup.Target, backup.QlPoint, restoreTo);
        string error = RunToEnd(invoker, invoker.Start);
        Assert.Null(error);
        Assert.Equal(backup.ChangedContent, File.ReadAllBytes(Path.Combine(restoreTo, "users.dbf")));
        Assert.Equal("control file", File.ReadAllText(Path.Combine(restoreTo, "control01.ctl")));
        Assert.True(File.Exists(Path.Combine(restoreTo, "temp.log")));
    }

    [Fact]
    public void RestoreToATimeBeforeAnyBackupSetEndsWithAnError()
    {
        string restoreTo = Path.Combine(backup.Root, "restore_none");
        TaskRestoreLocalInvoker invoker = new TaskRestoreLocalInvoker("orcl", backup.Target, backup.QlPoint.AddDays(-1), restoreTo);
        ManualResetEvent collected = new ManualResetEvent(false);
        invoker.TaskCompleted += delegate(object sender, TaskExecuteArgs e)
        {
            if (e.OperatorCommType == typeof(DatabaseBackup.TaskExecute.Receiver.Restore.RestoreDataCollect)) collected.Set();
        };
        string error = RunToEnd(invoker, invoker.Start);
        Assert.Equal("欲恢复的数据不存在", error);
        Assert.False(File.Exists(Path.Combine(restoreTo, "users.dbf")));
        // the collector reports its end on the refusal too
        Assert.True(collected.WaitOne(5000), "the collector did not report its end");
    }

    [Fact]
    public void RestoreFromClientSendsTheSetBackOverTheConnection()
    {
        string id = "rst" + Guid.NewGuid().ToString("N").Substring(0, 8);
        using (BackupServerSide server = new BackupServerSide())
        {
            // a restore task: the set's folder on this side, restored to the same path on the other side
            backup.WriteTaskIni(id, "3", "orcl[*1sp1*]" + backup.Target, server.Port, null);
            TaskRestoreFromClient invoker = new TaskRestoreFromClient(id, backup.QlPoint);
            string error = RunToEnd(invoker, invoker.Start);
            server.WaitForConnectionsToEnd();
            Assert.Null(error);
        }
        Assert.Equal(backup.ChangedContent, File.ReadAllBytes(Path.Combine(backup.Target, "users.dbf")));
        Assert.Equal("control file", File.ReadAllText(Path.Combine(backup.Target, "control01.ctl")));
    }

    [Fact]
    public void ClearBackupSetKeepsTheNewestSetsOfEverySource()
    {
        string id = "clr" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string target = Path.Combine(backup.Root, "clear");
        foreach (string sid in new[] { "a", "b" })
        {
            StringBuilder index = new StringBuilder();
            for (int day = 1; day <= 3; day++)
            {
                string set = sid + "_2024010" + day + "120000";
                Directory.CreateDirectory(Path.Combine(target, set, "0"));
                File.WriteAllText(Path.Combine(target, set, "0", "data.dbf"), set);
                index.Append("2024-01-0" + day + " 12:00:00[*1sp1*]" + set + "[*1sp1*]0[*2sp2*]/data\r\n");
            }
            File.WriteAllText(Path.Combine(target, sid + "_index.index"), index.ToString());
        }
        using (BackupServerSide server = new BackupServerSide())
        {
            var ini = new DatabaseBackup.TaskClass.IniFile(TaskStateClass.TaskconfigFilePath + id + ".ini");
            ini.Write("Task", "Tasktype", "2");
            ini.Write("Task", "Datatype", "0");
            // management on, keep the newest 1 set
            ini.Write("Task", "BackupSetManagePattern", "1[*1sp1*]0[*1sp1*][*2sp2*]0[*2sp2*][*3sp3*]1[*3sp3*]");
            ini.Write("Master", "SourceData", "a[*1sp1*]/data/a1[*2sp2*]/data/a2[*0sp0*]b[*1sp1*]/data/b1");
            ini.Write("Remote", "TargetPath", target);

            using (SendFileOpWraper sender = Connect(server.Port, id))
            {
                Assert.True(sender.SendAnyData(new SendData(id, Cmd.ClearBackupSet)));
                DatabaseBackupRun.WaitFor(() => Directory.Exists(Path.Combine(target, "a_20240102120000"))
                    || Directory.Exists(Path.Combine(target, "b_20240102120000")) ? null : "pruned");
            }
            server.WaitForConnectionsToEnd();
        }
        foreach (string sid in new[] { "a", "b" })
        {
            Assert.False(Directory.Exists(Path.Combine(target, sid + "_20240101120000")));
            Assert.True(Directory.Exists(Path.Combine(target, sid + "_20240103120000")));
            Assert.Equal(new[] { "2024-01-03 12:00:00[*1sp1*]" + sid + "_20240103120000[*1sp1*]0[*2sp2*]/data" },
                File.ReadAllLines(Path.Combine(target, sid + "_index.index")));
        }
    }

    [Fact]
    public void DataFileGrowthIsRecordedOnTheCheckpointAndRestoredAsTheFileLength()
    {
        // a copy of the set, so that the other tests keep theirs
        string target = Path.Combine(backup.Root, "grow");
        foreach (string dir in Directory.GetDirectories(backup.Target, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(backup.Target, target));
        foreach (string file in Directory.GetFiles(backup.Target, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(backup.Target, target));
        string qlIndex = Path.Combine(target, Path.GetFileName(backup.SetDir), "ql_index", "ql_index.index");
        // an index whose last line has no line end yet
        File.WriteAllText(qlIndex, File.ReadAllText(qlIndex).TrimEnd('\r', '\n'));
        string id = "grw" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string dataFile = Path.Combine(backup.Source, "users.dbf");
        using (BackupServerSide server = new BackupServerSide())
        {
            var ini = new DatabaseBackup.TaskClass.IniFile(TaskStateClass.TaskconfigFilePath + id + ".ini");
            ini.Write("Task", "Tasktype", "2");
            ini.Write("Task", "Datatype", "1");
            ini.Write("Master", "SourceData", "orcl[*1sp1*]" + backup.Source);
            ini.Write("Remote", "TargetPath", target);
            using (SendFileOpWraper sender = Connect(server.Port, id))
            {
                // as FileSystemLengthMon reports a data file's new length
                Assert.True(sender.SendAnyData(new SendData(id, SendDataType.Cmd, dataFile, "100000", Cmd.BackupFileGrow)));
                Assert.True(sender.SendAnyData(new SendData(id, SendDataType.Cmd, dataFile, "120000", Cmd.BackupFileGrow)));
            }
            server.WaitForConnectionsToEnd();
        }
        string checkpoint = backup.QlPoint.ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]ql_" + backup.QlPoint.ToString("yyyyMMddHHmmss");
        Assert.Equal(checkpoint + "[*1sp1*]" + dataFile + "[*2sp2*]100000[*1sp1*]" + dataFile + "[*2sp2*]120000\r\n",
            File.ReadAllText(qlIndex));

        string restoreTo = Path.Combine(backup.Root, "restore_grow");
        TaskRestoreLocalInvoker invoker = new TaskRestoreLocalInvoker("orcl", target, backup.QlPoint, restoreTo);
        Assert.Null(RunToEnd(invoker, invoker.Start));
        byte[] restored = File.ReadAllBytes(Path.Combine(restoreTo, "users.dbf"));
        Assert.Equal(120000, restored.Length);
        Assert.Equal(backup.ChangedContent, restored.Take(backup.ChangedContent.Length).ToArray());
    }

    [Theory]
    [InlineData(1012)] // the file's 12-byte head and its first 1000 of 70000 bytes
    [InlineData(8)]    // 8 of the head's 12 bytes
    public void TheBackupServerEndsWhenTheProductionSideGoesAwayInTheMiddleOfAFile(int sent)
    {
        string id = "drp" + Guid.NewGuid().ToString("N").Substring(0, 8);
        using (BackupServerSide server = new BackupServerSide())
        {
            backup.WriteTaskIni(id, "2", "orcl[*1sp1*]" + backup.Source, server.Port, null);
            using (SendFileOpWraper sender = Connect(server.Port, id))
            {
                string desc = Path.Combine(backup.Root, "drop" + sent, "0", "users.dbf");
                Assert.True(sender.SendInfo(new SendData(id, SendDataType.Files, Path.Combine(backup.Source, "users.dbf"), desc, Cmd.Backup)));
                // the first sent bytes of the file's head and content, then the connection closes
                sender.TcpClientNet.Client.Send(Encoding.ASCII.GetBytes("file").Concat(BitConverter.GetBytes(70000L)).Concat(new byte[1000]).Take(sent).ToArray());
            }
            server.WaitForConnectionsToEnd();
        }
    }

    /// <summary>Connects to the backup server as the production side does: the oraclebackupconnect request, then frames.</summary>
    private static SendFileOpWraper Connect(int port, string id)
    {
        TcpClient client = new TcpClient();
        client.Connect(IPAddress.Loopback, port);
        byte[] cmd = new byte[10000];
        byte[] cmdControl = Encoding.UTF32.GetBytes("oraclebackupconnect".PadRight(40, ' '));
        Array.Copy(cmdControl, cmd, cmdControl.Length);
        byte[] cmdID = Encoding.UTF32.GetBytes("f" + id);
        Array.Copy(cmdID, 0, cmd, cmdControl.Length, cmdID.Length);
        client.GetStream().Write(cmd, 0, cmd.Length);
        return new SendFileOpWraper(client, LogManager.GetInstance());
    }

    /// <summary>Starts the invoker, waits for its Completed or OccurError, stops it; returns the error text.</summary>
    private static string RunToEnd(TaskExecuteBase invoker, Action start)
    {
        string error = null;
        ManualResetEvent ended = new ManualResetEvent(false);
        invoker.Completed += delegate { ended.Set(); };
        invoker.OccurError += delegate(object sender, TaskExceptionArgs e)
        {
            if (!e.ToAbort) return;
            error = e.Exception.Message;
            ended.Set();
        };
        start();
        try
        {
            Assert.True(ended.WaitOne(40000), "the task neither completed nor failed");
        }
        finally
        {
            invoker.Stop();
        }
        return error;
    }
}

public class DatabaseBackupScheduleAndLogTests
{
    [Fact]
    public void IntervalPatternGivesTheNextRunTimeForEachIntervalType()
    {
        DateTime now = DateTime.Now;
        TimeSpan at = new TimeSpan(3, 30, 0);
        DateTime runTime = now.Date.AddDays(-10) + at;
        string rt = runTime.ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]";

        // every 3 days from the run time
        Assert.Equal(Next(now, d => (d - runTime.Date).Days % 3 == 0, at), new IntervalPattern(rt + "1[*2sp2*]3").NextTime);
        // days: the smallest listed value is the day interval
        Assert.Equal(Next(now, d => (d - runTime.Date).Days % 2 == 0, at), new IntervalPattern(rt + "2[*2sp2*]4[*3sp3*]2").NextTime);
        // weekdays: Monday and Friday
        Assert.Equal(Next(now, d => d.DayOfWeek == DayOfWeek.Monday || d.DayOfWeek == DayOfWeek.Friday, at),
            new IntervalPattern(rt + "3[*2sp2*]1[*3sp3*]5").NextTime);
        // days of the month: 1st and 15th
        Assert.Equal(Next(now, d => d.Day == 1 || d.Day == 15, at), new IntervalPattern(rt + "4[*2sp2*]1[*3sp3*]15").NextTime);
        // one special time
        Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5), new IntervalPattern(rt + "5[*2sp2*]2030-01-02 03:04:05").NextTime);
        // a run time still to come is the next run time
        DateTime later = now.Date.AddDays(2) + at;
        Assert.Equal(later, new IntervalPattern(later.ToString("yyyy-MM-dd HH:mm:ss") + "[*1sp1*]3[*2sp2*]1").NextTime);
    }

    private static DateTime Next(DateTime now, Func<DateTime, bool> day, TimeSpan at)
    {
        for (DateTime d = now.Date; ; d = d.AddDays(1))
        {
            if (day(d) && d + at >= now) return d + at;
        }
    }

    [Fact]
    public void LogManagerHandsTaskLinesToTheLogCenterViewers()
    {
        TcpClient[] pair = LanleTecServer.Pair();
        TcpClient viewer = pair[0], serverSide = pair[1];
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Add(serverSide);
        try
        {
            string line = "log line " + Guid.NewGuid().ToString("N");
            LogManager.GetInstance().LogWrite("logtask", line);
            viewer.ReceiveTimeout = 10000;
            StringBuilder pushed = new StringBuilder();
            byte[] buffer = new byte[40000];
            while (!pushed.ToString().Contains(line))
            {
                int n = viewer.GetStream().Read(buffer, 0, buffer.Length);
                Assert.True(n > 0);
                pushed.Append(Encoding.UTF32.GetString(buffer, 0, n - n % 4));
            }
            Assert.Contains("详细信息:" + line, pushed.ToString());
        }
        finally
        {
            LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
            viewer.Close();
            serverSide.Close();
        }
    }
}
