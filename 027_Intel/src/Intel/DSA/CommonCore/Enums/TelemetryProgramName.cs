using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryProgramName
    {
        /// <summary>
        /// Starts at 1, so 0 has no name. DSAInstaller is 3 here, but Installer is 1 in
        /// TelemetryInvokedProgramName, so map between them by name.
        /// </summary>
        [Description("DSAService")]
        DSAService = 1,

        [Description("DSAUpdateService")]
        DSAUpdateService = 2,

        [Description("DSAInstaller")]
        DSAInstaller = 3,

        [Description("DSAForceUpgrade")]
        DSAForceUpgrade = 4,

        [Description("DSAWrappedInstaller")]
        DSAWrappedInstaller = 5,

        [Description("DSAUninstaller")]
        DSAUninstaller = 6,

        [Description("DSADownloadBootstrapper")]
        DSADownloadBootstrapper = 7
    }
}
