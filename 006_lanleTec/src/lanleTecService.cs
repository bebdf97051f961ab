using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;

namespace lanleTec
{
    /// <summary>
    /// 同步备份服务：启动时在设置的端口上开启任务监听，停止时关闭监听
    /// 设置（lanleTec.exe.config 的 appSettings）：port 监听端口，TaskconfigFilePath 任务配置目录
    /// </summary>
    public class lanleTecService : ServiceBase
    {
        public lanleTecService()
        {
            this.ServiceName = "lanleTec";
        }

        protected override void OnStart(string[] args)
        {
            string port = ConfigurationManager.AppSettings["port"];
            string path = ConfigurationManager.AppSettings["TaskconfigFilePath"];
            if (path != null && path.Trim() != "")
            {
                TaskStateClass.TaskconfigFilePath = path.Trim();
                PublicServerClass.TaskconfigFilePath = path.Trim();
            }
            System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\log");
            TaskListen tl = new TaskListen(Convert.ToInt32(port == null || port.Trim() == "" ? "9008" : port.Trim()));
            Thread thd = new Thread(new ThreadStart(tl.TaskListenWork));
            thd.IsBackground = true;
            thd.Start();
        }

        protected override void OnStop()
        {
            cnn.allbreak_Sig = 1;
            TaskListen.TaskListenStop();
        }

        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new lanleTecService() });
        }
    }
}
