/*
 * Event data for a stopped download: its record id, final state and an optional duration that
 * defaults to zero; WasQueued is set after construction and decides whether a slot is freed.
 */
using System;

namespace BelleZo.Models
{
    public class DownloadStoppedRestEventArgs : EventArgs
    {
        public DownloadStoppedRestEventArgs(int driverId, DownloadState stoppedState, long duration = 0)
        {
            DriverId = driverId;
            Status = stoppedState;
            Duration = duration;
        }
        
        public long Duration { get; set; }
        public int DriverId { get; set; }
        public DownloadState Status { get; set; }
        public bool WasQueued { get; set; }
    }
}
