namespace BelleZo.Models
{
    /// <summary>
    /// Download state.
    /// </summary>
    public enum DownloadState
    {
        /// <summary>
        /// Unstarted.
        /// </summary>
        Unstarted = 0,

        /// <summary>
        /// Failed.
        /// </summary>
        Failed = 1,

        /// <summary>
        /// Queued, waiting for a download thread.
        /// </summary>
        Queued = 2,

        /// <summary>
        /// Downloading.
        /// </summary>
        Downloading = 3,
        /// <summary>
        /// Stopped.
        /// </summary>
        Stopped = 4,
        /// <summary>
        /// Downloaded.
        /// </summary>
        Downloaded = 5,
        /// <summary>
        /// Paused.
        /// </summary>
        Paused = 6,
        /// <summary>
        /// Completed.
        /// </summary>
        Completed = 7,
        /// <summary>
        /// Not downloaded.
        /// </summary>
        NotDownloaded = 8,
        /// <summary>
        /// Cancelled.
        /// </summary>
        Cancelled = 9,
        /// <summary>
        /// Unavailable.
        /// </summary>
        Unavailable = 10,
        /// <summary>
        /// Timeout.
        /// </summary>
        Timeout = 11,
        /// <summary>
        /// Unable to write file.
        /// </summary>
        WriteError = 12,
        /// <summary>
        /// Not enough disk space to save file.
        /// </summary>
        OutOfDiskSpace = 13,
    }

    /// <summary>
    /// Represents a download that is in progress.
    /// </summary>
    public class DownloadStatus
    {
        /// <summary>
        /// Gets or sets the update ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the download size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the download bytes.
        /// </summary>
        public long BytesDownloaded { get; set; }

        /// <summary>
        /// Gets or sets the download status.
        /// </summary>
        public DownloadState Status { get; set; }
    }
}
