/*
 * Per-record download progress sent to clients; Status holds the service's status enum as an int.
 */
namespace DSARestService.ClientModels
{
    public class DownloadStatus
    {
        public uint Id { get; set; }
        public long Size { get; set; }
        public long BytesDownloaded { get; set; }
        public int Status { get; set; }
    }
}
