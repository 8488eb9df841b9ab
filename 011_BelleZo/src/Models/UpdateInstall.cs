using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System.Linq;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// A DSA update that can be downloaded and installed.
    /// </summary>
    [DataContract]
    internal class UpdateInstall : UpdateDownload
    {
        #region Public Properties

        /// <summary>
        /// Gets whether this update requires a reboot upon installation.
        /// </summary>
        [DataMember]
        internal bool ForceReboot { get; private set; }

        /// <summary>
        /// Gets or sets the installation status.
        /// </summary>
        [DataMember]
        internal InstallationStatus InstallationStatus { get; set; }

        /// <summary>
        /// Indicates whether or not Dism should run after an existing driver is uninstalled.
        /// </summary>
        [DataMember]
        internal bool RunDism { get; private set; }

        /// <summary>
        /// When the update is an installer, this property provides command line arguments
        /// to pass to the installer.
        /// </summary>
        [DataMember]
        internal string InstallOptions { get; private set; }

        /// <summary>
        /// Gets the version from the source software configuration.
        /// </summary>
        [DataMember]
        internal string ConfigurationVersion { get; private set; }

        /// <summary>
        /// Set only by the copy constructor; the configuration constructor leaves it null.
        /// </summary>
        [DataMember]
        internal string HashSha1 { get; private set; }

        /// <summary>
        /// Gets the first hardware id of the device the update matched, which an .inf install is found by.
        /// </summary>
        internal string FirstHardwareId => TelemetryMatchingHardware?.FirstOrDefault();

        /// <summary>
        /// Gets or sets the install telemetry action to record.  Telemetry recorded upon installation.
        /// </summary>
        [DataMember]
        public TelemetryEventUpdateAction TelemetryInstallAction { get; set; }

        /// <summary>
        /// Gets or sets the install mode.
        /// </summary>
        [DataMember]
        public InstallMode InstallMode { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="version">The version string.</param>
        /// <param name="versionNoMask">The version string, unmasked.</param>
        /// <param name="localizedReleaseDate">The localized release date.</param>
        /// <param name="isDownloaded">Whether this update is downloaded.</param>
        /// <param name="componentType">The component category.</param>
        internal UpdateInstall(SoftwareConfiguration configuration, string version, string versionNoMask, string localizedReleaseDate, bool isDownloaded, ComponentCategory componentType) : base(configuration, version, versionNoMask, localizedReleaseDate, isDownloaded, componentType)
        {
            // The base constructor runs first. RunDism and InstallationStatus keep their defaults,
            // and InstallMode starts as Install, matching new MutableUpdate objects.
            ForceReboot = configuration.ForceReboot;
            InstallOptions = configuration.InstallOptions;
            ConfigurationVersion = configuration.Version;
            InstallMode = InstallMode.Install;
        }

        /// <summary>
        /// Copy Ctor.
        /// </summary>
        /// <param name="mutableUpdate">The update to copy from.</param>
        internal UpdateInstall(MutableUpdate mutableUpdate) : base(mutableUpdate)
        {
            // The base constructor has already run with the same argument before this check. On
            // null, the properties declared in this class keep their defaults.
            if (mutableUpdate == null) { return; }
            ForceReboot = mutableUpdate.ForceReboot;
            InstallationStatus = mutableUpdate.InstallationStatus;
            RunDism = mutableUpdate.RunDism;
            InstallOptions = mutableUpdate.InstallOptions;
            ConfigurationVersion = mutableUpdate.ConfigurationVersion;
            HashSha1 = mutableUpdate.HashSha1;
            TelemetryInstallAction = mutableUpdate.TelemetryInstallAction;
            InstallMode = mutableUpdate.InstallMode;
        }

        #endregion Constructors
    }
}
