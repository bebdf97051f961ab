/*
 * Lists int-backed codes for file watcher results, numbered from zero upward.
 */
using System.IO;

namespace TelveNor
{
    /// <summary>
    /// FileSystemWatcher 返回信息枚举
    /// </summary>
    public enum SystemWatcherInfo:int
    {
        Ql,
        Delete,
        Renamed,
        Length,
        none
    }

}
