/*
 * Reports whether any configured Arc device ID appears in the shared device snapshot. It delegates
 * to the string-ID overload of AvailableDevices.IsAnyDevicePresent and returns only the matched
 * IDs.
 */
using System.Collections.Generic;
using DSACoreInterop;

namespace DSAArcDetect64.Models
{
    public class ArcDevice
    {
        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        public ArcDevice(Config config, AvailableDevices availableDevices)
        {
            AvailableDevices = availableDevices;
            Config = config;
        }

        public bool IsArcDevicePresent(out List<string> matchedDeviceIds)
        {
            // Only the matched known IDs are passed out, and the matched Device objects are
            // dropped. A device counts only if it reports IsPresent.
            AvailableDevices.IsAnyDevicePresent(Config.ArcDevices, out List<string> _matchedDeviceIds, out List<Device> matchedDevices);
            matchedDeviceIds = _matchedDeviceIds;

            return (matchedDeviceIds.Count > 0);
        }
    }
}
