// Stand-in for the native part of Intel's DSACoreInterop DeviceEnumerator (SetupDiGetClassDevs); its managed part is
// 008's DeviceEnumerator.cs, built here. It lists the PCI devices of this machine from /sys/bus/pci/devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// Enumerates the devices of this machine whose enumerator (the first part of the device id, e.g. "PCI") matches the filter.
    /// </summary>
    public partial class DeviceEnumerator
    {
        public List<Device> EnumerateDevices(List<Exception> Exceptions)
        {
            var devices = new List<Device>();
            if (_filter != null && !_filter.Equals("PCI", StringComparison.OrdinalIgnoreCase))
            {
                return devices;
            }
            try
            {
                foreach (string slot in Directory.GetDirectories(Device.PciDevicesDirectory).Select(Path.GetFileName).OrderBy(s => s))
                {
                    devices.Add(new Device(Device.PciDeviceId(slot)));
                }
            }
            catch (Exception e)
            {
                Exceptions.Add(e);
            }
            return devices;
        }
    }
}
