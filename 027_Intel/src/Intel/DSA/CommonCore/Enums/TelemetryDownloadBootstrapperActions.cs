/*
 * Records, in one ulong bit set, which steps and failures a download bootstrapper run went
 * through, so several outcomes can travel in a single telemetry value. Each named member is a
 * single bit, and bits 0 and 5 have no name.
 */
using System;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    [Flags]
    public enum TelemetryDownloadBootstrapperActions : ulong
    {
        None = 0,
        /// <summary>
        /// Combining flags adds their bits: HashMismatch | DownloadInstaller is 2 + 4 = 6.
        /// </summary>
        HashMismatch = 1u << 1,
        DownloadInstaller = 1u << 2,
        RunDownloadedInstaller = 1u << 3,
        FailedToGetHash = 1u << 4,
        HashMatch = 1u << 6,
        FailedToCalcHash = 1u << 7,
        NoPreviouslyDownloadedInstaller = 1u << 8,
        FailedToGetPreviouslyDownloadedInstallersFileList = 1u << 9,
        FailedToGetHashHeader = 1u << 10,
        NoRunningInstallerProcesses = 1u << 11,
        FoundRunningInstallerProcesses = 1u << 12,
        BootstrapperAlreadyRunningTimeout = 1u << 13,
        BootstrapperAlreadyRunningException = 1u << 14,
        MutexAcquired = 1u << 15,
        DownloadBootstrapperMainAsyncException = 1u << 16,
        DownloadBootstrapperMainAsyncTaskAggregateException = 1u << 17,
        DownloadBootstrapperMainAsyncTaskException = 1u << 18,
        DownloadBootstrapperMainNullResult = 1u << 19,
        SendTelemetryAsyncException = 1u << 20,
        SendTelemetryAsyncTaskAggregateException = 1u << 21,
        SendTelemetryAsyncTaskException = 1u << 22,
        FailedToGetHash403 = 1u << 23,
        FailedToGetHashNetwork = 1u << 24,
        /// <summary>
        /// The highest bit used is 25, so every 1u shift stays within uint range before the value
        /// widens to ulong.
        /// </summary>
        FailedToGetHashNoInternet = 1u << 25
    }
}
