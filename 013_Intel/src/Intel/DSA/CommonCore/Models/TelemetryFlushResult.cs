/*
 * Flush outcomes: Success at 0, four failure reasons, and OptedOut last.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum TelemetryFlushResult
    {
        Success,
        FailureFlush,
        FailureNotInitialized,
        FailureOpenSessions,
        FailureException,
        OptedOut
    }
}
