/*
 * Result codes for reading install history, with NoError at 0 as the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum GetInstallHistoryErrorCodes
    {
        NoError,
        InvalidIndex,
        InvalidSize,
        IndexOutOfRange,
        GetFailed
    }
}
