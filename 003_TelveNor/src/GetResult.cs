namespace TelveNor
{
    /// <summary>
    /// socket连接成功返回结果
    /// </summary>
    public enum GetResult { 
        /// <summary>
        /// sccess is 0, so an unassigned GetResult field reads as sccess.
        /// </summary>
        sccess,err,disconnect
    }

}
