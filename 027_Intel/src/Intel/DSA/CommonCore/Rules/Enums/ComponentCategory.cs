using System.ComponentModel;

namespace Intel.DSA.CommonCore.Rules.Enums
{
    /// <summary>
    /// Starts at 1, so 0 is not a category. Description holds display text an identifier can't
    /// spell, such as "RAID/Storage".
    /// </summary>
    public enum ComponentCategory
    {
        //NOTE:  Any new categories added must also be added to these files:
        //CommonCore.Rules.CachedComponentsResourceContent.xsd
        //CommonCore.Rules.Component.xsd
        //CommonCore.Rules.DeviceFilter.xsd

        //ALSO!!  

        //Don't forget to also update the translation rules xml to support the new values.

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
        OtherDownloads = 13
    }
}
