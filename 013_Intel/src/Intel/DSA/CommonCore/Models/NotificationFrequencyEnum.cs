/*
 * Notification frequencies with explicit values, from Never at 0 to Weekly at 3.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum NotificationFrequencyEnum
    {
        Never = 0,
        Immediate = 1,
        Daily = 2,
        Weekly = 3,
    }
}
