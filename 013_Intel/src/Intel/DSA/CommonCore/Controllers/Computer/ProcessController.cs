using System;
using System.Diagnostics;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Waits for the processes that DSA starts (the service helper).
    /// </summary>
    public class ProcessController
    {
        private static readonly ProcessController _instance = new ProcessController();

        public static ProcessController GetInstance()
        {
            return _instance;
        }

        private ProcessController()
        {
        }

        /// <summary>
        /// Waits for a process to end, however long it takes.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>The process's exit code, or -1 if it is not found.</returns>
        public int WaitForProcess(int processId)
        {
            return WaitForProcessWithTimeout(processId, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Waits for a process to end.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="timeoutMilliseconds">How long to wait.</param>
        /// <returns>The process's exit code, or -1 if it is not found or did not end in time.</returns>
        public int WaitForProcessWithTimeout(int processId, int timeoutMilliseconds)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return process.WaitForExit(timeoutMilliseconds) ? process.ExitCode : -1;
                }
            }
            catch (ArgumentException)
            {
                return -1;
            }
        }
    }
}
