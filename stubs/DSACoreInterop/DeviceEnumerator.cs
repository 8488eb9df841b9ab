// Stand-in for the device enumeration of Intel's native DSACoreInterop layer (SetupDiGetClassDevs over all
// present devices). This one lists the PCI devices of this machine (/sys/bus/pci/devices) as Device objects
// whose ids have the Windows form "PCI\VEN_v&DEV_d&SUBSYS_s&REV_r\<slot>".
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// Enumerates the devices of this machine.
    /// </summary>
    public class DeviceEnumerator
    {
        private const string PciDevicesDirectory = "/sys/bus/pci/devices";

        public List<Device> EnumerateDevices()
        {
            var devices = new List<Device>();
            if (!Directory.Exists(PciDevicesDirectory))
            {
                return devices;
            }

            foreach (string slot in Directory.GetDirectories(PciDevicesDirectory).Select(Path.GetFileName).OrderBy(s => s))
            {
                var device = new Device(slot);
                devices.Add(device.HardwareIds.Count > 0 ? new Device($"{device.HardwareIds[0]}\\{slot}") : device);
            }

            return devices;
        }
    }
}
