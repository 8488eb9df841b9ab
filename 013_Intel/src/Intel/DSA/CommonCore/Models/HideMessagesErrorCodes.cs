/*
 * Result codes for hiding messages, with NoError at 0 as the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum HideMessagesErrorCodes
    {
        NoError,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }
}
