/*
 * Ten install states numbered in order from Success at 0 to Unknown at 9, so reordering them
 * changes their numbers.
 */
namespace Intel.DSA.CommonCore.Models
{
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
        Unknown,
    }
}
