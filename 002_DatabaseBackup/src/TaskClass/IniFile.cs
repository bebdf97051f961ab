/*
 * Wraps the Win32 private-profile functions in kernel32 to write and read keys of one INI file,
 * whose path is fixed at construction and passed on every call. Writes return the API's success
 * flag, and reads fill a fixed 1024-slot buffer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DatabaseBackup.TaskClass
{
    public class IniFile
    {
        private string path;

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        /// <summary>
        /// The byte[] overload receives the value as raw bytes rather than as a string.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, int nSize, string lpFileName);

        public IniFile(string path)
        {
            this.path = path;
        }

        public bool Write(string section, string key, string value)
        {
            return WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// The copied-length result is discarded, so callers get the whole builder. Values longer
        /// than the 1024-character buffer come back truncated by the API.
        /// </summary>
        public StringBuilder Read(string section, string key, string sDefault)
        {
            StringBuilder result = new StringBuilder(1024);
            int i = GetPrivateProfileString(section, key, sDefault, result, 1024, path);
            return result;
        }

        /// <summary>
        /// The array is always 1024 bytes long, and whatever the API does not write stays zero.
        /// </summary>
        public byte[] ReadBytes(string section, string key, string sDefault)
        {
            byte[] result = new byte[1024];
            int i = GetPrivateProfileString(section, key, sDefault, result, 1024, path);
            return result;
        }

    }
}
