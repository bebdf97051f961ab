using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ProcessConfig;
using TelveNor;
using Xunit;

// 003 TelveNor: a data sync's master (MasterClass) and standby (BackupClass.workStart) over loopback.
// The task ini holds Windows paths, as the client writes them; MONO_IOMAP=all maps them here.
public class TelveNorTests : IDisposable
{
    readonly string folder, src, tgt;
    readonly string id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public TelveNorTests()
    {
        folder = Path.Combine(Path.GetTempPath(), "telvenor" + Guid.NewGuid().ToString("N"));
        src = Path.Combine(folder, "src");
        tgt = Path.Combine(folder, "tgt");
        Directory.CreateDirectory(src);
        Directory.CreateDirectory(tgt);
        TaskStateClass.TaskconfigFilePath = folder + "/";
        new TaskStateClass().SetTaskRequestState(id, "start");
    }

    public void Dispose()
    {
        new TaskStateClass().SetTaskRequestState(id, "stop");
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
        foreach (string dir in new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OrclSync_" + id), folder })
            try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    static string Win(string path) { return path.Replace('/', '\\'); }

    void WriteIni(string datatype, string service, int port)
    {
        string ini = Path.Combine(folder, id + ".ini");
        File.WriteAllText(ini, "[task]\r\nTaskName=sync " + id + "\r\nTasktype=1\r\nDatatype=" + datatype + "\r\n"
            + "[Master]\r\nMasterIP=127.0.0.1\r\nSourceData=" + service + "[*1sp1*]" + Win(src) + "\r\nUser=u\r\nPwd=p\r\nOraclePort=1521\r\n"
            + "[Remote]\r\nBackUpIP=127.0.0.1\r\nBackUpPort=" + port + "\r\nTargetPath=" + Win(tgt) + "\r\n");
    }

    /// <summary>A .ql change record in the layout the driver writes: header, then N bytes to go at offset O.</summary>
    static byte[] QlRecord(string fileName, long offset, byte[] content)
    {
        byte[] header = Encoding.GetEncoding("GB2312").GetBytes("fileName:" + fileName + "length:" + content.Length + "offset:" + offset + "content:");
        return header.Concat(content).ToArray();
    }

    /// <summary>
    /// The test plays the master against a standby started as the server starts it
    /// (BackupClass.workStart on the accepted connection), with 003's own ProtocolHandler and SendFileOp.
    /// </summary>
    class Standby
    {
        public readonly TcpClient Master;
        readonly ProtocolHandler ph;
        public readonly Side Side;

        public Standby(string id)
        {
            TcpClient[] pair = LanleTecServer.Pair();
            Master = pair[0];
            PublicClass pc = new PublicClass();
            ph = new ProtocolHandler(ref pc, id);
            Side = new Side(() => new BackupClass().workStart(pair[1], id));
        }

        public InitConfig Send(object args)
        {
            ph.sendProtocol(Master, new InitConfig(args).ToString());
            return Receive();
        }

        public InitConfig Receive() { return ph.receiveProtocol(Master, 10000); }

        public InitConfig SendFile(string file, string targetPath, SendFileAttribute attribute)
        {
            ph.sendProtocol(Master, new InitConfig(new SendFileArgs { Title = TitleType.SendFile, Attribute = attribute.ToString(), TargetPath = targetPath }).ToString());
            string err = "";
            Assert.True(new SendFileOp().SendFile(Master, Master.GetStream(), file, targetPath, ref err), err);
            return Receive();
        }

        public void Stop(TitleType task, StopTaskModeType mode)
        {
            ph.sendProtocol(Master, new InitConfig(new StopTaskArgs { Title = TitleType.StopTask, TaskName = task, StopTaskMode = mode }).ToString());
        }

    }

    [Theory]
    [InlineData("oracle", "orcl")]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void TheMasterGetsTheStandbysServiceErrorAndEndsAndTheStandbyEndsWhenTheConnectionDrops(string datatype, string service)
    {
        File.WriteAllText(Path.Combine(src, "data.dbf"), "data");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        WriteIni(datatype, service, port);

        // the server's listener: a "DataSync" command starts the standby on that connection (006 MyTask)
        string command = null;
        TcpClient standbySide = null;
        var server = new Side(() =>
        {
            standbySide = listener.AcceptTcpClient();
            command = new Public_Function().get_NS_str(standbySide.GetStream(), 10000);
            if (command.Substring(0, 40).Trim() == "DataSync")
                new BackupClass().workStart(standbySide, command.Substring(41).Trim());
        });

        TcpClient[] viewer = LanleTecServer.Pair();
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Add(viewer[1]);
        using (var log = new JobLog(viewer))
        {
            new Side(() => new MasterClass(id)).EndsCleanly("the master");
            Assert.Equal("DataSync".PadRight(40) + "F" + id, command);
            // ServiceController is not implemented under Mono: the standby answers with its error, which the master logs
            Assert.True(log.WaitFor("服务执行结果：错误：备机127.0.0.1:" + port, 10), "the master did not get the standby's error");
            Assert.Empty(Directory.GetFileSystemEntries(tgt));
        }
        standbySide.Close();
        server.EndsCleanly("the standby");
        listener.Stop();
    }

    /// <summary>
    /// A master started as the server starts it (MasterClass), with the test as its standby: the
    /// standby's connection once the master's start message has been read.
    /// </summary>
    TcpClient AcceptMaster(string datatype, string service, out Side master)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        WriteIni(datatype, service, ((IPEndPoint)listener.LocalEndpoint).Port);
        master = new Side(() => new MasterClass(id));
        TcpClient standby = listener.AcceptTcpClient();
        listener.Stop();
        string received = "";
        while (!received.Contains("</config>"))
            received += new Public_Function().get_NS_str(standby.GetStream(), 10000);
        return standby;
    }

    /// <summary>
    /// The test plays the standby of a master started as the server starts it (MasterClass): it
    /// accepts the start and takes the full copy as the standby does, with SendFileOp, but only into tgt.
    /// </summary>
    TcpClient FullCopy(string datatype, string service, int files)
    {
        TcpClient standby = AcceptMaster(datatype, service, out Side master);
        standby.ReceiveTimeout = 10000;
        PublicClass pc = new PublicClass();
        var ph = new ProtocolHandler(ref pc, id);
        ph.sendProtocol(standby, new InitConfig(new SuccessArgs { Title = TitleType.Sccess }).ToString());
        for (int i = 0; i < files; i++)
        {
            InitConfig ic = ph.receiveProtocol(standby, 10000);
            Assert.Equal(TitleType.SendFile, ic.Title);
            Assert.True(ic.TargetPath.StartsWith(Win(tgt)), "sent to " + ic.TargetPath);
            string err = "";
            // kept inside the standby's TargetPath as the ini writes it
            Assert.True(new SendFileOp().ReceiveFile(standby, standby.GetStream(), ref err, Win(tgt)), err);
            ph.sendProtocol(standby, new InitConfig(new SuccessArgs { Title = TitleType.Sccess, Belong = TitleType.SendFile }).ToString());
        }
        master.EndsCleanly("the master");
        return standby;
    }

    [Theory]
    [InlineData("oracle", "orcl")]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void AFileInASubfolderOfTheDataFolderGoesIntoThatSubfolderOfTheTarget(string datatype, string service)
    {
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "sub", "undo01.dbf"), "undo");
        FullCopy(datatype, service, 1).Close();
        Assert.Equal("undo", File.ReadAllText(Path.Combine(tgt, "sub", "undo01.dbf")));
    }

    [Theory]
    [InlineData("oracle", "orcl")]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void StoppingTheMasterClosesItsConnectionToTheStandby(string datatype, string service)
    {
        File.WriteAllText(Path.Combine(src, "users01.dbf"), "data");
        using (TcpClient standby = FullCopy(datatype, service, 1))
        {
            new TaskStateClass().SetTaskRequestState(id, "stop");
            standby.ReceiveTimeout = 15000;
            Assert.Equal(0, standby.GetStream().Read(new byte[4], 0, 4));
        }
    }

    [Theory]
    [InlineData("oracle", "orcl", false)]
    [InlineData("mssql", "mssqlserver", false)]
    [InlineData("mysql", "MySQL", false)]
    [InlineData("db2", "DB2", false)]
    [InlineData("oracle", "orcl", true)]
    [InlineData("mssql", "mssqlserver", true)]
    [InlineData("mysql", "MySQL", true)]
    [InlineData("db2", "DB2", true)]
    public void AStandbyThatGoesAwayAsAFileIsOfferedIsGivenUpAndTheMasterGoesOn(string datatype, string service, bool afterTheFullCopy)
    {
        // the DB2 master gives up a file whose send fails, and tries the connection again on the next one
        File.WriteAllText(Path.Combine(src, "a.dbf"), "data");
        File.WriteAllText(Path.Combine(src, "b.dbf"), "data");
        TcpClient[] viewer = LanleTecServer.Pair();
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Add(viewer[1]);
        using (var log = new JobLog(viewer))
        {
            PublicClass pc = new PublicClass();
            var ph = new ProtocolHandler(ref pc, id);
            Side master = null;
            TcpClient standby;
            if (afterTheFullCopy)
            {
                standby = FullCopy(datatype, service, 2);
                File.WriteAllText(Path.Combine(src, "a.dbf"), "changed");
            }
            else
            {
                standby = AcceptMaster(datatype, service, out master);
                ph.sendProtocol(standby, new InitConfig(new SuccessArgs { Title = TitleType.Sccess }).ToString());
            }
            Assert.Equal(TitleType.SendFile, ph.receiveProtocol(standby, 10000).Title);
            standby.Close();
            if (afterTheFullCopy) File.WriteAllText(Path.Combine(src, "b.dbf"), "changed");

            Assert.True(log.WaitFor("sync " + id, "连接备机超时，放弃连接偿试", 10), "the master did not give the standby up");
            if (master != null) master.EndsCleanly("the master");
            new TaskStateClass().SetTaskRequestState(id, "stop");
            Assert.True(log.WaitFor("sync " + id, "同步任务已终止", 15), "the master did not stop");
        }
    }

    [Theory]
    [InlineData("mysql", "MySQL")]
    [InlineData("oracle", "orcl")]
    [InlineData("mssql", "mssqlserver")]
    public void AChangeRecordHeldOpenAsItIsSentIsGivenUpAndTheNextOneIsSent(string datatype, string service)
    {
        // in a subfolder, which the SQL master's data watcher leaves to the driver
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "sub", "a.dbf"), "data");
        using (TcpClient standby = FullCopy(datatype, service, 1))
        {
            PublicClass pc = new PublicClass();
            var ph = new ProtocolHandler(ref pc, id);
            File.WriteAllText(Path.Combine(src, "sub", "a.dbf"), "changed");
            string first = ph.receiveProtocol(standby, 10000).TargetPath;
            // another program holds the record open as the master opens it to send it
            string ql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OrclSync_" + id, Path.GetFileName(first.Replace('\\', '/')));
            using (new FileStream(ql, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                standby.Client.Send(new byte[1]);
                File.WriteAllText(Path.Combine(src, "sub", "b.dbf"), "new");
                Assert.NotEqual(first, ph.receiveProtocol(standby, 10000).TargetPath);
            }
        }
    }

    [Theory]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void AMasterWhoseDataFolderIsMissingReleasesTheStandbyThatAccepted(string datatype, string service)
    {
        Directory.Delete(src);
        using (TcpClient standby = AcceptMaster(datatype, service, out Side master))
        {
            PublicClass pc = new PublicClass();
            new ProtocolHandler(ref pc, id).sendProtocol(standby, new InitConfig(new SuccessArgs { Title = TitleType.Sccess }).ToString());
            master.EndsCleanly("the master");
            standby.ReceiveTimeout = 15000;
            Assert.Equal(0, standby.GetStream().Read(new byte[4], 0, 4));
        }
    }

    [Fact]
    public void ChangesInSeveralFilesAtOnceArriveOnceEachAndAStopWhileTheyComeEndsTheSync()
    {
        var sizes = new[] { Tuple.Create("users01.dbf", 200000), Tuple.Create("control01.ctl", 8192), Tuple.Create(Path.Combine("sub", "undo01.dbf"), 30000) };
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        foreach (var f in sizes) File.WriteAllBytes(Path.Combine(src, f.Item1), new byte[f.Item2]);
        using (TcpClient standby = FullCopy("oracle", "orcl", 3))
        {
            standby.ReceiveTimeout = 15000;
            string qlDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OrclSync_" + id);
            PublicClass pc = new PublicClass();
            var ph = new ProtocolHandler(ref pc, id);
            // three writers change their files at the same time, 6 writes 0.1 s apart, each write all bytes k
            Func<byte, Thread[]> write = first => sizes.Select(f =>
            {
                var t = new Thread(() =>
                {
                    for (byte k = first; k < first + 6; k++, Thread.Sleep(100))
                        File.WriteAllBytes(Path.Combine(src, f.Item1), Enumerable.Repeat(k, f.Item2).ToArray());
                });
                t.Start();
                return t;
            }).ToArray();
            // the standby's side of one record: its name, and the file whose last write (all bytes 6) it holds;
            // null when the master has closed the connection before the record
            Func<int, string> take = pause =>
            {
                InitConfig ic;
                try { ic = ph.receiveProtocol(standby, 10000); } catch (IOException) { return null; }
                Thread.Sleep(pause);
                string err = "";
                Assert.True(new SendFileOp().ReceiveFile(standby, standby.GetStream(), ref err), err);
                ph.sendProtocol(standby, new InitConfig(new SuccessArgs { Title = TitleType.Sccess, Belong = TitleType.SendFile }).ToString());
                byte[] record = File.ReadAllBytes(ic.TargetPath);
                string text = Encoding.GetEncoding("GB2312").GetString(record);
                int at = text.IndexOf("content:") + "content:".Length;
                var last = sizes.FirstOrDefault(f => text.StartsWith("fileName:" + Win(Path.Combine(src, f.Item1)) + "length:" + f.Item2)
                    && record.Skip(at).All(b => b == 6));
                return Path.GetFileName(ic.TargetPath.Replace('\\', '/')) + (last == null ? "" : " " + last.Item1);
            };

            Thread[] writers = write(1);
            var names = new System.Collections.Generic.List<string>();
            // every record the driver writes comes, once: the last writes have come and no record is left unsent
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (sizes.Any(f => !names.Any(n => n.EndsWith(" " + f.Item1))) || Directory.GetFiles(qlDir, "*.ql").Length > 0)
            {
                Assert.True(DateTime.Now < deadline, "the records stopped coming");
                if (standby.Available > 0) names.Add(take(0)); else Thread.Sleep(50);
            }
            Assert.Equal(names.Count, names.Select(n => n.Split(' ')[0]).Distinct().Count());
            foreach (Thread t in writers) t.Join();

            // stopped while records still come, each taken slowly: the master ends the record in hand, then closes
            writers = write(7);
            new TaskStateClass().SetTaskRequestState(id, "stop");
            while (take(300) != null) { }
            Assert.Equal(0, standby.Client.Receive(new byte[4]));
            foreach (Thread t in writers) t.Join();
        }
    }

    [Fact]
    public void LogLinesFromTheThreadsOfOneTaskAreQueuedWithoutError()
    {
        int errors = 0;
        for (int round = 0; round < 50 && errors == 0; round++)
        {
            // a task's threads (receiving, merging, the protocol handler) share one PublicClass and its log
            PublicClass pc = new PublicClass();
            var go = new ManualResetEvent(false);
            Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                go.WaitOne();
                for (int i = 0; i < 100; i++)
                    try { pc.wlog.updateState("line " + i, id); } catch (Exception) { Interlocked.Increment(ref errors); }
            })).ToArray();
            foreach (Thread t in threads) t.Start();
            go.Set();
            foreach (Thread t in threads) t.Join();
        }
        Assert.Equal(0, errors);
    }

    [Fact]
    public void TheStandbyTakesTheFullCopyThenMergesTheDriversRecordsAndOneAtAnOffset()
    {
        WriteIni("mssql", "mssqlserver", 0);
        string srcFile = Path.Combine(src, "db.mdf");
        File.WriteAllBytes(srcFile, Encoding.ASCII.GetBytes("first version of the data file"));
        string backQlDir = Path.Combine(Win(tgt), new PublicClass().getTempDir(id, MachineType.back));

        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new SQLBackSynchroStartArgs { Title = TitleType.SQLBackSynchroStart }).Title);

        // the full copy
        Assert.Equal(TitleType.Sccess, standby.SendFile(srcFile, Path.Combine(Win(tgt), "db.mdf"), SendFileAttribute.AllBack).Title);
        Assert.Equal("first version of the data file", File.ReadAllText(Path.Combine(tgt, "db.mdf")));

        // the driver (started the way the master starts it) records a change of the source as .ql files
        string qlDir = Path.Combine(folder, "ql");
        var pc = new PublicClass();
        Assert.True(pc.startQlDrive(qlDir, Win(src)));
        byte[] second = Encoding.ASCII.GetBytes("SECOND version of the data file, longer");
        File.WriteAllBytes(srcFile, second);
        string[] records = WaitForRecords(qlDir, second.Length);
        Assert.True(pc.stopQlDrive(qlDir, Win(src)));
        foreach (string ql in records)
            Assert.Equal(TitleType.Sccess, standby.SendFile(ql, Path.Combine(backQlDir, Path.GetFileName(ql)), SendFileAttribute.BackSynchro).Title);

        // a record of seven bytes at offset 7
        string part = Path.Combine(folder, "part.ql");
        File.WriteAllBytes(part, QlRecord(Win(srcFile), 7, Encoding.ASCII.GetBytes("VERSION")));
        Assert.Equal(TitleType.Sccess, standby.SendFile(part, Path.Combine(backQlDir, "part.ql"), SendFileAttribute.BackSynchro).Title);

        // the queue is merged when the task stops
        standby.Stop(TitleType.SQLBackSynchroStart, StopTaskModeType.Normal);
        standby.Side.EndsCleanly("the standby");
        Assert.Equal("SECOND VERSION of the data file, longer", File.ReadAllText(Path.Combine(tgt, "db.mdf")));
        Assert.Empty(Directory.GetFiles(Path.Combine(tgt, "OrclSync_" + id), "*.ql"));
    }

    /// <summary>Waits until the driver's .ql files stop coming and the last one holds the whole new content.</summary>
    static string[] WaitForRecords(string qlDir, int length)
    {
        string[] records = new string[0];
        for (int i = 0; i < 100; i++)
        {
            Thread.Sleep(100);
            string[] now = Directory.GetFiles(qlDir, "*.ql").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (now.Length > 0 && now.Length == records.Length && new FileInfo(now.Last()).Length > length) return now;
            records = now;
        }
        throw new Exception("the driver wrote no .ql record");
    }

    [Fact]
    public void StoppingOneTasksDriverKeepsTheOtherTasksRecordsInItsOwnFolder()
    {
        string srcB = Path.Combine(folder, "srcB"), qlA = Path.Combine(folder, "qlA"), qlB = Path.Combine(folder, "qlB");
        Directory.CreateDirectory(srcB);
        var pc = new PublicClass();
        Assert.True(pc.startQlDrive(qlA, Win(src)));
        Assert.True(pc.startQlDrive(qlB, Win(srcB)));
        Assert.True(pc.stopQlDrive(qlA, Win(src)));
        try
        {
            File.WriteAllText(Path.Combine(srcB, "b.dat"), "b");
            WaitForRecords(qlB, 1);
            Assert.Empty(Directory.GetFiles(qlA, "*.ql"));
        }
        finally
        {
            pc.stopQlDrive(qlB, Win(srcB));
        }
    }

    [Fact]
    public void ABrokenSqlStopMergesUpToTheSecondLogRecordOf1892Bytes()
    {
        WriteIni("mssql", "mssqlserver", 0);
        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new SQLBackSynchroStartArgs { Title = TitleType.SQLBackSynchroStart }).Title);
        SendRecords(standby, "db.mdf", "db.ldf", "after.ndf");

        standby.Stop(TitleType.SQLBackSynchroStart, StopTaskModeType.Exception);
        standby.Side.EndsCleanly("the standby");
        Assert.True(File.Exists(Path.Combine(tgt, "db.mdf")));
        Assert.False(File.Exists(Path.Combine(tgt, "db.ldf")));
        Assert.False(File.Exists(Path.Combine(tgt, "after.ndf")));
    }

    [Fact]
    public void ABrokenOracleStopMergesUpToTheControlFileAndAnswersTheMaster()
    {
        WriteIni("oracle", "orcl", 0);
        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new OracleBackSynchroStartArgs { Title = TitleType.OracleBackSynchroStart }).Title);
        SendRecords(standby, "users01.dbf", "control03.ctl", "redo01.log");

        standby.Stop(TitleType.OracleBackSynchroStart, StopTaskModeType.Exception);
        InitConfig reply = standby.Receive();
        Assert.Equal(TitleType.Sccess, reply.Title);
        Assert.Equal(TitleType.StopTask, reply.Belong);
        standby.Side.EndsCleanly("the standby");
        Assert.True(File.Exists(Path.Combine(tgt, "users01.dbf")));
        Assert.True(File.Exists(Path.Combine(tgt, "control03.ctl")));
        Assert.False(File.Exists(Path.Combine(tgt, "redo01.log")));
    }

    [Fact]
    public void TheOracleStandbySkipsARecordNamingAFileOutsideTheDataFolderAndMergesTheNext()
    {
        WriteIni("oracle", "orcl", 0);
        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new OracleBackSynchroStartArgs { Title = TitleType.OracleBackSynchroStart }).Title);
        string backQlDir = Path.Combine(Win(tgt), "OrclSync_" + id);
        File.WriteAllBytes(Path.Combine(folder, "0.ql"), QlRecord("x.dbf", 0, new byte[10]));
        File.WriteAllBytes(Path.Combine(folder, "1.ql"), QlRecord(Win(Path.Combine(src, "users01.dbf")), 0, Encoding.ASCII.GetBytes("data")));
        foreach (string ql in new[] { "0.ql", "1.ql" })
            Assert.Equal(TitleType.Sccess, standby.SendFile(Path.Combine(folder, ql), backQlDir + "\\" + ql, SendFileAttribute.BackSynchro).Title);

        standby.Stop(TitleType.OracleBackSynchroStart, StopTaskModeType.Normal);
        standby.Side.EndsCleanly("the standby");
        Assert.Equal("data", File.ReadAllText(Path.Combine(tgt, "users01.dbf")));
    }

    /// <summary>Sends one .ql record of 1892 bytes at offset 0 for each file name, in order.</summary>
    void SendRecords(Standby standby, params string[] names)
    {
        string backQlDir = Path.Combine(Win(tgt), "OrclSync_" + id);
        for (int i = 0; i < names.Length; i++)
        {
            string ql = Path.Combine(folder, i + ".ql");
            File.WriteAllBytes(ql, QlRecord(Win(Path.Combine(src, names[i])), 0, new byte[1892]));
            Assert.Equal(TitleType.Sccess, standby.SendFile(ql, backQlDir + "\\" + i + ".ql", SendFileAttribute.BackSynchro).Title);
        }
    }

    [Theory]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void ARecordCutShortInItsHeaderIsSkippedAndTheNextOneStillMerges(string datatype, string service)
    {
        WriteIni(datatype, service, 0);
        var standby = new Standby(id);
        TitleType task = datatype == "mssql" ? TitleType.SQLBackSynchroStart : datatype == "mysql" ? TitleType.MySQLBackSynchroStart : TitleType.DB2BackSynchroStart;
        object start = datatype == "mssql" ? (object)new SQLBackSynchroStartArgs { Title = task } : datatype == "mysql" ? (object)new MySQLBackSynchroStartArgs { Title = task } : new DB2BackSynchroStartArgs { Title = task };
        Assert.Equal(TitleType.Error, standby.Send(start).Title);

        string cut = Path.Combine(folder, "cut.ql");
        File.WriteAllBytes(cut, QlRecord(Win(Path.Combine(src, "a.dat")), 0, new byte[10]).Take(20).ToArray());
        Assert.Equal(TitleType.Sccess, standby.SendFile(cut, Path.Combine(Win(tgt), "OrclSync_" + id) + "\\cut.ql", SendFileAttribute.BackSynchro).Title);
        SendRecords(standby, "b.dat");

        standby.Stop(task, StopTaskModeType.Normal);
        standby.Side.EndsCleanly("the standby");
        Assert.True(File.Exists(Path.Combine(tgt, "b.dat")));
    }

    [Theory]
    [InlineData("mssql", "mssqlserver", "gone.dat")]
    [InlineData("mssql", "mssqlserver", "a.dat")]
    [InlineData("mysql", "MySQL", "gone.dat")]
    [InlineData("mysql", "MySQL", "a.dat")]
    public void ARenameWhoseSourceIsMissingOrWhoseTargetExistsIsSkippedAndTheNextRecordStillMerges(string datatype, string service, string oldName)
    {
        WriteIni(datatype, service, 0);
        File.WriteAllText(Path.Combine(tgt, "a.dat"), "a");
        File.WriteAllText(Path.Combine(tgt, "b.dat"), "b");
        var standby = new Standby(id);
        TitleType task = datatype == "mssql" ? TitleType.SQLBackSynchroStart : TitleType.MySQLBackSynchroStart;
        object start = datatype == "mssql" ? (object)new SQLBackSynchroStartArgs { Title = task } : new MySQLBackSynchroStartArgs { Title = task };
        Assert.Equal(TitleType.Error, standby.Send(start).Title);

        Assert.Equal(TitleType.Sccess, standby.Send(new RenameArgs { Title = TitleType.Rename, OldPath = oldName, NewName = "b.dat", RenameMode = RenameModeType.File }).Title);
        SendRecords(standby, "c.dat");

        standby.Stop(task, StopTaskModeType.Normal);
        standby.Side.EndsCleanly("the standby");
        Assert.True(File.Exists(Path.Combine(tgt, "c.dat")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(tgt, "b.dat")));
    }

    [Fact]
    public void TheStandbyEndsWhenTheMasterDropsInTheMiddleOfAFile()
    {
        WriteIni("mysql", "MySQL", 0);
        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new MySQLBackSynchroStartArgs { Title = TitleType.MySQLBackSynchroStart }).Title);

        string target = Path.Combine(Win(tgt), "OrclSync_" + id) + "\\1.ql";
        PublicClass pc = new PublicClass();
        new ProtocolHandler(ref pc, id).sendProtocol(standby.Master, new InitConfig(new SendFileArgs { Title = TitleType.SendFile, Attribute = "BackSynchro", TargetPath = target }).ToString());
        // SendFileOp's handshake: ack, file name, ack, size, ack, then the bytes; the master goes away after 100 of 5000
        NetworkStream ns = standby.Master.GetStream();
        var ack = new byte[1];
        ns.Read(ack, 0, 1);
        standby.Master.Client.Send(Encoding.UTF32.GetBytes(target));
        ns.Read(ack, 0, 1);
        standby.Master.Client.Send(Encoding.UTF32.GetBytes("5000"));
        ns.Read(ack, 0, 1);
        standby.Master.Client.Send(new byte[100]);
        standby.Master.Close();

        standby.Side.EndsCleanly("the standby");
    }

    [Fact]
    public void TheStandbyEndsWhenTheMasterDropsBetweenFiles()
    {
        WriteIni("oracle", "orcl", 0);
        var standby = new Standby(id);
        Assert.Equal(TitleType.Error, standby.Send(new OracleBackSynchroStartArgs { Title = TitleType.OracleBackSynchroStart }).Title);
        string file = Path.Combine(src, "users01.dbf");
        File.WriteAllText(file, "data");
        Assert.Equal(TitleType.Sccess, standby.SendFile(file, Path.Combine(Win(tgt), "users01.dbf"), SendFileAttribute.AllBack).Title);
        standby.Master.Close();

        standby.Side.EndsCleanly("the standby");
    }

    [Theory]
    [InlineData("oracle", "orcl")]
    [InlineData("mssql", "mssqlserver")]
    [InlineData("mysql", "MySQL")]
    [InlineData("db2", "DB2")]
    public void TheStandbyEndsWhenTheMasterDropsBeforeItsFirstMessage(string datatype, string service)
    {
        WriteIni(datatype, service, 0);
        var standby = new Standby(id);
        standby.Master.Close();
        standby.Side.EndsCleanly("the standby");
    }

    [Fact]
    public void TheMasterEndsWhenTheStandbyDropsBeforeAnswering()
    {
        AcceptMaster("mysql", "MySQL", out Side master).Close();
        master.EndsCleanly("the master");
    }

    [Fact]
    public void AProtocolMessageArrivingInPiecesIsReadBackWhole()
    {
        TcpClient[] pair = LanleTecServer.Pair();
        PublicClass pc = new PublicClass();
        string text = new InitConfig(new SendFileArgs { Title = TitleType.SendFile, Attribute = "AllBack", TargetPath = @"\data\a&b<c>.mdf" }).ToString();
        byte[] bytes = Encoding.UTF32.GetBytes(text);
        var writer = new Thread(() =>
        {
            pair[1].Client.Send(bytes, 0, 40, SocketFlags.None);
            Thread.Sleep(200);
            pair[1].Client.Send(bytes, 40, bytes.Length - 40, SocketFlags.None);
        });
        writer.Start();
        InitConfig got = new ProtocolHandler(ref pc, id).receiveProtocol(pair[0], 10000);
        writer.Join();
        Assert.Equal(TitleType.SendFile, got.Title);
        Assert.Equal(@"\data\a&b<c>.mdf", got.TargetPath);
        pair[0].Close();
        pair[1].Close();
    }

    [Fact]
    public void ALockedFileIsCopiedByTheNativeCopier()
    {
        string file = Path.Combine(src, "locked.mdf"), copy = Path.Combine(tgt, "locked.mdf");
        File.WriteAllText(file, "in use by the database");
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.Throws<IOException>(() => File.Copy(file, copy, true));
            Assert.True(QYMLIDLL_USE.copyf(file, copy, "COPY_KEY_PLACEHOLDER"));
        }
        Assert.Equal("in use by the database", File.ReadAllText(copy));
    }
}

/// <summary>One side of a session on its own thread; an exception out of it is not a clean end.</summary>
public sealed class Side
{
    readonly Thread thread;
    Exception failure;

    public Side(Action run)
    {
        thread = new Thread(() => { try { run(); } catch (Exception e) { failure = e; } }) { IsBackground = true };
        thread.Start();
    }

    public void EndsCleanly(string who)
    {
        Assert.True(thread.Join(30000), who + " did not end");
        Assert.Null(failure);
    }
}
