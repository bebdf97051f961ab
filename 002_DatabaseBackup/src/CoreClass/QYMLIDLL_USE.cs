/*
 * Calls a file-copy routine exported by a native library in the application's base directory.
 * copyf turns its three strings into ANSI bytes and pins them. It then loads the library, resolves
 * the export through GetFunctionAddress as a gscopy delegate, calls it and frees the library. A
 * negative status, a load handle of zero or less, or any exception (including an export that
 * cannot be found) makes it return false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace DatabaseBackup.CoreClass
{
    class QYMLIDLL_USE
    {
        [DllImport("Kernel32", CharSet = CharSet.Ansi)]
        public static extern Int32 LoadLibrary(String funcname);

        [DllImport("Kernel32", CharSet = CharSet.Ansi)]
        public static extern Int32 GetProcAddress(Int32 handle, String funcname);

        [DllImport("Kernel32", CharSet = CharSet.Ansi)]
        public static extern Int32 FreeLibrary(Int32 handle);

        public static unsafe bool copyf(string source, string det, string flag)
        {
            bool retb = false;
            // GetBytes returns byte[]; the cast through object reinterprets it as sbyte[], which
            // the runtime allows between these same-size element types.
            sbyte[] ss1 = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(source);
            sbyte[] ss2 = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(det);
            sbyte[] ss3 = (sbyte[])(object)System.Text.Encoding.Default.GetBytes(flag);
            // Pinning keeps the three buffers at fixed addresses while the native routine reads
            // them through the pointers.
            fixed (sbyte* sq1 = ss1, sq2 = ss2,sq3=ss3)
            {
                try
                {
                    // The library is loaded again on every call, and the handle is stored in the
                    // shared static hModule.
                    hModule = LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "asjwss.dll"));

                    if (hModule > 0)
                    {
                        gscopy gscopy1 = (gscopy)GetFunctionAddress(hModule, "gs20101023copy", typeof(gscopy));
                        int s = gscopy1(sq1, sq2,sq3);
                        FreeLibrary(hModule);
                        // Zero and every positive status count as success; only a negative status
                        // gives false.
                        retb = s < 0 ?false :true;
                    }

                }
                catch { }

            }
            return retb;
        }

        


        /// <summary>
        /// Shape the export is marshalled to: three pointers to ANSI byte strings and an int
        /// status.
        /// </summary>
        public unsafe delegate int gscopy(sbyte* sq1, sbyte* sq2, sbyte* sq3);


        /// <summary>
        /// Looks up functionName in an already loaded module; an address of 0 means the export is
        /// absent and gives null instead of a delegate.
        /// </summary>
        public static Delegate GetFunctionAddress(Int32 dllModule, String functionName, Type t)
        {
            Int32 address = GetProcAddress(dllModule, functionName);
            if (address == 0) return null;
            return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
        }

        public static Delegate GetDelegateFromIntPtr(IntPtr address, Type t)
        {
            if (address == IntPtr.Zero) return null;
            return Marshal.GetDelegateForFunctionPointer(address, t);
        }

        /// <summary>
        /// Same as the IntPtr overload, for a pointer held as a 32-bit integer.
        /// </summary>
        public static Delegate GetDelegateFromIntPtr(int address, Type t)
        {
            if (address == 0) return null;
            return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
        }

        /// <summary>
        /// Static, so it holds the handle from the most recent copyf call across all callers.
        /// </summary>
        public static int hModule;
    }
}
