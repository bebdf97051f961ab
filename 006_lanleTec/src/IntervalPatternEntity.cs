using System;

/// <summary>
/// 时间周期设置（任务ini [Task] IntervalPattern），各部分以文字保存：
/// 开始时间[*1sp1*]周期类型[*2sp2*]周期内容[*2sp2*]全备间隔天数[*1sp1*]持续时间
/// 周期内容中的多项以[*3sp3*]分隔；与 DatabaseBackup 的 IntervalPattern 同一格式
/// </summary>
public class IntervalPatternEntity
{
    private string startTime = "";
    private string intervalType = "";
    private string intervalDetail = "";
    private string fullBackInterval = "";
    private string continueTime = "";

    public IntervalPatternEntity(string IntervalPattern, ref string error)
    {
        try
        {
            string[] P_array = IntervalPattern.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.None);
            startTime = P_array[0].Trim();
            if (P_array.Length > 1)
            {
                string[] P_array_2 = P_array[1].Split(new string[] { "[*2sp2*]" }, StringSplitOptions.None);
                intervalType = P_array_2[0].Trim();
                if (P_array_2.Length > 1)
                    intervalDetail = P_array_2[1].Trim();
                if (P_array_2.Length > 2)
                    fullBackInterval = P_array_2[2].Trim();
            }
            if (P_array.Length > 2)
                continueTime = P_array[2].Trim();
        }
        catch (Exception error_e)
        {
            error = error_e.Message + " " + error_e.StackTrace;
        }
    }

    public string StartTime
    {
        get { return startTime; }
    }

    public string IntervalType
    {
        get { return intervalType; }
    }

    public string IntervalDetail
    {
        get { return intervalDetail; }
    }

    public string FullBackInterval
    {
        get { return fullBackInterval; }
    }

    public string ContinueTime
    {
        get { return continueTime; }
    }
}
