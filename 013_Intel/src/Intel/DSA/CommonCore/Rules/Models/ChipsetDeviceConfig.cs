namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// A chipset device of the Resizable BAR configuration: part of a hardware id, its name and whether it is a desktop part.
    /// </summary>
    public class ChipsetDeviceConfig
    {
        public string DeviceId { get; set; }

        public string Description { get; set; }

        public bool Desktop { get; set; }
    }
}
