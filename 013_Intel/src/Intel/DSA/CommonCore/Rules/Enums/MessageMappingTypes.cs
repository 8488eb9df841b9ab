/*
 * What a message maps to, device or application; None is 0.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum MessageMappingTypes
    {
        None = 0,
        Device,
        Application,
    }
}
