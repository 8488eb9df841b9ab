using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryCommandLineArg
    {
        /// <summary>
        /// Values are implicit, 0 through 7, so new members go at the end. Inserting one earlier
        /// would renumber the rest, e.g. DsaToVersion from 7 to 8.
        /// </summary>
        [Description("DsaInstalledVersion")]
        DsaInstalledVersion,

        [Description("DsaInstallationId")]
        DsaInstallationId,

        [Description("DsaResource")]
        DsaResource,

        [Description("DsaAction")]
        DsaAction,

        [Description("DsaSourceEnvironment")]
        DsaSourceEnvironment,

        [Description("DsaInvokedProgramName")]
        DsaInvokedProgramName,

        [Description("DsaRequestInitiator")]
        DsaRequestInitiator,

        [Description("DsaToVersion")]
        DsaToVersion
    }
}
