using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Install start failed exception.
    /// Thrown when the installer of a downloaded file cannot be started.
    /// </summary>
    public class InstallStartFailedException : Exception
    {
        public InstallStartFailedException() : base(string.Empty)
        {
        }

        public InstallStartFailedException(string message) : base(message)
        {
        }

        public InstallStartFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
