// Stand-in for DriverClass, the managed wrapper of the product's private file-system filter driver
// (sflt.sys), which can't be had here. The driver is installed, opened, given pairs of monitored and
// save paths, closed and uninstalled; it then writes a .ql change record into SavePath[i] for each
// write under MonitorPath[i]. This stand-in hands its pairs to the public driver's stand-in
// (PublicCoreDriver.PublicDriverClass), which writes the records from FileSystemWatcher events.
// Return codes as the wrapper reads them: Setup and open 1, dclose and uninstall 0, Update 4 on success.
using System.Collections;
using PublicCoreDriver;

public class DriverClass
{
    public static string DriverFile;
    public static string DriverName;
    /// <summary>驱动只记录此进程的写操作；替身记录所有写操作</summary>
    public static string ProcessName;

    public static ArrayList MonitorPath = new ArrayList();
    public static ArrayList SavePath = new ArrayList();
    public static int PathCount;

    private static bool installed;
    private static bool opened;
    private static readonly ArrayList givenMonitor = new ArrayList();
    private static readonly ArrayList givenSave = new ArrayList();

    public static int Setup()
    {
        installed = true;
        return 1;
    }

    public static int open()
    {
        if (!installed) return 0;
        opened = true;
        return 1;
    }

    /// <summary>把当前的路径对交给驱动</summary>
    public static int Update()
    {
        if (!opened) return 0;
        Withdraw();
        int count = System.Math.Min(PathCount, System.Math.Min(MonitorPath.Count, SavePath.Count));
        for (int i = 0; i < count; i++)
        {
            givenMonitor.Add(MonitorPath[i]);
            givenSave.Add(SavePath[i]);
        }
        PublicDriverClass.MonitorPath.AddRange(givenMonitor);
        PublicDriverClass.SavePath.AddRange(givenSave);
        PublicDriverClass.PathCount += givenMonitor.Count;
        PublicDriverClass.Update();
        return 4;
    }

    public static int dclose()
    {
        if (opened)
        {
            Withdraw();
            PublicDriverClass.Update();
        }
        opened = false;
        return 0;
    }

    public static int uninstall()
    {
        installed = false;
        return 0;
    }

    private static void Withdraw()
    {
        foreach (object path in givenMonitor) PublicDriverClass.MonitorPath.Remove(path);
        foreach (object path in givenSave) PublicDriverClass.SavePath.Remove(path);
        PublicDriverClass.PathCount -= givenMonitor.Count;
        givenMonitor.Clear();
        givenSave.Clear();
    }
}
