/*
 * Message categories numbered 0 to 4, with None first as the default.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum MessageCategories
    {
        None,
        ArcGraphicsCheck,
        ConfigurationDataError,
        StaleConfigurationData,
        ScanFailure,
    }
}
