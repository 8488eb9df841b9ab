using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Analyzer
{
    /// <summary>
    /// Sends commands to the ESRV collector through its command line program (esrv.exe beside the service).
    /// </summary>
    internal class CollectorInterface
    {
        private const string EsrvProgram = "esrv.exe";
        private const string CollectorPortsKey = "CollectorPorts";
        private const int CommandTimeoutMs = 60000;

        /// <summary>
        /// The ports of the running collectors: the sub keys of the collector's "CollectorPorts" registry key.
        /// </summary>
        internal List<string> GetRegistrySubKeys()
        {
            List<string> ports = new List<string>();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(globalData.EsrvRegistryPath + globalData.EsrvRegistryKey + "\\" + CollectorPortsKey))
                {
                    if (key != null)
                        ports.AddRange(key.GetSubKeyNames());
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception reading the collector ports: " + e.Message);
            }
            return ports;
        }

        /// <summary>
        /// Runs esrv.exe with the request's arguments and keeps its exit code; true when it exits with 0.
        /// </summary>
        internal bool RequestESRVCommand(CollectorStatusObject status)
        {
            string startUpPath = status.reader.ExtractStartUpPath();
            if (string.IsNullOrEmpty(startUpPath))
            {
                status.exitCode = -1;
                return false;
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(startUpPath, EsrvProgram), status.cmdArgs);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    if (!p.WaitForExit(CommandTimeoutMs))
                    {
                        status.exitCode = -1;
                        return false;
                    }
                    status.exitCode = p.ExitCode;
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception running " + EsrvProgram + " " + status.cmdArgs + ": " + e.Message);
                status.exitCode = -1;
            }
            return status.exitCode == 0;
        }
    }
}
