using System;
using System.Runtime.InteropServices;

namespace sytemex.ResourceTools
{
    public class Memory
    {
        [DllImport("kernel32")]
        public static extern void GlobalMemoryStatusEx
            (ref MEMORY_INFO meminfo);

        public static int Main3(string[] args)
        {
            Memory t1 = new Memory();
            t1.GetMemoryStatus();
            return 0;
        }
        private void GetMemoryStatus()
        {
            MEMORY_INFO mi = new MEMORY_INFO();
            mi.dwLength = (uint)Marshal.SizeOf(typeof(MEMORY_INFO));
            GlobalMemoryStatusEx(ref mi);
            // Integer division truncates twice, so 4294967295 bytes gives 4095 MB.
            long MTotal = Convert.ToInt64(mi.dwTotalPhys.ToString()) / 1024 / 1024;
            long MFree = Convert.ToInt64(mi.dwAvailPhys.ToString()) / 1024 / 1024;
            Console.WriteLine("物理内存共有" + MTotal + " MB");
            Console.WriteLine("可使用的物理内存有" + MFree + " MB");

            // Holds the console open until Enter is pressed.
            Console.ReadLine();

        }
        /// <summary>
        /// Field order and the field widths must match the native layout GlobalMemoryStatusEx fills,
        /// since the struct is passed by reference and written in place.
        /// </summary>
        public struct MEMORY_INFO
        {
            public uint dwLength; //设定该结构大小
            public uint dwMemoryLoad; //0~100这个数值越大，表示可以使用的物理内存越少
            public ulong dwTotalPhys; //物理总内存
            public ulong dwAvailPhys; //可用物理内存
            public ulong dwTotalPageFile; //页面文件
            public ulong dwAvailPageFile; //可用页面文件
            public ulong dwTotalVirtual; //虚拟内存总数
            public ulong dwAvailVirtual; //可用虚拟内存
            public ulong dwAvailExtendedVirtual;
        }
    }
}
