/*
 * What a message maps to: none, a device or an application.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum MessageMappingTypes
    {
        None,
        Device,
        Application,
    }
}
