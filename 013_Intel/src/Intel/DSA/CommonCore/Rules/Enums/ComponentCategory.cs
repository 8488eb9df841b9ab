/*
 * Component categories numbered from 1, so a default value of 0 matches no member.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Rules.Enums
{ 
    /// <summary>
    /// Supported Component Types
    /// </summary>
    public enum ComponentCategory
    {

        /// <summary>
        /// Later members count up from here: BIOS is 2, OtherDownloads 13.
        /// </summary>
        Audio = 1,
        BIOS,
        Bluetooth,
        Chipset,
        Graphics,
        Infrared,
        LAN,
        ME,
        [Description("RAID/Storage")]
        RAID,
        USB,
        Wireless,
        [Description("Other Drivers")]
        OtherDrivers,
        [Description("Other Downloads")]
        OtherDownloads,
    }
}
