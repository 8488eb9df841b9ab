/*
 * Event data a download job raises with its progress: the record id, bytes received so far and
 * total size, which DownloadFlowController copies into its status table.
 */
using System;

namespace BelleZo.Models
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(int driverId, long bytesReceived, long totalSize)
        {
            DriverId = driverId;
            BytesReceived = bytesReceived;
            TotalSize = totalSize;
        }
        public int DriverId { get; set; }
        public long BytesReceived { get; set; }
        public long TotalSize { get; set; }
    }
}
