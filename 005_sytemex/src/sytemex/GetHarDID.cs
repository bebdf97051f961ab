/*
 * Declares ReadPhysicalDrive, a native Reg.dll export returning a string.
 */
using System.Runtime.InteropServices;

namespace sytemex
{
    public class GetHarDID
    {
         [DllImport("Reg.dll", EntryPoint = "ReadPhysicalDrive")]

        static public extern string ReadPhysicalDrive();    
 
    }
}
