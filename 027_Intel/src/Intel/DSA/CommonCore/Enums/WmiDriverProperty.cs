/*
 * Names driver properties; Unknown is 0 and so is the default value.
 */
namespace Intel.DSA.CommonCore.Enums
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
