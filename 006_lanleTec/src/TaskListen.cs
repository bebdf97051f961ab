/*
 * Accepts TCP connections on a port and hands each client to MyTask.Worker on its own background
 * thread. The listener is static, so TaskListenStop can stop it from outside.
 */
using System;
using System.Net.Sockets;
using System.Threading;

public class TaskListen
{
    private int port;
    public static TcpListener listen;

    public TaskListen(int _port)
    {
        port = _port;
    }

    public void TaskListenWork()
    {
        try
        {
            listen = new TcpListener(port);
            listen.Start();
            while (true)
            {
                TaskWorkState = "true";
                // Blocks until a client connects; after Stop this call throws, which ends the
                // loop.
                TcpClient client = listen.AcceptTcpClient();
                MyTask _mt = new MyTask(client);
                Thread thd = new Thread(new ThreadStart(_mt.Worker));
                thd.IsBackground = true;
                thd.Start();
            }
        }
        catch (System.Exception)
        {
            // Any failure, including that throw after Stop, ends the loop and marks listening as
            // stopped.
            TaskWorkState = "false";
        }
    }

    public static void TaskListenStop()
    {
        try
        {
            listen.Stop();
            TaskWorkState = "false";
        }
        catch (System.Exception err)
        {
            string bbb = err.Message;
        }
    }

    /// <summary>
    /// 监听的标记变量 true 正常 false 已经停掉
    /// </summary>
    public static string TaskWorkState = "false";


}
