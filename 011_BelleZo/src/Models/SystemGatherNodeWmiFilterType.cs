/*
 * Lists the filters that can apply to a WMI gather node.
 */
namespace BelleZo.Models
{
    public enum SystemGatherNodeWmiFilterType
    {
        /// <summary>
        /// None is 0, so it is the default for an unset value.
        /// </summary>
        None,

        LogicalDisk
    }
}
