/*
 * Controls and queries Windows services and processes by name, logging stop and start progress
 * under a task name. Also declares a holder for a TCP connection and static collections for
 * database sync. Each service method builds a fresh ServiceController, waits up to ten minutes for
 * the target state and swallows any exception.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Diagnostics;
using System.Collections;
using LogProcessCenterClass;
using System.Net.Sockets;

public class WindowsServiceClass
{
    private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    public WindowsServiceClass()
    { }

    /// <summary>
    /// Returns the status in lower case, such as running or stopped. Any exception, for example one
    /// thrown for a service that is not installed, yields stop.
    /// </summary>
    public string GetServiceState(string ServiceName)
    {
        string Status = "stop";
        try
        {
            ServiceController Service1 = new ServiceController(ServiceName);
            return Service1.Status.ToString().ToLower();/*服务的状态*/
        }
        catch
        { return Status; }
    }

    /// <summary>
    /// Compares trimmed, lower-cased names, so the match ignores case. ProcessName has no .exe
    /// extension, so callers pass the bare name.
    /// </summary>
    public bool ProccessExist(string ProccessName)
    {
        Boolean h = false;

        Process[] p = Process.GetProcesses();//得到系统中内存正在运行的所有进程
        for (int i = 0; i < p.Length; i++)
            //遍历这些进程，查看是否当中由正在传入的进程名字
        {
            if (p[i].ProcessName.ToLower().Trim() == ProccessName.ToLower().Trim())
                //如果有则告知正在运行
            {
                h = true;
                break;
            }
        }
        return h;
    }

    /// <summary>
    /// Returns the text true or false rather than a bool. A timeout in WaitForStatus throws, is
    /// swallowed, and leaves the result as false.
    /// </summary>
    public string StopService(string yqname, string ServiceName)
    {
        string stopFlag = "false";
        try
        {
            ServiceController ss = new ServiceController(ServiceName);
            // Stop is sent only when the status text contains run, that is Running; in any other
            // state the method goes straight to the wait.
            if (ss.Status.ToString().ToLower().IndexOf("run") >= 0)
                ss.Stop();

            LogProcess.LogProcessWork(yqname, ("正在关闭服务:" + ServiceName.Trim()));
            ss.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(10));
            LogProcess.LogProcessWork(yqname, ("关闭服务:" + ss.Status.ToString().ToLower()));
            if (ss.Status.ToString().ToLower().IndexOf("stop") >= 0)
                stopFlag = "true";
        }
        catch
        { }
        return stopFlag;
    }

    public void StartService(string yqname, string ServiceName)
    {
        try
        {
            ServiceController ss = new ServiceController(ServiceName);
            // The stop test matches both Stopped and StopPending.
            if (ss.Status.ToString().ToLower().IndexOf("stop") >= 0)
                ss.Start();

            LogProcess.LogProcessWork(yqname, ("正在启动服务:" + ServiceName.Trim()));
            ss.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(10));
            LogProcess.LogProcessWork(yqname, ("启动服务:" + ss.Status.ToString().ToLower()));

        }
        catch
        { }
    }

    /// <summary>
    /// Runs the stop steps and then the start steps on one controller. Start is sent only if the
    /// service reached a stopped state.
    /// </summary>
    public void RestartService(string yqname, string ServiceName)
    {
        try
        {
            ServiceController ss = new ServiceController(ServiceName);
            if (ss.Status.ToString().ToLower().IndexOf("run") >= 0)
                ss.Stop();

            LogProcess.LogProcessWork(yqname, ("正在关闭服务:" + ServiceName.Trim()));
            ss.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(10));
            LogProcess.LogProcessWork(yqname, ("关闭服务:" + ss.Status.ToString().ToLower()));
            if (ss.Status.ToString().ToLower().IndexOf("stop") >= 0)
                ss.Start();

            LogProcess.LogProcessWork(yqname, ("正在启动服务:" + ServiceName.Trim()));
            ss.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(10));
            LogProcess.LogProcessWork(yqname, ("启动服务:" + ss.Status.ToString().ToLower()));

        }
        catch
        { }
    }
}

/// <summary>
/// Groups a client, its stream and the task name so they can be stored and passed as one value.
/// </summary>
public struct TcpClientStruct
{
    public TcpClient Tclient;
    public NetworkStream Nstream;
    public string Yqname;

    public TcpClientStruct(TcpClient _Tclient, NetworkStream _Nstream, string _Yqname)
    {
        Tclient = _Tclient;
        Nstream = _Nstream;
        Yqname = _Yqname;
    }
}

/// <summary>
/// Static collections held once per process for database file sync and whole-database sync.
/// </summary>
public class SqlServerSyncDbFile
{
    public static Hashtable ht = new Hashtable();//同步
    public static ArrayList dbfileList = new ArrayList();//数据库同步文件列表

    public static Hashtable DataBaseHt = new Hashtable();//整库同步

    public static ArrayList DataBasefileList = new ArrayList();
}
