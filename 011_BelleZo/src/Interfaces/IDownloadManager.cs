using BelleZo.Models;
using System.Collections.ObjectModel;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Manages the queue of update downloads and worker threads to perform the downloads
    /// </summary>
    internal interface IDownloadManager
    {
        /// <summary>
        /// spawns update download worker threads as long as the update list is not null and not empty
        /// </summary>
        /// <param name="updatesToDownload">list of updates to download</param>
        void StartDownloads(ReadOnlyCollection<UpdateDownload> updatesToDownload, bool fromIntegrationBridge);

        /// <summary>
        /// Takes one update instead of a collection and has no integration bridge flag, unlike
        /// StartDownloads.
        /// </summary>
        void StartAutomaticDownload(UpdateDownload update);

        /// <summary>
        /// Cancels a specific download if the update id is provided, or all downloads if null is passed
        /// </summary>
        /// <param name="updateId">id of the update to cancel</param>
        void CancelDownload(int? updateId);

        /// <summary>
        /// Gets all updates that aren't currently downloaded or have a download queued
        /// </summary>
        /// <returns>Dictionary of update id to download status for updates currently being downloaded or queued up.</returns>
        ReadOnlyDictionary<int, DownloadStatus> GetDownloadProgress();

        /// <summary>
        /// Is there a download actively in progress
        /// </summary>
        bool IsDownloading();

        /// <summary>
        ///  Checks to see if an update has been downlaoded and is available on disk as well as the download progress of the
        ///  update.
        /// </summary>
        bool IsUpdateAlreadyDownloaded(int updateId, SoftwareConfigurationFile file, string downloadDirectory, bool fromIntegrationBridge);
    }
}
