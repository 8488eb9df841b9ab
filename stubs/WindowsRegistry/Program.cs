// Stand-in for what Windows itself writes into the registry at start: the firmware's SMBIOS facts
// (HKLM\HARDWARE\DESCRIPTION\System\BIOS), the processor (HKLM\HARDWARE\DESCRIPTION\System\CentralProcessor\0) and the
// operating system (HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion). Under Mono those keys are empty; this program
// writes this machine's facts there: SMBIOS from /sys/class/dmi/id (or, where the firmware gives no SMBIOS, the OEM id
// and OEM table id of its ACPI FADT), the processor from /proc/cpuinfo, the system from /etc/os-release and the kernel.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace WindowsRegistry
{
    public static class Program
    {
        public const string BiosSubkey = @"HARDWARE\DESCRIPTION\System\BIOS";
        public const string ProcessorSubkey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        public const string CurrentVersionSubkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static void Main(string[] args)
        {
            string acpi = ReadAcpiOemIds();
            string oemId = acpi?.Substring(0, 6).Trim(), oemTableId = acpi?.Substring(6).Trim();
            using (var bios = Registry.LocalMachine.CreateSubKey(BiosSubkey))
            {
                Set(bios, "SystemManufacturer", Dmi("sys_vendor") ?? oemId);
                Set(bios, "SystemProductName", Dmi("product_name") ?? oemTableId);
                Set(bios, "BaseBoardManufacturer", Dmi("board_vendor") ?? oemId);
                Set(bios, "BaseBoardProduct", Dmi("board_name") ?? oemTableId);
                Set(bios, "BaseBoardVersion", Dmi("board_version"));
                Set(bios, "BIOSVersion", Dmi("bios_version"));
                Set(bios, "BIOSReleaseDate", Dmi("bios_date"));
            }
            string[] cpuinfo = File.ReadAllLines("/proc/cpuinfo");
            using (var processor = Registry.LocalMachine.CreateSubKey(ProcessorSubkey))
            {
                string vendor = CpuInfo(cpuinfo, "vendor_id");
                Set(processor, "ProcessorNameString", CpuInfo(cpuinfo, "model name"));
                Set(processor, "VendorIdentifier", vendor);
                Set(processor, "Identifier", $"{(vendor == "GenuineIntel" ? "Intel64" : "AMD64")} Family {CpuInfo(cpuinfo, "cpu family")} Model {CpuInfo(cpuinfo, "model")} Stepping {CpuInfo(cpuinfo, "stepping")}");
            }
            string[] osRelease = File.ReadAllLines("/etc/os-release");
            string kernel = File.ReadAllText("/proc/sys/kernel/osrelease").Trim();
            string[] kernelVersion = kernel.Split('-')[0].Split('.');
            using (var currentVersion = Registry.LocalMachine.CreateSubKey(CurrentVersionSubkey))
            {
                Set(currentVersion, "ProductName", OsRelease(osRelease, "PRETTY_NAME"));
                Set(currentVersion, "EditionID", OsRelease(osRelease, "ID"));
                Set(currentVersion, "DisplayVersion", OsRelease(osRelease, "VERSION_ID"));
                Set(currentVersion, "CurrentBuild", kernel);
                // Always written as Client here, whatever the machine is, whereas Windows writes
                // its actual installation type, such as Client or Server.
                Set(currentVersion, "InstallationType", "Client");
                // The major and minor numbers come from the kernel release; for 6.8.0-45-generic
                // the split gives 6 and 8. Windows writes the numbers of its own version here
                // instead.
                currentVersion.SetValue("CurrentMajorVersionNumber", int.Parse(kernelVersion[0]), RegistryValueKind.DWord);
                currentVersion.SetValue("CurrentMinorVersionNumber", int.Parse(kernelVersion[1]), RegistryValueKind.DWord);
            }
            Console.WriteLine($"Wrote HKLM\\{BiosSubkey}, HKLM\\{ProcessorSubkey} and HKLM\\{CurrentVersionSubkey}");
        }

        private static void Set(RegistryKey key, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                key.SetValue(name, value.Trim(), RegistryValueKind.String);
            }
        }

        private static string Dmi(string name)
        {
            string path = Path.Combine("/sys/class/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        // Bytes 10 to 23 of an ACPI table header: OEM ID (6 characters) and OEM table ID (8 characters).
        private static string ReadAcpiOemIds()
        {
            try
            {
                byte[] header = new byte[24];
                using (var table = File.OpenRead("/sys/firmware/acpi/tables/FACP"))
                {
                    return table.Read(header, 0, header.Length) == header.Length ? Encoding.ASCII.GetString(header, 10, 14) : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string CpuInfo(string[] lines, string name)
        {
            return lines.Where(l => l.Split(':')[0].Trim() == name).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
        }

        private static string OsRelease(string[] lines, string name)
        {
            return lines.Where(l => l.StartsWith(name + "=")).Select(l => l.Substring(name.Length + 1).Trim('"')).FirstOrDefault();
        }
    }
}
