namespace TelveNor
{
    /// <summary>
    /// 机器类型
    /// </summary>
    public enum MachineType
    { 
        /// <summary>
        /// main is 0, so an unassigned MachineType field reads as main.
        /// </summary>
        main,back
    }

}
