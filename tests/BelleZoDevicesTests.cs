using System;
using System.IO;
using System.Linq;
using BelleZo.Controllers;
using BelleZo.Controllers.Computer;
using BelleZo.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Xunit;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace Tests
{
    /// <summary>
    /// BelleZo's device scan, system inventory, program detection and system report, on this machine: the registry
    /// stand-in first writes this machine's facts where Windows keeps them.
    /// </summary>
    public class BelleZoDevicesTests : IDisposable
    {
        /// <summary>
        /// The key name keeps its braces and upper case, while the detection value below drops
        /// both, so a match requires case- and brace-insensitive lookup.
        /// </summary>
        private const string ProgramGuid = "{5B4C8E3A-1F2D-4C6B-9A7E-0D1C2B3A4F5E}";
        private const string UninstallSubkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProgramGuid;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bellezo-devices-" + Guid.NewGuid().ToString("N"));
        private readonly RegistryController _registry = RegistryController.GetInstance();

        public BelleZoDevicesTests()
        {
            // Writes this machine's facts into the registry before any controller reads them;
            // every test relies on this having run first.
            WindowsRegistry.Program.Main(new string[0]);
        }

        public void Dispose()
        {
            // Only the program detection and report tests create these keys, so each is deleted
            // only if it exists.
            foreach (var subkey in new[] { UninstallSubkey, SettingsSourceController.SETTINGS_SUBKEY }.Where(k => _registry.DoesKeyExist(RegistryHive.LocalMachine, k)))
            {
                _registry.DeleteKey(RegistryHive.LocalMachine, subkey);
            }
            // The folder is created only by the report test.
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void DeviceScan_ListsThisMachinesIntelPciDevicesWithWindowsStyleIds()
        {
            // A device folder is named by its slot, and its vendor file holds a hex value; only
            // slots whose vendor equals the value the scan looks for are expected.
            var intelSlots = Directory.GetDirectories("/sys/bus/pci/devices")
                .Where(d => File.ReadAllText(Path.Combine(d, "vendor")).Trim() == "0x8086")
                .Select(Path.GetFileName).ToList();

            var devices = new DeviceController(0).GetDevices().Result;

            // Each DeviceId must end in its slot name, e.g. a DeviceId ending in 0000:00:1f.0
            // yields 0000:00:1f.0; comparing sorted lists makes the order of the scan irrelevant.
            Assert.Equal(intelSlots.OrderBy(s => s), devices.Select(d => d.DeviceId.Substring(d.DeviceId.LastIndexOf('\\') + 1)).OrderBy(s => s));
            foreach (var device in devices)
            {
                string folder = Path.Combine("/sys/bus/pci/devices", device.DeviceId.Substring(device.DeviceId.LastIndexOf('\\') + 1));
                // The device file reads like 0xa3c8; dropping the 0x and upper-casing gives A3C8,
                // the form the IDs use.
                string deviceHex = File.ReadAllText(Path.Combine(folder, "device")).Trim().Substring(2).ToUpperInvariant();
                Assert.StartsWith($"PCI\\VEN_8086&DEV_{deviceHex}&SUBSYS_", device.HardwareIds[0]);
                Assert.Contains($"PCI\\VEN_8086&DEV_{deviceHex}", device.CompatibleIds);
                // The comparison ID stops at the device part, with no SUBSYS, so it matches
                // regardless of the board the chip sits on.
                Assert.Equal($"PCI\\VEN_8086&DEV_{deviceHex}", device.HardwareIdsForComparison[0]);
                Assert.Equal("Intel Corporation", device.Manufacturer);
            }
        }

        [Fact]
        public void Inventory_HoldsThisMachinesManufacturerModelAndOperatingSystem()
        {
            string manufacturer = _registry.GetStringValue(RegistryHive.LocalMachine, WindowsRegistry.Program.BiosSubkey, "SystemManufacturer");
            string model = _registry.GetStringValue(RegistryHive.LocalMachine, WindowsRegistry.Program.BiosSubkey, "SystemProductName");
            // Substring(12) drops the 12 characters of PRETTY_NAME=, and Trim removes the quotes:
            // PRETTY_NAME="Example OS 1.0" gives Example OS 1.0.
            string os = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            var systemInformation = new SystemInformationController();
            var controller = new SystemInventoryController(systemInformation, null, 0);

            Assert.True(controller.PopulateInventory());

            // Without this check, an empty registry value and an empty result would compare equal
            // and pass.
            Assert.False(string.IsNullOrEmpty(manufacturer));
            Assert.Equal(manufacturer, SystemInventoryController.GetSystemManufacturer(controller.SystemInventory));
            var computer = controller.SystemInventory.RootNode.Children.Single(n => n.Category == "Computer").Children.Single();
            Assert.Equal(model, computer.Children.Single(n => n.ResourceKey == "ComputerSystemModel").Value);
            var operatingSystem = controller.SystemInventory.RootNode.Children.Single(n => n.Category == "OperatingSystem");
            Assert.Equal(os, operatingSystem.Children.Single().Name);
            Assert.Equal(_registry.GetStringValue(RegistryHive.LocalMachine, WindowsRegistry.Program.BiosSubkey, "BaseBoardManufacturer"), systemInformation.GetMotherboardManufacturer());
            // An osrelease like 6.5.0-generic gives 6.5, the major and minor version the
            // controller reports.
            string[] kernel = File.ReadAllText("/proc/sys/kernel/osrelease").Split('.');
            Assert.Equal($"{kernel[0]}.{kernel[1]}", systemInformation.GetOperatingSystem().Version);
        }

        [Fact]
        public void ProcessorId_IsTheCpuidSignatureOfThisMachinesProcessor()
        {
            string[] cpuinfo = File.ReadAllLines("/proc/cpuinfo");
            // Each cpuinfo line is "name : value"; the name is trimmed before comparing, and
            // int.Parse tolerates the spaces around the value.
            Func<string, int> field = name => int.Parse(cpuinfo.First(l => l.Split(':')[0].Trim() == name).Split(':')[1]);
            int family = field("cpu family"), model = field("model"), stepping = field("stepping");

            int signature = new SystemInformationController().GetProcessorId();

            // A signature of 0x906EA gives stepping 0xA (10), model 0x90 | 0xE = 0x9E (158) and
            // family 6 + 0 = 6; the model takes its high nibble from the extended field in bits 16
            // to 19.
            Assert.Equal(stepping, signature & 0xF);
            Assert.Equal(model, ((signature >> 12) & 0xF0) | ((signature >> 4) & 0xF));
            Assert.Equal(family, ((signature >> 8) & 0xF) + ((signature >> 20) & 0xFF));
        }

        [Fact]
        public void ProgramDetection_FindsTheVersionOfAProgramRegisteredUnderTheUninstallKey()
        {
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, UninstallSubkey);
            _registry.SetStringValue(RegistryHive.LocalMachine, UninstallSubkey, "DisplayVersion", "23.40.1.7");
            var installed = new SoftwareConfiguration();
            installed.Components.Add(new SoftwareConfigurationComponent { DetectionType = DetectionType.Guid });
            // Lower case without braces, to prove detection matches the key as written above.
            installed.Components[0].DetectionValues.Add(ProgramGuid.ToLowerInvariant().Trim('{', '}'));
            var notInstalled = new SoftwareConfiguration();
            notInstalled.Components.Add(new SoftwareConfigurationComponent { DetectionType = DetectionType.Guid });
            // A fresh GUID is never registered, so this component must go undetected.
            notInstalled.Components[0].DetectionValues.Add(Guid.NewGuid().ToString("B"));
            var controller = new ProgramDetectionController(new VersionDetectionController(0), Global.Logging);

            Assert.Equal("23.40.1.7", controller.DetectProgram(installed, out SoftwareConfigurationComponent matched));
            Assert.Same(installed.Components[0], matched);
            // When nothing matches, both the version and the out component come back null.
            Assert.Null(controller.DetectProgram(notInstalled, out matched));
            Assert.Null(matched);
        }

        [Fact]
        public void SystemReport_IsWrittenWithTheDevicesAndTheOperatingSystem()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Logs"));
            // The report goes under the DsaDirectory setting, into the Logs folder created just
            // above.
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            _registry.SetStringValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "DsaDirectory", _dir);
            var inventoryController = new SystemInventoryController(new SystemInformationController(), null, 0);
            Assert.True(inventoryController.PopulateInventory());
            var devices = new DeviceController(0).GetDevices().Result;
            foreach (var device in devices)
            {
                // Adding every scanned device under Chipset is what puts the Chipset heading into
                // the report.
                inventoryController.AddMissingProduct(device.DeviceId, "Chipset");
            }

            string report = new BelleZo.Controllers.SystemReportController(new SettingsReadController(), 0).GenerateReport(inventoryController.SystemInventory, UserLanguage.En);

            Assert.Equal(Path.Combine(_dir, "Logs", "Detailed-System-Report.html"), report);
            string html = File.ReadAllText(report);
            Assert.Contains("<h3>Operating System</h3>", html);
            Assert.Contains(File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"'), html);
            Assert.Contains("<h3>Chipset</h3>", html);
            Assert.NotEmpty(devices);
            foreach (var device in devices)
            {
                // Device IDs contain '&', so the report holds them HTML-encoded.
                Assert.Contains(System.Net.WebUtility.HtmlEncode(device.Name), html);
                Assert.Contains(System.Net.WebUtility.HtmlEncode(device.DeviceId), html);
            }
        }
    }
}
