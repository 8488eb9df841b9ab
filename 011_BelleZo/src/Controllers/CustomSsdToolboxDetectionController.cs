/*
 * Builds the list of SCSI devices that pass a vendor-prefix check and match an entry in the drive
 * catalogue. Each match gets a display name, an OEM flag and, for OEM drives, installed and
 * available firmware versions. The drive catalogue and firmware map are loaded once per call
 * through SsdToolboxConfiguration, and each device is then looked up in memory by its model.
 * Devices with one catalogue entry use it directly, while devices with several entries are
 * resolved by the installed firmware version. Devices that fail the vendor check or have no
 * catalogue entry are left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using BelleZo.Interfaces;
using BelleZo.Models;
using System.Threading.Tasks;

namespace BelleZo.Controllers
{
    public class CustomSsdToolboxDetectionController : LoggingBaseClass
    {
        /// <summary>
        /// Injected dependency: it must be assigned before DetectIntelSsds runs, or that method
        /// throws before touching any device.
        /// </summary>
        public ISystemInformation SystemInformation { get; set; }
        public ISsdFirmwareConfiguration SsdToolboxConfiguration { get; set; }

        /// <summary>
        ///     This will detect which of the given devices are Intel SSDs
        /// </summary>
        /// <param name="ssdToolboxConfiguration"></param>
        /// <param name="scsiDevices"></param>
        /// <returns></returns>
        public async Task<List<DetectedIntelSsd>> DetectIntelSsds(SsdToolboxConfiguration ssdToolboxConfiguration, IReadOnlyCollection<Device> scsiDevices)
        {
            if (SystemInformation == null)
            {
                throw new Exception("SystemInformation not configured");
            }

            if (SsdToolboxConfiguration == null)
            {
                throw new Exception("SsdToolboxConfiguration not configured");
            }

            if (ssdToolboxConfiguration == null)
            {
                throw new Exception("No SSD Toolbox configuration");
            }

            // scsiDevices must not be null, because its Count is read here before the loop.
            TraceMethodStart(string.Format("Processing {0} devices", scsiDevices.Count));
            var detectedIntelSsds = new List<DetectedIntelSsd>();
            // Both XML-backed lookups are awaited once, before the loop, so every device is
            // matched against the same in-memory snapshot.
            SsdDriveData ssdDriveData = await SsdToolboxConfiguration.GetDriveData(ssdToolboxConfiguration);
            SsdDriveFirmwareData ssdDriveFirmwareData = await SsdToolboxConfiguration.GetFirmwareMap(ssdToolboxConfiguration);

            foreach (Device device in scsiDevices)
            {
                var detectedIntelSsd = new DetectedIntelSsd { Device = device };

                // The caption is stored before GetVendor and GetModel are called on
                // detectedIntelSsd, and it is the fallback display name below.
                detectedIntelSsd.DeviceName = SystemInformation.GetDiskDriveCaption(device.DeviceId);

                if (IsIntel(detectedIntelSsd.GetVendor()))
                {
                    var drives = ssdDriveData.GetDrives(detectedIntelSsd.GetModel());
                    if (drives != null && drives.Count > 0)
                    {
                        // With exactly one catalogue entry no disambiguation is needed, and
                        // firmware fields are filled only when that entry is an OEM drive.
                        if (drives.Count == 1)
                        {
                            var drive = drives.First();
                            // A null marketing name falls back to the caption read from the
                            // system.
                            detectedIntelSsd.DeviceNameDisplay = drive.ModelMarketingName ?? detectedIntelSsd.DeviceName;
                            detectedIntelSsd.IsIntelOem = drive.IsIntelOem();
                            if (detectedIntelSsd.IsIntelOem)
                            {
                                detectedIntelSsd.InstalledFirmwareVersion = SystemInformation.GetDiskDriveFirmwareVersion(device.DeviceId);
                                // The latest version is looked up by module name and config id,
                                // and the installed version is passed in so the lookup can take it
                                // into account.
                                detectedIntelSsd.AvailableFirmwareVersion = ssdDriveFirmwareData
                                    .GetLatestVersion(drive.ProductModuleName, drive.ConfigId, detectedIntelSsd.InstalledFirmwareVersion);
                                detectedIntelSsd.SupportedFirmwareUpdates = ssdDriveFirmwareData.GetSupportedUpdates(drive.ProductModuleName, drive.ConfigId);
                            }
                        }
                        else
                        {
                            // Several catalogue entries share this model, so the installed
                            // firmware is read first and GetLatestVersion reports through drive
                            // which entry it matched.
                            var installed = SystemInformation.GetDiskDriveFirmwareVersion(device.DeviceId);
                            SsdDrive drive;
                            detectedIntelSsd.AvailableFirmwareVersion = ssdDriveFirmwareData.GetLatestVersion(drives, installed, out drive);
                            // Supported updates are gathered from all candidate entries, not just
                            // the one that matched.
                            detectedIntelSsd.SupportedFirmwareUpdates = ssdDriveFirmwareData.GetSupportedUpdates(drives);

                            // When no entry matched, the first candidate supplies the name and OEM
                            // flag, and InstalledFirmwareVersion stays unset even for OEM drives.
                            if (drive != null)
                            {
                                detectedIntelSsd.DeviceNameDisplay = drive.ModelMarketingName ?? detectedIntelSsd.DeviceName;
                                detectedIntelSsd.IsIntelOem = drive.IsIntelOem();
                                if (detectedIntelSsd.IsIntelOem)
                                {
                                    detectedIntelSsd.InstalledFirmwareVersion = installed;
                                }
                            }
                            else
                            {
                                drive = drives.First();
                                detectedIntelSsd.DeviceNameDisplay = drive.ModelMarketingName ?? detectedIntelSsd.DeviceName;
                                detectedIntelSsd.IsIntelOem = drive.IsIntelOem();
                            }
                        }

                        // A device is added only after a non-empty catalogue lookup, so
                        // vendor-matching devices with unknown models are not returned.
                        detectedIntelSsds.Add(detectedIntelSsd);
                    }
                }
            }
            TraceMethodEnd(string.Format("Found {0} Intel SSDs", detectedIntelSsds.Count));
            return detectedIntelSsds;
        }

        /// <summary>
        /// Returns true only when the vendor string begins with the expected name, ignoring case,
        /// and returns false for null. A vendor with a leading space gives IndexOf 1, so it fails.
        /// </summary>
        public bool IsIntel(string vendor)
        {
            return (vendor != null && (vendor.IndexOf("intel", StringComparison.InvariantCultureIgnoreCase) == 0));
        }
    }
}
