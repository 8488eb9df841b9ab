/*
 * Lists the end states of a download, with explicit numeric values that skip 1, and defines the
 * handler signature for download-stopped events.
 */
namespace BelleZo.Models
{
    public enum DownloadStoppedState
    {
        Complete = 0,
        Canceled = 2,
        StoppedWithError = 3,
        NetworkTimeoutProgressPartial = 4,
        NetworkTimeoutProgressCleared = 5,
        Unavailable = 6,
        Timeout = 7
    }

    public delegate void DownloadStoppedRestEvent(object sender, DownloadStoppedRestEventArgs e);
}
