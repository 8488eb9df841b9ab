/*
 * Decides which message, if any, to report about Intel Arc graphics and resizable BAR support,
 * filling one ArcOutput. Detect enumerates devices once and shares that list with the Arc device
 * and chipset checks. When an Arc device is found, it checks OS compatibility and then the
 * graphics driver's ReBar report, and falls back to a UEFI-mode check if the driver query fails.
 * Without Arc, it checks the form factor, the processor vendor, the chipset generation and series,
 * and an optional per-OEM compatibility table. Each branch stops at the first check that sets a
 * message, so the order of the checks decides which message is reported.
 */
using DSAArcDetect64.Models;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSAArcDetect64
{
    public class ResizableBarDetection
    {
        /// <summary>
        /// The parameterless constructor reads this file from the current working directory.
        /// </summary>
        private const string REBAR_CONFIG_FILENAME = "Rebar.json";
        private Config Config { get; set; }

        /// <summary>
        /// A missing file makes File.OpenRead throw, so construction fails rather than leaving
        /// Config unset.
        /// </summary>
        public ResizableBarDetection()
        {
            using (FileStream sr = File.OpenRead(Path.Combine(".", REBAR_CONFIG_FILENAME)))
            {
                Config = Config.LoadFromJsonStream(sr);
            }
        }

        /// <summary>
        /// Uses a config the caller has already loaded, as JsonOutput does, so no file is read.
        /// </summary>
        public ResizableBarDetection(Config config)
        {
            Config = config;
        }

        /// <summary>
        /// The out value is always a fresh ArcOutput, even when no check sets a message; oemName
        /// matters only on the path without Arc.
        /// </summary>
        public void Detect(out Intel.DSA.CommonCore.Rules.Models.ArcOutput output, string oemName)
        {
            output = new Intel.DSA.CommonCore.Rules.Models.ArcOutput();

            AvailableDevices availableDevices = new AvailableDevices();
            // Enumerated a single time so the Arc and chipset checks both work from the same
            // device list.
            availableDevices.EnumerateDevices();

            ArcDevice arcDevice = new ArcDevice(Config, availableDevices);
            bool isArcDeviceFound = arcDevice.IsArcDevicePresent(out List<string> foundArcDeviceIds);
            if (isArcDeviceFound == true)
            {
                // The IDs and ArcPresent are recorded before the Arc checks, so they stay in the
                // output even when a later check returns early.
                output.FoundDeviceIds.AddRange(foundArcDeviceIds);
                output.ArcPresent = true;
                DetectWithArc(output, availableDevices);
            }
            else
            {
                DetectWithoutArc(output, availableDevices, oemName);
            }
            
        }

        /// <summary>
        /// Sets at most one message; when the driver is loaded and ReBar is both supported and
        /// enabled, no message is set.
        /// </summary>
        private void DetectWithArc(ArcOutput output, AvailableDevices availableDevices)
        {

            Os os = new Os();
            if (!os.IsCompatible())
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.ArcOsNotCompatible;
                return;
            }

            IntelGraphicsDriver graphicsDriver = new IntelGraphicsDriver();
            // The return value tells whether the driver answered, and the two flags are read only
            // in that case.
            bool driverLoaded = graphicsDriver.CheckResizableBarStatus(out bool isReBarSupported, out bool isReBarEnabled, out int driverErrorCode);
            if (driverLoaded == true)
            {
                if (!isReBarSupported)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcResizableBarNotSupported;
                    return;
                }

                // Support is checked before enablement, so a system without support gets the
                // not-supported message rather than the not-enabled one.
                if(!isReBarEnabled)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcResizableBarNotEnabled;
                    return;
                }
            }
            else
            {
                // When the driver cannot be queried, a non-UEFI boot gets its own message; in UEFI
                // mode the failure is reported as a generic ReBar check error.
                Firmware firmware = new Firmware();
                if (!firmware.IsRunningInUefiMode())
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcNotRunningInUefiMode;
                    return;
                }
                else
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcCheckResizableBarError;
                    return;
                }
            }
        }

        private void DetectWithoutArc(ArcOutput output, AvailableDevices availableDevices, string oemName)
        {
            FormFactor formFactor = new FormFactor();
            // A mobile system only sets the flag; no message is shown.
            if (formFactor.IsMobile())
            {
                output.IsMobileFormFactor = true;
                return;
            }

            Processor processor = new Processor(Config);
            bool isIntelProcessor = processor.IsIntelProcessor(out string vendor, out string brand, out int family, out int model);
            // The vendor is recorded before the Intel check, so it appears in the output even for
            // other vendors.
            output.ProcessorVendor = vendor;
            if (!isIntelProcessor)
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.CheckAmdPlatform;
                return;
            }


            Chipset chipset = new Chipset(Config, availableDevices);
            // 12th-gen chipsets are reported as Arc-ready before any OEM data is consulted.
            if (chipset.Is12thGenChipset(out List<ChipsetDeviceConfig> matched12thGenChipsetDevices))
            {
                output.ChipsetDevices = matched12thGenChipsetDevices.Select(o => (o.Description)).ToList();
                output.ShowMessage = true;
                output.MessageId = MessageIds.IntelArcReady;
                return;
            }

            Config.OemCompatibilityConfig oemCompatibilityConfig = null;
            if (!string.IsNullOrWhiteSpace(oemName))
            {
                // The name match ignores case; SingleOrDefault returns null when nothing matches
                // and throws if two entries share the name.
                oemCompatibilityConfig = Config.OemCompatibility.SingleOrDefault(o => string.Compare(o.Name, oemName, true) == 0);
            }

            if (!chipset.IsSupportedChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices, out string chipsetSeries, out bool isDesktop))
            {
                // An unsupported chipset ends the check with no message and with ChipsetDevices
                // left unset.
                return;
            }
            output.ChipsetDevices = matchedChipsetDevices.Select(o => (o.Description)).ToList();

            // A non-desktop chipset keeps its device list but gets no message.
            if (!isDesktop)
            {
                return;
            }

            if (oemCompatibilityConfig != null
                && !string.IsNullOrWhiteSpace(chipsetSeries))
            {
                // The series match also ignores case; when no series entry matches, the ?. yields
                // null and control falls through to the generic platform error.
                Config.ReBarSupported? reBarSupported = oemCompatibilityConfig.ChipsetCompatibility.SingleOrDefault(o => string.Compare(o.Series, chipsetSeries, true) == 0)?.ReBarSupported;
                if (reBarSupported != null)
                {
                    switch ((Config.ReBarSupported)reBarSupported)
                    {
                        // Never only leaves the switch, unlike the other cases, so it ends in the
                        // generic platform error below.
                        case Config.ReBarSupported.Never:
                            break;
                        case Config.ReBarSupported.No:
                            output.ShowMessage = true;
                            output.MessageId = MessageIds.PlatformFwWithoutReBar;
                            return;
                        case Config.ReBarSupported.Partial:
                            output.ShowMessage = true;
                            output.MessageId = MessageIds.PlatformFwOnOdm;
                            return;
                        case Config.ReBarSupported.Yes:
                            output.ShowMessage = true;
                            output.MessageId = MessageIds.PlatformFwUpdateAvailable;
                            return;
                    }
                }
            }

            // Reached when there is no OEM entry, no chipset series, no matching series entry, or
            // the series is marked Never.
            output.ShowMessage = true;
            output.MessageId = MessageIds.CheckPlatformError;
        }
    }
}
