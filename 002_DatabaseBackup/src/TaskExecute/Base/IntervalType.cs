namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 备份间隔类型
    /// </summary>
    public enum IntervalType
    {
        /// <summary>
        /// 实时备份
        /// </summary>
        RealTime = 1,
        /// <summary>
        /// 天备份
        /// </summary>
        Day,
        /// <summary>
        /// 周备份
        /// </summary>
        Week,
        /// <summary>
        /// 月备份
        /// </summary>
        Month,
        /// <summary>
        /// 特殊时间备份
        /// </summary>
        SpecialTime
    }
}
