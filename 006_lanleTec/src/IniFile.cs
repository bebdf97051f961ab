/*
 * Wraps the Win32 private-profile functions to read and write ini keys. A read returns an empty
 * string when the key or file is missing, and returns at most 254 characters because the
 * 255-character buffer includes the terminator.
 */
using System.Text;
using System.Runtime.InteropServices;


   //读取ini配置文件
   public class IniFile
   {
     [DllImport("kernel32")]
     private static extern long WritePrivateProfileString(string section, string key, string val, string filePath); 
     [DllImport("kernel32")] 
     private static extern int GetPrivateProfileString(string section,string key,string def, StringBuilder retVal,int size,string filePath);

     public static void IniWriteValue(string Section,string Key,string Value,string inipath)
     {
         WritePrivateProfileString(Section ,Key,Value,inipath);
     }

     public static string LyIniReadValue(string Section,string Key,string inipath)
     {
         StringBuilder temp = new StringBuilder(255);

         int i = GetPrivateProfileString(Section ,Key,"",temp, 255, inipath);

         return temp.ToString();

     }

}
