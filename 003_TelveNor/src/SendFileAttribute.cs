namespace TelveNor
{
    /// <summary>
    /// 发送文件时的类型
    /// </summary>
    public enum SendFileAttribute
    {
        /// <summary>
        /// BackSynchro is 0, so an unassigned field defaults to BackSynchro.
        /// </summary>
        BackSynchro,AllBack
    }

}
