using System;

namespace wrtof
{
    /// <summary>
    /// 取得可写的文件句柄（双活模式下写入被占用的文件），经 OPFWR.dll 的 GetFileHandle
    /// </summary>
    public class Wrtof
    {
        public Wrtof()
        {
        }

        public IntPtr GetFileWriteOrReadHandle(string FileName, int Op_Acess)
        {
            return PublicServerClass._GetFileHandle(FileName, Op_Acess, 0);
        }
    }
}
