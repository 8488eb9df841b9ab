using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Download cache empty exception.
    /// Recorded when the persistent download cache file (download-cache.json) is empty.
    /// </summary>
    public class DownloadCacheEmptyException : Exception
    {
        public DownloadCacheEmptyException() : base(string.Empty)
        {
        }
    }
}
