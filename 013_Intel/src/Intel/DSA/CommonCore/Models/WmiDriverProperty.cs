/*
 * Driver and device property names, with Unknown at 0 as the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum WmiDriverProperty
    {
        Unknown,
        DriverProviderName,
        DriverName,
        DriverVersion,
        DriverDate,
        DeviceLocation,
    }
}
