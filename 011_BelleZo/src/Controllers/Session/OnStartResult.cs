namespace BelleZo.Controllers.Session
{
    /// <summary>
    /// The possible outcomes when starting a session. Each one has an impact on the SessionState
    /// property.
    /// </summary>
    internal enum OnStartResult
    {
        /// <summary>
        /// Values are explicit, so reordering these members does not change their numbers.
        /// </summary>
        SessionNotStarted = 0,  // null SessionState
        SessionStarted = 1,  // any valid SessionState
        SessionStartedFailState = 2,  // failed SessionState, e.g. FailPrerequisites, FailGeneral, FailNoContent
        PersistentSessionNotStarted = 3,  // resuming session, persistent session state but no valid previous state file
        FailedNoInternet = 4  // used when we can't connect to servers for configuration data
    }
}
