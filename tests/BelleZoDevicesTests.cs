using System;
using System.IO;
using System.Linq;
using BelleZo.Controllers.Computer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BelleZo's device scan, system inventory, program detection and system report, on this machine.
    /// </summary>
    public class BelleZoDevicesTests
    {
        [Fact]
        public void DeviceScan_ListsThisMachinesIntelPciDevicesWithWindowsStyleIds()
        {
            var intelSlots = Directory.GetDirectories("/sys/bus/pci/devices")
                .Where(d => File.ReadAllText(Path.Combine(d, "vendor")).Trim() == "0x8086")
                .Select(Path.GetFileName).ToList();

            var devices = new DeviceController(0).GetDevices().Result;

            Assert.Equal(intelSlots.OrderBy(s => s), devices.Select(d => d.DeviceId.Substring(d.DeviceId.LastIndexOf('\\') + 1)).OrderBy(s => s));
            foreach (var device in devices)
            {
                string folder = Path.Combine("/sys/bus/pci/devices", device.DeviceId.Substring(device.DeviceId.LastIndexOf('\\') + 1));
                string deviceHex = File.ReadAllText(Path.Combine(folder, "device")).Trim().Substring(2).ToUpperInvariant();
                Assert.StartsWith($"PCI\\VEN_8086&DEV_{deviceHex}&SUBSYS_", device.HardwareIds[0]);
                Assert.Contains($"PCI\\VEN_8086&DEV_{deviceHex}", device.CompatibleIds);
                Assert.Equal($"PCI\\VEN_8086&DEV_{deviceHex}", device.HardwareIdsForComparison[0]);
                Assert.Equal("Intel Corporation", device.Manufacturer);
            }
        }
    }
}
