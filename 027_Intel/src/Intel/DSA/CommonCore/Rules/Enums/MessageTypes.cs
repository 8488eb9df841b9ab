/*
 * Severity of a message, with None as the zero default.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum MessageTypes
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Success = 3,
    }
}
