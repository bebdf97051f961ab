/*
 * Copies a file, first with File.Copy and, if that throws, by loading a native library from the
 * application's base directory and calling one of its exports. The export receives the source
 * path, destination path and flag as zero-terminated ANSI byte strings. The Win32 imports and
 * delegate helpers turn an exported function's address into a callable delegate of a given type,
 * and return null for a zero address.
 */
using System;
using System.Text;
using System.Transactions;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;

namespace TelveNor
{
    public class QYMLIDLL_USE
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(string funcname);

        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr handle, string funcname);

        [DllImport("kernel32", EntryPoint = "FreeLibrary", CharSet = CharSet.Ansi)]
        public static extern int FreeLibrary(IntPtr handle);

        /// <summary>
        /// Looks up an export by name in a module that is already loaded. A missing export gives a
        /// zero address and therefore null instead of a delegate, so a caller must check for null
        /// before invoking it.
        /// </summary>
        public static Delegate GetFunctionAddress(IntPtr dllModule, string functionName, Type t)
        {
            IntPtr address = GetProcAddress(dllModule, functionName);
            if (address == IntPtr.Zero)
                return null;
            else
                return Marshal.GetDelegateForFunctionPointer(address, t);
        }

        public static Delegate GetDelegateFromIntPtr(IntPtr address, Type t)
        {
            if (address == IntPtr.Zero)
                return null;
            else
                return Marshal.GetDelegateForFunctionPointer(address, t);
        }

        /// <summary>
        /// Overload for an address held in a 32-bit integer; zero maps to null just as IntPtr.Zero
        /// does in the overload above.
        /// </summary>
        public static Delegate GetDelegateFromIntPtr(int address, Type t)
        {
            if (address == 0)
                return null;
            else
                return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
        }

        /// <summary>
        /// Matches the native copy export: three pointers to zero-terminated signed-byte strings,
        /// returning a 32-bit integer.
        /// </summary>
        public unsafe delegate Int32 gscopy(SByte* sq1, SByte* sq2, SByte* sq3); //用于文件备份


        /// <summary>
        /// Returns true when either copy path finishes without an exception; the overwrite argument
        /// lets File.Copy replace an existing destination. The native path runs only when File.Copy
        /// throws.
        /// </summary>
        public static unsafe bool copyf(string source,string det,string flag)
        {
            bool result = false;
            try
            {
                System.IO.File.Copy(source, det, true);
                result = true;
            }
            catch
            {
                // The paths and flag are encoded with the system default ANSI code page, which is
                // the form the native function is declared to take as signed bytes, and end in a
                // zero byte as C strings do.
                SByte[] sq1 = (SByte[])(Object)System.Text.Encoding.Default.GetBytes(source + "\0");
                SByte[] sq2 = (SByte[])(Object)System.Text.Encoding.Default.GetBytes(det + "\0");
                SByte[] sq3 = (SByte[])(Object)System.Text.Encoding.Default.GetBytes(flag + "\0");
                // fixed pins the three arrays so the pointers stay valid while the native code
                // reads them.
                fixed (SByte* a = sq1, b = sq2, h = sq3)
                {
                    try
                    {
                        IntPtr module; //DLL模块句柄
                        // The library is loaded by full path from the base directory, not through
                        // the process search path, and is released right after the call.
                        module = LoadLibrary(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "asjwss.dll"));
                        gscopy ss = //调用DLL中的方法
                            (TelveNor.QYMLIDLL_USE.gscopy)
                            GetFunctionAddress(module, "gs20101023copy", typeof(TelveNor.QYMLIDLL_USE.gscopy));
                        // If the export was not found, ss is null and this call throws, which the
                        // catch below turns into false; the integer it returns does not affect the
                        // result.
                        Int32 x = ss(a, b, h);
                        FreeLibrary(module);
                        result = true;
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }
            }
            
            return result;
        }
    }
}
