/*
 * Parses a backup-set management pattern string into read-only properties, using three nested
 * separator levels. The outer split gives the enabled flag, the time pattern and the option
 * detail. The option detail yields a type code, and that code decides which of keep count, export
 * path and export IP are read. Failures are reported through the ref error string instead of being
 * thrown. Fields that are never reached keep their defaults, such as a keep count of "1".
 */
using System;

public class BackupSetManagePatternEntity
{
    private string manageTimePattern = "";
    private string manageType = "";
    private string keepDataNum = "1";
    private string manageOptDetail = "";
    private string exportIp = "";
    private string exportPath = "";
    private bool usingFlag=false;

    /// <summary>
    /// If the outer split does not give exactly three parts, the constructor returns and leaves
    /// error untouched; only later failures write to it.
    /// </summary>
    public BackupSetManagePatternEntity(string BackupSetManagePattern, ref string error)
    {
        try
        {
            string[] P_array = BackupSetManagePattern.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.None);
            string[] P_array_2 = new string[0];
            string[] P_array_3 = new string[0];

            if (P_array.Length != 3)
            {
                return;
            }

            // The flag is numeric: "0" gives false and any other integer gives true, while
            // non-numeric text throws and ends in the catch.
            usingFlag = Convert.ToBoolean(Convert.ToInt32(P_array[0].Trim())); 
            manageTimePattern = P_array[1].Trim();
            manageOptDetail = P_array[2].Trim();

            // Unlike the outer split, RemoveEmptyEntries drops empty segments, so a type with no
            // value after it counts as having no content.
            P_array_2 = manageOptDetail.Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
            if (P_array_2.Length <= 1)
            {
                error = "解析错误:无备份集管理内容";
                return;
            }
            manageType = P_array_2[0].Trim();
            // For example, the detail "2[*2sp2*]5[*3sp3*]srv[*3sp3*]bak" gives type "2", keep
            // count "5", IP "srv" and path "bak"; unknown types keep the defaults.
            switch (manageType)
            {
                case"0":
                    keepDataNum = P_array_2[1].Trim();
                    break;
                case "1":
                    P_array_3 = P_array_2[1].Trim().Split(new string[] { "[*3sp3*]" }, StringSplitOptions.RemoveEmptyEntries);
                    keepDataNum = P_array_3[0].Trim();
                    exportPath = P_array_3[1].Trim();
                    break;
                case "2":
                    P_array_3 = P_array_2[1].Trim().Split(new string[] { "[*3sp3*]" }, StringSplitOptions.RemoveEmptyEntries);

                    keepDataNum = P_array_3[0].Trim();
                    exportIp = P_array_3[1].Trim();
                    exportPath = P_array_3[2].Trim();
                    break;
                default:

                    break;

            }
          


        }
        catch (Exception error_e)
        {
            // For types "1" and "2", too few [*3sp3*] parts cause an index exception, which is
            // reported here with its stack trace.
            error = error_e.Message + " " + error_e.StackTrace;
        }
    }

       

    public bool UsingFlag
    {
        get { return usingFlag; }

    }
    public string ManageTimePattern
    {
        get { return manageTimePattern; }

    }
    public string ManageType
    {
        get { return manageType; }

    }

    public string KeepDataNum
    {
        get { return keepDataNum; }

    }
    public string ManageOptDetail
    {
        get { return manageOptDetail; }

    }

    public string ExportIp
    {
        get { return exportIp; }

    }

    public string ExportPath
    {
        get { return exportPath; }

    }
}
