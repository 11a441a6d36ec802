using System.Diagnostics;

namespace BelsaTra.BaseServices
{
    /// <summary>
    /// Figures of the running process.
    /// </summary>
    public class ProcessInfoNET
    {
        /// <summary>
        /// Virtual memory of this process in KB.
        /// </summary>
        public long GetVirtualMemoryKB()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return process.VirtualMemorySize64 / 1024;
            }
        }
    }
}
