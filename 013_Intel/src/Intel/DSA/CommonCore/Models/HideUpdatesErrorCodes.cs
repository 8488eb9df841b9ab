/*
 * The same six result codes, in the same order, for hiding updates.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum HideUpdatesErrorCodes
    {
        NoError,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }
}
