/*
 * Builds and refreshes a scan session: it reads the hardware, the system inventory and the remote
 * configuration records, matches them against each other, and stores devices, inventory, available
 * updates and display components in the shared SessionController. Populate or Update may run once
 * per instance. Each first resolves the system identifier, then GetData runs four background
 * subtasks whose results are kept in fields. SetSessionDataFromTasks copies changed results into
 * the session, and PopulateResults derives updates and components from what the session now holds.
 * A subtask is skipped when its last-update timestamp in the session is recent enough, so repeated
 * scans reuse earlier data, and the session state moves from Scanning to Ready or Error.
 */
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Flow;
using BelleZo.Controllers.Network;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using BelleZo.Interfaces;
using BelleZo.Models;
using BelleZo.Helpers;
using static Intel.DSA.CommonCore.Global;
using DSACommonHelpers = Intel.DSA.CommonCore.Helpers.Common;
using ComponentType = Intel.DSA.CommonCore.Models.ManifestTypes.ComponentType;
using ManifestComponent = BelleZo.Models.SoftwareConfigurationComponent;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using ComponentCategory = BelleZo.Models.ComponentCategory;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Single-use controller: the _invoked flag makes a second Populate or Update call throw, so
    /// each scan needs a new instance. The subtask result fields are filled by GetData and read by
    /// every later step.
    /// </summary>
    public class PopulateSessionController : LoggingBaseClass
    {
        /// <summary>
        /// Shared session store. Every result of this controller is written through its setters,
        /// and later scans read their freshness timestamps back from it.
        /// </summary>
        private readonly SessionController _sessionController;
        /// <summary>
        /// Telemetry session opened in the constructor and passed to the device, version-detection,
        /// inventory and report controllers, so their events are grouped under one session.
        /// </summary>
        private readonly uint _telemetrySessionId;

        /// <summary>
        /// Set by the first Populate or Update call. It is checked before any state change, so a
        /// second call throws without touching the session.
        /// </summary>
        private bool _invoked = false;

        /// <summary>
        /// Results of the four GetData subtasks. They stay null until GetData runs; after that
        /// CommonPopulate, SetSessionDataFromTasks and PopulateResults read them.
        /// </summary>
        private PopulateSessionSubtaskResult _populateDevicesResult = null;
        private PopulateSessionSubtaskResult _populateScsiDevicesResult = null;
        private PopulateSessionSubtaskResult _populateSystemInventoryResult = null;
        private PopulateSessionSubtaskResult _populateDownloadCenterUpdateResult = null;
        /// <summary>
        /// Taken at the start of Populate or Update and stored as the last-check and last-update
        /// time, so the stored times reflect when the scan began rather than when it ended.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Wires default implementations into the settable properties. One
        /// DownloadCenterSourceController instance serves as both DownloadCenterSource and
        /// ProductLookupSource, and its environment comes from the session.
        /// </summary>
        public PopulateSessionController(SessionController sessionController)
        {
            _telemetrySessionId = Global.Telemetry.BeginSession(TelemetrySessionName.PopulateSession);

            _sessionController = sessionController;

            SystemInformation = new SystemInformationController();

            var downloadCenterSourceController = new DownloadCenterSourceController(_sessionController.GetSourceEnvironment());
            DownloadCenterSource = downloadCenterSourceController;
            ProductLookupSource = downloadCenterSourceController;

            Device = new DeviceController(_telemetrySessionId);

            VersionDetection = new VersionDetectionController(_telemetrySessionId);

            Time = new Time();

            Settings = DsaApp.Settings;
        }

        /// <summary>
        /// First scan: matches the operating system, resolves the system identifier, then runs the
        /// shared population path with initialPopulate true, so any subtask failure ends in the
        /// Error state.
        /// </summary>
        public async Task<bool> Populate(ISettings settings)
        {
            // The guard runs before SetState, so a repeated call leaves the session state
            // unchanged.
            if (_invoked)
                throw new Exception("Can only call Populate or Update once");
            _invoked = true;

            _sessionController.SetState(SessionState.Scanning);

            // A ConfigurationController built from the passed settings drives the operating system
            // lookup. When no record matches, the method returns false and the state is left at
            // Scanning.
            var downloadCenterOperatingSystemController = new DownloadCenterOperatingSystemController(new ConfigurationController(settings), SystemInformation, _telemetrySessionId);
            var matchedOs = downloadCenterOperatingSystemController.GetDownloadCenterOs();
            if (matchedOs == null)
                return false;

            // The matched operating system must be stored before GetData, because the
            // configurations subtask reads its Id from the session.
            _sessionController.SetOperatingSystem(matchedOs);

            _startTime = Time.UtcNow;

            // Awaited before GetData, so the identifier stored here is the one the inventory and
            // configuration subtasks read from the session.
            var isIntelSystemIdTask = await StartIsIntelSystemTask(_sessionController, SystemInformation, ProductLookupSource, _startTime);
            // A changed identifier is stored. A failed lookup keeps the previous identifier and
            // does not record the check time, so the next scan retries instead of waiting a day.
            if (isIntelSystemIdTask.Success && isIntelSystemIdTask.IsChanged())
                _sessionController.SetIntelSystemId((uint?)isIntelSystemIdTask.Data);
            if (isIntelSystemIdTask.Success)
                _sessionController.SetLastIntelSystemIdCheck(_startTime);

            return await CommonPopulate(true, settings);
        }

        /// <summary>
        /// Refresh of a session that already went through Populate. Unlike Populate, a failed or
        /// changed identifier lookup stops with the Error state, and failures inside the shared
        /// path leave the session Ready with its earlier data.
        /// </summary>
        public async Task<bool> Update(ISettings settings)
        {
            if (_invoked)
                throw new Exception("Can only call Populate or Update once");
            _invoked = true;

            // The operating system stored by Populate is required, since the configurations
            // subtask reads its Id.
            if (_sessionController.GetOperatingSystem() == null)
                throw new Exception("Can't update before populate");

            _sessionController.SetState(SessionState.Scanning);

            _startTime = Time.UtcNow;

            var isIntelSystemIdTask = await StartIsIntelSystemTask(_sessionController, SystemInformation, ProductLookupSource, _startTime);
            // A skipped lookup (within a day of the last check) goes straight to the shared path
            // without touching the stored identifier.
            if (!isIntelSystemIdTask.Skipped)
            {
                if (!isIntelSystemIdTask.Success)
                {
                    _sessionController.SetState(SessionState.Error);
                    return false;
                }
                // A changed identifier also ends in Error and is not stored, so the session keeps
                // its earlier identifier and data.
                if (isIntelSystemIdTask.Success && isIntelSystemIdTask.IsChanged())
                {
                    _sessionController.SetState(SessionState.Error);
                    return false;
                }
                // Reached only when the lookup succeeded and returned the same identifier; the
                // check time is then moved forward.
                if (isIntelSystemIdTask.Success)
                    _sessionController.SetLastIntelSystemIdCheck(_startTime);
            }

            return await CommonPopulate(false, settings);
        }

        /// <summary>
        /// Runs the four subtasks. On a failure it records backdated timestamps and stops;
        /// otherwise it copies fresh data into the session and rebuilds updates and components when
        /// anything changed. Returns false on any subtask failure and true otherwise, including
        /// when every subtask was skipped.
        /// </summary>
        private async Task<bool> CommonPopulate(bool initialPopulate, ISettings settings)
        {
            // GetData blocks until all four subtasks finish and fills the result fields, so all of
            // them are non-null in both branches below.
            if (!GetData())
            {
                // After a failure of any computer-data subtask, the stored time is set to one day
                // minus fifteen minutes ago, so the one-day freshness check skips computer data
                // for only fifteen more minutes. Example: a failure at 12:00 stores 12:15 of the
                // previous day; a scan at 12:10 finds 12:15 > 12:10 and skips, while one at 12:20
                // runs again.
                if (!_populateDevicesResult.Success || !_populateScsiDevicesResult.Success || !_populateSystemInventoryResult.Success)
                    _sessionController.SetLastComputerDataUpdate(DateTime.UtcNow.AddDays(-1).AddMinutes(15));
                else if (!_populateDevicesResult.Skipped)
                    _sessionController.SetLastComputerDataUpdate(_startTime);

                // Telemetry runs fire-and-forget on the thread pool and swallows every exception.
                // It reads the device lists already held by the session, since this path does not
                // replace them.
                if ((_populateDevicesResult.Success && !_populateDevicesResult.Skipped)
                    || (_populateScsiDevicesResult.Success && !_populateScsiDevicesResult.Skipped))
                    Task.Run(() =>
                    {
                        // Record device info to telemetry
                        try
                        {
                            var devices = new List<Device>(_sessionController.GetDevices());
                            // Non-production builds add the SCSI devices to the list that is
                            // logged and recorded.
                            if (!DSACommonHelpers.IsProdBuild())
                                devices.AddRange(_sessionController.GetScsiDevices());

                            var readOnlyDevices = new ReadOnlyCollection<Device>(devices);
                            DeviceController.LogDevices(readOnlyDevices);
                            DeviceController.RecordDevices(readOnlyDevices);
                        } catch {}
                    });

                // The configurations subtask uses a one-hour window, so the same fifteen-minute
                // backdating gives no skip. A failure at 12:00 stores 12:15 of the previous day;
                // adding one hour gives 13:15 of the previous day, which is already past, so the
                // next scan queries again.
                if (!_populateDownloadCenterUpdateResult.Success)
                    _sessionController.SetLastDownloadCenterDataUpdate(DateTime.UtcNow.AddDays(-1).AddMinutes(15));
                else if (!_populateDownloadCenterUpdateResult.Skipped)
                    _sessionController.SetLastDownloadCenterDataUpdate(_startTime);

                // A first scan ends in Error. A refresh ends in Ready, with the session still
                // holding data from earlier scans.
                if (initialPopulate)
                    _sessionController.SetState(SessionState.Error);
                else
                    _sessionController.SetState(SessionState.Ready);
                return false;
            }

            // PopulateResults and the follow-up steps run only when at least one subtask produced
            // new data. Otherwise the earlier updates and components stay in the session
            // unchanged.
            if (SetSessionDataFromTasks(settings))
            {
                // Reads devices and configurations through the session getters, so it must run
                // after SetSessionDataFromTasks has stored them.
                await PopulateResults();

                // The update count is taken after PopulateResults has replaced the session's
                // update list, so it reflects this scan.
                var autoCheckScanController = new AutoCheckScanController(settings);
                autoCheckScanController.SetAutoDetectDetails(_sessionController.GetUpdates().Count, false);

                // Same telemetry recording as in the failure path, over the device lists the
                // session holds after SetSessionDataFromTasks.
                Task.Run(() =>
                {
                    // Record device info to telemetry
                    try
                    {
                        var devices = new List<Device>(_sessionController.GetDevices());
                        if (!DSACommonHelpers.IsProdBuild())
                            devices.AddRange(_sessionController.GetScsiDevices());

                        var readOnlyDevices = new ReadOnlyCollection<Device>(devices);
                        DeviceController.LogDevices(readOnlyDevices);
                        DeviceController.RecordDevices(readOnlyDevices);
                    } catch { }
                });

                // Marked only after results were rebuilt. A run in which every subtask was skipped
                // does not reach this call.
                _sessionController.SetIsFirstScanCompleted();
            }

            // Reached both after a rebuild and when nothing changed; in either case no subtask
            // failed.
            _sessionController.SetState(SessionState.Ready);

            return true;
        }

        /// <summary>
        /// Resolves the system identifier from the model through the product lookup source, at most
        /// once per day. The result's Data is filled only when the looked-up identifier differs
        /// from the one in the session, which is how callers detect a change through IsChanged.
        /// </summary>
        public Task<PopulateSessionSubtaskResult> StartIsIntelSystemTask(SessionController sessionController, ISystemInformation systemInformation, IProductLookupSource productLookupSource, DateTime utcNow)
        {
            if (sessionController.GetLastIntelSystemIdCheck().HasValue)
            {
                // Example: with the last check at 10:00 and utcNow at 09:00 the next day, 10:00 >
                // 09:00 holds, so a skipped success returns without any lookup. At 10:01 the
                // lookup runs.
                if (sessionController.GetLastIntelSystemIdCheck().Value.AddDays(1) > utcNow)
                    return Task.Run(() => new PopulateSessionSubtaskResult { Success = true, Skipped = true });
            }

            return Task.Run(async () =>
            {
                uint? intelSystemId = null;
                // With the override flag set no lookup happens, and the identifier compared below
                // stays null.
                if (!sessionController.GetOverrideIntelDetection())
                {
                    try
                    {
                        intelSystemId = await DownloadCenterHelpers.GetIntelSystemIdFromModel(systemInformation, productLookupSource);
                    }
                    catch (Exception e)
                    {
                        // Lookup errors become an unsuccessful result instead of a faulted task,
                        // so callers awaiting the task do not see the exception.
                        Logging.TraceError("Failed to get intel system id", e, GetType());
                        return new PopulateSessionSubtaskResult { Success = false };
                    }
                }

                var result = new PopulateSessionSubtaskResult { Success = true };
                // Nullable comparison: null against a stored value, or two different values,
                // counts as different; equal values leave Data unset.
                if (sessionController.GetIntelSystemId() != intelSystemId)
                    result.Data = intelSystemId;
                return result;
            });
        }

        /// <summary>
        /// Reads the device list on the thread pool unless computer data was updated within the
        /// last day. Errors are logged and returned as an unsuccessful result with no Data.
        /// </summary>
        public Task<PopulateSessionSubtaskResult> StartPopulateDevicesTask(SessionController sessionController, IDevices deviceController, DateTime utcNow)
        {
            if (sessionController.GetLastComputerDataUpdate().HasValue) {
                // The SCSI and inventory subtasks use the same check against
                // GetLastComputerDataUpdate, and GetData gives all three the same utcNow, so the
                // three are skipped or run together.
                if (sessionController.GetLastComputerDataUpdate().Value.AddDays(1) > utcNow)
                    return Task.Run(() => new PopulateSessionSubtaskResult {Success = true, Skipped = true});
            }
            return Task.Run(async () =>
            {
                ReadOnlyCollection<Device> devices = null;
                try
                {
                    devices = await deviceController.GetDevices();
                } catch (Exception e)
                {
                    Logging.TraceError("Failed to update device data", e, GetType());
                    return new PopulateSessionSubtaskResult {Success = false};
                }

                return new PopulateSessionSubtaskResult { Success = true, Data = devices };
            });
        }

        /// <summary>
        /// SCSI counterpart of the device subtask with the same one-day window. Its list is stored
        /// separately in the session and feeds SSD detection in non-production builds.
        /// </summary>
        public Task<PopulateSessionSubtaskResult> StartPopulateScsiDevicesTask(SessionController sessionController, IDevices deviceController, DateTime utcNow)
        {
            if (sessionController.GetLastComputerDataUpdate().HasValue) {
                if (sessionController.GetLastComputerDataUpdate().Value.AddDays(1) > utcNow)
                    return Task.Run(() => new PopulateSessionSubtaskResult {Success = true, Skipped = true});
            }
            return Task.Run(async () =>
            {
                ReadOnlyCollection<Device> scsiDevices = null;
                try
                {
                    scsiDevices = await deviceController.GetScsiDevices();
                }
                catch (Exception e)
                {
                    Logging.TraceError("Failed to update SCSI device data", e, GetType());
                    return new PopulateSessionSubtaskResult { Success = false };
                }

                return new PopulateSessionSubtaskResult { Success = true, Data = scsiDevices };
            });
        }

        /// <summary>
        /// Builds a new SystemInventoryController and populates it. The controller itself is
        /// returned as Data so PopulateResults can reuse the populated instance.
        /// </summary>
        public Task<PopulateSessionSubtaskResult> StartPopulateSystemInventoryTask(SessionController sessionController, ISystemInformation systemInformation, DateTime utcNow)
        {
            if (sessionController.GetLastComputerDataUpdate().HasValue) {
                if (sessionController.GetLastComputerDataUpdate().Value.AddDays(1) > utcNow)
                    return Task.Run(() => new PopulateSessionSubtaskResult {Success = true, Skipped = true});
            }
            return Task.Run(() =>
            {
                Computer.SystemInventoryController systemInventoryController = null;
                try
                {
                    // Inventory node names are localized, so the worker thread's culture is set to
                    // the session language before populating. PopulateResults later looks nodes up
                    // by names obtained through the same resource queries.
                    Global.Localization.SetThreadCulture(_sessionController.GetUserLanguage());
                    // Uses the identifier the session holds at this moment, which Populate and
                    // Update set before GetData starts.
                    var localSystemInventoryController = new Computer.SystemInventoryController(systemInformation, sessionController.GetIntelSystemId(), _telemetrySessionId);
                    // A false return is treated like an exception: an unsuccessful result with no
                    // Data.
                    if (!localSystemInventoryController.PopulateInventory())
                    {
                        Logging.TraceError("Error populating System Inventory", GetType());
                        return new PopulateSessionSubtaskResult {Success = false};
                    }
                    // Assigned only after a successful populate, so a partly filled controller is
                    // never returned.
                    systemInventoryController = localSystemInventoryController;
                } catch (Exception e) {
                    Logging.TraceError("Failed to update system inventory data", e, GetType());
                    return new PopulateSessionSubtaskResult {Success = false};
                }

                return new PopulateSessionSubtaskResult { Success = true, Data = systemInventoryController };
            });
        }

        /// <summary>
        /// Loads configuration records for the session's operating system and language. Refreshed
        /// at most once per hour, a shorter window than the one day used for computer data.
        /// </summary>
        public Task<PopulateSessionSubtaskResult> StartPopulateSoftwareConfigurationsTask(SessionController sessionController, ISystemInformation systemInformation, IDownloadCenterRecordSource downloadCenterRecordSource, DateTime utcNow)
        {
            if (sessionController.GetLastDownloadCenterDataUpdate().HasValue) {
                if (sessionController.GetLastDownloadCenterDataUpdate().Value.AddHours(1) > utcNow)
                    return Task.Run(() => new PopulateSessionSubtaskResult {Success = true, Skipped = true});
            }
            return Task.Run(async () =>
            {
                SoftwareConfigurationController softwareConfigurationController;
                try
                {
                    softwareConfigurationController = new SoftwareConfigurationController(downloadCenterRecordSource, systemInformation);
                    var operatingSystemId = sessionController.GetOperatingSystem().Id;
                    var userLanguage = sessionController.GetUserLanguage();
                    // Chooses between the per-system query, keyed by the stored identifier, and
                    // the general query by operating system and language.
                    if (sessionController.IsIntelSystem())
                    {
                        await softwareConfigurationController.PopulateIntelSystemConfigurations(sessionController.GetIntelSystemId().Value, operatingSystemId, userLanguage);
                    }
                    else
                    {
                        await softwareConfigurationController.PopulateConfigurations(operatingSystemId, userLanguage);
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("Failed to update download center data", e, GetType());
                    return new PopulateSessionSubtaskResult { Success = false };
                }

                return new PopulateSessionSubtaskResult {Success = true, Data = softwareConfigurationController };
            });
        }

        /// <summary>
        /// Derives everything the user sees from the session's stored data. It matches devices to
        /// driver records, installed programs to program records, and OptaneRst records to devices;
        /// in non-production builds it also handles SSD toolbox and firmware data; then it matches
        /// the BIOS record. Finally it writes the update list, computer component, device
        /// components, software components and the applicability flag back to the session.
        /// </summary>
        public async Task PopulateResults()
        {
            // LocalizeReleaseDate formats with DateTime.ToString, which takes month and day names
            // from the current culture, so the session language is set on this thread before any
            // release date is built.
            Global.Localization.SetThreadCulture(_sessionController.GetUserLanguage());

            var matchedDriverConfigPairs = MatchDevicesAndDriverConfigurations(_sessionController.GetDevices(), _sessionController.GetDriverConfigurations());
            // A lone generic-graphics match counts only when IsUpdatableGraphics accepts it.
            // Examples: two driver matches give true at once; one non-graphics match gives true;
            // one generic-graphics match that IsUpdatableGraphics rejects gives false.
            bool anyApplicableSoftware = (matchedDriverConfigPairs.Count > 1 || (matchedDriverConfigPairs.Count == 1 && matchedDriverConfigPairs[0].MatchedComponent.Type != ComponentType.GenericGraphics)) ||
                (matchedDriverConfigPairs.Count == 1 && IsUpdatableGraphics(matchedDriverConfigPairs[0]));
            var driverUpdates = GetDriverUpdates(matchedDriverConfigPairs);

            // Only programs with a detected installed version are paired, so program updates never
            // offer a first install.
            var matchedProgramConfigPairs = MatchProgramsAndProgramConfigurations(_sessionController.GetProgramConfigurations());
            anyApplicableSoftware = anyApplicableSoftware || matchedProgramConfigPairs.Count > 0;
            var programUpdates = GetProgramUpdates(matchedProgramConfigPairs);
            var programComponents = GetProgramComponents(matchedProgramConfigPairs);

            // Detected through CustomOptaneAndRstDetectionController against the session's device
            // list. The resulting pairs feed updates, software components and device component
            // statuses.
            var matchedOptaneRstConfigPairs = MatchOptaneRstConfigurations(_sessionController.GetOptaneRstConfigurations(), _sessionController.GetDevices());
            anyApplicableSoftware = anyApplicableSoftware || matchedOptaneRstConfigPairs.Count > 0;
            var optaneRstUpdates = GetProgramUpdates(matchedOptaneRstConfigPairs);
            var optaneRstProgramComponents = GetOptaneRstSoftwareComponents(matchedOptaneRstConfigPairs);

            UpdateInstall ssdToolboxUpdate = null;
            List<UpdateInstall> ssdFirmwareUpdates = null;
            List<SsdFirmwareConfigurationPair> matchedSsdFirmwareConfigPairs = null;
            SystemComponent ssdToolboxProgramComponent = null;
            // SSD detection and toolbox and firmware matching run only in non-production builds.
            // In production builds the SSD variables stay null and add nothing to the lists.
            if (!DSACommonHelpers.IsProdBuild())
            {
                if (_sessionController.GetSsdToolboxConfiguration() != null)
                {
                    var customSsdToolboxDetectionController = new CustomSsdToolboxDetectionController();
                    customSsdToolboxDetectionController.SystemInformation = SystemInformation;
                    customSsdToolboxDetectionController.SsdToolboxConfiguration = new SsdFirmwareConfigurationController(new SsdFirmwareConfigurationSourceController());
                    // Detection uses the SCSI devices stored by SetSessionDataFromTasks. Any
                    // detected drive makes MatchSsdToolbox return a pair even when the toolbox is
                    // not installed.
                    var detectedIntelSsds = await customSsdToolboxDetectionController.DetectIntelSsds(_sessionController.GetSsdToolboxConfiguration(), _sessionController.GetScsiDevices());
                    var matchedSsdToolboxPair = MatchSsdToolbox(_sessionController.GetSsdToolboxConfiguration(), detectedIntelSsds.Count > 0);
                    anyApplicableSoftware = anyApplicableSoftware || matchedSsdToolboxPair != null;
                    if (matchedSsdToolboxPair != null)
                    {
                        ssdToolboxUpdate = GetSsdToolboxUpdate(matchedSsdToolboxPair);
                        // Firmware updates are evaluated only when the toolbox itself needs no
                        // update, so the update list gets either the toolbox update or the
                        // firmware updates, never both.
                        if (ssdToolboxUpdate == null)
                        {
                            matchedSsdFirmwareConfigPairs = MatchSsdsFirmware(matchedSsdToolboxPair, detectedIntelSsds);
                            anyApplicableSoftware = anyApplicableSoftware || matchedSsdFirmwareConfigPairs.Count > 0;
                            ssdFirmwareUpdates = GetSsdFirmwareUpdates(matchedSsdFirmwareConfigPairs);
                        }
                        // A software component is listed only for an installed toolbox. A pair
                        // created only because drives were detected yields an update but no
                        // component.
                        if (matchedSsdToolboxPair.InstalledVersion != null)
                        {
                            ssdToolboxProgramComponent = CreateSystemComponent(matchedSsdToolboxPair);
                        }
                    }
                    if (!DSACommonHelpers.IsProdBuild())
                    {
                        // Writes the diagnostic file in the background; this method does not wait
                        // for it.
                        Task.Run(() =>
                        {
                            DumpIntelSsdDetectionData(matchedSsdToolboxPair, _sessionController.GetScsiDevices(), detectedIntelSsds);
                        });
                    }
                } else if (!DSACommonHelpers.IsProdBuild())
                {
                    Task.Run(() =>
                    {
                        DumpIntelSsdDetectionData();
                    });
                }
            }

            Computer.SystemInventoryController systemInventoryController;
            // Without a fresh inventory result, a controller is rebuilt around the inventory
            // already in the session; with one, the populated controller from the subtask is
            // reused. The null test covers calls made before GetData has run. Missing products
            // added later go into whichever controller is chosen here.
            if (_populateSystemInventoryResult == null || !_populateSystemInventoryResult.IsChanged())
            {
                systemInventoryController = new Computer.SystemInventoryController(_sessionController.GetSystemInventory(), _telemetrySessionId);
            }
            else
            {
                systemInventoryController = (Computer.SystemInventoryController) _populateSystemInventoryResult.Data;
            }
            // matchedSsdFirmwareConfigPairs may still be null at this point. It is passed on as
            // null, and the storage components handle that with a null-conditional lookup.
            var deviceComponents = GetDeviceComponents(matchedDriverConfigPairs, matchedOptaneRstConfigPairs, matchedSsdFirmwareConfigPairs, systemInventoryController);

            // MatchBiosConfiguration returns a pair whenever the session holds a BIOS record, so
            // that record alone makes software applicable.
            var matchedBiosConfigPair = MatchBiosConfiguration(_sessionController.GetBiosConfiguration(), systemInventoryController);
            anyApplicableSoftware = anyApplicableSoftware || matchedBiosConfigPair != null;
            var biosUpdate = GetBiosUpdate(matchedBiosConfigPair);
            var computerComponent = GetComputerComponent(matchedBiosConfigPair, systemInventoryController);

            _sessionController.SetAnyApplicableSoftware(anyApplicableSoftware);

            // Order of the final list: driver updates, program updates, OptaneRst updates, then
            // the toolbox update or the firmware updates, then the BIOS update. The capacity
            // covers only the first three groups; the list grows as needed for the rest.
            var updates = new List<UpdateInstall>(driverUpdates.Count + programUpdates.Count + optaneRstUpdates.Count);
            updates.AddRange(driverUpdates);
            updates.AddRange(programUpdates);
            updates.AddRange(optaneRstUpdates);
            if (ssdToolboxUpdate != null)
                updates.Add(ssdToolboxUpdate);
            else if (ssdFirmwareUpdates != null)
                updates.AddRange(ssdFirmwareUpdates);
            if (biosUpdate != null)
                updates.Add(biosUpdate);
            // The lists are wrapped in ReadOnlyCollection before storing, so code reading the
            // session cannot add or remove items through them.
            _sessionController.SetUpdates(new ReadOnlyCollection<UpdateInstall>(updates));
            _sessionController.SetComputerComponent(computerComponent);
            _sessionController.SetDeviceComponents(new ReadOnlyCollection<DeviceComponent>(deviceComponents));

            // Software components in order: installed programs, OptaneRst programs, then the
            // toolbox when it is installed.
            var softwareComponents = new List<SystemComponent>(programComponents.Count + optaneRstProgramComponents.Count);
            softwareComponents.AddRange(programComponents);
            softwareComponents.AddRange(optaneRstProgramComponents);
            if (ssdToolboxProgramComponent != null)
                softwareComponents.Add(ssdToolboxProgramComponent);
            _sessionController.SetSoftwareComponents(new ReadOnlyCollection<SystemComponent>(softwareComponents));
        }

        /// <summary>
        /// Builds one device component per child of the handled inventory categories, marking those
        /// matched to driver, OptaneRst or firmware records. It then adds components for matched
        /// devices the inventory did not contain. Inventory categories not listed in the switch add
        /// no device components.
        /// </summary>
        private List<DeviceComponent> GetDeviceComponents(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, List<OptaneRstConfigurationPair> matchedOptaneRstConfigPairs, List<SsdFirmwareConfigurationPair> matchedSsdFirmwareConfigPairs, Computer.SystemInventoryController systemInventoryController)
        {
            var deviceComponents = new List<DeviceComponent>(matchedDriverConfigPairs.Count);

            //Localized Property names
            string driverProvider = SystemGatherController.ExecuteResourcesQuery("DriverProviderName");
            string driverName = SystemGatherController.ExecuteResourcesQuery("DriverName");
            string driverVersion = SystemGatherController.ExecuteResourcesQuery("DriverVersion");
            string driverDate = SystemGatherController.ExecuteResourcesQuery("DriverDate");
            // The list order fixes the attribute order: provider, name, version, date. The same
            // list is the exclusion set in SetDeviceProperties, so each of these names ends up
            // under DriverDetails only.
            List<string> driverPropertyNameList = new List<string>() { driverProvider, driverName, driverVersion, driverDate };
            // The localized device-id name links inventory nodes to matched pairs, and the
            // manufacturer name is used for the vendor checks on unmatched nodes.
            string pnpDeviceIdNameLocalized = SystemGatherController.ExecuteResourcesQuery("PNPDeviceID");
            string manufacturerNameLocalized = SystemGatherController.ExecuteResourcesQuery("Manufacturer");
            foreach (var child in systemInventoryController.SystemInventory.RootNode.Children)
            {
                // Category strings are compared exactly, with case. A child whose category matches
                // none of these cases adds nothing.
                switch (child.Category)
                {
                    case "Audio":
                    case "Graphics":
                    case "Memory":
                    case "NetworkingAndIo":
                    case "Other":
                    case "Processor":
                        {
                            foreach (var subChild in child.Children)
                                deviceComponents.Add(CreateDeviceComponent(subChild, child.Category, driverPropertyNameList, matchedDriverConfigPairs, matchedOptaneRstConfigPairs, pnpDeviceIdNameLocalized, manufacturerNameLocalized));
                        }
                        break;
                    case "Storage":
                        {
                            // Disk property names are needed only for Storage, so they are fetched
                            // inside this case. The first entry, the file-system name, is the
                            // marker SetDiskDriveProperties uses to choose which NameOnly children
                            // contribute.
                            string diskdrivefilesystem = SystemGatherController.ExecuteResourcesQuery("StorageFileSystem");
                            string diskdrivecompressed = SystemGatherController.ExecuteResourcesQuery("StorageCompressed");
                            string diskdrivesize = SystemGatherController.ExecuteResourcesQuery("StorageSize");
                            string diskdrivefreespace = SystemGatherController.ExecuteResourcesQuery("StorageFreeSpace");
                            var diskDrivePropertyList = new List<string>() { diskdrivefilesystem, diskdrivecompressed, diskdrivesize, diskdrivefreespace };
                            foreach (var subChild in child.Children)
                                deviceComponents.Add(CreateStorageDeviceComponent(subChild, child.Category, driverPropertyNameList, diskDrivePropertyList, matchedDriverConfigPairs, matchedOptaneRstConfigPairs, matchedSsdFirmwareConfigPairs, pnpDeviceIdNameLocalized, manufacturerNameLocalized));
                        }
                        break;
                }
            }

            // See if we have any matched driver configurations that weren't matched to a device
            // This can occur in OEM systems because they replace the ids, but OEMs can also replace the computer manufacturer id with Intel, indicating the system shouldn't be treated like an OEM system
            var missingMatchedDeviceIds = matchedDriverConfigPairs.Where(md => !deviceComponents.Exists(dc => md.Device.DeviceId.Equals(dc.Attributes.FirstOrDefault(a => a.Name == pnpDeviceIdNameLocalized)?.Value, StringComparison.OrdinalIgnoreCase))).Select(md => md.Device.DeviceId).ToList();
            if (missingMatchedDeviceIds.Count > 0)
            {
                // Add this missing matched device to the system inventory before adding it as a device component
                foreach (var matchedDeviceConfiguration in matchedDriverConfigPairs.Where(md => missingMatchedDeviceIds.Contains(md.Device.DeviceId)))
                {
                    // The category comes from the matched component type. AddMissingProduct adds
                    // the node to the chosen inventory controller; when it returns null, the
                    // device gets no component.
                    var deviceCategory = SystemReportHelper.CategoryFromComponentType(matchedDeviceConfiguration.MatchedComponent.Type).ToString();
                    var mutableDeviceComponent = new MutableDeviceComponent
                    {
                        Category = deviceCategory,
                        IsIntelDevice = true,
                        UpdateId = matchedDeviceConfiguration.Configuration.RecordId
                    };
                    mutableDeviceComponent.UpdateStatus = GetDriverUpdateStatus(matchedDeviceConfiguration);
                    var systemInventoryNode = systemInventoryController.AddMissingProduct(matchedDeviceConfiguration.Device.DeviceId, deviceCategory);
                    if (systemInventoryNode != null)
                    {
                        mutableDeviceComponent.Name = systemInventoryNode.Name;
                        // Same attribute filling as for inventory nodes, so added devices show
                        // their driver and device details in the same shape.
                        SetDriverProperties(systemInventoryNode, mutableDeviceComponent, driverPropertyNameList);
                        SetDeviceProperties(systemInventoryNode, mutableDeviceComponent, driverPropertyNameList);
                        deviceComponents.Add(new DeviceComponent(mutableDeviceComponent));
                    }
                }
            }

            return deviceComponents;
        }

        /// <summary>
        /// Non-storage variant: no firmware pair list is passed, so only driver and OptaneRst
        /// matches can mark these devices.
        /// </summary>
        private DeviceComponent CreateDeviceComponent(SystemInventoryNode node, string category, List<string> driverPropertyNameList, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, List<OptaneRstConfigurationPair> matchedOptaneRstConfigPairs, string pnpDeviceIdNameLocalized, string manufacturerNameLocalized)
        {
            return new DeviceComponent(CreateMutableDeviceComponent(node, category, driverPropertyNameList, matchedDriverConfigPairs, matchedOptaneRstConfigPairs, null, pnpDeviceIdNameLocalized, manufacturerNameLocalized));
        }

        /// <summary>
        /// Storage variant: adds firmware matching, and appends the disk attributes from the node's
        /// NameOnly children after the driver and device attributes.
        /// </summary>
        private DeviceComponent CreateStorageDeviceComponent(SystemInventoryNode node, string category, List<string> driverPropertyNameList, List<string> diskDrivePropertyNameList, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, List<OptaneRstConfigurationPair> matchedOptaneRstConfigPairs, List<SsdFirmwareConfigurationPair> matchedSsdFirmwareConfigPairs, string pnpDeviceIdNameLocalized, string manufacturerNameLocalized)
        {
            var mutableDeviceComponent = CreateMutableDeviceComponent(node, category, driverPropertyNameList, matchedDriverConfigPairs, matchedOptaneRstConfigPairs, matchedSsdFirmwareConfigPairs, pnpDeviceIdNameLocalized, manufacturerNameLocalized);
            SetDiskDriveProperties(node, mutableDeviceComponent, diskDrivePropertyNameList);
            return new DeviceComponent(mutableDeviceComponent);
        }
        
        /// <summary>
        /// Fills name, category, vendor flag, update link and attributes for one inventory node.
        /// The node's device-id child links it to matched pairs. Precedence is firmware, then
        /// driver, then OptaneRst, so a storage device matched to both a firmware and a driver
        /// record reports the firmware status.
        /// </summary>
        private MutableDeviceComponent CreateMutableDeviceComponent(SystemInventoryNode node, string category, List<string> driverPropertyNameList, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, List<OptaneRstConfigurationPair> matchedOptaneRstConfigPairs, List<SsdFirmwareConfigurationPair> matchedSsdFirmwareConfigPairs, string pnpDeviceIdNameLocalized, string manufacturerNameLocalized)
        {
            var mutableDeviceComponent = new MutableDeviceComponent {
                Name = node.Name,
                Category = category
            };

            string customGraphicsDriverVersion = null;

            // Lookup by the localized name. A node without that child skips all matching, and only
            // the Processor fallback can then set the vendor flag.
            var systemInventoryDeviceId = node.Children.FirstOrDefault(x => x.Name == pnpDeviceIdNameLocalized)?.Value;
            if (systemInventoryDeviceId != null)
            {
                var matchedDriverConfigPair = matchedDriverConfigPairs.Find(md => systemInventoryDeviceId.Equals(md.Device.DeviceId, StringComparison.OrdinalIgnoreCase));
                var matchedOptaneRstConfigPair = matchedOptaneRstConfigPairs.Find(md => systemInventoryDeviceId.Equals(md.Device.DeviceId, StringComparison.OrdinalIgnoreCase));
                // Null-conditional because only storage nodes receive a firmware pair list; for
                // other categories this result stays null.
                var matchedSsdFirmwareConfigPair = matchedSsdFirmwareConfigPairs?.Find(md => systemInventoryDeviceId.Equals(md.DetectedIntelSsd.Device.DeviceId, StringComparison.OrdinalIgnoreCase));

                if (matchedDriverConfigPair != null || matchedOptaneRstConfigPair != null || matchedSsdFirmwareConfigPair != null)
                {
                    mutableDeviceComponent.IsIntelDevice = true;
                    if (matchedSsdFirmwareConfigPair != null)
                    {
                        mutableDeviceComponent.UpdateId = matchedSsdFirmwareConfigPair.Configuration.RecordId;
                        // Firmware and OptaneRst statuses come straight from IsAnUpdate, which
                        // GetSsdFirmwareUpdates and GetProgramUpdates set earlier in
                        // PopulateResults. These statuses have no blocked or not-applicable case.
                        mutableDeviceComponent.UpdateStatus = matchedSsdFirmwareConfigPair.IsAnUpdate ? UpdateStatus.NeedsUpdate : UpdateStatus.UpToDate;
                    } else if (matchedDriverConfigPair != null)
                    {
                        mutableDeviceComponent.UpdateId = matchedDriverConfigPair.Configuration.RecordId;
                        mutableDeviceComponent.UpdateStatus = GetDriverUpdateStatus(matchedDriverConfigPair);
                    } else
                    {
                        mutableDeviceComponent.UpdateId = matchedOptaneRstConfigPair.Configuration.RecordId;
                        mutableDeviceComponent.UpdateStatus = matchedOptaneRstConfigPair.IsAnUpdate ? UpdateStatus.NeedsUpdate : UpdateStatus.UpToDate;
                    }
                }
                else
                {
                    // Unmatched nodes are flagged by vendor string: either the manufacturer child
                    // equals the vendor literal ignoring case, or the name starts with that
                    // literal followed by the registered mark. A missing manufacturer compares as
                    // not equal, and a null name yields false through the ?? fallback.
                    var systemInventoryDeviceIdManufacturer = node.Children.FirstOrDefault(x => x.Name == manufacturerNameLocalized)?.Value;
                    mutableDeviceComponent.IsIntelDevice = "Intel".Equals(systemInventoryDeviceIdManufacturer, StringComparison.OrdinalIgnoreCase) ||
                                                           (mutableDeviceComponent.Name?.StartsWith("Intel®",StringComparison.OrdinalIgnoreCase) ?? false);
                }

                // The pair's CustomGraphicsDriverVersion is read as GetDriverUpdates left it; that
                // method clears it on the graphics pairs it rejects or turns into updates.
                if (matchedDriverConfigPair != null && category == "Graphics")
                {
                    // Show custom graphics driver version instead of the one read from the device on Graphics category components
                    customGraphicsDriverVersion = matchedDriverConfigPair.CustomGraphicsDriverVersion;
                    // Show message that Intel graphics component is updatable when the driver is OEM customized
                    mutableDeviceComponent.ShowGraphicsOemCustomizedMessage = !IsUpdatableGraphics(matchedDriverConfigPair);
                }
            }
            else if (category == "Processor")
            {
                var processorManufacturer = node.Children.FirstOrDefault(x => x.Name == manufacturerNameLocalized)?.Value;
                // Processor nodes without a device-id child are flagged by an exact,
                // case-sensitive manufacturer string, not by the looser checks used above.
                mutableDeviceComponent.IsIntelDevice = processorManufacturer == "GenuineIntel";
            }

            // Driver attributes are added before device attributes, so the list starts with
            // whichever driver details the node has.
            SetDriverProperties(node, mutableDeviceComponent, driverPropertyNameList);
            SetDeviceProperties(node, mutableDeviceComponent, driverPropertyNameList);

            // Replaces the value only if SetDriverProperties added a driver-version attribute;
            // otherwise nothing changes.
            if (category == "Graphics" && customGraphicsDriverVersion != null)
            {
                SetCustomGraphicsDriverVersion(mutableDeviceComponent, customGraphicsDriverVersion);
            }

            return mutableDeviceComponent;
        }

        /// <summary>
        /// Adds a DriverDetails attribute for each localized driver property name the node has, in
        /// list order. When several children share a name, only the first is used.
        /// </summary>
        private void SetDriverProperties(SystemInventoryNode node, MutableDeviceComponent mutableDeviceComponent, List<string> driverPropertyNameList)
        {
            //Add Driver Properties to list
            foreach (var driverPropertyName in driverPropertyNameList)
            {
                if (node.Children.Any(x => x.Name == driverPropertyName))
                {
                    var childNode = node.Children.First(x => x.Name == driverPropertyName);
                    mutableDeviceComponent.Attributes.Add(new MutableComponentAttribute
                    {
                        Category = "DriverDetails",
                        Name = childNode.Name,
                        Value = childNode.Value
                    });
                }
            }
        }
        
        /// <summary>
        /// Looks the attribute up by the localized driver-version name, the same name
        /// SetDriverProperties used, so the two lookups must stay in step.
        /// </summary>
        private void SetCustomGraphicsDriverVersion(MutableDeviceComponent mutableDeviceComponent, string customDriverVersion)
        {
            string localizedDriverVersionName = SystemGatherController.ExecuteResourcesQuery("DriverVersion");
            var driverVersionAttr = mutableDeviceComponent.Attributes.FirstOrDefault(i => i.Name == localizedDriverVersionName);
            if(driverVersionAttr != null)
            {
                driverVersionAttr.Value = customDriverVersion;
            }
        }

        /// <summary>
        /// Adds every other child as a DeviceDetails attribute, leaving out the driver property
        /// names and NameOnly children. Unlike the driver attributes, children with the same name
        /// are all kept here.
        /// </summary>
        private void SetDeviceProperties(SystemInventoryNode node, MutableDeviceComponent mutableDeviceComponent, List<string> driverPropertyNameList)
        {
            //Add Device Properties to list
            foreach (var childNode in node.Children)
            {
                if (!driverPropertyNameList.Contains(childNode.Name) && !childNode.NameOnly)
                {
                    mutableDeviceComponent.Attributes.Add(new MutableComponentAttribute
                    {
                        Category = "DeviceDetails",
                        Name = childNode.Name,
                        Value = childNode.Value
                    });
                }
            }
        }

        /// <summary>
        /// Scans NameOnly children. For each one that has a child named like the first disk
        /// property, it adds every disk property present, using the NameOnly child's own name as
        /// the attribute category. Example: a NameOnly child with file-system and size entries but
        /// no compression or free-space entry adds two attributes. The list must be non-empty,
        /// since First() throws otherwise.
        /// </summary>
        private void SetDiskDriveProperties(SystemInventoryNode node, MutableDeviceComponent mutableDeviceComponent, List<string> diskDrivePropertyList)
        {
            //Add Disk Drive Properties to list
            foreach (var childNode in node.Children)
            {
                if (childNode.NameOnly)
                {
                    if (childNode.Children.Any(x => x.Name == diskDrivePropertyList.First()))
                    {
                        foreach (var diskDrivePropertyName in diskDrivePropertyList)
                        {
                            if (childNode.Children.Any(x => x.Name == diskDrivePropertyName))
                            {
                                var propNode = childNode.Children.First(x => x.Name == diskDrivePropertyName);
                                mutableDeviceComponent.Attributes.Add(new MutableComponentAttribute
                                {
                                    Category = childNode.Name,
                                    Name = propNode.Name,
                                    Value = propNode.Value
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mapping: a blocked update gives NeedsUpdateBlocked and other updates NeedsUpdate. A
        /// non-update gives NotApplicable for generic graphics that IsUpdatableGraphics rejects,
        /// and UpToDate otherwise. IsBlocked is set by the graphics filter in GetDriverUpdates,
        /// which has to run first.
        /// </summary>
        private UpdateStatus GetDriverUpdateStatus(DeviceDriverConfigurationPair matchedDriverConfigPair)
        {
            if (matchedDriverConfigPair.IsAnUpdate)
            {
                if (matchedDriverConfigPair.IsBlocked)
                {
                    return UpdateStatus.NeedsUpdateBlocked;
                }
                return UpdateStatus.NeedsUpdate;
            }
            else
            {
                bool isGraphicsNotUpdatable = (matchedDriverConfigPair.MatchedComponent.Type == ComponentType.GenericGraphics) && !IsUpdatableGraphics(matchedDriverConfigPair);
                return isGraphicsNotUpdatable ? UpdateStatus.NotApplicable : UpdateStatus.UpToDate;
            }
        }

        /// <summary>
        /// One component per installed program pair. Statuses depend on IsAnUpdate, so
        /// GetProgramUpdates must already have run on the same list.
        /// </summary>
        private List<SystemComponent> GetProgramComponents(List<ProgramProgramConfigurationPair> installedProgramConfigPairs)
        {
            var programComponents = new List<SystemComponent>(installedProgramConfigPairs.Count);
            foreach (var installedProgramConfigPair in installedProgramConfigPairs)
            {
                programComponents.Add(CreateSystemComponent(installedProgramConfigPair));
            }
            return programComponents;
        }
        
        /// <summary>
        /// Same as GetProgramComponents for OptaneRst pairs, each handed to CreateSystemComponent
        /// through the base pair type.
        /// </summary>
        private List<SystemComponent> GetOptaneRstSoftwareComponents(List<OptaneRstConfigurationPair> installedProgramConfigPairs)
        {
            var programComponents = new List<SystemComponent>(installedProgramConfigPairs.Count);
            foreach (var installedProgramConfigPair in installedProgramConfigPairs)
            {
                programComponents.Add(CreateSystemComponent(installedProgramConfigPair));
            }
            return programComponents;
        }

        /// <summary>
        /// The shown version applies the component's display mask to the installed version, not the
        /// record version. The Size and Install Date attributes are added with no value set.
        /// </summary>
        private SystemComponent CreateSystemComponent(ProgramProgramConfigurationPair installedProgramConfigPair)
        {
            var mutableSystemComponent = new MutableSystemComponent
            {
                UpdateId = installedProgramConfigPair.Configuration.RecordId,
                Name = installedProgramConfigPair.Configuration.Name,
                UpdateStatus = installedProgramConfigPair.IsAnUpdate ? UpdateStatus.NeedsUpdate : UpdateStatus.UpToDate
            };

            //Add version node
            var mutableComponentAttribute = new MutableComponentAttribute
            {
                Category = "SoftwareDetails",
                Name = "Version",
                Value = MaskController.ApplyDisplayMask(installedProgramConfigPair.InstalledVersion, installedProgramConfigPair.MatchedComponent.VersionDisplayMask)
            };
            mutableSystemComponent.Attributes.Add(mutableComponentAttribute);

            //Add Size node
            mutableComponentAttribute = new MutableComponentAttribute
            {
                Category = "SoftwareDetails",
                Name = "Size",
            };
            mutableSystemComponent.Attributes.Add(mutableComponentAttribute);

            //Add Install Date node
            mutableComponentAttribute = new MutableComponentAttribute
                {
                Category = "SoftwareDetails",
                Name = "Install Date"
            };
            mutableSystemComponent.Attributes.Add(mutableComponentAttribute);
            
            return new SystemComponent(mutableSystemComponent);
        }

        /// <summary>
        /// Builds the single computer component from the first child of the Computer and
        /// OperatingSystem inventory nodes. When either node or its first child is missing, that
        /// group of attributes is left out; with no Computer child, the component has no name,
        /// update link or status.
        /// </summary>
        private SystemComponent GetComputerComponent(ProgramProgramConfigurationPair matchedBiosConfigPair, Computer.SystemInventoryController systemInventoryController)
        {
            var systemComponent = new MutableSystemComponent();

            //Add Computer attributes
            var computer = systemInventoryController.SystemInventory.RootNode.Children.Find(n => n.Category == "Computer");
            var computerChild = computer?.Children.FirstOrDefault();
            if (computerChild != null)
            {
                systemComponent.Name = computerChild.Name;

                //Add Bios Version node from localized property
                string biosVersionNameLocalized;
                // With a matched BIOS pair, the version is read under the same localized name
                // MatchBiosConfiguration used, so the version shown is the one that was compared.
                if (matchedBiosConfigPair == null)
                    biosVersionNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerBiosVersion");
                else
                    biosVersionNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerIntelBiosVersion");
                // A missing child yields a null Value, but the attribute is still added; the date
                // and motherboard attributes behave the same way.
                var biosVersion = computerChild.Children.Find(n => n.Name == biosVersionNameLocalized)?.Value;
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "BIOS",
                    Name = "BiosVersion",
                    Value = biosVersion
                });

                //Add Bios Release Date node from localized property
                string biosDateNameLocalized = SystemGatherController.ExecuteResourcesQuery("BiosReleaseDate");
                var biosDate = computerChild.Children.Find(n => n.Name == biosDateNameLocalized)?.Value;
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "BIOS",
                    Name = "Date",
                    Value = biosDate
                });

                // The update link and status are set only with a matched pair, whose IsAnUpdate
                // GetBiosUpdate has already set.
                if (matchedBiosConfigPair != null)
                {
                    systemComponent.UpdateId = matchedBiosConfigPair.Configuration.RecordId;
                    systemComponent.UpdateStatus = matchedBiosConfigPair.IsAnUpdate ? UpdateStatus.NeedsUpdate : UpdateStatus.UpToDate;
                }

                // Add Motherboard Manufacturer node from localized property
                string motherboardManufacturerNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerBaseBoardManufacturer");
                var motherboardManufacturer = computerChild.Children.Find(n => n.Name == motherboardManufacturerNameLocalized)?.Value;
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "Motherboard",
                    Name = "Manufacturer",
                    Value = motherboardManufacturer
                });

                // Add Motherboard Model node from localized property
                string motherboardModelNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerBaseBoardProduct");
                var motherboardModel = computerChild.Children.Find(n => n.Name == motherboardModelNameLocalized)?.Value;
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "Motherboard",
                    Name = "Model",
                    Value = motherboardModel
                });

                // Add Motherboard Version node from localized property
                string motherboardVersionNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerBaseBoardVersion");
                var motherboardVersion = computerChild.Children.Find(n => n.Name == motherboardVersionNameLocalized)?.Value;
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "Motherboard",
                    Name = "Version",
                    Value = motherboardVersion
                });
            }

            //Add OS attributes
            var operatingSystem = systemInventoryController.SystemInventory.RootNode.Children.Find(n => n.Category == "OperatingSystem");
            var operatingSystemChild = operatingSystem?.Children.FirstOrDefault();
            if (operatingSystemChild != null)
            {
                systemComponent.Attributes.Add(new MutableComponentAttribute
                {
                    Category = "OperatingSystem",
                    Name = "Edition",
                    Value = operatingSystemChild.Name
                });

                //Create localized string from the displayinfo Version (build) node
                string versionNameLocalized = SystemGatherController.ExecuteResourcesQuery("OperatingSystemVersion");
                var version = operatingSystemChild.Children.Find(n => n.Name == versionNameLocalized)?.Value;
                string buildNameLocalized = SystemGatherController.ExecuteResourcesQuery("OperatingSystemBuildNumber");
                var build = operatingSystemChild.Children.Find(n => n.Name == buildNameLocalized)?.Value;
                // The two values are combined only when both exist. Example: version 1.2 and build
                // 345 give 1.2 (345); if either is missing, no VersionBuild attribute is added.
                if (version != null && build != null)
                {
                    string versionAndBuild = version + " (" + build + ")";
                    systemComponent.Attributes.Add(new MutableComponentAttribute
                    {
                        Category = "OperatingSystem",
                        Name = "VersionBuild",
                        Value = versionAndBuild
                    });
                }
            }

            return new SystemComponent(systemComponent);
        }

        /// <summary>
        /// Pairs each device with its newest matching driver record. A match is dropped when its
        /// required companion hardware is absent, or when it is an HDAUDIO match shadowed by an
        /// INTELAUDIO device. Each kept pair also stores the device's most recent non-Microsoft
        /// driver, which decides updates later.
        /// </summary>
        private List<DeviceDriverConfigurationPair> MatchDevicesAndDriverConfigurations(IReadOnlyCollection<Device> devices, IReadOnlyCollection<SoftwareConfiguration> driverConfigurations)
        {
            TraceMethodStart($"driverConfigurations.Count: {driverConfigurations.Count}, devices.Count: {devices.Count}");

            var matchedDriverConfigPairs = new List<DeviceDriverConfigurationPair>();
            var driverController = new DriverController();
            foreach (var device in devices)
            {
                var matchedDriverConfig = FindMatchingDriverConfiguration(device, driverConfigurations, out ManifestComponent matchedComponent);
                if (matchedDriverConfig != null)
                {
                    // Checked against the full device list, so the companion hardware may be any
                    // device in the system.
                    if (!IsCompatibleHardwarePresent(matchedComponent, devices))
                    {
                        Logging.TraceInformation($"Skipped {matchedDriverConfig.RecordId}:{matchedDriverConfig.Name} for {device.DeviceId} because no compatible hardware found");
                        continue;
                    }

                    // Applies only to GenericHdAudio components on HDAUDIO devices, and only when
                    // a matching INTELAUDIO device exists; other audio matches pass.
                    if (matchedComponent.Type == ComponentType.GenericHdAudio && IsHdAudioDevice(device) && DoesComputerHaveIntelAudioDevicesMatchingDevice(device, devices))
                    {
                        Logging.TraceInformation($"Skipped {matchedDriverConfig.RecordId}:{matchedDriverConfig.Name} for {device.DeviceId} because HDAUDIO device not supported when matching INTELAUDIO devices are present");
                        continue;
                    }

                    // A null result means no non-Microsoft driver is installed, which
                    // GetDriverUpdates treats as a needed install.
                    var mostRecentDriver = driverController.GetMostRecentNonMicrosoftDriver(device);
                    matchedDriverConfigPairs.Add(new DeviceDriverConfigurationPair(device, matchedDriverConfig, matchedComponent, mostRecentDriver));
                }
            }

            TraceMethodEnd($"Found {matchedDriverConfigPairs.Count} matching driver configurations");
            return matchedDriverConfigPairs;
        }

        /// <summary>
        /// Decides for each pair whether its record is newer than the installed driver and builds
        /// one update per record id. When several graphics updates compete, it blocks the ones
        /// without the vendor name. It sets IsAnUpdate, IsBlocked and CustomGraphicsDriverVersion
        /// on the pairs, and the device component code reads them later.
        /// </summary>
        private List<UpdateInstall> GetDriverUpdates(List<DeviceDriverConfigurationPair> potentialUpdates)
        {
            var updatesList = new List<MutableUpdate>();
            var graphicsUpdateList = new List<MutableUpdate>();
            foreach (var potentialUpdate in potentialUpdates)
            {
                Logging.TraceInformation($"Checking to see if {potentialUpdate.Configuration.RecordId} is an update.");

                var isUpdate = false;
                // No non-Microsoft driver installed: always an update, and the graphics
                // updatability check is bypassed.
                if (potentialUpdate.MostRecentNonMicrosoftDriver == null)
                {
                    isUpdate = true;
                    Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. Driver not installed.");
                }
                else
                {
                    // Non-updatable generic graphics are skipped entirely: not marked as an update
                    // and not logged as not an update.
                    if (potentialUpdate.MatchedComponent.Type == ComponentType.GenericGraphics && !IsUpdatableGraphics(potentialUpdate))
                    {
                        potentialUpdate.CustomGraphicsDriverVersion = null;
                        Logging.TraceInformation($"Skipping {potentialUpdate.Configuration.RecordId} as update. Graphics driver not updatable.");
                        continue;
                    }
                    if (potentialUpdate.MostRecentNonMicrosoftDriver.Version != null)
                    {
                        // Both versions go through the same comparison mask before
                        // CompareVersions. A negative result means the installed driver is older,
                        // as the log line reports.
                        var maskedDriverVersion = MaskController.ApplyComparisonMask(potentialUpdate.MostRecentNonMicrosoftDriver.Version, potentialUpdate.MatchedComponent.VersionDetectionMask);
                        var driverConfigVersion = SoftwareConfigurationHelper.GetVersion(potentialUpdate.Configuration, potentialUpdate.MatchedComponent);
                        var maskedDriverConfigVersion = MaskController.ApplyComparisonMask(driverConfigVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
                        Logging.TraceInformation("Comparing driver configuration Version " + maskedDriverConfigVersion.ToVersionString() + " to driver Version " + maskedDriverVersion.ToVersionString());
                        if (DSACommonHelpers.CompareVersions(maskedDriverVersion, maskedDriverConfigVersion) < 0)
                        {
                            isUpdate = true;
                            Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. {driverConfigVersion} > {potentialUpdate.MostRecentNonMicrosoftDriver.Version}");
                        }
                    }
                    else
                    {
                        // Without a driver version, dates decide. A telemetry event records the
                        // missing version with the record id, and a record FileDate later than the
                        // driver's ReleaseDate makes it an update.
                        Logging.TraceInformation($"Comparing driver configuration FileDate {potentialUpdate.Configuration.FileDate} to driver ReleaseDate {potentialUpdate.MostRecentNonMicrosoftDriver.ReleaseDate}");
                        var messageDictionary = new Dictionary<TelemetryEventDetail, BaseDetailValue>()
                        {
                            {TelemetryEventDetail.UnexpectedDataKind, new TelemetryUnexpectedDataKind(TelemetryUnexpectedDataKindEnum.DriverVersionNull)},
                            {TelemetryEventDetail.Number, new TelemetryUintValue((uint)potentialUpdate.Configuration.RecordId)}
                        };
                        Telemetry.RecordEvent(_telemetrySessionId, TelemetryEvent.UnexpectedData, messageDictionary);
                        if (potentialUpdate.Configuration.FileDate > potentialUpdate.MostRecentNonMicrosoftDriver.ReleaseDate)
                        {
                            isUpdate = true;
                            Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. {potentialUpdate.Configuration.FileDate} > {potentialUpdate.MostRecentNonMicrosoftDriver.ReleaseDate}");
                        }
                    }
                }

                if (isUpdate)
                {
                    // Set on every updating pair, even when its record id was already added, so
                    // each duplicate device still shows NeedsUpdate.
                    potentialUpdate.IsAnUpdate = true;

                    //Check for duplicates updates that aren't graphics, this can occur when a system has both generic and OEM namespaced devices but only the driver for one of them uses generic or OEM specific support algorithm
                    if (!updatesList.Any(u => u.Id == potentialUpdate.Configuration.RecordId))
                    {
                        string customGraphicsDriverVersion = null;
                        if (potentialUpdate.MatchedComponent.Type == ComponentType.GenericGraphics)
                        {
                            potentialUpdate.CustomGraphicsDriverVersion = null;
                            if (potentialUpdate.CustomGraphicsDriverVersion != null)
                            {
                                customGraphicsDriverVersion = potentialUpdate.Configuration.Version;
                            }
                        }
                        // Without a custom graphics version, the stored version comes from the
                        // record through SoftwareConfigurationHelper, and the shown version
                        // through the display mask.
                        var driverConfigVersion = customGraphicsDriverVersion ?? SoftwareConfigurationHelper.GetVersion(potentialUpdate.Configuration, potentialUpdate.MatchedComponent);
                        var driverDisplayVersion = customGraphicsDriverVersion ?? MaskController.ApplyDisplayMask(driverConfigVersion, potentialUpdate.MatchedComponent.VersionDisplayMask);
                        var isAlreadyDownloaded = DownloadFlowController.IsUpdateAlreadyDownloaded(potentialUpdate.Configuration.Id, potentialUpdate.Configuration.PickedFile, _sessionController.GetDownloadDirectory(), false);
                        var releaseDate = LocalizeReleaseDate(potentialUpdate.Configuration.ReleaseDate, _sessionController.GetUserLanguage());
                        // The OEM-customized message needs all of the following: generic graphics,
                        // an installed non-Microsoft driver, a session not flagged by
                        // IsIntelSystem, an OEM-customized driver, the component's Overwrite4Id
                        // flag, and the registry check IsGraphicsDch.
                        var showGraphicsOemCustomizedMessage = potentialUpdate.MatchedComponent.Type == ComponentType.GenericGraphics &&
                                                               potentialUpdate.MostRecentNonMicrosoftDriver != null &&
                                                               !_sessionController.IsIntelSystem() &&
                                                               potentialUpdate.MostRecentNonMicrosoftDriver.IsOemCustomized() &&
                                                               potentialUpdate.MatchedComponent.Overwrite4Id &&
                                                               Global.Registry.IsGraphicsDch();
                        // The device's first hardware id is passed along; a device without
                        // hardware ids gives null.
                        var mutableUpdate = new MutableUpdate(potentialUpdate.Configuration, driverDisplayVersion, driverConfigVersion, releaseDate, isAlreadyDownloaded, potentialUpdate.Device.HardwareIds.FirstOrDefault(), showGraphicsOemCustomizedMessage, potentialUpdate.MatchedComponent.Category);
                        updatesList.Add(mutableUpdate);
                        if (potentialUpdate.MatchedComponent.Type == ComponentType.GenericGraphics)
                        {
                            graphicsUpdateList.Add(mutableUpdate);
                        }
                    }
                }
                else
                {
                    Logging.TraceInformation($"{potentialUpdate.Configuration.RecordId} is not an update.");
                }
            }
    
            // Filter out non-Intel GFX updates if there's multiple GFX updates
            if (graphicsUpdateList.Count > 1)
            {
                // With two or more graphics updates, at least one of whose names contains the
                // vendor literal (case-sensitive), every other graphics update is blocked. This
                // applies both to the update and to the first pair with the same record id.
                // Example: one graphics update named with the literal and one without leave the
                // first unblocked and block the second.
                if (graphicsUpdateList.Any(mgu => mgu.Name.Contains("Intel")))
                {
                    foreach (var graphicsUpdate in graphicsUpdateList.Where(mgu => !mgu.Name.Contains("Intel")))
                    {
                        graphicsUpdate.IsBlocked = true;
                        potentialUpdates.Find(pu => pu.Configuration.RecordId == graphicsUpdate.Id).IsBlocked = true;
                    }
                }
            }

            // Conversion happens only after the graphics filter, so the blocking is applied before
            // the UpdateInstall objects are built.
            return updatesList.Select(mu => new UpdateInstall(mu)).ToList();
        }

        /// <summary>
        /// ProgramDetectionController returns the installed version, and the matching component
        /// through the out parameter. Records with no detected installation are dropped.
        /// </summary>
        private List<ProgramProgramConfigurationPair> MatchProgramsAndProgramConfigurations(IReadOnlyCollection<SoftwareConfiguration> programConfigurations)
        {
            var programDetectionController = new ProgramDetectionController(VersionDetection, Logging);
            var matchedProgramConfigPairs = new List<ProgramProgramConfigurationPair>();
            foreach (var programConfiguration in programConfigurations)
            {
                var installedVersion = programDetectionController.DetectProgram(programConfiguration, out ManifestComponent matchedComponent);
                if (installedVersion != null)
                {
                    matchedProgramConfigPairs.Add(new ProgramProgramConfigurationPair(installedVersion, programConfiguration, matchedComponent));
                }
            }
            return matchedProgramConfigPairs;
        }

        /// <summary>
        /// Builds an update for every program pair whose record version is newer and marks that
        /// pair. GetProgramComponents later reads the mark for its status.
        /// </summary>
        private List<UpdateInstall> GetProgramUpdates(List<ProgramProgramConfigurationPair> potentialUpdates)
        {
            var updatesList = new List<UpdateInstall>();
            foreach (var potentialUpdate in potentialUpdates)
            {
                var mutableUpdate = CreateUpdateIfUpdate(potentialUpdate);
                if (mutableUpdate != null)
                {
                    potentialUpdate.IsAnUpdate = true;
                    updatesList.Add(new UpdateInstall(mutableUpdate));
                }
            }
            return updatesList;
        }

        /// <summary>
        /// Shared comparison for program-style pairs, including OptaneRst pairs through the casting
        /// overload. The masked installed and record versions are compared; only when the installed
        /// one is older is a MutableUpdate built, with display version, download state and
        /// localized release date.
        /// </summary>
        private MutableUpdate CreateUpdateIfUpdate(ProgramProgramConfigurationPair potentialUpdate)
        {
            var isUpdate = false;
            var maskedInstalledVersion = MaskController.ApplyComparisonMask(potentialUpdate.InstalledVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
            var programConfigVersion = SoftwareConfigurationHelper.GetVersion(potentialUpdate.Configuration, potentialUpdate.MatchedComponent);
            var maskedProgramConfigVersion = MaskController.ApplyComparisonMask(programConfigVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
            if (DSACommonHelpers.CompareVersions(maskedInstalledVersion, maskedProgramConfigVersion) < 0)
            {
                isUpdate = true;
                Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. {programConfigVersion} > {potentialUpdate.InstalledVersion}");
            }
                
            if (isUpdate)
            {
                var programConfigDisplayVersion = MaskController.ApplyDisplayMask(programConfigVersion, potentialUpdate.MatchedComponent.VersionDisplayMask);
                var isAlreadyDownloaded = DownloadFlowController.IsUpdateAlreadyDownloaded(potentialUpdate.Configuration.Id, potentialUpdate.Configuration.PickedFile, _sessionController.GetDownloadDirectory(), false);
                var releaseDate = LocalizeReleaseDate(potentialUpdate.Configuration.ReleaseDate, _sessionController.GetUserLanguage());
                return new MutableUpdate(potentialUpdate.Configuration, programConfigDisplayVersion, programConfigVersion, releaseDate, isAlreadyDownloaded, potentialUpdate.MatchedComponent.Category);
            }
            return null;
        }

        /// <summary>
        /// Capability is checked once for the whole device list and passed into detection. Each
        /// detected item is wrapped as a pair carrying its device and RunDism flag.
        /// </summary>
        private List<OptaneRstConfigurationPair> MatchOptaneRstConfigurations(IReadOnlyCollection<SoftwareConfiguration> optaneRstConfigurations, IReadOnlyCollection<Device> devices)
        {
            var matchedConfigPairs = new List<OptaneRstConfigurationPair>();
            var optaneRstDetectionController = new CustomOptaneAndRstDetectionController();
            optaneRstDetectionController.SystemInformation = SystemInformation;
            var isOptaneCapable = optaneRstDetectionController.IsOptaneCapable(devices, _telemetrySessionId);
            var matchedOptaneRstPairs = optaneRstDetectionController.DetectCustomRstOptane(optaneRstConfigurations, isOptaneCapable, devices, _telemetrySessionId);
            foreach (var matchedOptaneRstPair in matchedOptaneRstPairs)
            {
                matchedConfigPairs.Add(new OptaneRstConfigurationPair(matchedOptaneRstPair));
            }
            return matchedConfigPairs;
        }

        /// <summary>
        /// Overload for OptaneRst pairs. The helper already returns an UpdateInstall, so no further
        /// wrapping is needed.
        /// </summary>
        private List<UpdateInstall> GetProgramUpdates(List<OptaneRstConfigurationPair> potentialUpdates)
        {
            var updatesList = new List<UpdateInstall>();
            foreach (var potentialUpdate in potentialUpdates)
            {
                var mutableUpdate = CreateUpdateIfUpdate(potentialUpdate);
                if (mutableUpdate != null)
                {
                    potentialUpdate.IsAnUpdate = true;
                    updatesList.Add(mutableUpdate);
                }
            }
            return updatesList;
        }
        
        private UpdateInstall CreateUpdateIfUpdate(OptaneRstConfigurationPair potentialUpdate)
        {
            // The cast selects the program-pair overload. Without it, overload resolution would
            // pick this method again and the recursion would never end.
            var mutableUpdate = CreateUpdateIfUpdate((ProgramProgramConfigurationPair)potentialUpdate);
            if (mutableUpdate == null)
            {
                return null;
            }

            mutableUpdate.RunDism = potentialUpdate.RunDism;
            // A RunDism update shows a pre-install message, named by this resource key, which the
            // user must opt into before installing.
            if (potentialUpdate.RunDism)
            {
                mutableUpdate.ShowMessagePreInstall = true;
                mutableUpdate.PreInstallMessage = "Optane16";
                mutableUpdate.RequirePreInstallOptIn = true;
            }

            return new UpdateInstall(mutableUpdate);
        }

        /// <summary>
        /// Pairs the BIOS record with the installed version read from the Computer node under the
        /// localized name. The pair is returned even when that version is missing, so GetBiosUpdate
        /// can treat it as an update. The record's first component is used, and First() throws if
        /// there is none.
        /// </summary>
        private ProgramProgramConfigurationPair MatchBiosConfiguration(SoftwareConfiguration biosConfiguration, Computer.SystemInventoryController systemInventoryController)
        {
            if (biosConfiguration == null)
                return null;

            // Find installed matching BIOS version
            var computer = systemInventoryController.SystemInventory.RootNode.Children.Find(n => n.Category == "Computer");
            var computerChild = computer?.Children.FirstOrDefault();
            string intelBiosVersionNameLocalized = SystemGatherController.ExecuteResourcesQuery("ComputerIntelBiosVersion");
            string installedVersion = computerChild?.Children.Find(n => n.Name == intelBiosVersionNameLocalized)?.Value;
            var matchedBiosConfigPair = new ProgramProgramConfigurationPair(installedVersion, biosConfiguration, biosConfiguration.Components.First());
            return matchedBiosConfigPair;
        }

        /// <summary>
        /// A missing installed BIOS version always yields an update. Otherwise the masked versions
        /// are compared as for programs.
        /// </summary>
        private UpdateInstall GetBiosUpdate(ProgramProgramConfigurationPair potentialUpdate)
        {
            if (potentialUpdate == null)
                return null;

            var isUpdate = false;
            var biosConfigVersion = SoftwareConfigurationHelper.GetVersion(potentialUpdate.Configuration, potentialUpdate.MatchedComponent);
            if (potentialUpdate.InstalledVersion == null)
            {
                isUpdate = true;
                Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. Couldn't determine installed BIOS version.");
            }
            else
            {
                var maskedInstalledVersion = MaskController.ApplyComparisonMask(potentialUpdate.InstalledVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
                var maskedBiosConfigVersion = MaskController.ApplyComparisonMask(biosConfigVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
                if (DSACommonHelpers.CompareVersions(maskedInstalledVersion, maskedBiosConfigVersion) < 0)
                {
                    isUpdate = true;
                    Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. {biosConfigVersion} > {potentialUpdate.InstalledVersion}");
                }
            }

            if (isUpdate)
            {
                potentialUpdate.IsAnUpdate = true;
                var biosConfigDisplayVersion = MaskController.ApplyDisplayMask(biosConfigVersion, potentialUpdate.MatchedComponent.VersionDisplayMask);
                var isAlreadyDownloaded = DownloadFlowController.IsUpdateAlreadyDownloaded(potentialUpdate.Configuration.Id, potentialUpdate.Configuration.PickedFile, _sessionController.GetDownloadDirectory(), false);
                var releaseDate = LocalizeReleaseDate(potentialUpdate.Configuration.ReleaseDate, _sessionController.GetUserLanguage());
                return new UpdateInstall(potentialUpdate.Configuration, biosConfigDisplayVersion, biosConfigVersion, releaseDate, isAlreadyDownloaded, potentialUpdate.MatchedComponent.Category);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the record is absent, or when the toolbox is not installed and no
        /// supported drive was detected. The component from detection is discarded in favour of the
        /// record's first component.
        /// </summary>
        private ProgramProgramConfigurationPair MatchSsdToolbox(SsdToolboxConfiguration ssdToolboxConfiguration, bool detectedIntelSsds)
        {
            if (ssdToolboxConfiguration == null)
                return null;
            
            var programDetectionController = new ProgramDetectionController(VersionDetection, Logging);
            var installedVersion = programDetectionController.DetectProgram(ssdToolboxConfiguration, out _);
            if (installedVersion == null && !detectedIntelSsds)
                return null;

            return new ProgramProgramConfigurationPair(installedVersion, ssdToolboxConfiguration, ssdToolboxConfiguration.Components[0]);
        }

        /// <summary>
        /// A toolbox that is not installed counts as an update, which offers its installation. This
        /// is why firmware updates are considered only when this method returns null.
        /// </summary>
        private UpdateInstall GetSsdToolboxUpdate(ProgramProgramConfigurationPair potentialUpdate)
        {
            if (potentialUpdate == null)
                return null;

            var isUpdate = false;
            var programConfigVersion = SoftwareConfigurationHelper.GetVersion(potentialUpdate.Configuration, potentialUpdate.MatchedComponent);
            if (potentialUpdate.InstalledVersion == null)
            {
                isUpdate = true;
            }
            else
            {
                var maskedInstalledVersion = MaskController.ApplyComparisonMask(potentialUpdate.InstalledVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
                var maskedProgramConfigVersion = MaskController.ApplyComparisonMask(programConfigVersion, potentialUpdate.MatchedComponent.VersionDetectionMask);
                if (DSACommonHelpers.CompareVersions(maskedInstalledVersion, maskedProgramConfigVersion) < 0)
                {
                    isUpdate = true;
                    Logging.TraceInformation($"Marking {potentialUpdate.Configuration.RecordId} as update. {programConfigVersion} > {(potentialUpdate.InstalledVersion ?? "not installed")}");
                }
            }

            if (isUpdate)
            {
                potentialUpdate.IsAnUpdate = true;
                var programConfigDisplayVersion = MaskController.ApplyDisplayMask(programConfigVersion, potentialUpdate.MatchedComponent.VersionDisplayMask);
                var isAlreadyDownloaded = DownloadFlowController.IsUpdateAlreadyDownloaded(potentialUpdate.Configuration.Id, potentialUpdate.Configuration.PickedFile, _sessionController.GetDownloadDirectory(), false);
                var releaseDate = LocalizeReleaseDate(potentialUpdate.Configuration.ReleaseDate, _sessionController.GetUserLanguage());
                return new UpdateInstall(potentialUpdate.Configuration, programConfigDisplayVersion, programConfigVersion, releaseDate, isAlreadyDownloaded, potentialUpdate.MatchedComponent.Category);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// One pair per detected drive, all sharing the same toolbox record. The cast requires the
        /// pair to have been built from an SsdToolboxConfiguration, as MatchSsdToolbox does.
        /// </summary>
        private List<SsdFirmwareConfigurationPair> MatchSsdsFirmware(ProgramProgramConfigurationPair ssdToolboxConfigurationPair, List<DetectedIntelSsd> detectedIntelSsds)
        {
            var matchedSsdFirmwareConfigurationPairs = new List<SsdFirmwareConfigurationPair>();
            foreach (var detectedIntelSsd in detectedIntelSsds)
            {
                matchedSsdFirmwareConfigurationPairs.Add(new SsdFirmwareConfigurationPair(detectedIntelSsd, (SsdToolboxConfiguration)ssdToolboxConfigurationPair.Configuration));
            }
            return matchedSsdFirmwareConfigurationPairs;
        }

        /// <summary>
        /// Only drives whose IsFirmwareOutOfDate returns true produce updates; null, meaning it
        /// could not decide, counts as no update. The available firmware version serves as both the
        /// shown and the stored version, and the category is fixed to RAID.
        /// </summary>
        private List<UpdateInstall> GetSsdFirmwareUpdates(List<SsdFirmwareConfigurationPair> potentialSsdFirmwareUpdates)
        {
            var updatesList = new List<MutableUpdate>();
            foreach (var potentialUpdate in potentialSsdFirmwareUpdates)
            {
                if (potentialUpdate.DetectedIntelSsd.IsFirmwareOutOfDate() == true)
                {
                    potentialUpdate.IsAnUpdate = true;
                    var releaseDate = LocalizeReleaseDate(potentialUpdate.Configuration.ReleaseDate, _sessionController.GetUserLanguage());
                    var mutableUpdate = new MutableUpdate(potentialUpdate.SsdToolboxConfiguration, potentialUpdate.DetectedIntelSsd, potentialUpdate.DetectedIntelSsd.AvailableFirmwareVersion, potentialUpdate.DetectedIntelSsd.AvailableFirmwareVersion, releaseDate, ComponentCategory.RAID);
                    updatesList.Add(mutableUpdate);
                }
            }
            return updatesList.Select(mu => new UpdateInstall(mu)).ToList();
        }

        /// <summary>
        /// Determines if there's a compatible hardware id present in the HardwareSignatures on the system or not.
        /// </summary>
        /// <param name="matchedComponent">The component from the download center record</param>
        /// <param name="devices">The system Device list</param>
        /// <returns>True if compatible hardware was found or no compatible hardware is listed, false otherwise</returns>
        public bool IsCompatibleHardwarePresent(ManifestComponent matchedComponent, IReadOnlyCollection<Device> devices)
        {
            // An empty signature list means no companion requirement, so the match is kept.
            if (!matchedComponent.CompatibleHardwareSignatures.Any())
                return true;

            foreach (var device in devices)
            {
                if (DoAnyHardwareIdsMatchDevice(matchedComponent.CompatibleHardwareSignatures, device))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsHdAudioDevice(Device device)
        {
            // The backslash is part of the prefix, so ids that merely begin with the same letters
            // do not count.
            return (device.DeviceId.StartsWith("HDAUDIO\\", StringComparison.OrdinalIgnoreCase));
        }

        public bool DoesComputerHaveIntelAudioDevicesMatchingDevice(Device device, IReadOnlyCollection<Device> devices)
        {
            // Uses the device's last comparison id as a prefix: any device whose comparison ids
            // start with it and whose DeviceId starts with INTELAUDIO\\ counts. The HDAUDIO device
            // itself passes the prefix test but fails the INTELAUDIO test. Last() throws if the
            // device has no comparison ids.
            return devices.Where(d => d.HardwareIdsForComparison.Any(hId => hId.StartsWith(device.HardwareIdsForComparison.Last(), StringComparison.OrdinalIgnoreCase))).Any(d => d.DeviceId.StartsWith("INTELAUDIO\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Scans every record and keeps the newest matching one by ReleaseDate. On equal dates the
        /// later record in the collection wins, because an earlier match is kept only when it is
        /// strictly newer. Returns null, with a null component, when nothing matches.
        /// </summary>
        public SoftwareConfiguration FindMatchingDriverConfiguration(Device device, IReadOnlyCollection<SoftwareConfiguration> driverConfigurations, out ManifestComponent matchedComponent)
        {
            SoftwareConfiguration matchedDriverConfig = null;
            matchedComponent = null;
            foreach (var driverConfig in driverConfigurations)
            {
                var component = FindMatchingComponent(device, driverConfig.Components);
                if (component != null)
                {
                    Logging.TraceInformation($"Device {device.DeviceId} matches {driverConfig.RecordId}:{driverConfig.Name} ({driverConfig.ReleaseDate})");

                    // If we match multiple driver updates, choose the newer one.
                    if (matchedDriverConfig != null)
                    {
                        if (matchedDriverConfig.ReleaseDate > driverConfig.ReleaseDate)
                        {
                            Logging.TraceInformation($"Skipping {driverConfig.RecordId} because it is older than {matchedDriverConfig.RecordId}:{matchedDriverConfig.Name} ({matchedDriverConfig.ReleaseDate})");
                            continue;
                        }
                        Logging.TraceInformation($"Choosing {driverConfig.RecordId} because it is newer than {matchedDriverConfig.RecordId}:{matchedDriverConfig.Name} ({matchedDriverConfig.ReleaseDate})");
                    }

                    matchedComponent = component;
                    matchedDriverConfig = driverConfig;
                }
            }
            return matchedDriverConfig;
        }

        /// <summary>
        /// Returns the first component, in record order, whose hardware signatures match the
        /// device.
        /// </summary>
        public ManifestComponent FindMatchingComponent(Device device, IReadOnlyCollection<ManifestComponent> components)
        {
            foreach (var component in components)
            {
                if (DoAnyHardwareIdsMatchDevice(component.HardwareSignatures, device))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries each signature in order. A wildcard signature is matched by the helper against the
        /// device's comparison ids; if that fails, the loop moves on without an exact comparison. A
        /// plain signature must equal some comparison id, ignoring case.
        /// </summary>
        public bool DoAnyHardwareIdsMatchDevice(IEnumerable<string> hardwareIds, Device device)
        {
            foreach (var hardwareId in hardwareIds)
            {
                // Check if we're using a wildcard
                if (DownloadCenterRecordHelper.IsComponentHardwareIdRegex(hardwareId))
                {
                    // Check if any of the device's hardwareIdsForComparison matches the component's hardware id
                    var matchedDeviceId = DownloadCenterRecordHelper.GetHardwareIdRegexMatch(device.HardwareIdsForComparison, hardwareId);
                    if (matchedDeviceId == null)
                        continue;
                    Logging.TraceInformation("Component hardware id pattern " + hardwareId + " matches device " + matchedDeviceId + " (" + device.DeviceId + ")");
                    return true;
                }

                // Check if any of the device's hardwareIdsForComparison matches the component's hardware id
                foreach (var deviceId in device.HardwareIdsForComparison)
                {
                    if (deviceId.Equals(hardwareId, StringComparison.OrdinalIgnoreCase))
                    {
                        Logging.TraceInformation("Component hardware id " + hardwareId + " matches device " + deviceId + " (" + device.DeviceId + ")");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the four subtasks with one shared timestamp so their freshness checks agree, then
        /// waits for all of them. Each subtask catches its own errors and returns a result, so
        /// Result is read directly. Returns true only when all four succeeded.
        /// </summary>
        private bool GetData()
        {
            var utcNow = Time.UtcNow;
            var populateDevicesTask = StartPopulateDevicesTask(_sessionController, Device, utcNow);
            var populateScsiDevicesTask = StartPopulateScsiDevicesTask(_sessionController, Device, utcNow);
            var populateSystemInventoryTask = StartPopulateSystemInventoryTask(_sessionController, SystemInformation, utcNow);
            var populateSoftwareConfigurationsTask = StartPopulateSoftwareConfigurationsTask(_sessionController, SystemInformation, DownloadCenterSource, utcNow);

            // Task.WaitAll blocks the calling thread, even though the callers are async methods.
            Task.WaitAll(populateDevicesTask, populateScsiDevicesTask, populateSystemInventoryTask, populateSoftwareConfigurationsTask);

            _populateDevicesResult = populateDevicesTask.Result;
            _populateScsiDevicesResult = populateScsiDevicesTask.Result;
            _populateSystemInventoryResult = populateSystemInventoryTask.Result;
            _populateDownloadCenterUpdateResult = populateSoftwareConfigurationsTask.Result;

            // Skipped subtasks report Success as true, so a scan where everything is still fresh
            // returns true here.
            return _populateDevicesResult.Success && _populateScsiDevicesResult.Success && _populateSystemInventoryResult.Success && _populateDownloadCenterUpdateResult.Success;
        }

        /// <summary>
        /// Copies each changed subtask result into the session and stamps the times of the subtasks
        /// that actually ran. Returns whether anything changed, which decides whether
        /// PopulateResults is needed.
        /// </summary>
        private bool SetSessionDataFromTasks(ISettingsRead readOnlySettings)
        {
            // Only the devices result is checked, because the SCSI and inventory subtasks share
            // its freshness test and skip together with it.
            if (!_populateDevicesResult.Skipped)
                _sessionController.SetLastComputerDataUpdate(_startTime);
            if (!_populateDownloadCenterUpdateResult.Skipped)
                _sessionController.SetLastDownloadCenterDataUpdate(_startTime);

            // IsChanged decides whether Data replaces the session's value; skipped results leave
            // the stored lists as they are.
            if (_populateDevicesResult.IsChanged())
            {
                _sessionController.SetDevices((ReadOnlyCollection<Device>) _populateDevicesResult.Data);
            }
            if (_populateScsiDevicesResult.IsChanged())
            {
                _sessionController.SetScsiDevices((ReadOnlyCollection<Device>)_populateScsiDevicesResult.Data);
            }
            if (_populateSystemInventoryResult.IsChanged())
            {
                var systemInventoryController = (Computer.SystemInventoryController) _populateSystemInventoryResult.Data;
                _sessionController.SetSystemInventory(systemInventoryController.SystemInventory);

                // Get manufacturer support info for OEM systems only
                if (!_sessionController.IsIntelSystem())
                {
                    // Manufacturer contact details are looked up from the system and motherboard
                    // manufacturers only for sessions not flagged by IsIntelSystem. When none is
                    // found, the session's manufacturer fields keep whatever they held.
                    var systemManufacturer = Computer.SystemInventoryController.GetSystemManufacturer(_sessionController.GetSystemInventory());
                    var motherboardManufacturer = Computer.SystemInventoryController.GetMotherboardManufacturer(_sessionController.GetSystemInventory());
                    var oemSupportContactInfoController = new OemSupportContactInfoController();
                    var oemSupportContactInfo = oemSupportContactInfoController.GetOemContactInfo(systemManufacturer, motherboardManufacturer);
                    if (oemSupportContactInfo != null)
                    {
                        _sessionController.SetManufacturer(oemSupportContactInfo.Name);
                        _sessionController.SetManufacturerSupportUri(oemSupportContactInfo.SupportUri);
                        _sessionController.SetManufacturerSoftwareUri(oemSupportContactInfo.SoftwareUri);
                    } else
                    {
                        Logging.TraceInformation($"No OEM support contact found for {systemManufacturer}/{motherboardManufacturer}");
                    }
                }

                // A new HTML report is generated only when the inventory changed. A null path is
                // logged, and the earlier report path stays in the session.
                var systemReportController = new SystemReportController(readOnlySettings, _telemetrySessionId);
                var reportFilePath = systemReportController.GenerateReport(_sessionController.GetSystemInventory(),
                    _sessionController.GetUserLanguage(), SystemReportOutputType.Html);
                if (reportFilePath != null) _sessionController.SetReportFilePath(reportFilePath);
                else Logging.TraceError("Error generating System Report", GetType());
            }
            if (_populateDownloadCenterUpdateResult.IsChanged())
            {
                var softwareConfigurationController = (SoftwareConfigurationController) _populateDownloadCenterUpdateResult.Data;
                _sessionController.SetDriverConfigurations(softwareConfigurationController.GetDriverConfigurations());
                _sessionController.SetProgramConfigurations(softwareConfigurationController.GetProgramConfigurations());
                _sessionController.SetOptaneRstConfigurations(softwareConfigurationController.GetOptaneRstConfigurations());
                _sessionController.SetSsdToolboxConfiguration(softwareConfigurationController.GetSsdToolboxConfiguration());
                // The BIOS record is stored only for sessions flagged by IsIntelSystem, so other
                // sessions get no BIOS record from this step.
                if (_sessionController.IsIntelSystem())
                    _sessionController.SetBiosConfiguration(softwareConfigurationController.GetBiosConfiguration());
            }

            return _populateDevicesResult.IsChanged() || _populateScsiDevicesResult.IsChanged() || _populateSystemInventoryResult.IsChanged() || _populateDownloadCenterUpdateResult.IsChanged();
        }

        /// <summary>
        /// Writes a text summary of the SCSI drives, detected drives, toolbox versions and firmware
        /// state to a fixed file in the log directory, replacing any earlier file. All errors are
        /// logged and swallowed, since this runs on a background task nobody waits for.
        /// </summary>
        private void DumpIntelSsdDetectionData(ProgramProgramConfigurationPair matchedSsdToolboxPair, IReadOnlyCollection<Device> scsiDevices, IReadOnlyCollection<DetectedIntelSsd> intelSsds)
        {
            try
            {
                var sb = new StringBuilder();

                // With no SCSI drives, only the count is written, even if a toolbox pair exists.
                if (scsiDevices.Count == 0)
                {
                    sb.AppendLine("Found 0 disk drives");
                }
                else
                {
                    sb.AppendLine("Found the following disk drives:");
                    foreach (var scsiDevice in scsiDevices)
                    {
                        sb.AppendLine("\tName: " + scsiDevice.Name);
                        sb.AppendLine("\tDevice Id: " + scsiDevice.DeviceId);
                        sb.AppendLine("\t---");
                    }
                    sb.Remove(sb.Length - 5, 5);

                    sb.AppendLine("");
                    sb.AppendLine($"Found {intelSsds.Count} Intel SSD Toolbox supported SSDs");
                    // matchedSsdToolboxPair is non-null whenever drives were detected, because
                    // MatchSsdToolbox returns a pair in that case.
                    if (intelSsds.Count > 0)
                    {
                        sb.AppendLine("");
                        sb.AppendLine("Installed SSD Toolbox Version: " + (matchedSsdToolboxPair.InstalledVersion ?? "not installed"));
                        sb.AppendLine("Available SSD Toolbox Version: " + SoftwareConfigurationHelper.GetVersion(matchedSsdToolboxPair.Configuration, matchedSsdToolboxPair.MatchedComponent));
                        sb.AppendLine("");
                        sb.AppendLine("Intel SSD firmware results:");
                        foreach (var intelSsd in intelSsds)
                        {
                            sb.AppendLine("\tModel: " + intelSsd.GetModel());
                            sb.AppendLine("\tDevice Name: " + (intelSsd.DeviceName ?? "unable to determine"));
                            sb.AppendLine("\tDevice Name (display): " + intelSsd.DeviceNameDisplay);
                            sb.AppendLine($"\tGeneric Intel drive: {intelSsd.IsIntelOem}");
                            if (!intelSsd.IsIntelOem)
                            {
                                sb.AppendLine("\tFirmware updates are not supported for non-Generic Intel drives");
                            } else
                            {
                                sb.AppendLine("\tInstalled Firmware Version: " + (intelSsd.InstalledFirmwareVersion ?? "unable to determine"));
                                sb.AppendLine("\tAvailable Firmware Version: " + (intelSsd.AvailableFirmwareVersion ?? "unable to determine"));
                                var isOutOfDate = intelSsd.IsFirmwareOutOfDate();
                                // IsFirmwareOutOfDate returns null when it cannot decide. The two
                                // messages tell an unreadable installed version apart from one the
                                // update mapping does not contain.
                                if (isOutOfDate.HasValue)
                                {
                                    sb.AppendLine($"\tFirmware out-of-date?: {isOutOfDate.Value}");
                                } else if (intelSsd.InstalledFirmwareVersion == null)
                                {
                                    sb.AppendLine($"\tFirmware out-of-date?: cannot determine because unable to determine Installed Firmware Version");
                                } else
                                {
                                    sb.AppendLine($"\tFirmware out-of-date?: cannot determine because Installed Firmware Version not found in update mapping");
                                }

                                sb.AppendLine("");
                                sb.AppendLine("\tSupported updates for this drive:");
                                foreach (var supportedFirmwareUpdate in intelSsd.SupportedFirmwareUpdates)
                                {
                                    sb.AppendLine("\t\t" + supportedFirmwareUpdate);
                                }
                            }

                            sb.AppendLine("\t---");
                        }
                        sb.Remove(sb.Length - 5, 5);
                    }
                    else if (matchedSsdToolboxPair != null)
                    {
                        sb.AppendLine("");
                        sb.AppendLine("Installed SSD Toolbox Version: " + matchedSsdToolboxPair.InstalledVersion);
                        sb.AppendLine("Available SSD Toolbox Version: " + SoftwareConfigurationHelper.GetVersion(matchedSsdToolboxPair.Configuration, matchedSsdToolboxPair.MatchedComponent));
                    }
                    else
                    {
                        sb.AppendLine("");
                        sb.AppendLine("SSD Toolbox not installed");
                    }
                }

                File.WriteAllText(Path.Combine(Logging.LogDirectory, "intel-ssd-detect-results.txt"), sb.ToString());
            } catch (Exception e)
            {
                Logging.TraceError("Failed to create and write intel-ssd-detect-results.txt", e, GetType());
            }
        }

        /// <summary>
        /// Used when the session holds no toolbox record; overwrites the same file with a one-line
        /// note.
        /// </summary>
        private void DumpIntelSsdDetectionData()
        {
            try
            {
                File.WriteAllText(Path.Combine(Logging.LogDirectory, "intel-ssd-detect-results.txt"), "No custom SSD Toolbox DC record found");
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to create and write intel-ssd-detect-results.txt", e, GetType());
            }
        }

        /// <summary>
        /// Uses the long date pattern returned for the user's language. Month and day names still
        /// follow the current thread culture, because DateTime.ToString(string) uses it.
        /// </summary>
        private static string LocalizeReleaseDate(DateTime releaseDate, UserLanguage userLanguage)
        {
            var releaseDateFormatString = Global.Localization.CleanLongDatePattern(userLanguage);
            return releaseDate.ToString(releaseDateFormatString);
        }

        /// <summary>
        /// Determines if graphics component is updatable or not.
        /// Component considered updatable if one of the following is true:
        /// 1) No existing graphics driver is installed on the system
        /// 2) Current system is an Intel System
        /// 3) Not using Intel's DCH Win10 11.0 graphics driver
        /// 4) Using Intel's DCH Win10 11.0 driver, but the existing graphics driver is for a generic Intel(R) Graphics device
        /// </summary>
        private bool IsUpdatableGraphics(DeviceDriverConfigurationPair deviceDriverConfigurationPair)
        {
            // Non-graphics components are never treated as updatable graphics; PopulateResults'
            // single-match check relies on this to handle them separately.
            if (deviceDriverConfigurationPair.MatchedComponent.Type != ComponentType.GenericGraphics)
            {
                return false;
            }
            // 1) There is no graphics driver installed
            if (deviceDriverConfigurationPair.MostRecentNonMicrosoftDriver == null)
            {
                return true;
            }
            // 2) Intel System
            if (_sessionController.IsIntelSystem())
            {
                return true;
            }
            // 3) Not using Intel's DCH Win10 11.0 graphics driver
            if (!deviceDriverConfigurationPair.MostRecentNonMicrosoftDriver.IsOemCustomized())
            {
                return true;
            }
            // 4) Intel DCH Win 10 11.0 and using a generic graphics driver
            return deviceDriverConfigurationPair.MatchedComponent.Overwrite4Id && Global.Registry.IsGraphicsDch();
        }

        /// <summary>
        /// Driver match for one device. CustomGraphicsDriverVersion is the only settable field
        /// beyond the base flags and is read when graphics device components are built.
        /// </summary>
        private class DeviceDriverConfigurationPair : ComponentConfigurationPair
        {
            internal Device Device { get; }
            internal Driver MostRecentNonMicrosoftDriver { get; }
            internal string CustomGraphicsDriverVersion { get; set; }

            internal DeviceDriverConfigurationPair(Device device, SoftwareConfiguration driverConfiguration, ManifestComponent matchedComponent, Driver mostRecentNonMicrosoftDriver) :
                base(driverConfiguration, matchedComponent)
            {
                Device = device;
                MostRecentNonMicrosoftDriver = mostRecentNonMicrosoftDriver;
            }
        }

        /// <summary>
        /// Program-style pair built from a detection result. RunDism carries into the update's
        /// pre-install prompt, and Device links the pair to an inventory node by device id.
        /// </summary>
        private class OptaneRstConfigurationPair : ProgramProgramConfigurationPair
        {
            internal Device Device { get; }
            internal bool RunDism { get; }

            internal OptaneRstConfigurationPair(DetectedCustomOptaneRst detectedCustomOptaneRst) :
                base(detectedCustomOptaneRst.Version, detectedCustomOptaneRst.Configuration, detectedCustomOptaneRst.MatchedComponent)
            {
                Device = detectedCustomOptaneRst.MatchedDevice;
                RunDism = detectedCustomOptaneRst.RunDism;
            }
        }

        /// <summary>
        /// Pair for anything with an installed version string: programs, the BIOS, the toolbox and,
        /// through the subclass, OptaneRst items. InstalledVersion may be null for BIOS and toolbox
        /// pairs.
        /// </summary>
        private class ProgramProgramConfigurationPair : ComponentConfigurationPair
        {
            internal string InstalledVersion { get; }

            internal ProgramProgramConfigurationPair(string installedVersion, SoftwareConfiguration programConfiguration, ManifestComponent matchedComponent) : 
                base(programConfiguration, matchedComponent)
            {
                InstalledVersion = installedVersion;
            }
        }

        /// <summary>
        /// Per-drive firmware pair. The base gets a null component, and none of the firmware code
        /// paths here read MatchedComponent.
        /// </summary>
        private class SsdFirmwareConfigurationPair : ComponentConfigurationPair
        {
            internal DetectedIntelSsd DetectedIntelSsd { get; }
            internal SsdToolboxConfiguration SsdToolboxConfiguration { get; }

            internal SsdFirmwareConfigurationPair(DetectedIntelSsd detectedIntelSsd, SsdToolboxConfiguration ssdToolboxConfiguration) :
                base(ssdToolboxConfiguration, null)
            {
                DetectedIntelSsd = detectedIntelSsd;
                SsdToolboxConfiguration = ssdToolboxConfiguration;
            }
        }

        /// <summary>
        /// Common base holding the record, the matched component, and two flags set while updates
        /// are evaluated and read when component statuses are built.
        /// </summary>
        private class ComponentConfigurationPair
        {
            internal SoftwareConfiguration Configuration { get; }
            internal ManifestComponent MatchedComponent { get; }
            internal bool IsAnUpdate { get; set; }
            internal bool IsBlocked { get; set; }

            internal ComponentConfigurationPair(SoftwareConfiguration configuration, ManifestComponent matchedComponent)
            {
                Configuration = configuration;
                MatchedComponent = matchedComponent;
            }
        }

        #region Properties

        /// <summary>
        /// Public setters let the constructor defaults be replaced before Populate or Update runs;
        /// the getters are private, so only this class reads them.
        /// </summary>
        public ITime Time { private get; set; }
        public ISystemInformation SystemInformation { private get; set; }
        /// <summary>
        /// By default DownloadCenterSource and ProductLookupSource are the same controller
        /// instance.
        /// </summary>
        public IDownloadCenterRecordSource DownloadCenterSource { private get; set; }
        public IProductLookupSource ProductLookupSource { private get; set; }
        public IDevices Device { private get; set; }
        public IVersionDetection VersionDetection { private get; set; }
        public ISettings Settings { private get; set; }
        #endregion
    }
}
