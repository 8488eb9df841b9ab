namespace Intel.DSA.CommonCore.Rules.Enums
{
    /// <summary>
    /// Ids are grouped by thousand: 1000s for Arc, 2000s for platform, 4000s for session. Values
    /// are explicit, so a new id takes the next free number in its block, e.g. 4031.
    /// </summary>
    public enum MessageIds
    {
        None = 0,

        //Arc Rules
        ArcOsNotCompatible = 1000,
        ArcResizableBarNotSupported = 1001,
        ArcResizableBarNotEnabled = 1002,
        ArcCheckResizableBarError = 1003,
        ArcNotRunningInUefiMode = 1004,
        ArcCompatibilityPass = 1005,

        //Platform Rules
        CheckPlatformError = 2000,
        CheckAmdPlatform = 2001,
        PlatformFwUpdateAvailable = 2002,
        PlatformFwWithoutReBar = 2003,
        PlatformFwOnOdm = 2004,
        PlatformLegacy = 2005,
        IntelArcReady = 2006,

        // Session Errors: three points of populate session and force refresh on startup, update on intel arc page
        SessionStartupNoConfigDataNoInternet = 4000,
        SessionStartupNoConfigDataNetworkError = 4001,
        SessionStartupNoConfigDataUnknown = 4002,
        SessionStartupInvalidConfigData = 4003,
        SessionStartupPopulateException = 4004,
        SessionBadRulesEngine = 4005,

        //Session Errors: three points of populate session and force refresh on startup, update on intel arc page
        SessionForceRefreshNoConfigDataNoInternet = 4006,
        SessionForceRefreshNoConfigDataNetworkError = 4007,
        SessionForceRefreshInvalidConfigData = 4008,
        SessionForceRefreshPopulateException = 4009,
        SessionAfterInstallPopulateException = 4010,
        /// <summary>
        /// Numbers run on across the block headings, so the name prefix tells the context, not the
        /// heading. 4011 is a startup message.
        /// </summary>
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

        // Session Errors: update on intel arc page
        SessionUpdateNoConfigDataNoInternet = 4023,
        SessionUpdateStaleConfigDataNoInternet = 4024,
        SessionUpdateNoConfigDataNetworkError = 4025,
        SessionUpdateStaleConfigDataNetworkError = 4026,
        SessionUpdateInvalidConfigData = 4027,
        SessionUpdateStaleConfigData = 4028,
        SessionNoSoftwareConfigurations = 4029,
        SessionRefreshLimitNoConfigData = 4030
    }
}
