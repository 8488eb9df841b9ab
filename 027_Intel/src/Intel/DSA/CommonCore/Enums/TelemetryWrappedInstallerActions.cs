using System;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    [Flags]
    public enum TelemetryWrappedInstallerActions : ulong
    {
        /// <summary>
        /// Bits 0 through 9 are used with 1u shifts. A flag at bit 32 or above would need 1ul.
        /// </summary>
        None = 0,
        SaveEmbeddedInstaller = 1u << 0,
        RunEmbeddedInstaller = 1u << 1,
        FoundRunningInstallerProcesses = 1u << 2,
        NoRunningInstallerProcesses = 1u << 3,
        WrappedInstallerAlreadyRunningTimeout = 1u << 4,
        WrappedInstallerAlreadyRunningException = 1u << 5,
        MutexAcquired = 1u << 6,
        SendTelemetryAsyncException = 1u << 7,
        SendTelemetryAsyncTaskAggregateException = 1u << 8,
        SendTelemetryAsyncTaskException = 1u << 9
    }
}
