/*
 * Holds the editable state of one update. Besides an empty default, it can be filled from a
 * software configuration with or without a matched hardware ID, from a configuration plus a
 * detected SSD, from a detected SSD alone, or by copying an UpdateInstall. UpdateInstall has a
 * constructor that takes a MutableUpdate, so an update can be turned into this form, changed, and
 * turned back. Every constructor creates the three get-only telemetry lists, so they are never
 * null. Because those lists have no setter, their contents can change but the lists themselves
 * cannot be replaced after construction.
 */
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System.Collections.Generic;
using System.Linq;

namespace BelleZo.Models
{
    /// <summary>
    /// A mutable update.
    /// </summary>
    public class MutableUpdate
    {
        /// <summary>
        /// Id and GroupId come from the configuration or the copied update. The constructor that
        /// takes only a detected SSD leaves them at 0 and null.
        /// </summary>
        public int Id { get; set; }

        public string GroupId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Size, DownloadUrl, FileName and Hash are read from the configuration's PickedFile by the
        /// two general configuration constructors. Both SSD constructors leave all four at their
        /// defaults.
        /// </summary>
        public long Size { get; set; }

        public string ReleaseDate { get; set; }

        public bool IsDownloaded { get; set; }

        public bool IsBlocked { get; set; }

        /// <summary>
        /// Only the constructor that takes a first hardware ID sets this from an argument. The
        /// other configuration constructors leave it false.
        /// </summary>
        public bool ShowGraphicsOptIn { get; set; }

        /// <summary>
        /// Set to true by both constructors that take a DetectedIntelSsd and carried over by the
        /// copy constructor. Every other constructor leaves it false.
        /// </summary>
        public bool IsSsdFirmwareUpdate { get; set; }

        public bool IsIgccUpdate { get; set; }

        public string DownloadUrl { get; set; }

        public string VersionNoMask { get; set; }

        public string ExtendedDetails { get; set; }

        public string FileName { get; set; }

        public string Hash { get; set; }

        public string HashSha1 { get; set; }

        public bool ShowMessagePreInstall { get; set; }

        public string PreInstallMessage { get; set; }

        public bool ShowMessagePreDownload { get; set; }

        public string PreDownloadMessageContent { get; set; }

        public bool RequirePreInstallOptIn { get; set; }

        public string LaunchMessage { get; set; }

        public bool ForceReboot { get; set; }

        public InstallationStatus InstallationStatus { get; set; }

        public bool RunDism { get; set; }

        public string InstallOptions { get; set; }

        public string TelemetryReleaseDate { get; set; }

        /// <summary>
        /// Holds the component category as the decimal text of its underlying enum value rather
        /// than its member name. For example, a category whose value is 3 is stored as "3".
        /// </summary>
        public string TelemetryComponentType { get; set; }

        public string TelemetryInstalledVersion { get; set; }

        public string TelemetryInstalledDate { get; set; }

        public TelemetryEventUpdateAction TelemetryDownloadAction { get; set; }

        public TelemetryEventUpdateAction TelemetryInstallAction { get; set; }

        /// <summary>
        /// Get-only, so it can only be assigned in a constructor, and callers add to it rather than
        /// replace it. UpdateInstall's FirstHardwareId returns the first element of its own
        /// TelemetryMatchingHardware, so the order of entries matters.
        /// </summary>
        public List<string> TelemetryMatchingHardware { get; }

        public List<string> TelemetryMatchingSoftware { get; }

        public List<string> TelemetryAdditionalMatching { get; }

        /// <summary>
        /// Identifiers this update is tied to. Both SSD constructors put the detected drive's
        /// device ID here.
        /// </summary>
        public List<string> AssociatedIdentifiers { get; set; }

        public bool IsHidden { get; set; }

        public string HiddenDuration { get; set; }

        public string HiddenUntil { get; set; }
        public int[] VersionForComparison { get; set; }
        
        public string ConfigurationVersion { get; set; }

        public string PackageUrl { get; set; }

        /// <summary>
        /// Gets or sets the install mode.
        /// </summary>
        public InstallMode InstallMode { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MutableUpdate()
        {
            TelemetryMatchingHardware = new List<string>();
            TelemetryMatchingSoftware = new List<string>();
            TelemetryAdditionalMatching = new List<string>();
            AssociatedIdentifiers = new List<string>();
            // Install is the starting mode for every newly built update. Only the copy constructor
            // takes the mode from elsewhere.
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configuration">The configuration associated with this update.</param>
        /// <param name="version">The version string.</param>
        /// <param name="versionNoMask">Unmasked version string.</param>
        /// <param name="localizedReleaseDate">The localized release date.</param>
        /// <param name="isDownloaded">Whether the update is downloaded.</param>
        /// <param name="firstHardwareId">The first hardware Id.</param>
        /// <param name="showGraphicsOptIn">Whether the graphics action must show.</param>
        /// <param name="componentType">The component category.</param>
        public MutableUpdate(SoftwareConfiguration configuration, string version, string versionNoMask, string localizedReleaseDate, bool isDownloaded, string firstHardwareId, bool showGraphicsOptIn, ComponentCategory componentType)
        {
            // Display text, size and file details come from the configuration, while the version
            // strings, release date and download state come from the caller.
            Id = configuration.Id;
            GroupId = configuration.GroupId;
            Name = configuration.Name;
            Description = configuration.Details;
            Version = version;
            Size = configuration.PickedFile.Size;
            ReleaseDate = localizedReleaseDate;
            IsDownloaded = isDownloaded;
            ShowGraphicsOptIn = showGraphicsOptIn;
            DownloadUrl = configuration.PickedFile.Url;
            VersionNoMask = versionNoMask;
            ExtendedDetails = configuration.ExtendedDetails;
            FileName = configuration.PickedFile.Name;
            Hash = configuration.PickedFile.Hash;
            ForceReboot = configuration.ForceReboot;
            InstallOptions = configuration.InstallOptions;
            ConfigurationVersion = configuration.Version;
            PackageUrl = configuration.Url;

            // Telemetry fields
            TelemetryReleaseDate = configuration.DisplayReleaseDate.ToString(TelemetryController.XML_DATE_FORMAT);
            TelemetryComponentType = componentType.ToString("D");
            
            // The matched hardware ID becomes the single starting entry of the hardware list, so a
            // first-element lookup on this list returns it.
            TelemetryMatchingHardware = new List<string>
            {
                firstHardwareId
            };
            TelemetryMatchingSoftware = new List<string>();
            TelemetryAdditionalMatching = new List<string>();
            AssociatedIdentifiers = new List<string>();
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// Constructor for updates with an empty first hardware id.
        /// </summary>
        /// <param name="configuration">The configuration associated with this update.</param>
        /// <param name="version">The version string.</param>
        /// <param name="versionNoMask">Unmasked version string.</param>
        /// <param name="localizedReleaseDate">The localized release date.</param>
        /// <param name="isDownloaded">Whether the update is downloaded.</param>
        /// <param name="componentType">The component category.</param>
        public MutableUpdate(SoftwareConfiguration configuration, string version, string versionNoMask, string localizedReleaseDate, bool isDownloaded, ComponentCategory componentType)
        {
            // Works like the previous constructor, except that no hardware ID is recorded and
            // ShowGraphicsOptIn stays false.
            Id = configuration.Id;
            GroupId = configuration.GroupId;
            Name = configuration.Name;
            Description = configuration.Details;
            Version = version;
            Size = configuration.PickedFile.Size;
            ReleaseDate = localizedReleaseDate;
            IsDownloaded = isDownloaded;
            DownloadUrl = configuration.PickedFile.Url;
            VersionNoMask = versionNoMask;
            ExtendedDetails = configuration.ExtendedDetails;
            FileName = configuration.PickedFile.Name;
            Hash = configuration.PickedFile.Hash;
            ForceReboot = configuration.ForceReboot;
            InstallOptions = configuration.InstallOptions;
            ConfigurationVersion = configuration.Version;
            PackageUrl = configuration.Url;

            // Telemetry fields
            TelemetryReleaseDate = configuration.DisplayReleaseDate.ToString(TelemetryController.XML_DATE_FORMAT);
            TelemetryComponentType = componentType.ToString("D");
            
            // Starts empty, so an update built this way has no first hardware ID until one is
            // added.
            TelemetryMatchingHardware = new List<string>();
            TelemetryMatchingSoftware = new List<string>();
            TelemetryAdditionalMatching = new List<string>();
            AssociatedIdentifiers = new List<string>();
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// Constructor for SSD firmware updates with a configuration.
        /// </summary>
        /// <param name="ssdFirmwareConfiguration">The SSD Firmware configuration.</param>
        /// <param name="detectedIntelSsd">The detected solid state drive.</param>
        /// <param name="version">The version string.</param>
        /// <param name="versionNoMask">The version string, unmasked.</param>
        /// <param name="localizedReleaseDate">The localized release date.</param>
        /// <param name="componentType">The component category.</param>
        public MutableUpdate(SoftwareConfiguration ssdFirmwareConfiguration, DetectedIntelSsd detectedIntelSsd, string version, string versionNoMask, string localizedReleaseDate, ComponentCategory componentType)
        {
            Id = ssdFirmwareConfiguration.Id;
            GroupId = ssdFirmwareConfiguration.GroupId;
            // The shown name is the drive's display name, not the configuration's name.
            // Description, size and file details are left unset.
            Name = detectedIntelSsd.DeviceNameDisplay;
            Version = version;
            ReleaseDate = localizedReleaseDate;
            VersionNoMask = versionNoMask;
            IsSsdFirmwareUpdate = true;
            ConfigurationVersion = ssdFirmwareConfiguration.Version;
            PackageUrl = ssdFirmwareConfiguration.Url;

            // Telemetry fields
            TelemetryInstalledVersion = detectedIntelSsd.InstalledFirmwareVersion;
            TelemetryReleaseDate = ssdFirmwareConfiguration.DisplayReleaseDate.ToString(TelemetryController.XML_DATE_FORMAT);
            TelemetryComponentType = componentType.ToString("D");
            TelemetryMatchingHardware = new List<string>();
            // GetModel may throw. Any exception is discarded and the hardware list is left empty,
            // so a missing model never stops the update from being built.
            try
            {
                TelemetryMatchingHardware.Add(detectedIntelSsd.GetModel());
            }
            catch { }
            TelemetryMatchingSoftware = new List<string>();
            TelemetryAdditionalMatching = new List<string>();
            // Ties the update to the detected drive through the drive's device ID.
            AssociatedIdentifiers = new List<string>
            {
                detectedIntelSsd.Device.DeviceId
            };
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// CTor for SSD FW updates.
        /// </summary>
        /// <param name="detectedIntelSsd"></param>
        public MutableUpdate(DetectedIntelSsd detectedIntelSsd)
        {
            Name = detectedIntelSsd.DeviceNameDisplay;
            // A null list and an empty list are both treated as having no known update, which
            // leaves Version null.
            if (detectedIntelSsd.SupportedFirmwareUpdates != null && detectedIntelSsd.SupportedFirmwareUpdates.Count > 0)
            {
                // Only the first supported firmware entry is read. It is split on " => " with
                // empty pieces dropped, and a version is taken only when exactly two pieces
                // remain. For example, "A => B" gives Version "B", while " => B" leaves one piece,
                // so Version stays null.
                string[] parts = detectedIntelSsd.SupportedFirmwareUpdates.First().Split(new[] { " => " }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    Version = parts[1];
                }
            }

            // No configuration exists on this path, so Id, GroupId, ReleaseDate and the file
            // details keep their defaults.
            IsSsdFirmwareUpdate = true;
            // Only this constructor asks for a message before download and sets a launch message.
            // Both are stored as the strings that ToString returns for those members.
            ShowMessagePreDownload = true;
            PreDownloadMessageContent = AdditionalUpdateMessages.KeepPcOnMessage.ToString();
            LaunchMessage = LaunchMessages.SSDMessage.ToString();

            // Telemetry fields
            TelemetryInstalledVersion = detectedIntelSsd.InstalledFirmwareVersion;
            // With no category argument, the component type is fixed to the numeric text of
            // ComponentCategory.RAID.
            TelemetryComponentType = ComponentCategory.RAID.ToString("D");
            TelemetryMatchingHardware = new List<string>();
            try
            {
                TelemetryMatchingHardware.Add(detectedIntelSsd.GetModel());
            }
            catch { }
            TelemetryMatchingSoftware = new List<string>();
            TelemetryAdditionalMatching = new List<string>();
            AssociatedIdentifiers = new List<string>
            {
                detectedIntelSsd.Device.DeviceId
            };
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// Copy Ctor.
        /// </summary>
        /// <param name="updateToInstall">The update to copy.</param>
        internal MutableUpdate(UpdateInstall updateToInstall)
        {
            // Copies the fields from an UpdateInstall, including status, hidden state and install
            // mode, so converting back keeps the values already chosen.
            Id = updateToInstall.Id;
            GroupId = updateToInstall.GroupId;
            Name = updateToInstall.Name;
            Description = updateToInstall.Description;
            Version = updateToInstall.Version;
            Size = updateToInstall.Size;
            ReleaseDate = updateToInstall.ReleaseDate;
            IsDownloaded = updateToInstall.IsDownloaded;
            IsBlocked = updateToInstall.IsBlocked;
            ShowGraphicsOptIn = updateToInstall.ShowGraphicsOptIn;
            IsSsdFirmwareUpdate = updateToInstall.IsSsdFirmwareUpdate;
            IsIgccUpdate = updateToInstall.IsIgccUpdate;
            DownloadUrl = updateToInstall.DownloadUrl;
            VersionNoMask = updateToInstall.VersionNoMask;
            ExtendedDetails = updateToInstall.ExtendedDetails;
            FileName = updateToInstall.FileName;
            Hash = updateToInstall.Hash;
            ShowMessagePreInstall = updateToInstall.ShowMessagePreInstall;
            PreInstallMessage = updateToInstall.PreInstallMessage;
            ShowMessagePreDownload = updateToInstall.ShowMessagePreDownload;
            PreDownloadMessageContent = updateToInstall.PreDownloadMessageContent;
            RequirePreInstallOptIn = updateToInstall.RequirePreInstallOptIn;
            LaunchMessage = updateToInstall.LaunchMessage;
            ForceReboot = updateToInstall.ForceReboot;
            InstallationStatus = updateToInstall.InstallationStatus;
            RunDism = updateToInstall.RunDism;
            InstallOptions = updateToInstall.InstallOptions;
            // This list is assigned directly, while the three telemetry lists below are copied
            // into new lists. Edits made here to those three lists do not reach the source.
            AssociatedIdentifiers = updateToInstall.AssociatedIdentifiers;
            IsHidden = updateToInstall.IsHidden;
            HiddenDuration = updateToInstall.HiddenDuration;
            HiddenUntil = updateToInstall.HiddenUntil;
            ConfigurationVersion = updateToInstall.ConfigurationVersion;
            PackageUrl = updateToInstall.PackageUrl;

            /** Telemetry support section **/
            TelemetryReleaseDate = updateToInstall.TelemetryReleaseDate;
            TelemetryComponentType = updateToInstall.TelemetryComponentType;
            TelemetryInstalledVersion = updateToInstall.TelemetryInstalledVersion;
            TelemetryInstalledDate = updateToInstall.TelemetryInstalledDate;
            TelemetryDownloadAction = updateToInstall.TelemetryDownloadAction;
            TelemetryInstallAction = updateToInstall.TelemetryInstallAction;
            // The List constructor throws on a null source, so the source's telemetry lists must
            // exist before copying.
            TelemetryMatchingHardware = new List<string>(updateToInstall.TelemetryMatchingHardware);
            TelemetryMatchingSoftware = new List<string>(updateToInstall.TelemetryMatchingSoftware);
            TelemetryAdditionalMatching = new List<string>(updateToInstall.TelemetryAdditionalMatching);
            // The copied mode is kept as is, unlike the other constructors, which always set
            // Install.
            InstallMode = updateToInstall.InstallMode;
        }
    }
}
