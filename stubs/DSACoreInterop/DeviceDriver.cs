// Stand-in for the DeviceDriver of Intel's native DSACoreInterop (SetupDiEnumDriverInfo; 008 holds its decompiled
// form as BelleZo.Interop.DeviceDriver). It describes the Linux driver bound to a PCI device of this machine
// (DRIVER= in /sys/bus/pci/devices/<slot>/uevent): its name, and the version of its module or else of the kernel
// that holds it; /sys is Device.SysfsDirectory. Linux keeps no release date for a driver: ReleaseDate stays null.
using System;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// The driver of a device.
    /// </summary>
    public class DeviceDriver
    {
        public string DeviceId { get; }
        public string Description { get; }
        public string Manufacturer { get; }
        public Version Version { get; }
        public DateTime? ReleaseDate { get; }
        public string InfFile { get; }

        private DeviceDriver(string deviceId, string name)
        {
            DeviceId = deviceId;
            Description = name;
            Manufacturer = "Linux";
            InfFile = Path.Combine(Device.SysfsDirectory, "bus/pci/drivers", name);
            string moduleVersion = Path.Combine(Device.SysfsDirectory, "module", name.Replace('-', '_'), "version");
            string version = File.Exists(moduleVersion) ? File.ReadAllText(moduleVersion) : File.ReadAllText("/proc/sys/kernel/osrelease");
            Version = Version.TryParse(version.Trim().Split('-')[0], out Version parsed) ? parsed : null;
        }

        /// <summary>
        /// Reads the driver bound to the device of the sysfs folder, or returns null if none is bound.
        /// </summary>
        internal static DeviceDriver FromDeviceFolder(string deviceId, string deviceFolder)
        {
            string line = File.ReadAllLines(Path.Combine(deviceFolder, "uevent")).FirstOrDefault(l => l.StartsWith("DRIVER="));
            return line == null ? null : new DeviceDriver(deviceId, line.Substring("DRIVER=".Length));
        }
    }
}
