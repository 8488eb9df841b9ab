/*
 * Message severity, with None at 0 followed by Error, Warning and Success.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum MessageTypes
    {
        None,
        Error,
        Warning,
        Success,
    }
}
