/*
 * Message categories; None is the zero default and the others follow from 1.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum MessageCategories
    {
        None = 0,
        ArcGraphicsCheck,
        ConfigurationDataError,
        StaleConfigurationData,
        ScanFailure
    }
}
