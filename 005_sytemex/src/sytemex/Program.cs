// 006 的 Tran_Client.cs 链接进客户端：它出错时写 cnn.write_log(服务端的日志类)，客户端同一作用的类是 SyncController
global using cnn = SyncController;

using System;
using System.Windows.Forms;

namespace sytemex
{
    static class Program
    {
        /// <summary>
        /// 客户端入口：从 system.ini 的 [system] 读任务配置目录和本机系统库的连接信息，然后打开主窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            IniFile inif = new IniFile(Application.StartupPath + "\\system.ini");
            //任务配置目录(Task_*.ini、~tmp.ini、Guide~TMP.ini 所在)，要以目录分隔符结尾
            string taskpath = inif.IniReadValue("system", "TaskconfigFilePath");
            if (taskpath.Trim() != "")
            {
                CommClass.TaskconfigFilePath = taskpath.Trim();
            }
            //本机系统库(sytemex_sys_db)的连接信息，填入 local.master_conn 的占位符
            local.local_ip = inif.IniReadValue("system", "local_ip").Trim();
            if (local.local_ip == "")
            {
                local.local_ip = "127.0.0.1";
            }
            local.sql_username = inif.IniReadValue("system", "sql_username").Trim();
            local.sql_psw = inif.IniReadValue("system", "sql_psw").Trim();
            local.master_conn = local.master_conn.Replace("[serverip]", local.local_ip).Replace("[username]", local.sql_username).Replace("[psw]", local.sql_psw);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main_Form());
        }
    }
}
