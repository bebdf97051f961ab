using System;
using System.Threading; 

using LogProcessCenterClass;

using System.Collections;



public class OracleBackUpClassRemoteClass
{


    private string yqname;
    private string masterip;
    private string masterhostname;
    private string remoteip;
    private string remotehostname;
    private string port;
    private string remoteDbSavePath;
    private string jg;
    private string jghostname;
    private string jgservice;
    private string jgyy;



    public string[] serviceList;
    public string[] jgyyexeList;

        System.Collections.ArrayList dbStructList = new System.Collections.ArrayList();
        Tran_Client TranClient = new Tran_Client();
        WindowsServiceClass winServiceClass = new WindowsServiceClass();
        PublicServerClass _PublicServerClass = new PublicServerClass();
        LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
        ArrayList FileList = new ArrayList();
        cnn PublicCnn = new cnn();
        Hashtable GroupHt = new Hashtable();
    /// <summary>
    /// Starts as an empty array, so it is not null even before the constructor assigns it.
    /// </summary>
    private string[] dblist = new string[] { };

    //************************************************************************
    //构造函数
    //************************************************************************

    public OracleBackUpClassRemoteClass(string _yqname)
    {
        


        // Every setting below comes from the per-task ini file named by the trimmed task name
        // under TaskconfigFilePath; for example, task " A " reads TaskconfigFilePath + "A.ini".
        this.yqname = _yqname;

        // The IP, host name and port values are trimmed, while the user, password and TargetPath
        // values keep any surrounding whitespace as read.
        this.masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini").Trim();

        this.masterhostname = IniFile.LyIniReadValue("Master", "MasterHostName", PublicServerClass.TaskconfigFilePath +
               yqname.Trim() + ".ini").Trim();

        this.remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini").Trim();

        this.port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini").Trim();

        string user = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini");

        string password = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini");

         this.remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath +
                yqname.Trim() + ".ini");

     
        // SourceData holds several entries joined by the "[*1sp1*]" token, and RemoveEmptyEntries
        // drops blanks: "a[*1sp1*][*1sp1*]b" yields {"a","b"}, and an empty value yields an empty
        // array.
        this.dblist = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath +
             yqname.Trim() + ".ini").Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
   
        

    }

    //************************************************************************
    //功能：                开始作业
    //
    //************************************************************************

    public void DoWork()
    {



        try
        {
            // Polls until the global break signal is set or InterrupProcess reports false, pausing
            // 100 ms after each pass that returns true.
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;

                }

                if (InterrupProcess() == false)
                {
                    break;

                }

                // Short pause between state checks while the task keeps running.
                Thread.Sleep(100);
            }
        }
        catch
        {
        }
        // Reached however the loop ends, including after a swallowed exception, so the stop is
        // logged with the backup IP and the task state is recorded as "f".
        LogProcess.LogProcessWork(this.yqname, " 备机:" + this.remoteip + " 已停止!");
        _PublicServerClass.YqState(this.yqname, "f");


    }

    //*****************************
    //中断引擎
    //
    //******************************

    private bool InterrupProcess()
    {

        // Starts false, so a global break signal or an exception before any state is matched makes
        // DoWork stop.
        bool returnValue = false;

        try
        {
            // Repeats only while the state is "suspend"; that case re-reads the state at once
            // without sleeping, so a suspended task waits here until the state changes.
            while (true)
            {
                if (cnn.allbreak_Sig == 1)
                {
                    break;

                }

                string yqState = _PublicServerClass.GetYqState(this.yqname.Trim());


                if (yqState == "stop")
                {

                    returnValue = false;
                    break;




                }

                if (yqState == "start")
                {
                    returnValue = true;
                    break;

                }

                // Any state other than stop, start or suspend, including null or an empty string,
                // is treated as running and returns true.
                if (yqState == "suspend")
                {
                    returnValue = false;


                }
                else
                {
                    returnValue = true;
                    break;
                }

            }




        }
        catch (Exception e1)
        {

            // After a failed state read, the error is logged with the backup IP and false is
            // returned, which ends DoWork's loop.
            LogProcess.LogProcessWork(this.yqname, " 备机:" + this.remoteip + " 检测引擎状态错误(" + e1.Message + ")...");


        }


        return returnValue;



    }








}
