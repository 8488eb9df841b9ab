/*
 * Fills driver, program and Optane/RST lists and the SSD Toolbox and BIOS slots from one record
 * source; callers await a Populate method, then read the getters. Each record lands in at most one
 * place, tested in a fixed order, so a record with both a BIOS component and a GUID-detected one
 * counts only as BIOS. Nothing here clears the lists, so every populate adds to what earlier ones
 * added, while the two slots keep the last matching record. The list getters return read-only
 * wrappers over the live lists, so later populates show through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Sorts the download center's records for this computer's operating system into the configurations a session
    /// matches: drivers (detected by hardware id), programs (by installer GUID), Optane/RST (custom detection of a
    /// RAID/storage component), the SSD Toolbox (a record with drive_detect.xml) and, on an Intel system, its BIOS.
    /// </summary>
    public class SoftwareConfigurationController : LoggingBaseClass
    {
        private readonly IDownloadCenterRecordSource _downloadCenterRecordSource;
        private readonly List<SoftwareConfiguration> _driverConfigurations = new List<SoftwareConfiguration>();
        private readonly List<SoftwareConfiguration> _programConfigurations = new List<SoftwareConfiguration>();
        private readonly List<SoftwareConfiguration> _optaneRstConfigurations = new List<SoftwareConfiguration>();
        /// <summary>
        /// Stays null until a record with drive_detect.xml is seen.
        /// </summary>
        private SsdToolboxConfiguration _ssdToolboxConfiguration;
        /// <summary>
        /// Only set by PopulateIntelSystemConfigurations, so it stays null after plain
        /// PopulateConfigurations calls.
        /// </summary>
        private SoftwareConfiguration _biosConfiguration;

        public SoftwareConfigurationController(IDownloadCenterRecordSource downloadCenterRecordSource, ISystemInformation systemInformation)
        {
            _downloadCenterRecordSource = downloadCenterRecordSource;
        }

        public async Task PopulateConfigurations(uint operatingSystemId, UserLanguage userLanguage)
        {
            // Passing false makes Populate skip IntelSystemOnly records and drop BIOS records.
            Populate(await _downloadCenterRecordSource.GetRecords(operatingSystemId, userLanguage), operatingSystemId, false);
        }

        public async Task PopulateIntelSystemConfigurations(uint intelSystemId, uint operatingSystemId, UserLanguage userLanguage)
        {
            Populate(await _downloadCenterRecordSource.GetIntelSystemRecords(intelSystemId, operatingSystemId, userLanguage), operatingSystemId, true);
        }

        public ReadOnlyCollection<SoftwareConfiguration> GetDriverConfigurations()
        {
            return _driverConfigurations.AsReadOnly();
        }

        public ReadOnlyCollection<SoftwareConfiguration> GetProgramConfigurations()
        {
            return _programConfigurations.AsReadOnly();
        }

        public ReadOnlyCollection<SoftwareConfiguration> GetOptaneRstConfigurations()
        {
            return _optaneRstConfigurations.AsReadOnly();
        }

        public SsdToolboxConfiguration GetSsdToolboxConfiguration()
        {
            return _ssdToolboxConfiguration;
        }

        public SoftwareConfiguration GetBiosConfiguration()
        {
            return _biosConfiguration;
        }

        private void Populate(List<SoftwareConfiguration> records, uint operatingSystemId, bool isIntelSystem)
        {
            foreach (var record in records)
            {
                if (record.IntelSystemOnly && !isIntelSystem)
                {
                    continue;
                }

                // This test runs before a SoftwareConfiguration is built, so the SSD Toolbox
                // record never reaches the file and component checks or the other lists.
                if (record.Files.Any(f => "drive_detect.xml".Equals(f.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    _ssdToolboxConfiguration = new SsdToolboxConfiguration(record, operatingSystemId);
                    continue;
                }

                var configuration = new SoftwareConfiguration(record, operatingSystemId);
                // A record with no picked file or no components for this OS is logged and dropped
                // instead of sorted.
                if (configuration.PickedFile == null || configuration.Components.Count == 0)
                {
                    Logging.TraceInformation($"Skipped record {record.Id}: no file or component for OS {operatingSystemId}", GetType(), nameof(Populate));
                }
                else if (configuration.Components.Any(c => c.Category == ComponentCategory.BIOS))
                {
                    // On a non-Intel system the field keeps its old value, so the BIOS record is
                    // dropped rather than falling through to the driver list.
                    _biosConfiguration = isIntelSystem ? configuration : _biosConfiguration;
                }
                else if (configuration.Components.Any(c => c.Category == ComponentCategory.RAID && c.DetectionType == DetectionType.Custom))
                {
                    _optaneRstConfigurations.Add(configuration);
                }
                else if (configuration.Components.Any(c => c.DetectionType == DetectionType.Guid))
                {
                    _programConfigurations.Add(configuration);
                }
                else
                {
                    // The fallback for every record left over, whatever detection its components
                    // use.
                    _driverConfigurations.Add(configuration);
                }
            }
        }
    }
}
