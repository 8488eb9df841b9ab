/*
 * Names the states a download can reach, each pinned to an explicit integer value.
 */
namespace BelleZo.Models
{
    public enum DownloadState
    {
        Unstarted = 0,
        Failed = 1,
        /// <summary>
        /// Numbering has gaps, so some integers cast to this enum match no name.
        /// </summary>
        Downloading = 3,
        Stopped = 4,
        Downloaded = 5,
        Cancelled = 9,
        Unavailable = 10,
        Timeout = 11,
        WriteError = 12,
        OutOfDiskSpace = 13,
    }
}
