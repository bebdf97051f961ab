using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

namespace DatabaseBackup.CoreClass
{
    public class PrivateDriverClassWraper
    {
        /// <summary>
        /// 启动监听
        /// </summary>
        /// <param name="driverName">驱动名称，可以设置为非Windows自带驱动名，如Microsoft DNS Cache Devid</param>
        /// <param name="driverFileName">文件驱动名,Filter.sys</param>
        /// <param name="processName">监听进程，为null或””相当于监听进程列表里的所有进程</param>
        /// <returns>成功返回true，否则返回false</returns>
        public static bool Start(string driverName, string driverFileName, string processName)
        {
            // The driver file and name are set before Stop so that the close and uninstall act on
            // this driver.
            DriverClass.DriverFile = driverFileName;
            DriverClass.DriverName = driverName;

            // Stop also clears both path lists, so paths added earlier have to be added again
            // after a restart.
            Stop();

            if (processName == null || 
                processName.Equals(""))
            {
                
                // With no process name given, the current process's own name is watched.
                string currentProcessName = Process.GetCurrentProcess().ProcessName;
                //如果为空，则加入关注程序 
                DriverClass.ProcessName = currentProcessName;
            }
            else
            {
                DriverClass.ProcessName = processName;
            }

            //3。setup
            int rs = DriverClass.Setup();
            if (rs != 1)
            {
                return false;
            }

            //4。open
            rs += DriverClass.open();

            // Setup and open each return 1 on success, so 2 means both worked. If open fails, the
            // driver that was installed is removed again.
            if (rs != 2)
            {
                DriverClass.uninstall();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        /// <returns>成功返回0，否则返回错误码</returns>
        public static string Stop()
        {
            int rs1 = DriverClass.dclose();
            int rs2 = DriverClass.uninstall();

            //全部清空
            DriverClass.MonitorPath.Clear();
            DriverClass.SavePath.Clear();
            // The two codes are joined as text, so 0 and 0 give "00"; a multi-digit code makes the
            // result ambiguous.
            string reterr = rs1.ToString() + rs2.ToString();
            return reterr;
        }

        /// <summary>
        /// 添加监听路径
        /// </summary>
        /// <param name="lsMoni">监听路径，如c:\bankDir1,必须是绝对路径，文件夹。</param>
        /// <param name="lsSave">对应监听路径的备份路径， 如g:\temp\bak01</param>
        /// <returns>成功返回true，否则返回false</returns>
        public static bool AddMonitorPath(ArrayList lsMoni, ArrayList lsSave)
        {
            bool ret = false;
            // AddRange appends, so entry i of MonitorPath is mirrored to entry i of SavePath; both
            // lists must be the same length and in the same order.
            DriverClass.MonitorPath.AddRange(lsMoni);
            DriverClass.SavePath.AddRange(lsSave);

            //这里，更新了MonitorPath，SavePath最后一定相等
            DriverClass.PathCount = DriverClass.MonitorPath.Count;
            int rs = DriverClass.Update();

            //操作成功
            if (rs == 4)
            {
                ret = true;
            }
            return ret;

        }

        /// <summary>
        /// 设置监听路径
        /// </summary>
        /// <param name="lsMoni">监听路径，如c:\bankDir1,必须是绝对路径，文件夹。</param>
        /// <param name="lsSave">对应监听路径的备份路径， 如g:\temp\bak01</param>
        /// <returns>成功返回true，否则返回false</returns>
        public static bool SetMonitorPath(ArrayList lsMoni, ArrayList lsSave)
        {
            bool ret = false;
            // The caller's lists are assigned directly and not copied, so later changes to them
            // also change what the driver sees.
            DriverClass.MonitorPath = lsMoni;
            DriverClass.SavePath = lsSave;

            //这里，更新了MonitorPath，SavePath最后一定相等
            DriverClass.PathCount = DriverClass.MonitorPath.Count;
            int rs = DriverClass.Update();

            //操作成功
            if (rs == 4)
            {
                ret = true;
            }
            return ret;
        }
    }
}
