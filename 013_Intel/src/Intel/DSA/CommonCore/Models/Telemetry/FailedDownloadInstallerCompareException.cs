using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Downloaded installer compare exception.
    /// Thrown when the version of a downloaded DSA installer cannot be compared with the installed version.
    /// </summary>
    public class FailedDownloadInstallerCompareException : Exception
    {
        public FailedDownloadInstallerCompareException() : base(string.Empty)
        {
        }

        public FailedDownloadInstallerCompareException(string message) : base(message)
        {
        }

        public FailedDownloadInstallerCompareException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
