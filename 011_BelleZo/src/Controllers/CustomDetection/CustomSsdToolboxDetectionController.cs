using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Models;
using BelleZo.Interfaces;
using Intel.DSA.CommonCore.Controllers;
using System;

namespace BelleZo.Controllers.CustomDetection
{
    /// <summary>
    /// Matches system SCSI devices against drive detect and firmware mapping data to build the list
    /// of Intel SSDs with their firmware status.
    /// </summary>
    public class CustomSsdToolboxDetectionController : LoggingBaseClass
    {
        public BelleZo.Interfaces.ISystemInformation SystemInformation { get; set; }

        public BelleZo.Interfaces.ISsdFirmwareConfiguration SsdToolboxConfiguration { get; set; }

        /// <summary>
        /// Both configuration documents are loaded once per call, before the device loop. Only
        /// devices whose vendor starts with "intel" and whose model has at least one drive detect
        /// entry are returned; all others are dropped without a trace.
        /// </summary>
        public async Task<List<DetectedIntelSsd>> DetectIntelSsds(SsdToolboxConfiguration ssdToolboxConfiguration, IReadOnlyCollection<Device> scsiDevices)
        {
            // The injected dependencies and the argument are checked up front, so a missing one
            // fails before any download starts.
            if (this.SystemInformation == null)
                throw new Exception("SystemInformation not configured");

            if (this.SsdToolboxConfiguration == null)
                throw new Exception("SsdToolboxConfiguration not configured");

            if (ssdToolboxConfiguration == null)
                throw new Exception("No SSD Toolbox configuration");

            this.TraceMethodStart("Processing " + scsiDevices.Count + " devices", nameof(this.DetectIntelSsds));

            // The step 1 Drive Detect has a series of drive model names that are used to group the pool of SSD Toolbox specific drive data
            // which has a more robust description for marketing / sales.
            // The step 2 Firmware Mapping has a series of module names that can be matched to Drive Detect models.

            // i.e. If the system has a SSD drive installed, match the drive's MODEL to what Drive Detect specifies to get the Module name.
            // From here the module names are used to find the mappings from Firmware Mapping.

            var detectedIntelSsds = new List<DetectedIntelSsd>();

            var ssdDriveData = await this.SsdToolboxConfiguration.GetDriveData(ssdToolboxConfiguration);
            var ssdDriveFirmware = await this.SsdToolboxConfiguration.GetFirmwareMap(ssdToolboxConfiguration);

            foreach (var device in scsiDevices)
            {
                var intelSsd = new DetectedIntelSsd() { Device = device };

                // DeviceName must be set before GetVendor and GetModel run, because NVMe devices
                // take their vendor and model from it.
                intelSsd.DeviceName = this.SystemInformation.GetDiskDriveCaption(device.DeviceId) ?? device.Name;

                var vendor = intelSsd.GetVendor();
                if (this.IsIntel(vendor))
                {
                    // sometimes there are multiple drives with the same model name but 
                    // they have different config ids. Use the first one if config
                    // id is missing
                    var ssdDrives = ssdDriveData.GetDrives(intelSsd.GetModel());
                    if (ssdDrives != null && ssdDrives.Count > 0)
                    {
                        if (ssdDrives.Count == 1)
                        {
                            //Only one match, populate the device info and set the firmware information

                            var ssdDrive = ssdDrives.First();

                            intelSsd.DeviceNameDisplay = ssdDrive.ModelMarketingName ?? intelSsd.DeviceName;

                            intelSsd.IsIntelOem = ssdDrive.IsIntelOem();

                            // Only Generic OEM drives get firmware versions; other OEM drives keep
                            // null versions, so IsFirmwareOutOfDate returns null for them.
                            if (intelSsd.IsIntelOem)
                            {
                                intelSsd.InstalledFirmwareVersion = this.SystemInformation.GetDiskDriveFirmwareVersion(device.DeviceId);
                                intelSsd.AvailableFirmwareVersion = ssdDriveFirmware.GetLatestVersion(ssdDrive.ProductModuleName, ssdDrive.ConfigId, intelSsd.InstalledFirmwareVersion);
                                intelSsd.SupportedFirmwareUpdates = ssdDriveFirmware.GetSupportedUpdates(ssdDrive.ProductModuleName, ssdDrive.ConfigId);
                            }
                        }
                        else
                        {
                            //Multiple matches, we have to take the firmware version into account

                            var installedVersion = this.SystemInformation.GetDiskDriveFirmwareVersion(device.DeviceId);

                            SsdDrive foundSsdDrive;
                            // With several entries, the first one whose firmware map recognises
                            // the installed version decides which product this is. Supported
                            // updates still list every candidate.
                            intelSsd.AvailableFirmwareVersion = ssdDriveFirmware.GetLatestVersion(ssdDrives, installedVersion, out foundSsdDrive);
                            intelSsd.SupportedFirmwareUpdates = ssdDriveFirmware.GetSupportedUpdates(ssdDrives);
                            if (foundSsdDrive != null)
                            {
                                // found an exact match to a distinct user visible product

                                intelSsd.DeviceNameDisplay = foundSsdDrive.ModelMarketingName ?? intelSsd.DeviceName;
                                intelSsd.IsIntelOem = foundSsdDrive.IsIntelOem();

                                if (intelSsd.IsIntelOem)
                                {
                                    // AvailableFirmwareVersion is already set above, whether or
                                    // not the drive is Generic OEM.
                                    intelSsd.InstalledFirmwareVersion = installedVersion;
                                }
                            }
                            else
                            {
                                // send back the first Drive Detect information we found
                                var ssdDrive = ssdDrives.First();
                                // No entry recognised the installed version, so
                                // AvailableFirmwareVersion and InstalledFirmwareVersion stay null.
                                intelSsd.DeviceNameDisplay = ssdDrive.ModelMarketingName ?? intelSsd.DeviceName;
                                intelSsd.IsIntelOem = ssdDrive.IsIntelOem();
                            }
                        }

                        detectedIntelSsds.Add(intelSsd);
                    }
                }
            }

            this.TraceMethodEnd("Found " + detectedIntelSsds.Count + " Intel SSDs", nameof(this.DetectIntelSsds));

            return detectedIntelSsds;
        }

        public bool IsIntel(string vendor)
        {
            // The vendor must start with "intel", ignoring case. The "INTEL" that GetVendor
            // returns for NVMe drives also matches.
            return vendor != null && vendor.IndexOf("intel", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
