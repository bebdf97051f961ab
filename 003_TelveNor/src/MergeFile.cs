using System.ServiceProcess;
using Quality_assurance_system_DLL_Api;
namespace TelveNor
{
    /// <summary>
    /// Has no members; constructing it does nothing.
    /// </summary>
    public class MergeFile
    {
        public MergeFile()
        {
        }
    }
}
