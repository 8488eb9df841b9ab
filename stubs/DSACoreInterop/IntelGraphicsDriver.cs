// Stand-in for the Intel graphics driver query of Intel's native DSACoreInterop layer (the driver's control API
// on Windows). This one looks for an Intel display device (/sys/bus/pci/devices, vendor 8086, class 03) bound to
// the Intel graphics driver (i915 or xe, /sys/bus/pci/drivers). Its Resizable BAR state comes from the device's
// PCI configuration space (readable in full as root): supported when it has the Resizable BAR extended capability
// (id 0x15), enabled when a resizable BAR is set larger than the legacy 256 MB window.
using System;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// The Intel graphics driver of this machine.
    /// </summary>
    public class IntelGraphicsDriver
    {
        private const string PciDevicesDirectory = "/sys/bus/pci/devices";
        private const string PciDriversDirectory = "/sys/bus/pci/drivers";
        private const int ErrorNotFound = 0x490;
        private const int ExtendedCapabilitiesOffset = 0x100;
        private const int ResizableBarCapabilityId = 0x15;
        private const int LegacyBarSizeLog2Megabytes = 8;
        private static readonly string[] IntelGraphicsDrivers = { "i915", "xe" };

        public ResizableBarStatus CheckResizableBarStatus()
        {
            string folder = Directory.Exists(PciDevicesDirectory)
                ? Directory.GetDirectories(PciDevicesDirectory).OrderBy(d => d).FirstOrDefault(IsIntelGraphicsWithDriver)
                : null;
            if (folder == null)
            {
                return new ResizableBarStatus { Success = false, ErrorCode = ErrorNotFound };
            }

            byte[] config = File.ReadAllBytes(Path.Combine(folder, "config"));
            var status = new ResizableBarStatus { Success = true };
            int offset = ExtendedCapabilitiesOffset;
            while (offset != 0 && offset + 8 <= config.Length)
            {
                uint header = BitConverter.ToUInt32(config, offset);
                if ((header & 0xFFFF) == ResizableBarCapabilityId)
                {
                    status.IsResizableBarSupported = true;
                    uint barCount = (BitConverter.ToUInt32(config, offset + 8) >> 5) & 0x7;
                    for (int i = 0; i < barCount && offset + 12 + 8 * i <= config.Length; i++)
                    {
                        uint control = BitConverter.ToUInt32(config, offset + 8 + 8 * i);
                        status.IsResizableBarEnabled |= ((control >> 8) & 0x3F) > LegacyBarSizeLog2Megabytes;
                    }
                    break;
                }
                offset = (int)(header >> 20);
            }

            return status;
        }

        private static bool IsIntelGraphicsWithDriver(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, "vendor")).Trim() == "0x8086"
                && File.ReadAllText(Path.Combine(folder, "class")).Trim().StartsWith("0x03")
                && IntelGraphicsDrivers.Any(d => Directory.Exists(Path.Combine(PciDriversDirectory, d, Path.GetFileName(folder))));
        }
    }
}
