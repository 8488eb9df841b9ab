/*
 * Hardware and software categories with explicit values 1 to 13, so no member is 0.
 */
namespace Intel.DSA.CommonCore.Models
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
        /// <summary>
        /// Description attributes hold display text that differs from the member name, such as
        /// "RAID/Storage" for RAID.
        /// </summary>
        [System.ComponentModel.Description("RAID/Storage")]
        RAID = 9,
        USB = 10,
        Wireless = 11,
        [System.ComponentModel.Description("Other Drivers")]
        OtherDrivers = 12,
        [System.ComponentModel.Description("Other Downloads")]
        OtherDownloads = 13,
    }
}
