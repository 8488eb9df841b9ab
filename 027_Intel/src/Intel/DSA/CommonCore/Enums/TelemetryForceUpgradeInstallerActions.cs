/*
 * Records, in one ulong bit set, which steps of a force upgrade ran and how each ended, so a whole
 * run can be sent as one telemetry value. Each member is a single bit from 0 to 40. Several steps
 * come in groups of three bits (attempt, failed, succeeded), and the installer process checks come
 * in Before and After pairs.
 */
using System;

namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    [Flags]
    public enum TelemetryForceUpgradeInstallerActions : ulong
    {
        None = 0,
        /// <summary>
        /// Flags combine by OR: SaveEmbeddedInstaller | RunEmbeddedInstaller is 1 + 2 = 3.
        /// </summary>
        SaveEmbeddedInstaller = 1u << 0,
        RunEmbeddedInstaller = 1u << 1,
        UpgradeCodeLookupUninstall = 1u << 2,
        UpgradeCodeLookupUninstallFailed = 1u << 3,
        UpgradeCodeLookupUninstallSucceeded = 1u << 4,
        UpgradeCodeSearchUninstall = 1u << 5,
        UpgradeCodeSearchUninstallFailed = 1u << 6,
        UpgradeCodeSearchUninstallSucceeded = 1u << 7,
        DisplayNameSearchUninstall = 1u << 8,
        DisplayNameSearchUninstallFailed = 1u << 9,
        DisplayNameSearchUninstallSucceeded = 1u << 10,
        OrphanDisplayNameSearchUninstall = 1u << 11,
        OrphanDisplayNameSearchUninstallFailed = 1u << 12,
        OrphanDisplayNameSearchUninstallSucceeded = 1u << 13,
        DependentOrphanDisplayNameSearchUninstall = 1u << 14,
        DependentOrphanDisplayNameSearchUninstallFailed = 1u << 15,
        DependentOrphanDisplayNameSearchUninstallSucceeded = 1u << 16,
        UninstallServiceSuccess = 1u << 17,
        UninstallServiceFailure = 1u << 18,
        UninstallUpdateServiceSuccess = 1u << 19,
        UninstallUpdateServiceFailure = 1u << 20,
        UninstallServicesFailure = 1u << 21,
        ProgramFilesDirExists = 1u << 22,
        OldProgramFilesDirExists = 1u << 23,
        FoundRunningInstallerProcessesBefore = 1u << 24,
        FoundRunningInstallerProcessesAfter = 1u << 25,
        KilledRunningInstallerProcessesPartialBefore = 1u << 26,
        KilledRunningInstallerProcessesPartialAfter = 1u << 27,
        InstallCleanupFailure = 1u << 28,
        MutexAcquired = 1u << 29,
        ForceUpgradeAlreadyRunningTimeout = 1u << 30,
        /// <summary>
        /// 1u &lt;&lt; 31 is 2147483648, the top bit of a uint, so this is the last member a uint
        /// shift can express.
        /// </summary>
        ForceUpgradeAlreadyRunningException = 1u << 31,
        /// <summary>
        /// From bit 32 the shift must start from 1ul, because C# masks a uint shift count to its
        /// low five bits, so 1u &lt;&lt; 32 would give 1 and collide with SaveEmbeddedInstaller.
        /// </summary>
        SendTelemetryAsyncException = 1ul << 32,
        SendTelemetryAsyncTaskAggregateException = 1ul << 33,
        SendTelemetryAsyncTaskException = 1ul << 34,
        KilledAllRunningInstallerProcessesBefore = 1ul << 35,
        KilledAllRunningInstallerProcessesAfter = 1ul << 36,
        KilledRunningInstallerWin32ExceptionBefore = 1ul << 37,
        KilledRunningInstallerWin32ExceptionAfter = 1ul << 38,
        KilledRunningInstallerExceptionBefore = 1ul << 39,
        /// <summary>
        /// Bit 40 is 1099511627776, which needs the ulong underlying type.
        /// </summary>
        KilledRunningInstallerExceptionAfter = 1ul << 40
    }
}
