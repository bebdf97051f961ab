using System.Net.Sockets;
using Quarero.Common;

/// <summary>
/// 文件等级
/// </summary>
public enum FileOrder
{
    /// <summary>
    /// The values are fixed numbers, so changing them would change any stored or compared setting.
    /// </summary>
    Name = 0,
    Length = 1,
    Extension = 2,
    CreationTime = 3,
    LastAccessTime = 4,
    LastWriteTime = 5
}

/// <summary>
/// 升序与降序
/// </summary>
public enum FileAsc
{
    Asc = 0,
    Desc = 1
}
