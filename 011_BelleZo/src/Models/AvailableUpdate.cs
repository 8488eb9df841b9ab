using Intel.DSA.CommonCore.Rules.Enums;

namespace BelleZo.Models
{
    /// <summary>
    /// Update that is available for install.
    /// </summary>
    public class AvailableUpdate
    {
        /// <summary>
        /// Gets or sets the Update ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the GroupID of the update.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Gets or sets the update name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the update version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the update release date.
        /// </summary>
        public string ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the update size, which is retrieved from the download catalog.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the short description of the update.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the long description of the update.
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update is blocked by an installation rule.
        /// </summary>
        public bool IsBlockedByDependency { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has already downloaded the installer for the update.
        /// </summary>
        public bool PreviouslyDownloaded { get; set; }

        /// <summary>
        /// Gets or sets the type of prequalification message to be shown before the user gets to see information about the update.
        /// </summary>
        public PreExpandMessageType ShowMessagePreExpand { get; set; }

        /// <summary>
        /// Gets or sets the title of the prequalification message.
        /// </summary>
        public string PreExpandMessageTitle { get; set; }

        /// <summary>
        /// Gets or sets the content of the prequalification message.
        /// </summary>
        public string PreExpandMessageContent { get; set; }

        /// <summary>
        /// Gets or sets the optin label for the update installation. Replaces the install as administrator button.
        /// </summary>
        public string InstallOptInLabel { get; set; }

        /// <summary>
        /// Gets or sets the download URL. It is a direct URL to start the install.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the a message needs to be displayed after launching the installer.
        /// </summary>
        public bool ShowLaunchMessage { get; set; }

        /// <summary>
        /// Gets or sets the message that needs to be displayed after launching the installer.
        /// </summary>
        public string LaunchMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update is an IGCC update.
        /// </summary>
        public bool IsIgccUpdate { get; set; }

        /// <summary>
        /// Gets or sets the download URL for the type of device of the update.
        /// </summary>
        public string DcRecordUrl { get; set; }

        /// <summary>
        /// Gets or sets the duration for which the user selected to hide the update.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// Gets or sets the date until which a hidden update is currently hidden.
        /// </summary>
        public string HiddenUntil { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether this is a Beta product/update.
        /// </summary>
        public bool IsBeta { get; set; }
    }
}
