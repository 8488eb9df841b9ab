using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Network;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Models;
using System.Collections.Generic;
using System.Linq;
using AutoCheckScanController = BelleZo.Controllers.AutoCheckScanController;

namespace BelleZo.Controllers.Flow
{
    /// <summary>
    /// Handles high level scan/check process
    /// </summary>
    public class ScanFlowController : LoggingBaseClass
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScanFlowController"/> class.
        /// </summary>
        public ScanFlowController(CachedSettingsController cachedSettings, uint telemetrySessionId)
        {
            _telemetrySessionId = telemetrySessionId;
            _cachedSettings = cachedSettings;
        }

        /// <summary>
        /// Entry point of the High-Level scan flow
        /// </summary>
        /// <param name="userLanguage">Language detected on the user's machine</param>
        /// <returns></returns>
        public DetectionResult Scan(UserLanguage userLanguage, bool userInitiated = true)
        {
            TraceMethodStart($"userInitiated: {userInitiated}, userLanguage: {userLanguage}");

            // Scan opens its own telemetry session, but the events below are recorded under the
            // session id passed to the constructor. This local id only brackets the call.
            uint telemetrySessionId = Telemetry.BeginSession(TelemetrySessionName.Scan);

            try
            {
                // Begin by downloading the content that is downloadable in case this is a force download. 
                DetectionResult detectionResult = ScanDownloadOnly(userLanguage, userInitiated);

                // Build our inventory
                var systemInventoryController = new SystemInventoryController(_systemInformation, 
                    detectionResult.IsIntelSystem ? (uint?)detectionResult.IntelSystemId : null, _telemetrySessionId);
                // If population fails, the download-only result is still returned with
                // SystemInventory left unset.
                if (systemInventoryController.PopulateInventory())
                {
                    // Only Driver entries are passed on; Software, Bios and CustomOptaneRst
                    // entries are left out of the inventory additions.
                    systemInventoryController.AddMissingProducts(detectionResult.AvailableSoftware.Where(software =>
                        software.Type == AvailableSoftwareType.Driver).ToList());
                    // Cleanup runs after AddMissingProducts, so it also sees the products just
                    // added.
                    systemInventoryController.InventoryCleanup();

                    detectionResult.SystemInventory = systemInventoryController.SystemInventory;

                    // Generate our system report and save path to detection result
                    var systemReportController = new SystemReportController(_cachedSettings, _telemetrySessionId);
                    var systemReportPath = systemReportController.GenerateReport(detectionResult.SystemInventory, userLanguage, SystemReportOutputType.Html);
                    // A null path leaves SystemInventoryReportPath at its default, and the scan
                    // result is still returned.
                    if (systemReportPath != null)
                    {
                        detectionResult.SystemInventoryReportPath = systemReportPath;
                    }
                    else
                    {
                        Logging.TraceError("Error generating System Report", GetType());
                    }
                }
                else
                {
                    Logging.TraceError("Error populating System Inventory", GetType());
                    Telemetry.RecordEvent(_telemetrySessionId, TelemetryEvent.ScanFailed, TelemetryEventDetail.ReasonCode, new TelemetryScanFailureKind(TelemetryScanFailureKindEnum.ErrorPopulatingSystemInventory));
                }

                TraceMethodEnd();
                return detectionResult;
            }
            finally
            {
                // Exceptions are not caught here. The finally block only ensures the session is
                // ended before they propagate.
                Telemetry.EndSession(telemetrySessionId);
            }
        }

        /// <summary>
        /// Perform scan, but only download any content that is available (or forced to download). 
        /// Used for download-only cases
        /// </summary>
        /// <param name="userLanguage">Language detected on the user's machine</param>
        /// <returns></returns>
        public DetectionResult ScanDownloadOnly(UserLanguage userLanguage, bool userInitiated = true)
        {
            uint telemetrySessionId = Telemetry.BeginSession(TelemetrySessionName.ScanDownloadOnly);
           
            try
            {
                DetectionResult detectionResult = new DetectionResult();
                VersionDetectionController versionDetection = new VersionDetectionController(_telemetrySessionId);
                AvailableSoftwareController availableSoftwareController = new AvailableSoftwareController(_telemetrySessionId)
                {
                    Devices = new DeviceController(_telemetrySessionId),
                    CachedSettings = _cachedSettings,
                    VersionDetection = versionDetection,
                    SystemInformation = new SystemInformationController()
                };
                // This one SystemInformationController instance is handed to the OS and record
                // controllers below and later to the inventory in Scan.
                _systemInformation = availableSoftwareController.SystemInformation; // share singleton instance
                DsaConfigurationController dsaConfigurationController = new DsaConfigurationController();
                availableSoftwareController.DownloadCenterOperatingSystem = new DownloadCenterOperatingSystemController(dsaConfigurationController, availableSoftwareController.SystemInformation, _telemetrySessionId);

                DownloadCenterSourceController downloadCenterSourceController = new DownloadCenterSourceController(_cachedSettings.GetSourceEnvironment());
                availableSoftwareController.DownloadCenterRecord = new DownloadCenterRecordController(downloadCenterSourceController, availableSoftwareController.SystemInformation);

                // The same source controller serves both record lookups and product lookups.
                availableSoftwareController.ProductLookupSource = downloadCenterSourceController; // Today we are always using the download center for product lookup source

                detectionResult.AvailableSoftware = availableSoftwareController.GetAvailableSoftware(userLanguage, userInitiated, out DownloadCenterOperatingSystem operatingSystem, out uint? intelSystemId);
                detectionResult.OperatingSystem = operatingSystem;
                // A null id gives IsIntelSystem false and IntelSystemId 0, so callers must test
                // IsIntelSystem rather than treat 0 as an id.
                detectionResult.IsIntelSystem = intelSystemId.HasValue;
                detectionResult.IntelSystemId = intelSystemId.GetValueOrDefault();

                // set auto update flags
                AutoCheckScanController autoCheckScanController = new AutoCheckScanController(DsaApp.Settings);
                // UpdatesAvailable is read here, so AvailableSoftware must already be assigned.
                autoCheckScanController.SetAutoDetectDetails(detectionResult.UpdatesAvailable, userInitiated);

                return detectionResult;

            }
            finally
            {
                Telemetry.EndSession(telemetrySessionId);
            }
        }

        // Used to get the last scan results.  Used on startup, after language change and after cancel
        public UiData GetScanResults(UserLanguage userLanguage)
        {
            // This reads persisted results through the PersistentSession singleton. No scan is
            // run.
            return PersistentSession.GetInstance().GetResults(userLanguage, DsaApp.Settings);
        }

        // Used to get the last scan results after a refresh.
        public UiData GetScanResultsRefresh(UserLanguage userLanguage)
        {
            return PersistentSession.GetInstance().GetResultsRefresh(userLanguage, DsaApp.Settings);
        }
        
        // Used to get the last scan results after an install
        public UiData GetScanResultsAfterInstall(UserLanguage userLanguage)
        {
            return PersistentSession.GetInstance().GetResultsAfterInstall(userLanguage, DsaApp.Settings);
        }

        private readonly uint _telemetrySessionId;
        private readonly CachedSettingsController _cachedSettings;
        /// <summary>
        /// Not readonly because every ScanDownloadOnly call reassigns it. It stays null until the
        /// first call.
        /// </summary>
        private ISystemInformation _systemInformation;
    }
}
