/*
 * Prints a human-readable report of each check, one line per check, without the decision rules
 * that ResizableBarDetection applies. It loads the configuration first and enumerates devices
 * once. That one snapshot is shared by the chipset and Arc device checks.
 */
using DSAArcDetect64.Models;
using Intel.DSA.CommonCore.Rules.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSAArcDetect64.Output
{
    public class VerboseOutput : OutputBase
    {
        public VerboseOutput(Uri dataUri, string oemName) : base(dataUri, oemName) { }

        public override void RunDetection()
        {
            // Must come first: Chipset, Processor and ArcDevice below all take Config.
            LoadConfig();

            Console.WriteLine($"OEM: {OemName}");

            Os os = new Os();
            Console.WriteLine($"OS Compatibility: {os.IsCompatible()}");

            Firmware firmware = new Firmware();
            Console.WriteLine($"UEFI Boot Mode: {firmware.IsRunningInUefiMode()}");

            FormFactor formFactor = new FormFactor();
            Console.WriteLine($"Is Mobile Form Factor: {formFactor.IsMobile()}");

            // Reuses the Firmware instance created for the UEFI check.
            Console.WriteLine($"PCIe Slots: {firmware.GetPcieSlotCount()}");

            AvailableDevices availableDevices = new AvailableDevices();
            // One enumeration serves both the chipset check and the Arc device check below.
            availableDevices.EnumerateDevices();

            Chipset chipset = new Chipset(Config, availableDevices);
            bool isSupportedChipset = chipset.IsSupportedChipset(out List<ChipsetDeviceConfig> matchChipsetDevices, out string chipsetSeries, out bool isDesktop);
            Console.WriteLine($"Supported Chipset: {isSupportedChipset} ({string.Join(", ", matchChipsetDevices.Select(o => (o.Description)).ToList())}) - Desktop: {isDesktop}");

            Processor processor = new Processor(Config);
            bool isIntelProc = processor.IsIntelProcessor(out string vendor, out string brand, out int family, out int model);
            // Family and model print in hex without padding. For example, family 6 and model 151
            // print as 0x6 0x97.
            Console.WriteLine($"Supported Processor: {isIntelProc} ({vendor}: {brand} [0x{family:X} 0x{model:X}])");

            ArcDevice arcDevice = new ArcDevice(Config, availableDevices);
            bool isArcDeviceFound = arcDevice.IsArcDevicePresent(out List<string> foundDeviceIds);
            Console.WriteLine($"Arc Device Present: {isArcDeviceFound} ({string.Join(", ", foundDeviceIds)})");

            IntelGraphicsDriver graphicsDriver = new IntelGraphicsDriver();
            bool driverLoaded = graphicsDriver.CheckResizableBarStatus(out bool isReBarSupported, out bool isReBarEnabled, out int driverErrorCode);
            if (driverLoaded == true)
            {
                Console.WriteLine($"Resizable bar supported: {isReBarSupported}");
                Console.WriteLine($"Resizable bar enabled: {isReBarEnabled}");
            }
            else
            {
                // X8 pads to eight hex digits. For example, error code 5 prints as 0x00000005 and
                // -1 prints as 0xFFFFFFFF.
                Console.WriteLine($"Failed to check graphics driver for resizable bar status. Error 0x{driverErrorCode:X8}");
            }
            Console.WriteLine("----------------------------------------");
        }
    }
}
