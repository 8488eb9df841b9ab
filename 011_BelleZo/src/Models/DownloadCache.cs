using System;

namespace BelleZo.Models
{
    /// <summary>
    /// A download held in the download cache: its content, payload id, cache file name and dates.
    /// </summary>
    public class DownloadCache
    {
        public string PayloadId { get; set; }

        public string FileName { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public DateTimeOffset LastRetrieved { get; set; }

        public byte[] Content { get; set; }
    }
}
