using DSARestService.Core.UUPs;
using Newtonsoft.Json;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Download status for the client to display
    /// </summary>
    public class DownloadStatus
    {
        /// <summary>
        /// The UUPSet for this application
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// The size of the download package in bytes
        /// </summary>
        public long Size { get; set; }


        /// <summary>
        /// How many bytes have been downloaded
        /// </summary>
        public long BytesDownloaded { get; set; }

        /// <summary>
        /// The status of the download
        /// </summary>
        public int Status { get; set; }

    }
}
