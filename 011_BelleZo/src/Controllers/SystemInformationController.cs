using System;
using System.Linq;
using System.Text.RegularExpressions;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Facts about this computer: the BIOS, motherboard and processor as Windows records them in the registry
    /// (HARDWARE\DESCRIPTION\System), the operating system, and the disk drives and BIOS version from WMI.
    /// </summary>
    public class SystemInformationController : LoggingBaseClass, ISystemInformation
    {
        private const string BIOS_SUBKEY = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string PROCESSOR_SUBKEY = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string UNKNOWN = "UNKNOWN";

        // Intel BIOS ID: board, OEM id, build number, year, month and day, hour and minute, e.g. BECFL357.86A.0056.2018.1128.1717
        private static readonly Regex IntelBiosIdPattern = new Regex(@"^[A-Z0-9]+\.[0-9A-Z]{3}\.(?<build>[0-9A-Z]{4})\.[0-9]{4}\.[0-9]{4}\.[0-9]{4}$", RegexOptions.IgnoreCase);

        // Windows processor identifier, e.g. Intel64 Family 6 Model 85 Stepping 7
        private static readonly Regex ProcessorIdentifierPattern = new Regex(@"Family (?<family>\d+) Model (?<model>\d+) Stepping (?<stepping>\d+)");

        private readonly RegistryController _registry = RegistryController.GetInstance();
        private readonly WmiSearchController _wmiSearch = new WmiSearchController();

        public DetectedOperatingSystem GetOperatingSystem()
        {
            return new DetectedOperatingSystem();
        }

        /// <summary>
        /// Gets the build number of an Intel BIOS ID (e.g. 0056 of BECFL357.86A.0056.2018.1128.1717), or UNKNOWN.
        /// </summary>
        public string GetIntelSystemBiosVersion(uint intelSystemId)
        {
            var match = IntelBiosIdPattern.Match(GetBiosVersionRegistry() ?? string.Empty);
            return match.Success ? match.Groups["build"].Value : UNKNOWN;
        }

        public string GetBiosVersionWmi()
        {
            var biosClass = _wmiSearch.SearchClassWithInstanceFilter(null, "Win32_BIOS", null, null, default);
            return biosClass.Instances.Count == 0 ? null : _wmiSearch.SearchProperty(null, "Win32_BIOS", biosClass.Instances.Keys.First(), "SMBIOSBIOSVersion")?.Value?.ToString();
        }

        public string GetBiosVersionRegistry()
        {
            return _registry.GetStringValue(RegistryHive.LocalMachine, BIOS_SUBKEY, "BIOSVersion");
        }

        /// <summary>
        /// Gets whether Windows is a Long-Term Servicing Channel edition (EnterpriseS, IoTEnterpriseS).
        /// </summary>
        public bool IsOsLtsc()
        {
            var editionId = _registry.GetStringValue(RegistryHive.LocalMachine, DetectedOperatingSystem.CURRENT_VERSION_SUBKEY, "EditionID");
            return editionId != null && editionId.EndsWith("EnterpriseS", StringComparison.OrdinalIgnoreCase);
        }

        public string GetDiskDriveCaption(string diskDriveDeviceId)
        {
            return GetDiskDriveProperty(diskDriveDeviceId, "Caption");
        }

        public string GetDiskDriveFirmwareVersion(string diskDriveDeviceId)
        {
            return GetDiskDriveProperty(diskDriveDeviceId, "FirmwareRevision");
        }

        public string GetMotherboardManufacturer()
        {
            return _registry.GetStringValue(RegistryHive.LocalMachine, BIOS_SUBKEY, "BaseBoardManufacturer");
        }

        public string GetMotherboardModel()
        {
            return _registry.GetStringValue(RegistryHive.LocalMachine, BIOS_SUBKEY, "BaseBoardProduct");
        }

        /// <summary>
        /// Gets the processor signature (CPUID leaf 1 EAX: stepping, model, family and their extended parts) of the
        /// first processor, or 0 if Windows does not name its family, model and stepping.
        /// </summary>
        public int GetProcessorId()
        {
            var match = ProcessorIdentifierPattern.Match(_registry.GetStringValue(RegistryHive.LocalMachine, PROCESSOR_SUBKEY, "Identifier") ?? string.Empty);
            if (!match.Success)
            {
                return 0;
            }
            int family = int.Parse(match.Groups["family"].Value), model = int.Parse(match.Groups["model"].Value), stepping = int.Parse(match.Groups["stepping"].Value);
            int baseFamily = Math.Min(family, 0xF);
            return ((family - baseFamily) << 20) | ((model >> 4) << 16) | (baseFamily << 8) | ((model & 0xF) << 4) | stepping;
        }

        private string GetDiskDriveProperty(string diskDriveDeviceId, string property)
        {
            var diskDrives = _wmiSearch.SearchClassWithInstanceFilter(null, "Win32_DiskDrive", "PNPDeviceID", diskDriveDeviceId, default);
            return diskDrives.Instances.Count == 0 ? null : _wmiSearch.SearchProperty(null, "Win32_DiskDrive", diskDrives.Instances.Keys.First(), property)?.Value?.ToString()?.Trim();
        }
    }
}
