using System.Text;
using System.Security.Cryptography;
using System.Net.Sockets;
using Microsoft.Win32;

namespace sytemex
{
    /// <summary>
    /// Calls use the DllImport defaults: strings go out as ANSI and bool as a 4-byte BOOL. ReadSms
    /// writes into its StringBuilders, so each needs enough capacity before the call.
    /// </summary>
    public class smsend
    {
        [System.Runtime.InteropServices.DllImport("Mysms.dll")]
        public static extern bool InitModem(int com, int beter);

        //send sms
        [System.Runtime.InteropServices.DllImport("Mysms.dll")]
        public static extern bool SendSms(int com, int beter, string context, string code, bool english, bool mianti, bool report);

        //read all sms, include old sms
        [System.Runtime.InteropServices.DllImport("Mysms.dll")]
        public static extern bool ReadSms(int com, int beter, int smsId, System.Text.StringBuilder context,
        System.Text.StringBuilder code, System.Text.StringBuilder gettime, bool del);

        //dail a tel code: "", wav : (null value) demo.wav (wav format)
        [System.Runtime.InteropServices.DllImport("Mysms.dll")]
        public static extern bool Dail(int com, int beter, string code, string wav);

        //hang upt a tel
        [System.Runtime.InteropServices.DllImport("Mysms.dll")]
        public static extern bool HangUp(int com, int beter);
    }
}
