namespace ProcessConfig
{
    /// <summary>
    /// 网络请求后的返回类
    /// </summary>
    public class Results
    {
        /// <summary>
        /// Holds no state; instances carry no data.
        /// </summary>
        public Results()
        { }
    }
}
