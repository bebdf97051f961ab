/*
 * Declares a static P/Invoke binding to ReadPhysicalDrive in Reg.dll that returns a string.
 */
namespace sytemex
{
    public class GetHarDID
    {
        [System.Runtime.InteropServices.DllImport("Reg.dll")]
        public static extern string ReadPhysicalDrive();
    }
}
