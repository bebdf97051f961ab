namespace TelveNor
{
    /// <summary>
    /// 从库类型
    /// </summary>
    public enum DataType 
    {
        /// <summary>
        /// Values are numbered from 0 in listed order; reordering changes them.
        /// </summary>
        Oracle,SQL,MySQL,DB2
    }
}
