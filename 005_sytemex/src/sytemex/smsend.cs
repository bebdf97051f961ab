/*
 * Declares P/Invoke bindings to five functions exported by the native Mysms.dll. Each one takes
 * com and beter first and returns a bool.
 */
using System.Runtime.InteropServices;

namespace sytemex
{
  public class smsend
  {
    [DllImport("Mysms.dll")]
    public static extern bool InitModem(int com, int beter);
    [DllImport("Mysms.dll")]
    public static extern bool SendSms(int com, int beter, string context, string code, bool english, bool mianti, bool report);
    /// <summary>
    /// The StringBuilder arguments are marshalled as writable buffers and need enough capacity
    /// before the call.
    /// </summary>
    [DllImport("Mysms.dll")]
    public static extern bool ReadSms(int com, int beter, int smsId, System.Text.StringBuilder context, System.Text.StringBuilder code, System.Text.StringBuilder gettime, bool del);
    [DllImport("Mysms.dll")]
    public static extern bool Dail(int com, int beter, string code, string wav);
    [DllImport("Mysms.dll")]
    public static extern bool HangUp(int com, int beter);

  }
}
