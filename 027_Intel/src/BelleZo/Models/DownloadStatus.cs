/*
 * Reports the progress of one download: its id, total size, bytes received so far and state.
 */
#pragma warning disable 1591
using Intel.DSA.CommonCore.Enums;

namespace BelleZo.Models
{
    public class DownloadStatus
    {
        public int Id { get; set; }

        public long Size { get; set; }

        public long BytesDownloaded { get; set; }

        public DownloadState Status { get; set; }
    }
}
