/*
 * Plain data model for one update offered to the client: its display text, size, download
 * location, and flags for dependency blocking, prior download, beta status and hiding. ScanResults
 * carries lists of these as available and hidden updates. It holds no logic of its own.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Rules.Enums;

namespace DSARestService.ClientModels
{
    public class AvailableUpdate
    {
        public int Id { get; set; }
        public string GroupId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string ReleaseDate { get; set; }
        /// <summary>
        /// FileSize is a long, so sizes above the int limit of about 2 GB fit without overflow.
        /// </summary>
        public long FileSize { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }

        public bool IsBlockedByDependency { get; set; }
        public bool PreviouslyDownloaded { get; set; }

        public PreExpandMessageType ShowMessagePreExpand { get; set; }
        public string PreExpandMessageTitle { get; set; }
        public string PreExpandMessageContent { get; set; }
        public string InstallOptInLabel { get; set; }

        public string DownloadUrl { get; set; }

        public bool ShowLaunchMessage { get; set; }
        public string LaunchMessage { get; set; }
        
        public bool IsIgccUpdate { get; set; }

        public string DcRecordUrl { get; set; }

        /// <summary>
        /// Both hiding fields are plain strings with no parsing or format check here, so the code
        /// that reads them interprets them.
        /// </summary>
        public string HiddenDuration { get; set; }
        public string HiddenUntil { get; set; }

        public bool IsBeta { get; set; }
    }
}
