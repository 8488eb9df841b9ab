/*
 * Groups messages by kind; None is 0, the enum's default value.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum MessageCategories
    {
        None = 0,
        ArcGraphicsCheck = 1,
        ConfigurationDataError = 2,
        StaleConfigurationData = 3,
        ScanFailure = 4
    }
}
