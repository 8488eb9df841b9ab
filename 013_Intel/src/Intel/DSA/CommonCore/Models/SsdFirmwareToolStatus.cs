/*
 * Tool status, with Active at 0 as the default and Eol at 1.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum SsdFirmwareToolStatus
    {
        Active,
        Eol
    }
}
