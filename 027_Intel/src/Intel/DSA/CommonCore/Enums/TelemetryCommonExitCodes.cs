namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryCommonExitCodes
    {
        /// <summary>
        /// Failures are negative. Read as an unsigned Windows process exit code, -1 shows as
        /// 4294967295 and -15 as 4294967281.
        /// </summary>
        Success = 0,
        GenericError = -1,
        InstallerProcessStartFalse = -2,
        FailedInstallerDownload = -3,
        FailedRunInstaller = -4,
        FailedElevate = -5,
        UncaughtException = -6,
        RunningInstallerProcesses = -8,
        ProgramAlreadyRunning = -9,
        IoException = -10,
        TaskCanceledException = -11,
        FailedInstallerDownloadWeb = -12,
        FailedInstallerDownloadHttp = -13,
        FailedInstallerDownloadNoInternet = -14,
        FailedInstallerDownload403 = -15
    }
}
