using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// A chipset series of the Resizable BAR configuration (Rebar.json) and the devices that identify it.
    /// </summary>
    public class ChipsetConfig
    {
        public string Name { get; set; }

        public List<ChipsetDeviceConfig> Devices { get; set; }
    }
}
