/*
 * Message severities, with None as the zero default before Error, Warning and Success.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum MessageTypes
    {
        None = 0,
        Error,
        Warning,
        Success
    }
}
