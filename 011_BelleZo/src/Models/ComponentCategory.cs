/*
 * Categories of components, numbered 1 to 13. Three of them carry a Description attribute that
 * gives a display name different from the member name.
 */
using System.ComponentModel;

namespace BelleZo.Models
{
    public enum ComponentCategory
    {
        Audio = 1,
        BIOS = 2,
        Bluetooth = 3,
        Chipset = 4,
        Graphics = 5,
        Infrared = 6,
        LAN = 7,
        ME = 8,
        [Description("RAID/Storage")]
        RAID = 9,
        USB = 10,
        Wireless = 11,
        [Description("Other Drivers")]
        OtherDrivers = 12,
        [Description("Other Downloads")]
        OtherDownloads = 13,
    }
}
