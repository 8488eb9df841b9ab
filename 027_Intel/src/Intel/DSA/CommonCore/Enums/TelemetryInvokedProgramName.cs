using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryInvokedProgramName
    {
        /// <summary>
        /// Starts at 1, so 0 has no name. The numbers differ from TelemetryProgramName, so don't
        /// cast between the two.
        /// </summary>
        [Description("Installer")]
        Installer = 1,

        [Description("ForceUpgrade")]
        ForceUpgrade = 2,

        [Description("Wrapped")]
        Wrapped = 3,

        [Description("Uninstaller")]
        Uninstaller = 4,

        [Description("Download")]
        Download = 5
    }
}
