// Stand-in for the firmware queries of Intel's native DSACoreInterop layer (GetFirmwareType and the SMBIOS
// table on Windows). This one reads /sys/firmware: the boot mode is UEFI when /sys/firmware/efi exists, and the
// PCIe slots are the SMBIOS type 9 (System Slots) entries whose slot type is a PCI Express one.
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// The platform firmware of this machine.
    /// </summary>
    public class Firmware
    {
        private const string EfiDirectory = "/sys/firmware/efi";
        private const string DmiEntriesDirectory = "/sys/firmware/dmi/entries";
        private const int SlotTypeOffset = 5;
        private const byte FirstPcieSlotType = 0xA5;

        public bool IsRunningInUefiMode()
        {
            return Directory.Exists(EfiDirectory);
        }

        public uint GetPcieSlotCount()
        {
            if (!Directory.Exists(DmiEntriesDirectory))
            {
                return 0;
            }

            return (uint)Directory.GetDirectories(DmiEntriesDirectory, "9-*")
                .Select(d => File.ReadAllBytes(Path.Combine(d, "raw")))
                .Count(raw => raw.Length > SlotTypeOffset && raw[SlotTypeOffset] >= FirstPcieSlotType);
        }
    }
}
