// Stand-in for Intel's native C++/CLI device layer DSACoreInterop (class DSACoreInterop.Device, built on
// Windows SetupDi; 008 holds a decompiled part of it). This one reads a PCI device of this machine from
// /sys/bus/pci/devices (/sys, or the folder DSACOREINTEROP_SYSFS names) and gives it Windows-style ids: the device
// id is "PCI\VEN_v&DEV_d&SUBSYS_s&REV_r\<slot>", the hardware ids are the four PCI forms Windows builds. Only the
// members BelleZo's MutableDevice calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// A device of this machine, read from sysfs.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// The sysfs root: the environment variable DSACOREINTEROP_SYSFS, or "/sys".
        /// </summary>
        internal static string SysfsDirectory => Environment.GetEnvironmentVariable("DSACOREINTEROP_SYSFS") ?? "/sys";

        internal static string PciDevicesDirectory => Path.Combine(SysfsDirectory, "bus/pci/devices");

        private static readonly Dictionary<string, string> ClassGuids = new Dictionary<string, string>
        {
            { "01", "{4d36e97b-e325-11ce-bfc1-08002be10318}" },
            { "02", "{4d36e972-e325-11ce-bfc1-08002be10318}" },
            { "03", "{4d36e968-e325-11ce-bfc1-08002be10318}" },
            { "04", "{4d36e96c-e325-11ce-bfc1-08002be10318}" },
            { "06", "{4d36e97d-e325-11ce-bfc1-08002be10318}" },
            { "0c", "{36fc9e60-c465-11cf-8056-444553540000}" },
        };

        public string DeviceId { get; }
        public string Name { get; }
        public string Description { get; }
        public string Manufacturer { get; }
        public uint Type { get; }
        public bool IsPresent { get; }
        public string Parent { get; }
        public List<string> Children { get; } = new List<string>();
        public bool IsRemovable { get; }
        public string ClassGuidString { get; }
        public List<string> HardwareIds { get; } = new List<string>();
        public List<string> CompatibleIds { get; } = new List<string>();
        public List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>
        /// Reads the device whose id ends in its PCI slot name (e.g. "...\0000:00:02.0").
        /// </summary>
        public Device(string deviceId)
        {
            DeviceId = deviceId;
            string slot = deviceId.Substring(deviceId.LastIndexOf('\\') + 1);
            string folder = Path.Combine(PciDevicesDirectory, slot);
            IsPresent = Directory.Exists(folder);
            if (!IsPresent)
            {
                Exceptions.Add(new DirectoryNotFoundException(folder));
                return;
            }
            try
            {
                string vendor = ReadHex(folder, "vendor", 4), device = ReadHex(folder, "device", 4);
                string subsystem = ReadHex(folder, "subsystem_device", 4) + ReadHex(folder, "subsystem_vendor", 4);
                string revision = ReadHex(folder, "revision", 2), pciClass = ReadHex(folder, "class", 6);
                string vendorDeviceId = $"PCI\\VEN_{vendor}&DEV_{device}";
                HardwareIds.AddRange(new[] { $"{vendorDeviceId}&SUBSYS_{subsystem}&REV_{revision}", $"{vendorDeviceId}&SUBSYS_{subsystem}", $"{vendorDeviceId}&CC_{pciClass}", $"{vendorDeviceId}&CC_{pciClass.Substring(0, 4)}" });
                CompatibleIds.AddRange(new[] { $"{vendorDeviceId}&REV_{revision}", vendorDeviceId, $"PCI\\VEN_{vendor}&CC_{pciClass}", $"PCI\\VEN_{vendor}&CC_{pciClass.Substring(0, 4)}", $"PCI\\VEN_{vendor}", $"PCI\\CC_{pciClass}", $"PCI\\CC_{pciClass.Substring(0, 4)}" });
                Type = Convert.ToUInt32(pciClass, 16);
                Name = Description = $"PCI device {vendor}:{device}";
                Manufacturer = vendor == "8086" ? "Intel Corporation" : $"VEN_{vendor}";
                ClassGuidString = ClassGuids.TryGetValue(pciClass.Substring(0, 2).ToLowerInvariant(), out string guid) ? guid : null;
                string[] slots = Directory.GetDirectories(PciDevicesDirectory).Select(Path.GetFileName).ToArray();
                Parent = slots.FirstOrDefault(s => Directory.Exists(Path.Combine(PciDevicesDirectory, s, slot)));
                Children.AddRange(slots.Where(s => Directory.Exists(Path.Combine(folder, s))));
                IsRemovable = File.Exists(Path.Combine(folder, "removable")) && File.ReadAllText(Path.Combine(folder, "removable")).Trim() == "removable";
            }
            catch (Exception e)
            {
                Exceptions.Add(e);
            }
        }

        /// <summary>
        /// Returns the driver bound to this device (none if no driver is bound).
        /// </summary>
        public List<DeviceDriver> EnumerateDrivers(List<Exception> Exceptions)
        {
            var drivers = new List<DeviceDriver>();
            try
            {
                DeviceDriver driver = DeviceDriver.FromDeviceFolder(DeviceId, Path.Combine(PciDevicesDirectory, DeviceId.Substring(DeviceId.LastIndexOf('\\') + 1)));
                if (driver != null)
                {
                    drivers.Add(driver);
                }
            }
            catch (Exception e)
            {
                Exceptions.Add(e);
            }
            return drivers;
        }

        /// <summary>
        /// The device id Windows gives the PCI device of a slot: "PCI\VEN_v&amp;DEV_d&amp;SUBSYS_s&amp;REV_r\slot".
        /// </summary>
        internal static string PciDeviceId(string slot)
        {
            string folder = Path.Combine(PciDevicesDirectory, slot);
            return $"PCI\\VEN_{ReadHex(folder, "vendor", 4)}&DEV_{ReadHex(folder, "device", 4)}&SUBSYS_{ReadHex(folder, "subsystem_device", 4)}{ReadHex(folder, "subsystem_vendor", 4)}&REV_{ReadHex(folder, "revision", 2)}\\{slot}";
        }

        public void ClearExceptions()
        {
            Exceptions.Clear();
        }

        private static string ReadHex(string folder, string file, int digits)
        {
            string value = File.ReadAllText(Path.Combine(folder, file)).Trim();
            return Convert.ToUInt32(value, 16).ToString("X" + digits);
        }
    }
}
