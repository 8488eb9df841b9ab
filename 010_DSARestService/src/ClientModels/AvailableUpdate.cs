using Intel.DSA.CommonCore.Rules.Enums;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// An available update.
    /// </summary>
    public class AvailableUpdate
    {

        /// <summary>
        /// The ID of the update.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The Group ID of the update.
        /// </summary>
        public string GroupId { get; set; }


        /// <summary>
        /// The name of the update.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version of the update.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The release date of the update.
        /// </summary>
        public string ReleaseDate { get; set; }

        /// <summary>
        /// The expected file size, in bytes.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// A description of the update. May be an abbreviated version of LongDescription.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A long description of the update.
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// True if installation is blocked by a dependency.
        /// </summary>
        public bool IsBlockedByDependency { get; set; }

        /// <summary>
        /// True if this update was previously downloaded. Used to display indicator in the client that the update has already been downloaded.
        /// </summary>
        public bool PreviouslyDownloaded { get; set; }

        // <summary>
        /// If and when to display the pre-download message. 
        /// Used by the web client to determine when to display the pre-expand message for different software updates
        /// Possibilities of values are: None, BeforeDownload, DuringInstall, AfterInstall
        /// </summary>
        public PreExpandMessageType ShowMessagePreExpand { get; set; }

        // <summary>
        /// The title for the pre-expand message.
        /// </summary>
        public string PreExpandMessageTitle { get; set; }

        // <summary>
        /// The pre-expand message.
        /// </summary>
        public string PreExpandMessageContent { get; set; }

        // <summary>
        /// The checkbox label for the pre-expand message.
        /// </summary>
        public string InstallOptInLabel { get; set; }

        /// <summary>
        /// The URL to download the update from.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// True if the launch message should be displayed (for featured software).
        /// </summary>
        public bool ShowLaunchMessage { get; set; }

        /// <summary>
        /// The message to display when the update is finished, if the ShowLaunchMessage flag is true (for featured software)
        /// </summary>
        public string LaunchMessage { get; set; }

        /// <summary>
        /// True if this is the IGCC update.
        /// </summary>
        public bool IsIgccUpdate { get; set; }

        /// <summary>
        /// The URL of the DCRecord for this update.
        /// </summary>
        public string DcRecordUrl { get; set; }

        /// <summary>
        /// The amount of time that this update will be hidden.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// The timestamp until which this update will be hidden.
        /// </summary>
        public string HiddenUntil { get; set; }

        /// <summary>
        /// True if this is a beta update.
        /// </summary>
        public bool IsBeta { get; set; }
    }
}
