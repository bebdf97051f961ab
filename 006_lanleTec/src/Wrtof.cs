using System;
using System.IO;

namespace wrtof
{
    /// <summary>
    /// 取得文件的读写句柄（双活模式下写入仍被数据库打开的文件），调用者以 new FileStream(句柄, FileAccess) 使用并关闭
    /// </summary>
    public class Wrtof
    {
        public Wrtof()
        {
        }

        /// <summary>
        /// Op_Acess 为访问掩码：FILE_WRITE_DATA(0x2) 写，FILE_READ_DATA(0x1) 读；写时文件不存在则建立。失败返回 -1
        /// </summary>
        public IntPtr GetFileWriteOrReadHandle(string FileName, int Op_Acess)
        {
            try
            {
                FileAccess access = FileAccess.Read;
                if ((Op_Acess & 0x2) != 0)
                    access = (Op_Acess & 0x1) != 0 ? FileAccess.ReadWrite : FileAccess.Write;
                FileStream fs = new FileStream(FileName, access == FileAccess.Read ? FileMode.Open : FileMode.OpenOrCreate, access, FileShare.ReadWrite | FileShare.Delete);
                IntPtr handle = fs.SafeFileHandle.DangerousGetHandle();
                //句柄交给调用者关闭
                fs.SafeFileHandle.SetHandleAsInvalid();
                GC.SuppressFinalize(fs);
                return handle;
            }
            catch
            {
                return new IntPtr(-1);
            }
        }
    }
}
