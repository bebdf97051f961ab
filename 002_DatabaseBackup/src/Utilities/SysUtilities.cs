/*
 * Static helpers that report parts of the operating system's version and platform from
 * Environment.OSVersion, plus the weekday of a given calendar date.
 */
using System;
using System.Runtime.InteropServices;

namespace DatabaseBackup.Utilities
{
    /// <summary>
    /// SysUtilities Summary
    /// </summary>
    internal class SysUtilities
    {
        [DllImport("user32",EntryPoint="ExitWindowsEx",ExactSpelling=true,CharSet=CharSet.Ansi,SetLastError=true)]
        static extern int ExitWindowsEx(int uFlags, int dwReserved);

        [DllImport("user32",EntryPoint="FindWindowA",ExactSpelling=true,CharSet=CharSet.Ansi,SetLastError=true)]
        static extern int FindWindow([MarshalAs(UnmanagedType.VBByRefStr)]ref string lpClassName, [MarshalAs(UnmanagedType.VBByRefStr)]ref string lpWindowName);

        [DllImport("kernel32",EntryPoint="GetProductInfo",ExactSpelling=true,CharSet=CharSet.Ansi,SetLastError=true)]
        static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion,int spMajorVersion, int spMinorVersion, ref int edition);

        private static void ExitWindows(int pCommand, bool pForce)
        {
            int reserved = pForce ? -1 : 0;
            ExitWindowsEx(pCommand, reserved);
        }

        /// <summary>
        /// GetBuildNumber
        /// </summary>
        /// <returns></returns>
        public static int GetBuildNumber()
        {
            // On newer Windows versions, Environment.OSVersion can report the version the
            // application is manifested for rather than the installed one. The same holds for the
            // major and minor numbers below.
            return Environment.OSVersion.Version.Build;
        }

        /// <summary>
        /// GetDayOfWeek
        /// </summary>
        /// <param name="pYear"></param>
        /// <param name="pMonth"></param>
        /// <param name="pDay"></param>
        /// <returns></returns>
        public static DayOfWeek GetDayOfWeek(int pYear, int pMonth, int pDay)
        {
            // An invalid date, such as month 2 day 30, makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            DateTime time = new DateTime(pYear, pMonth, pDay);
            return time.DayOfWeek;
        }

        /// <summary>
        /// GetMajorVersion
        /// </summary>
        /// <returns></returns>
        public static int GetMajorVersion()
        {
            return Environment.OSVersion.Version.Major;
        }

        /// <summary>
        /// GetMinorVersion
        /// </summary>
        /// <returns></returns>
        public static int GetMinorVersion()
        {
            return Environment.OSVersion.Version.Minor;
        }

        /// <summary>
        /// GetPlatform
        /// </summary>
        /// <returns></returns>
        public static PlatformID GetPlatform()
        {
            // On Windows NT-based systems this is PlatformID.Win32NT.
            return Environment.OSVersion.Platform;
        }
    }
}
