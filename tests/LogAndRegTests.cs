using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LogProcessCenterTests
{
    [Fact]
    public void ALineGoesToEachViewerAndToTheDayFileOnlyWhenRlogExists()
    {
        string folder = Path.Combine(Path.GetTempPath(), "logtest" + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(folder);
        TaskStateClass.TaskconfigFilePath = folder;
        IniFile.IniWriteValue("Task", "TaskName", "日志任务", folder + "77.ini");
        new TaskStateClass().SetTaskRequestState("77", "start");

        TcpClient[] pair = LanleTecServer.Pair();
        TcpClient viewer = pair[0], serverSide = pair[1];
        LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Add(serverSide);

        string rlog = Path.Combine(Application.StartupPath, "rlog");
        string logFile = Path.Combine(Application.StartupPath, "log", "sytemex" + DateTime.Now.ToString("yyyy-MM-dd") + "log.log");
        Directory.CreateDirectory(Path.Combine(Application.StartupPath, "log"));
        File.WriteAllText(rlog, "");
        try
        {
            var center = new LogProcessCenterClass.LogProcessCenterClass();
            center.LogProcessWork("77", "first line written");

            var buffer = new byte[10000];
            viewer.ReceiveTimeout = 5000;
            int n = viewer.GetStream().Read(buffer, 0, buffer.Length);
            string pushed = Encoding.UTF32.GetString(buffer, 0, n);
            Assert.Contains("任务名称:日志任务", pushed);
            Assert.Contains("任务状态:start", pushed);
            Assert.Contains("详细信息:first line written", pushed);
            Assert.Contains("first line written", File.ReadAllText(logFile));

            File.Delete(rlog);
            center.LogProcessWork("77", "second line dropped");
            Assert.DoesNotContain("second line dropped", File.ReadAllText(logFile));
        }
        finally
        {
            File.Delete(rlog);
            LogProcessCenterClass.LogProcessCenterClass.LogProcessTcpClientList.Clear();
            viewer.Close();
            serverSide.Close();
        }
    }
}

public class VellevanTests
{
    [Fact]
    public void AnInvalidCodeIsIllegal()
    {
        // the disk code that the class caches, so that the check starts behind the hardware read
        vellevan.Vellevan2012._LocalDiskCode = "0A1B2C3D4E5F60718293A4B5C6D7E8F9";
        var check = new vellevan.Vellevan2012();
        Assert.Equal("illegal", check.CheckRegCode("SCGL", "1234567890", "1.0"));
        Assert.Equal("illegal", check.CheckRegCode("SCGL", "", "1.0"));
    }
}
