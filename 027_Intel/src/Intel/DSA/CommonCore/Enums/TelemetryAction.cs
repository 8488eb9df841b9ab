using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryAction
    {
        /// <summary>
        /// Error is -1, so an unset field reads as Success, which is 0.
        /// </summary>
        [Description("Error")]
        Error = -1,

        [Description("Success")]
        Success = 0,

        [Description("Cancel")]
        Cancel = 2,

        [Description("SystemError")]
        SystemError = 3,

        [Description("SystemBlock")]
        SystemBlock = 4,
    }
}
