/*
 * An empty class with only a parameterless constructor and no state.
 */
using System.ServiceProcess;
namespace TelveNor
{
    public class MergeFile
    {
        public MergeFile()
        {
        }
    }
}
