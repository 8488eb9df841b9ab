using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryRequestInitiator
    {
        /// <summary>
        /// Unknown is -1 and no member is 0, so an unset field reads as 0, not Unknown. Set Unknown
        /// explicitly where it is meant.
        /// </summary>
        [Description("Unknown")]
        Unknown = -1,   /// <summary>Unknown</summary>

        [Description("User")]
        User = 1,    /// <summary>User</summary>

        [Description("Bridge")]
        Bridge = 2,    /// <summary>Bridge</summary>

        [Description("Web")]
        Web = 3,    /// <summary>Web</summary>

        [Description("UpdateService")]
        UpdateService = 4,   /// <summary>Update Service</summary>

        [Description("Service")]
        Service = 5,   /// <summary>Service</summary>

        [Description("Msiexec")]
        Msiexec = 6   /// <summary>Msiexec</summary>
    }
}
