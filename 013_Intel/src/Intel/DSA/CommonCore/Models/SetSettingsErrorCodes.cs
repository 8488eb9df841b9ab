/*
 * Result codes for changing a setting, with NoError at 0 as the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum SetSettingsErrorCodes
    {
        NoError,
        InvalidName,
        InvalidType,
        NoFlag,
        SetFailed
    }
}
