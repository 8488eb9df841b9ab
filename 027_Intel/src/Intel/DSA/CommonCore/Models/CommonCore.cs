/*
 * Defines two enums, one for how long alerts stay hidden and one for the result codes of hiding
 * them.
 */
using Intel.DSA.CommonCore.Models;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Hidden alert duration options.
    /// </summary>
    public enum HiddenAlertDurations
    {
        Month,
        Week,
        Forever,
    }

    /// <summary>
    /// NoError is zero, the default value of this enum.
    /// </summary>
    public enum HideAlertsErrorCodes
    { NoError, InvalidParameter, NoMatchingIdentifiers, UnsupportedDuration, HideError, SetFailed }
}
