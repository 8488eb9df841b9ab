/*
 * Notification kinds: none, failure to check for updates, or a failed automatic update.
 */
namespace BelleZo.Models
{
    public enum EventNotificationTypes
    {
        None,
        UnableToCheckForUpdates,
        AutomaticUpdateFailed
    }
}
