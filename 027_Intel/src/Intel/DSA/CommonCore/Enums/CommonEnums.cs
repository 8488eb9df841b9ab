/*
 * Shared enums covering download and install states, error codes for history, hide and settings
 * operations, hide durations, install kinds and modes, installer stages, notification frequency,
 * path checks, reboot reasons and registry actions.
 */
using System;

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Numbering is explicit and skips 2, so casting 2 to this type gives an unnamed value.
    /// </summary>
    public enum DownloadState
    {
        Unstarted = 0,
        Failed = 1,
        Downloading = 3,
        Stopped = 4,
        Downloaded = 5,
        NoFilename = 6,
        InternalError = 7,
        Unsafed = 8,
        Cancelled = 9,
        Unavailable = 10,
        Timeout = 11,
        WriteError = 12,
        OutOfDiskSpace = 13
    }

    public enum GetInstallHistoryErrorCodes
    {
        NoError,
        InvalidIndex,
        InvalidSize,
        IndexOutOfRange,
        GetFailed
    }

    public enum HiddenMessageDurations
    {
        Month,
        Week,
        Forever
    }

    public enum HiddenUpdateDurations
    {
        Month,
        Week,
        Forever
    }

    public enum HideMessagesErrorCodes
    {
        NoError,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }

    public enum HideUpdatesErrorCodes
    {
        NoError,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }

    public enum InstallKind
    {
        Driver,
        Software,
        Bios,
        Firmware,
        Reg
    }

    /// <summary>
    /// Sent in the install request body. With no serializer options it is written as its number,
    /// with Default as 0.
    /// </summary>
    public enum InstallMode
    {
        Default,
        Clean,
        Express,
        Custom
    }

    /// <summary>
    /// Install.CheckInstallProgress groups these values into outcomes. Success and PendingResult
    /// finish successfully; AwaitingReboot, ImmediateReboot and SystemCanceled need a reboot;
    /// Unstarted and Installing keep polling; all others are errors.
    /// </summary>
    public enum InstallationStatus
    {
        Success,
        Failed,
        AwaitingReboot,
        Canceled,
        Unstarted,
        Installing,
        ImmediateReboot,
        PendingResult,
        SystemCanceled,
        Unknown
    }

    public enum InstallerStage
    {
        Unknown,
        Closing,
        Error,
        PlanComplete,
        ApplyComplete,
        ExecuteProgress,
        Progress,
        DetectComplete
    }

    public enum NotificationFrequencyEnum
    {
        Never,
        Immediate,
        Daily,
        Weekly
    }

    /// <summary>
    /// Explicit values skip 2 and 6, so those numbers have no name.
    /// </summary>
    public enum PathSafetyEnum
    {
        SafeDirectory = 1,
        DirectoryReparsePoint = 3,
        DirectoryIsFile = 4,
        SafeFile = 5,
        FileHardLink = 7,
        FileReparsePoint = 8,
        FileIsDirectory = 9,
        Exception = 10
    }

    /// <summary>
    /// Flags over ulong, so values combine bitwise. For example, RestartInitiated | RestartRequired
    /// is 3, and None is 0.
    /// </summary>
    [Flags]
    public enum RebootReason : ulong
    {
        None = 0,
        RestartInitiated = 1,
        RestartRequired = 2
    }

    public enum RegistryChangeAction
    {
        AddKey,
        DeleteKey,
        SetValue,
        DeleteValue
    }

    public enum SetSettingsErrorCodes
    {
        NoError,
        InvalidName,
        InvalidType,
        NoFlag,
        SetFailed
    }
}
