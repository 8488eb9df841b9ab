using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryResource
    {
        /// <summary>
        /// Unknown is -1 and no member is 0, so an unset field is not Unknown. Uninstall (2) and
        /// Uninstaller (5) are separate values.
        /// </summary>
        [Description("Unknown")]
        Unknown = -1,   /// <summary>Unknown</summary>

        [Description("Install")]
        Install = 1,   /// <summary>Install</summary>

        [Description("Uninstall")]
        Uninstall = 2,   /// <summary>Uninstall</summary>

        [Description("ForceUpgrade")]
        ForceUpgrade = 3,   /// <summary>ForceUpgrade</summary>

        [Description("Wrapped")]
        Wrapped = 4,   /// <summary>Wrapped</summary>

        [Description("Uninstaller")]
        Uninstaller = 5,   /// <summary>Uninstaller</summary>

        [Description("Repair")]
        Repair = 6,    /// <summary>Repair</summary>

        [Description("DownloadBootstrapper")]
        DownloadBootstrapper = 7    /// <summary>DownloadBootstrapper</summary>
    }
}
