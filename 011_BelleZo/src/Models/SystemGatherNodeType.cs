/*
 * Lists the kinds of node used when gathering system information, with explicit values.
 */
namespace BelleZo.Models
{
    public enum SystemGatherNodeType
    {
        Default = 0,

        WmiClassCollapse = 1,

        WmiClassInstances = 2,

        ThunderboltControllers = 3,
        ThunderboltDevices = 4,
    }
}
