/*
 * Identifies the platform chipset by matching configured chipset device lists against the shared
 * AvailableDevices snapshot, which must already be enumerated. One method searches every
 * configured series in order, and the other looks up a single series by name.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.Linq;

namespace DSAArcDetect64.Models
{
    public class Chipset
    {
        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        public Chipset(Config config, AvailableDevices availableDevices)
        {
            AvailableDevices = availableDevices;
            Config = config;
        }

        /// <summary>
        /// Walks Config.IntelChipsets in list order and stops at the first series with any match,
        /// so if two series match, the one listed earlier wins. isDesktop is true if any matched
        /// entry has Desktop set.
        /// </summary>
        public bool IsSupportedChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices, out string chipsetSeries, out bool isDesktop)
        {
            matchedChipsetDevices = null;
            chipsetSeries = null;
            isDesktop = false;
            foreach (ChipsetConfig chipset in Config.IntelChipsets)
            {
                // matchedChipsetDevices is overwritten on every pass. After a full loop with no
                // match it holds the last series' empty list, and the result is false.
                if (AvailableDevices.IsAnyDevicePresent(chipset.Devices, out matchedChipsetDevices, out var _))
                {
                    chipsetSeries = chipset.Name;
                    isDesktop = matchedChipsetDevices.Where(o => (o.Desktop == true)).ToList().Count > 0;
                    break;
                }
            }

            return (matchedChipsetDevices?.Count > 0);
        }

        private const string CHIPSET_12TH_GEN = "600";
        public bool Is12thGenChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices)
        {
            matchedChipsetDevices = null;
            // SingleOrDefault throws if two configured series share this name.
            var chipset = Config.IntelChipsets.SingleOrDefault(o => (o.Name == CHIPSET_12TH_GEN));
            AvailableDevices.IsAnyDevicePresent(chipset.Devices, out matchedChipsetDevices, out var _);

            return (matchedChipsetDevices?.Count > 0);
        }
    }
}
