/*
 * Contract for a single update download. It has a settable priority and update, Start and Stop
 * controls, and progress and stopped events.
 */
using BelleZo.Models;

namespace BelleZo.Interfaces
{
    internal interface IDownloadJob
    {
        DownloadPriorityLevel Priority { get; set; }

        UpdateDownload Update { get; set; }

        event DownloadDataReceivedEvent DownloadProgress;

        event DownloadStoppedEvent DownloadStopped;

        void Start();

        void Stop();
    }
}
