using System;
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Values are explicit, with gaps at 3, 4 and 7. Keep existing numbers, since renumbering
    /// changes the meaning of any stored value.
    /// </summary>
    public enum AdditionalUpdateMessages
    {
        None = 0,
        KeepPcOnMessage = 1,
        ToolboxEol = 2,
        InstallImas = 5,
        InstallImasFirmware = 6,
        ImasEol = 8
    }

    /// <summary>
    /// Enum listing all the binary categories used in the configuration file
    /// </summary>
    public enum ComponentCategory
    {
        /// <summary>
        /// Numbering starts at 1, so default(ComponentCategory) is 0, which matches no member.
        /// </summary>
        Audio = 1,
        BIOS,
        Bluetooth,
        Chipset,
        Graphics,
        Infrared,
        LAN,
        ME,
        /// <summary>
        /// Description carries display text the member name can't hold, such as a slash or spaces.
        /// </summary>
        [Description("RAID/Storage")]
        RAID,
        USB,
        Wireless,
        [Description("Other Drivers")]
        OtherDrivers,
        [Description("Other Downloads")]
        OtherDownloads
    }

    /// <summary>
    /// Public enum to list the various available file extension types
    /// </summary>
    public enum FileExtensionType
    {
        /// <summary>
        /// Unsupported has no Description; the other members hold the extension with its leading
        /// dot.
        /// </summary>
        Unsupported = 0,
        [Description(".exe")]
        Exe = 1,
        [Description(".zip")]
        Zip = 2,
        [Description(".msi")]
        Msi = 3,
        [Description(".reg")]
        Reg = 4,
        [Description(".drg")]
        Drg = 5,
        [Description(".xml")]
        Xml = 6,
    }

    /// <summary>
    /// Error codes applicable to the GetInstallHistory method
    /// </summary>
    public enum GetInstallHistoryErrorCodes
    {
        NoError = 0,
        InvalidIndex,
        InvalidSize,
        IndexOutOfRange,
        GetFailed
    }

    /// <summary>
    /// Supported durations for hidden messages
    /// </summary>
    public enum HiddenMessageDurations
    {
        Month,
        Week,
        Forever
    }

    /// <summary>
    /// Supported durations for hidden updates messages
    /// </summary>
    public enum HiddenUpdateDurations
    {
        /// <summary>
        /// This has the same member order as HiddenMessageDurations: Month = 0, Week = 1, Forever =
        /// 2.
        /// </summary>
        Month,
        Week,
        Forever
    }

    /// <summary>
    /// Error codes applicable to the HideMessages method
    /// </summary>
    public enum HideMessagesErrorCodes
    {
        NoError = 0,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }

    /// <summary>
    /// Error codes applicable to the HideUpdates method
    /// </summary>
    public enum HideUpdatesErrorCodes
    {
        /// <summary>
        /// This has the same numbering as HideMessagesErrorCodes, NoError = 0 through SetFailed =
        /// 5.
        /// </summary>
        NoError = 0,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }

    /// <summary>
    /// Different install kinds that DSA supports
    /// </summary>
    public enum InstallKind
    {
        Driver = 0,
        Software,
        Bios,
        Firmware,
        Reg
    }

    /// <summary>
    /// Supported install modes
    /// </summary>
    public enum InstallMode
    {
        Default = 0,
        Clean,
        Express,
        Custom,
        /// <summary>
        /// Install is an alias for Default; both are 0. Enum.Parse of "Install" yields 0, and
        /// ToString of 0 may print either name, so don't compare names of this type.
        /// </summary>
        Install = Default
    }

    /// <summary>
    /// Contains all the possible values for the status of the installation
    /// </summary>
    public enum InstallationStatus
    {
        /// <summary>
        /// Members after Success are implicit (Failed = 1 through Unknown = 9), so inserting one
        /// shifts every later value.
        /// </summary>
        Success = 0,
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

    /// <summary>
    /// Available language values from DSA
    /// </summary>
    public enum LanguageSetting
    {
        /// <summary>
        /// The numbers match UserLanguage member for member (Pig = -2, En = 0 through Vi = 15), so
        /// casting by value works. SystemDefault = -1 has no UserLanguage counterpart.
        /// </summary>
        Pig = -2,
        SystemDefault = -1,
        En = 0,
        Fr,
        De,
        Es,
        It,
        PtBr,
        Ja,
        Ru,
        Ko,
        ZhCn,
        ZhTw,
        Id,
        Pl,
        Th,
        Tr,
        Vi
    }

    public enum LaunchMessages
    {
        Default = 0,
        Imas = 1,
        SSDMessage = 2
    }

    /// <summary>
    /// Categories of messages that the user can receive. 
    /// </summary>
    public enum MessageCategories
    {
        None = 0,
        ArcGraphicsCheck = 1,
        ConfigurationDataError = 2,
        StaleConfigurationData = 3,
        ScanFailure = 4,
    }

    /// <summary>
    /// Identifiers of messages that the user can receive.
    /// </summary>
    public enum MessageIds
    {
        /// <summary>
        /// Ids are grouped by thousands: 1000s for Arc checks, 2000s for platform, 3000s for
        /// ImasEol and 4000s for session. Values are explicit, so new ids can be added without
        /// shifting others.
        /// </summary>
        None = 0,

        ArcOsNotCompatible = 1000,
        ArcResizableBarNotSupported = 1001,
        ArcResizableBarNotEnabled = 1002,
        ArcCheckResizableBarError = 1003,
        ArcNotRunningInUefiMode = 1004,
        ArcCompatibilityPass = 1005,

        CheckPlatformError = 2000,
        CheckAmdPlatform = 2001,
        PlatformFwUpdateAvailable = 2002,
        PlatformFwWithoutReBar = 2003,
        PlatformFwOnOdm = 2004,
        PlatformLegacy = 2005,
        IntelArcReady = 2006,

        ImasEol = 3004,

        SessionStartupNoConfigDataNoInternet = 4000,
        SessionStartupNoConfigDataNetworkError = 4001,
        SessionStartupNoConfigDataUnknown = 4002,
        SessionStartupInvalidConfigData = 4003,
        SessionStartupPopulateException = 4004,
        SessionBadRulesEngine = 4005,
        SessionForceRefreshNoConfigDataNoInternet = 4006,
        SessionForceRefreshNoConfigDataNetworkError = 4007,
        SessionForceRefreshInvalidConfigData = 4008,
        SessionForceRefreshPopulateException = 4009,
        SessionAfterInstallPopulateException = 4010,
        SessionStartupPersistentSessionNotStarted = 4011,
        SessionForceRefreshNoInternetFallbackData = 4012,
        SessionForceRefreshNetworkErrorFallbackData = 4013,
        SessionStartupStaleConfigDataNoInternet = 4014,
        SessionStartupStaleConfigDataNetworkError = 4015,
        SessionStaleDeviceData = 4016,
        SessionStaleUpdateData = 4017,
        SessionStaleStorageDeviceData = 4018,
        SessionStaleSystemInventoryData = 4019,
        SessionNoDsaOs = 4020,
        SessionNoSafeDsaDirectory = 4021,
        SessionUpdatePopulateException = 4022,
        SessionUpdateNoConfigDataNoInternet = 4023,
        SessionUpdateStaleConfigDataNoInternet = 4024,
        SessionUpdateNoConfigDataNetworkError = 4025,
        SessionUpdateStaleConfigDataNetworkError = 4026,
        SessionUpdateInvalidConfigData = 4027,
        SessionUpdateStaleConfigData = 4028,
        SessionNoSoftwareConfigurations = 4029
    }

    /// <summary>
    /// The type of mapping to identify which devices this message is applied to(e.g. by the device ID or a type of device)
    /// </summary>
    public enum MessageMappingTypes
    {
        None = 0,
        Device = 1,
        Application = 2
    }

    /// <summary>
    /// Types of messages that the user can receive.
    /// </summary>
    public enum MessageTypes
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Success = 3
    }

    /// <summary>
    /// Levels of notification frequencies 
    /// </summary>
    public enum NotificationFrequencyEnum
    {
        Never = 0,
        Immediate = 1,
        Daily = 2,
        Weekly = 3
    }

    /// <summary>
    /// Directory results run from 1 to 4 and file results from 5 to 9; Exception follows at 10.
    /// Zero has no name, so an unset value matches no result.
    /// </summary>
    public enum PathSafetyEnum
    {
        SafeDirectory = 1,
        DirectorySymbolicLink,
        DirectoryReparsePoint,
        DirectoryIsFile,

        SafeFile = 5,
        FileSymbolicLink,
        FileHardLink,
        FileReparsePoint,
        FileIsDirectory,

        Exception
    }

    public enum RegistryChangeAction
    {
        AddKey = 0,
        DeleteKey,
        SetValue,
        DeleteValue
    }

    /// <summary>
    /// Error codes applicable to the SetSettings method
    /// </summary>
    public enum SetSettingsErrorCodes
    {
        NoError = 0,
        InvalidName,
        InvalidType,
        NoFlag,
        SetFailed
    }

    public enum SourceEnvironment
    {
        /// <summary>
        /// Production is 0, so an uninitialized value of this type means Production.
        /// </summary>
        Production = 0,
        Qa,
        Dev,
        Staging
    }

    /// <summary>
    /// Possible statuses of a ssd firmware tool.
    /// </summary>
    public enum SsdFirmwareToolStatus
    {
        Active,
        Eol
    }

    /// <summary>
    /// Matching when filtering SG nodes
    /// </summary>
    public enum SystemGatherNodeFilterMatch
    {
        Exact,
        Contains
    }

    /// <summary>
    /// Telemetry: Events:
    /// Types of event tracking.
    /// </summary>
    public enum TelemetryEventTypes
    {
        None = 0,
        Info = 1,
        Exception = 2
    }

    /// <summary>
    /// Some easy ways to figure out what happened during flushing the sessions.
    /// </summary>
    public enum TelemetryFlushResult
    {
        Success,
        FailureFlush,
        FailureNotInitialized,
        FailureOpenSessions,
        FailureException,
        OptedOut
    }

    /// <summary>
    /// Languages the user can select in the DSA user interface.
    /// </summary>
    public enum UserLanguage
    {
        /// <summary>
        /// This mirrors the LanguageSetting numbering without SystemDefault, so -1 cast here gives
        /// an unnamed value. Add a new language to both enums at the same number.
        /// </summary>
        Pig = -2,
        En = 0,
        Fr,
        De,
        Es,
        It,
        PtBr,
        Ja,
        Ru,
        Ko,
        ZhCn,
        ZhTw,
        Id,
        Pl,
        Th,
        Tr,
        Vi
    }

    /// <summary>
    /// The properties available from the DSA WMI classes that represent driver installs.
    /// </summary>
    public enum WmiDriverProperty
    {
        Unknown = 0,
        DriverProviderName = 1,
        DriverName = 2,
        DriverVersion = 3,
        DriverDate = 4,
        DeviceLocation = 5
    };
}
