/*
 * Keeps a single scan, download and install session for the service, saves it as XML in the log
 * directory, and moves it through a state machine shared by startup, shutdown and UI requests.
 * OnStart loads the saved session and, through IsValidSession, throws it away when version, OS,
 * language or settings changed; StartActions then populates or updates it, and OnStop folds
 * in-flight states back to resting ones. GetResults, StartDownloads and StartInstalls act on the
 * current state, first polling a running scan for up to ten seconds. Every accessor except
 * IsFirstScanCompleted throws while no session exists, and persisted setters lock and mark the
 * session dirty so Save writes only after changes.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Flow;
using BelleZo.Interfaces;
using BelleZo.Interop;
using BelleZo.Models;
using BelleZo.WcfModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using System.Globalization;
using InstallationStatus = BelleZo.Models.InstallationStatus;
using SourceEnvironment = Intel.DSA.CommonCore.Enums.SourceEnvironment;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Each instance holds its own _session, and every PopulateSessionController it creates is
    /// handed this instance rather than the Session itself.
    /// </summary>
    public class SessionController
    {
        // Note: The user's Downloads directory has to exist, so create this subdirectory to save into
        public const string DOWNLOAD_DIRECTORY_SUBFOLDER = "Intel Driver and Support Assistant";

        /// <summary>
        /// Serialized with DataContractSerializer, which builds instances without running
        /// constructors or property initializers. After Load, every [IgnoreDataMember] property is
        /// therefore null or false whatever its default here says, so callers must reattach the
        /// flow controllers themselves, as OnStart does.
        /// </summary>
        [DataContract]
        private class Session
        {
            /// <summary>
            /// Single list behind all three update views: GetUpdates and GetUpdatesForDownload cast
            /// each element into a new list, while GetUpdatesForInstall hands out this collection
            /// itself.
            /// </summary>
            [DataMember]
            internal ReadOnlyCollection<UpdateInstall> Updates { get; set; } = null;
            [DataMember]
            internal SystemComponent ComputerComponent { get; set; } = null;
            [DataMember]
            internal ReadOnlyCollection<DeviceComponent> DeviceComponents { get; set; } = null;
            [DataMember]
            internal ReadOnlyCollection<SystemComponent> SoftwareComponents { get; set; } = null;
            [DataMember]
            internal bool AnyApplicableSoftware { get; set; } = false;
            [DataMember]
            internal ReadOnlyCollection<Device> Devices { get; set; } = null;
            [DataMember]
            internal ReadOnlyCollection<Device> ScsiDevices { get; set; } = null;
            [DataMember]
            internal SystemInventory SystemInventory { get; set; } = null;
            [DataMember]
            internal string Manufacturer { get; set; } = null;
            [DataMember]
            internal Uri ManufacturerSupportUri { get; set; } = null;
            [DataMember]
            internal Uri ManufacturerSoftwareUri { get; set; } = null;

            [DataMember]
            internal ReadOnlyCollection<SoftwareConfiguration> DriverConfigurations { get; set; } = null;
            [DataMember]
            internal ReadOnlyCollection<SoftwareConfiguration> ProgramConfigurations { get; set; } = null;
            [DataMember]
            internal ReadOnlyCollection<SoftwareConfiguration> OptaneRstConfigurations { get; set; } = null;
            [DataMember]
            internal SsdToolboxConfiguration SsdToolboxConfiguration { get; set; } = null;
            [DataMember]
            internal SoftwareConfiguration BiosConfiguration { get; set; } = null;

            /// <summary>
            /// Any value here, including 0, makes the HasValue test near the end of the class
            /// report true; null reports false, and that boolean is what UiData carries.
            /// </summary>
            [DataMember]
            internal uint? IntelSystemId { get; set; } = null;
            /// <summary>
            /// IsValidSession compares only this object's Id with the current download-center OS
            /// when deciding whether a saved session can be reused.
            /// </summary>
            [DataMember]
            internal DownloadCenterOperatingSystem OperatingSystem { get; set; } = null;
            /// <summary>
            /// No initializer: the constructor sets Created, and a deserialized session keeps
            /// whatever state was saved; IsValidSession accepts only Ready or AfterInstall.
            /// </summary>
            [DataMember]
            internal SessionState State { get; set; }
            /// <summary>
            /// Stamped from the running version at construction; any difference from the running
            /// version makes IsValidSession reject a loaded session.
            /// </summary>
            [DataMember]
            internal Version AssociatedIdsaVersion { get; set; } = null;

            [DataMember]
            internal DateTime? LastDownloadCenterDataUpdate { get; set; } = null;
            [DataMember]
            internal DateTime? LastIntelSystemIdCheck { get; set; } = null;
            /// <summary>
            /// Language, source environment and the override flag are fixed when the Session is
            /// built and have no setters in the controller, so changing any of them means creating
            /// a new Session.
            /// </summary>
            [DataMember]
            internal UserLanguage UserLanguage { get; set; }
            [DataMember]
            internal SourceEnvironment SourceEnvironment { get; set; }
            [DataMember]
            internal bool OverrideIntelDetection { get; set; } = false;
            /// <summary>
            /// Holds the base directory only; GetDownloadDirectory appends
            /// DOWNLOAD_DIRECTORY_SUBFOLDER on every read, so callers never receive this raw value.
            /// </summary>
            [DataMember]
            internal string DownloadDirectory { get; set; } = null;
            [DataMember]
            internal string ReportFilePath { get; set; } = null;

            // Note: This field is not persisted because it doesn't make sense during a session restore
            [IgnoreDataMember]
            internal DateTime? LastComputerDataUpdate { get; set; } = null;
            /// <summary>
            /// Rebuilt by Create and by OnStart after a successful Load, because deserialization
            /// leaves it null.
            /// </summary>
            [IgnoreDataMember]
            internal DownloadFlowController DownloadFlowController { get; set; } = null;
            [IgnoreDataMember]
            internal InstallFlowController InstallFlowController { get; set; } = null;
            // Note: Only during GetResults or StartDownloads scans do we ever have this
            [IgnoreDataMember]
            internal string UserDownloadsDirectory { get; set; } = null;
            /// <summary>
            /// Starts false in every new Session and is false after Load too, since it isn't
            /// serialized.
            /// </summary>
            [IgnoreDataMember]
            internal bool IsFirstScanCompleted { get; set; } = false;

            /// <summary>
            /// Sets only the identity fields IsValidSession checks, plus the Created state; every
            /// collection stays null until a setter assigns it.
            /// </summary>
            internal Session(
                Version idsaVersion,
                UserLanguage userLanguage,
                SourceEnvironment env,
                Boolean overrideIntelDetection)
            {
                AssociatedIdsaVersion = idsaVersion;
                UserLanguage = userLanguage;
                SourceEnvironment = env;
                OverrideIntelDetection = overrideIntelDetection;
                State = SessionState.Created;
            }
        }

        /// <summary>
        /// Null until Create or a successful Load, and reset to null by every failed Load.
        /// </summary>
        private Session _session;

        /// <summary>
        /// Set by Create and by every setter of a persisted field; Save writes only while it is
        /// true and clears it only after a completed write.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Guards replacement in Create, the persisted setters and Save, so a save can't serialize
        /// the session halfway through a setter or a replacement; getters read without it.
        /// </summary>
        private readonly object _sessionSaveLock = new object();
        /// <summary>
        /// Version of the running program, written into each new Session and compared against a
        /// loaded one.
        /// </summary>
        private readonly Version _currentDsaVersion;
        /// <summary>
        /// This lock and the flag below make GetUsersDownloadDirectory refuse a second concurrent
        /// run; GettingUsersDownloadDirectory reads the flag under the same lock.
        /// </summary>
        private readonly object _getUsersDownloadDirectoryLock = new object();
        private bool _gettingUsersDownloadDirectory = false;

        private readonly ILogging _logging;
        private readonly ILocalization _localization;
        private readonly IFileSystemSafety _fileSystemSafety;

        /// <summary>
        /// Combined with GetDsaLogDirectory in the same way by both Load and Save, so both always
        /// address one file.
        /// </summary>
        private const string SESSION_FILENAME = "session.xml";

        /// <summary>
        /// Only stores dependencies; no session exists until Create or Load, so any accessor called
        /// first throws.
        /// </summary>
        public SessionController(
            Version currentDsaVersion,
            IFileSystemSafety fileSystemSafetyController,
            ILocalization localizationController,
            ILogging loggingController)
        {
            _currentDsaVersion = currentDsaVersion;
            _logging = loggingController;
            _localization = localizationController;
            _fileSystemSafety = fileSystemSafetyController;
        }

        /// <summary>
        /// Creates a new session with the given user language.
        /// </summary>
        /// <param name="userLanguage">The user language to use</param>
        /// <param name="cachedSettings">The cached settings source</param>
        public void Create(UserLanguage userLanguage, CachedSettingsController cachedSettings)
        {
            // Held across the replacement and the dirty mark so a concurrent Save writes either
            // the old session or the complete new one.
            lock (_sessionSaveLock)
            {
                // The fresh Session is in Created with no scan data; whatever the previous one
                // held, including its download directory, is gone unless the caller restores it,
                // as GetResults and StartActions do.
                _session = new Session(_currentDsaVersion,
                    userLanguage, cachedSettings.GetSourceEnvironment(), cachedSettings.GetOverrideIntelDetection());

                // New flow controllers replace the old ones, so progress tracked before this call
                // is no longer reachable through this controller; download concurrency comes from
                // cached settings.
                var downloadFlowController = new DownloadFlowController(cachedSettings.GetConcurrentDownloads());
                SetDownloadFlowController(downloadFlowController);

                var installFlowController = new InstallFlowController();
                SetInstallFlowController(installFlowController);

                // Marks the brand-new session for the next Save even though only its identity
                // fields are set.
                _dirty = true;
            }
        }

        /// <summary>
        /// Requires an existing session; each call builds a new PopulateSessionController around
        /// this instance and returns its result unchanged, which GetResults treats as success or
        /// failure.
        /// </summary>
        public async Task<bool> Populate(ISettings settings)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            PopulateSessionController populateSessionController = new PopulateSessionController(this);

            return await populateSessionController.Populate(settings);
        }

        public async Task<bool> Update(ISettings settings)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            // Only a Ready session is updated; any other state returns true without doing work, so
            // the result can't tell a skipped update from a successful one.
            if (GetState() != SessionState.Ready)
            {
                return true;
            }

            PopulateSessionController populateSessionController = new PopulateSessionController(this);

            return await populateSessionController.Update(settings);
        }

        /// <summary>
        /// Every failure path sets _session to null and returns false, which OnStart turns into a
        /// fresh Create; only a file that passes the safety check, exists and deserializes becomes
        /// the current session.
        /// </summary>
        public bool Load(ISettingsRead readOnlySettings)
        {
            try
            {
                string filePath = Path.Combine(readOnlySettings.GetDsaLogDirectory(), SESSION_FILENAME);
                try
                {
                    // The safety check runs before the existence check, so an unsafe path is
                    // reported as unsafe even when no file is there; an exception from the check
                    // is handled the same as an unsafe result.
                    if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
                    {
                        _logging.TraceError($"Failed to deserialize session because {filePath} is not safe", GetType(), "Load");
                        _session = null;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _logging.TraceError("Failed to deserialize session because exception testing file safety", e, GetType(), "Load");
                    _session = null;
                    return false;
                }

                if (!File.Exists(filePath))
                {
                    _logging.TraceError($"Failed to deserialize session because {filePath} does not exist", GetType(), "Load");
                    _session = null;
                    return false;
                }

                // If the file disappears after the existence check, FileMode.Open throws into the
                // outer catch, which logs and clears the session like any other failure.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                using (XmlDictionaryReader xmlDictionaryReader = XmlDictionaryReader.CreateTextReader(fileStream, new XmlDictionaryReaderQuotas()))
                {
                    // The reader's limits come from a default-constructed
                    // XmlDictionaryReaderQuotas; content beyond them throws and ends in the outer
                    // catch.
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Session));
                    // The true argument makes ReadObject verify the root element name against the
                    // Session contract, so a file holding a different root fails rather than
                    // yielding a session; ignored properties come back null or false.
                    _session = (Session)serializer.ReadObject(xmlDictionaryReader, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to deserialize session", e, GetType(), "Load");
                _session = null;
                return false;
            }
        }

        /// <summary>
        /// Serializes the current session to the session file.
        /// </summary>
        /// <returns>True if save is successful, otherwise false</returns>
        public bool Save(ISettingsRead readOnlySettings)
        {
            // The whole method holds the save lock, so a Save never interleaves with a setter or
            // with Create.
            lock (_sessionSaveLock)
            {
                // When nothing changed since the last completed write, the method returns true
                // without touching the file.
                if (_dirty)
                {
                    string filePath = null;
                    bool fileSaveAttempted = false;
                    try
                    {
                        filePath = Path.Combine(readOnlySettings.GetDsaLogDirectory(), SESSION_FILENAME);

                        try
                        {
                            // An unsafe path, or a safety check that throws, returns false with
                            // _dirty still set, so the next Save tries again.
                            if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
                            {
                                _logging.TraceError($"Failed to serialize session because file is not safe", GetType(), "Save");
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            _logging.TraceError("Failed to serialize session because exception testing file safety", e, GetType(), "Save");
                            return false;
                        }

                        // FileMode.Create replaces any earlier contents of the session file rather
                        // than appending.
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                        using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings()))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(Session));
                            serializer.WriteObject(xmlWriter, _session);
                        }
                        // Reached only after the serializer and both using blocks finished without
                        // throwing; the finally block keys the dirty reset off this flag, so a
                        // serialization exception leaves _dirty set.
                        fileSaveAttempted = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        _logging.TraceError("Failed to serialize session", e, GetType(), "Save");
                        return false;
                    }
                    finally
                    {
                        // We don't want to lose the dirty bit on a transient problem where no attempt was made
                        if (fileSaveAttempted)
                        {
                            _dirty = false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reads settings once through a cache and derives the user language from the language
        /// setting, passing the installed UI culture name along; it then reuses or recreates the
        /// session before StartActions runs.
        /// </summary>
        public async Task OnStart(ISettings settings, IDownloadCenterOperatingSystem downloadCenterOperatingSystem)
        {
            CachedSettingsController cachedSettings = new CachedSettingsController(settings);

            UserLanguage userLanguage = _localization.GetUserLanguageFromLanguageSetting(
                cachedSettings.GetLanguageSetting(), CultureInfo.InstalledUICulture.Name);

            // Short-circuit: IsValidSession runs only after Load succeeded, since it reads fields
            // of the loaded session and would throw on a null one.
            if (Load(cachedSettings) == false || 
                IsValidSession(cachedSettings, downloadCenterOperatingSystem, userLanguage) == false)
            {
                Create(userLanguage, cachedSettings);
            }
            else
            {
                // A loaded session carries no flow controllers because they aren't serialized, so
                // they are rebuilt here just as Create builds them; without this, the download and
                // install methods would get null controllers.
                var downloadFlowController = new DownloadFlowController(cachedSettings.GetConcurrentDownloads());
                SetDownloadFlowController(downloadFlowController);

                var installFlowController = new InstallFlowController();
                SetInstallFlowController(installFlowController);
            }

            // Start whatever we need to start
            await StartActions(settings);
        }

        public void OnStop()
        {
            StopActions();
        }

        /// <summary>
        /// Indicates whether the loaded session/cache can be used. Called early in the DSAService
        /// startup so do not use _dirty or call Save() from here.
        /// </summary>
        public bool IsValidSession(ISettingsRead readOnlySettings, IDownloadCenterOperatingSystem downloadCenterOperatingSystem, UserLanguage userLanguage)
        {
            if (IsSessionValidForRunningVersion() == false)
            {
                return false;
            }

            if (downloadCenterOperatingSystem.GetDownloadCenterOs().Id != GetOperatingSystem().Id)
            {
                return false;
            }

            if (userLanguage != GetUserLanguage())
            {
                return false;
            }

            if (readOnlySettings.GetSourceEnvironment() != GetSourceEnvironment())
            {
                return false;
            }

            if (readOnlySettings.GetOverrideIntelDetection() != GetOverrideIntelDetection())
            {
                return false;
            }

            // Only resting states are reusable; a session saved in any other state, such as
            // Created, Scanning or Error, is discarded.
            switch (GetState())
            {
                case SessionState.Ready:
                case SessionState.AfterInstall:
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the current state to startup work: Created is populated from scratch, Ready gets an
        /// Update, and AfterInstall is rebuilt and repopulated; other states start nothing.
        /// </summary>
        public async Task StartActions(ISettings settings)
        {
            switch (GetState())
            {
                case SessionState.Created:
                    await Populate(settings);
                    break;
                case SessionState.Ready:
                    await Update(settings);
                    break;
                case SessionState.AfterInstall:
                    // If we have a valid session after an installation, we can reuse the session but we must re-populate
                    // to get the latest scan results. This path also includes:
                    // - When service is turned off while waiting for reboot.
                    // - When service:
                    //   - Was turned off while installing.
                    //     - On turn on, session was re-used since there were no downloads in progress.
                    //     - Then somehow, the user rebooted.
                    // All in all an edge case and we still do a valid re-populate.
                    string downloadDirectory = GetDownloadDirectory();
                    // The directory was read before Create because Create discards it, and it is
                    // written back into the new session before Populate runs.
                    Create(GetUserLanguage(), new CachedSettingsController(settings));
                    SetDownloadDirectory(downloadDirectory);
                    await Populate(settings);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Folds in-flight states back to resting ones on shutdown: Scanning and Downloading become
        /// Ready, WaitingForReboot and Installing become AfterInstall. Those two are the only
        /// states IsValidSession accepts, so this mapping is what lets the next start reuse a
        /// session saved after it.
        /// </summary>
        public void StopActions()
        {
            switch (GetState())
            {
                case SessionState.Scanning:
                case SessionState.Downloading:
                    SetState(SessionState.Ready);
                    break;
                case SessionState.WaitingForReboot:
                case SessionState.Installing:
                    SetState(SessionState.AfterInstall);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns null when population fails or the state is SelfUpdating or unlisted; otherwise
        /// UiData from the current or a newly populated session. Paths that scan or resolve also
        /// settle the download directory and refresh each update's downloaded flag from disk before
        /// building UiData.
        /// </summary>
        internal async Task<UiData> GetResults(UserLanguage userLanguage, ISettings settings)
        {
            CachedSettingsController cachedSettings = new CachedSettingsController(settings);

            // If the session is for a different language,
            // just create a new session, scan, and return results. Since the session can run
            // concurrently in the tray app we need to preserve the download directory.
            if (GetUserLanguage() != userLanguage)
            {
                // A language change forces a new session, carrying the download directory across
                // Create.
                string downloadDirectory = GetDownloadDirectory();
                Create(userLanguage, cachedSettings);
                SetDownloadDirectory(downloadDirectory);
                if (await Populate(settings))
                {
                    // Re-resolved only when the carried-over directory fails validation, for
                    // example when it is blank or no longer exists.
                    if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
                    {
                        ResolveAndSetDownloadDirectoryWithFallbackSync();
                    }
                    SetIsDownloadedAllUpdates();
                    return GetUiData();
                }
                return null;
            }

            // Same language
            switch (GetState())
            {
                case SessionState.Created:
                    // Create is applicable to all cases of calling Getresults method,  
                    // because if the service is not running, service can't create sessions
                    // And also this will be the case for the first time calling Getresults
                    Create(userLanguage, cachedSettings);
                    // A fresh session always resolves the directory, because Create left it empty.
                    if (await Populate(settings))
                    {
                        ResolveAndSetDownloadDirectoryWithFallbackSync();
                        SetIsDownloadedAllUpdates();
                        return GetUiData();
                    }
                    return null;
                case SessionState.Scanning:
                    // Have seen GetResults returning before the scan is complete, so sleep to wait for scan to complete
                    DateTime timeoutAt = DateTime.UtcNow.AddSeconds(10);
                    // Polls every 50 ms: Ready ends the wait, while Error or passing the
                    // ten-second deadline restarts the scan; with no state change that is about
                    // 200 polls before the restart.
                    while (true)
                    {
                        await Task.Delay(50);
                        if (GetState() == SessionState.Ready)
                        {
                            break;
                        }
                        if (GetState() == SessionState.Error || DateTime.UtcNow >= timeoutAt)
                        {
                            // To minimize UI latency, this timeout firing should not delay us too long
                            // as the UI timeout is 30s from the point of GetResults() call

                            // Since we have no way currently to cancel the service side scan, clear
                            // the session and kick off a new scan
                            string downloadDirectory = GetDownloadDirectory();
                            // The new session starts in Created, and if its Populate fails the
                            // state is forced to Error so the next GetResults takes the Error
                            // branch and tries again.
                            Create(userLanguage, cachedSettings);
                            SetDownloadDirectory(downloadDirectory);
                            if (await Populate(settings))
                            {
                                if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
                                {
                                    ResolveAndSetDownloadDirectoryWithFallbackSync();
                                }
                                SetIsDownloadedAllUpdates();
                                return GetUiData();
                            }

                            SetState(SessionState.Error);
                            return null;
                        }
                    }
                    // Reached only after the scan ended in Ready.
                    if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
                    {
                        ResolveAndSetDownloadDirectoryWithFallbackSync();
                    }
                    SetIsDownloadedAllUpdates();
                    return GetUiData();
                case SessionState.Ready:
                    // If the download directory is invalid (e.g. user deleted it), we need to
                    // resolve it again before showing results.
                    if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
                    {
                        ResolveAndSetDownloadDirectoryWithFallbackSync();
                    }
                    SetIsDownloadedAllUpdates();
                    return GetUiData();
                case SessionState.Downloading:
                    // Downloading continues to process regardless of the number of GetResults requests
                    // so we can just return the UI data for the in progress downloads.
                    // Note that GetResults has no side-effects here like Create does.
                    return GetUiData();
                case SessionState.Installing:
                    // Installation continues to process regardless of the number of GetResults requests
                    // so we can just return the UI data for the in progress installs.
                    // Note that GetResults has no side-effects here like Create does.
                    return GetUiData();
                case SessionState.WaitingForReboot:
                    // Pend, we are waiting for the system to reboot
                    return GetUiData();
                case SessionState.AfterInstall:
                    // We must create a whole new session to get the latest scan results
                    string downloadDirectory2 = GetDownloadDirectory();
                    Create(userLanguage, cachedSettings);
                    SetDownloadDirectory(downloadDirectory2);
                    if (await Populate(settings))
                    {
                        if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
                        {
                            ResolveAndSetDownloadDirectoryWithFallbackSync();
                        }
                        SetIsDownloadedAllUpdates();
                        return GetUiData();
                    }
                    return null;
                // A self-update in progress yields no results at all.
                case SessionState.SelfUpdating:
                    return null;
                case SessionState.Error:
                    // Clear the session and kick-off the scan again
                    Create(userLanguage, cachedSettings);
                    // Unlike the Scanning timeout path, a failed Populate here returns null
                    // without forcing the state to Error.
                    if (await Populate(settings))
                    {
                        ResolveAndSetDownloadDirectoryWithFallbackSync();
                        SetIsDownloadedAllUpdates();
                        return GetUiData();
                    }
                    return null;
                default:
                    break;
            }
            // Also reached through the default branch for any state not listed above.
            return null;
        }

        /// <summary>
        /// Checks run in a fixed order before anything starts: progress reset, optional wait on a
        /// running scan, Ready state, every id known, usable directory. Each refusal calls
        /// SetAllDownloadsToCancelled before throwing, and the ids are registered as int keys, the
        /// same conversion CancelDownload uses.
        /// </summary>
        internal async Task StartDownloads(IReadOnlyCollection<uint> ids)
        {
            var downloadFlowController = GetDownloadFlowController();

            // In case the user hit 'stop or 'pause' on the tray app we need to
            // initialize our downloads back to uncompleted and restart them
            downloadFlowController.InitializeDownloadProgress(ids.Select(id => (int)id).ToList());

            // The loop is do-while, so at least one 50 ms delay happens; Ready ends the wait,
            // Error throws at once, otherwise it gives up after ten seconds. Example: a scan
            // finishing after 3 s is noticed within one poll, around 60 iterations in.
            if (GetState() == SessionState.Scanning)
            {
                DateTime timeoutAt = DateTime.UtcNow.AddSeconds(10);
                bool scanCompleted = false;
                do
                {
                    await Task.Delay(50);

                    if (GetState() == SessionState.Ready)
                    {
                        scanCompleted = true;
                        break;
                    }

                    if (GetState() == SessionState.Error)
                    {
                        downloadFlowController.SetAllDownloadsToCancelled();
                        throw new Exception("Scan completed with an error");
                    }
                } while (DateTime.UtcNow < timeoutAt);

                if (!scanCompleted)
                {
                    downloadFlowController.SetAllDownloadsToCancelled();
                    throw new Exception("Timeout waiting for scan to complete");
                }
            }

            // Re-read after any wait; a session already Downloading or Installing also fails here,
            // so a second StartDownloads during an active download throws.
            SessionState sessionState = GetState();
            if (sessionState != SessionState.Ready)
            {
                downloadFlowController.SetAllDownloadsToCancelled();
                throw new Exception($"Invalid state to start downloading: { sessionState }");
            }

            ReadOnlyCollection<UpdateDownload> updates = GetUpdatesForDownload();
            var updatesToStart = new List<UpdateDownload>(ids.Count);
            var missingIds = new List<uint>();
            // Each id scans the whole update list, and duplicate ids are added again. Example: ids
            // 3 and 9 against updates 3 and 5 leave 9 in missingIds, and the check below then
            // refuses the whole request, update 3 included.
            foreach (uint id in ids)
            {
                // We only want to start the records that were returned from session.GetResults.
                UpdateDownload update = updates.FirstOrDefault(u => u.Id == id);
                if (update != null)
                {
                    updatesToStart.Add(update);
                }
                else
                {
                    missingIds.Add(id);
                }
            }

            if (missingIds.Count > 0)
            {
                downloadFlowController.SetAllDownloadsToCancelled();
                throw new ArgumentException("unknown ids: " + missingIds.FlattenList(), nameof(ids));
            }

            // Early validation to avoid throwing an exception in an async thread
            if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
            {
                // sessionState was required to be Ready above, so an invalid directory is
                // re-resolved here instead of refused, and resolution falls back to the temp path
                // rather than failing.
                if (sessionState == SessionState.Ready)
                {
                    // This can happen if the user had gotten results, deleted the download directory, then hit 'Download'.
                    // We need to resolve it again before we start downloading.
                    ResolveAndSetDownloadDirectoryWithFallbackSync();
                }
                else
                {
                    downloadFlowController.SetAllDownloadsToCancelled();
                    throw new Exception("Invalid download directory");
                }
            }

            // The state switches to Downloading before the downloads are handed off, so a
            // concurrent GetResults already takes its Downloading branch while they start.
            SetState(SessionState.Downloading);
            downloadFlowController.DownloadDrivers(new ReadOnlyCollection<UpdateDownload>(updatesToStart), GetDownloadDirectory());
        }

        internal void CancelDownload(uint? id)
        {
            var downloadFlowController = GetDownloadFlowController();
            // Progress is keyed by int, so the uint id is converted the same way StartDownloads
            // converted the ids it registered; a null id skips the lookup and is passed on as
            // null.
            if (id.HasValue && downloadFlowController.DownloadProgressByRecordId.ContainsKey((int)id.Value) == false)
            {
                throw new ArgumentException($"unknown id {id.Value}", nameof(id.Value));
            }
            downloadFlowController.CancelDownload((int?)id);
        }

        /// <summary>
        /// Copies the current progress values into a new list under the single key "Downloads",
        /// giving the caller a list that later dictionary changes don't alter.
        /// </summary>
        internal Dictionary<string, object> GetDownloadProgress()
        {
            var allProgress = new List<DownloadStatus>(GetDownloadFlowController().DownloadProgressByRecordId.Values);
            var result = new Dictionary<string, object>
            {
                ["Downloads"] = allProgress,
            };
            return result;
        }

        /// <summary>
        /// Only one call may run at a time: a concurrent second call throws at the flag check. A
        /// configured download directory is returned as is, and a missing active user session
        /// throws; in both cases the finally block clears the flag.
        /// </summary>
        internal string GetUsersDownloadDirectory()
        {
            // Starts false so a call rejected at the flag check does not clear the flag owned by
            // the call already running.
            bool success = false;
            try
            {
                lock (_getUsersDownloadDirectoryLock)
                {
                    if (_gettingUsersDownloadDirectory)
                    {
                        throw new Exception("GetUsersDownloadDirectorySync already in progress");
                    }
                    _gettingUsersDownloadDirectory = true;
                }

                // From here the flag belongs to this call, so the finally block clears it.
                success = true;

                string downloadDir = DsaApp.Settings.GetDsaDownloadDirectory();
                if (String.IsNullOrWhiteSpace(downloadDir) == false)
                {
                    return downloadDir;
                }

                if (ProcessExtensions.ActiveUserSessionExists() == false)
                {
                    throw new Exception("User not logged in");
                }

                try
                {
                    ServiceHelperController.GetInstance().ResolveUserDownloadsDirectory();
                    success = false;
                    throw new Exception("Resolving user's Downloads directory");
                }
                catch (Exception e)
                {
                    throw new Exception("Exception resolving Downloads directory", e);
                }
            }
            finally
            {
                if (success)
                {
                    lock (_getUsersDownloadDirectoryLock)
                    {
                        _gettingUsersDownloadDirectory = false;
                    }
                }
            }
        }

        /// <summary>
        /// Always ends with some directory stored: the configured one if it validates, otherwise
        /// the user's Downloads folder obtained through a helper process, and the system temp path
        /// after any failure on the way, including unexpected exceptions.
        /// </summary>
        internal void ResolveAndSetDownloadDirectoryWithFallbackSync()
        {
            try
            {
                // If the user specified a download directory, try to use it
                string downloadDirectory = DsaApp.Settings.GetDsaDownloadDirectory();
                // A configured directory is never swapped for the user's Downloads folder; if it
                // fails validation the temp path is used instead.
                if (!String.IsNullOrWhiteSpace(downloadDirectory))
                {
                    if (IsValidDownloadDirectory(downloadDirectory))
                    {
                        SetDownloadDirectory(downloadDirectory);
                    }
                    else
                    {
                        SetDownloadDirectory(Path.GetTempPath());
                        _logging.TraceWarning($"User-set download directory is invalid, falling back to system temp", GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
                    }
                }
                else
                {
                    // Get the user's current download directory.
                    // If invalid or null/whitespace (which can happen if the user account
                    // is switched), wait a few seconds and try again.
                    string resolvedDownloadDirectory;
                    try
                    {
                        // Make it clear that a fallback happened
                        SetUserDownloadsDirectory(null);

                        // UserDownloadsDirectory was cleared just before this, so a value read
                        // after the helper exits cannot be left over from an earlier resolve; the
                        // helper's process id is then waited on for up to 10000 ms.
                        int pid = ServiceHelperController.GetInstance().ResolveUserDownloadsDirectory();
                        try
                        {
                            // A result of -1 is treated as helper failure; otherwise the cleared
                            // UserDownloadsDirectory is read back, and a blank or unusable value
                            // falls through validation to the temp path.
                            if (ProcessController.GetInstance().WaitForProcessWithTimeout(pid, 10000) != -1)
                            {
                                resolvedDownloadDirectory = GetUserDownloadDirectory();
                                if (IsValidDownloadDirectory(resolvedDownloadDirectory) == false)
                                {
                                    resolvedDownloadDirectory = Path.GetTempPath();
                                    _logging.TraceWarning($"User's Downloads directory is invalid, falling back to system temp", GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
                                }
                            }
                            else
                            {
                                resolvedDownloadDirectory = Path.GetTempPath();
                                _logging.TraceWarning($"Couldn't get user's Downloads directory because ServiceHelper failed, falling back to system temp", GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
                            }
                        }
                        catch (TimeoutException)
                        {
                            resolvedDownloadDirectory = Path.GetTempPath();
                            _logging.TraceWarning("Couldn't get user's Downloads directory because ServiceHelper took longer than 10s, falling back to system temp", GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
                        }
                    }
                    catch (Exception ex)
                    {
                        resolvedDownloadDirectory = Path.GetTempPath();
                        // Note: It is normal to not be able to get the user's download directory
                        // since it won't be known until the user's profile is loaded. If the service
                        // restarts (e.g. system restart) and gets a scan request while the user's
                        // profile hasn't been loaded yet, we fall back to the system temp directory.
                        _logging.TraceError($"Failed to get user's Downloads directory, falling back to system temp", ex, GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
                    }
                    // Only the helper-success branch validates; a temp-path fallback is stored
                    // without going through IsValidDownloadDirectory.
                    SetDownloadDirectory(resolvedDownloadDirectory);
                }
            }
            catch (Exception ex)
            {
                // If anything goes wrong, fall back to the temp directory
                SetDownloadDirectory(Path.GetTempPath());
                _logging.TraceError($"Error setting download directory, falling back to system temp", ex, GetType(), nameof(ResolveAndSetDownloadDirectoryWithFallbackSync));
            }
        }

        /// <summary>
        /// Called with a finished download's id; marks just that update downloaded without checking
        /// the disk.
        /// </summary>
        internal void SetIsDownloaded(uint id)
        {
            SetIsDownloadedInternal(id);
        }

        /// <summary>
        /// Re-checks every update against the files in the download directory; GetResults calls
        /// this before each UiData it builds after a scan or directory resolve.
        /// </summary>
        internal void SetIsDownloadedAllUpdates()
        {
            SetIsDownloadedInternal(null);
        }

        /// <summary>
        /// Rebuilds the update list instead of changing it in place: each UpdateInstall passes
        /// through a MutableUpdate and back, and SetUpdates swaps in the new collection and marks
        /// the session dirty. With an id, only the match is set; for updates 5 and 7 and id 7, only
        /// update 7 is marked downloaded.
        /// </summary>
        private void SetIsDownloadedInternal(uint? id)
        {
            // Check whether each update is already on disk and set its downloaded status.
            string downloadDirectory = GetDownloadDirectory();
            // Without a directory there is nothing to check against, so the flags stay as they
            // are.
            if (String.IsNullOrWhiteSpace(downloadDirectory))
            {
                _logging.TraceWarning($"No session download directory", GetType(), nameof(SetIsDownloadedInternal));
                return;
            }

            ReadOnlyCollection<UpdateInstall> updates = GetUpdatesForInstall();
            // A null or empty update list returns early, so SetUpdates is never called for an
            // empty rebuild.
            if (updates == null || updates.Count <= 0)
            {
                return;
            }

            List<MutableUpdate> mutableUpdates = new List<MutableUpdate>(updates.Count);
            foreach (var update in updates)
            {
                MutableUpdate mu = new MutableUpdate(update);
                if (id == null)
                {
                    // The result of the on-disk check, based on id, file name, size and hash,
                    // overwrites the flag, so an update earlier marked true takes whatever this
                    // check returns.
                    mu.IsDownloaded = DownloadFlowController.IsUpdateAlreadyDownloaded(
                        mu.Id, mu.FileName, mu.Size, mu.Hash, downloadDirectory, false);
                }
                else if(mu.Id == id.Value)
                {
                    // Called when a single download completed
                    mu.IsDownloaded = true;
                }

                mutableUpdates.Add(mu);
            }

            SetUpdates(new ReadOnlyCollection<UpdateInstall>(
                mutableUpdates.Select(mu => new UpdateInstall(mu)).ToList()));
        }

        /// <summary>
        /// All four conditions must hold and are checked left to right with short-circuiting:
        /// non-blank, safe per the safety service, existing, and writable. A null or whitespace
        /// path returns false before any file-system call, and a missing directory never reaches
        /// the write-access check.
        /// </summary>
        internal bool IsValidDownloadDirectory(string downloadDirectory)
        {
            return string.IsNullOrWhiteSpace(downloadDirectory) == false &&
                _fileSystemSafety.IsDirectorySafe(downloadDirectory) == PathSafetyEnum.SafeDirectory &&
                Directory.Exists(downloadDirectory) &&
                _fileSystemSafety.IsValidDirectoryWriteAccess(downloadDirectory, out _);
        }

        /// <summary>
        /// Follows StartDownloads with installs: progress reset, up to ten seconds of waiting on a
        /// running scan, Ready required, every id known, then a late directory check. Here an
        /// invalid directory is refused outright instead of re-resolved, since the files to install
        /// are expected in it.
        /// </summary>
        internal async Task StartInstalls(IReadOnlyCollection<uint> ids)
        {
            var installFlowController = GetInstallFlowController();

            // In case the user hit 'stop or 'pause' on the tray app we need to
            // initialize our installs back to uncompleted and restart them
            installFlowController.InitializeInstallProgress(ids);

            if (GetState() == SessionState.Scanning)
            {
                DateTime timeoutAt = DateTime.UtcNow.AddSeconds(10);
                bool scanCompleted = false;
                do
                {
                    await Task.Delay(50);

                    if (GetState() == SessionState.Ready)
                    {
                        scanCompleted = true;
                        break;
                    }

                    if (GetState() == SessionState.Error)
                    {
                        installFlowController.SetAllInstallsToCanceled();
                        throw new Exception("Scan completed with an error");
                    }
                } while (DateTime.UtcNow < timeoutAt);

                if (!scanCompleted)
                {
                    installFlowController.SetAllInstallsToCanceled();
                    throw new Exception("Timeout waiting for scan to complete");
                }
            }

            SessionState sessionState = GetState();
            if (sessionState != SessionState.Ready)
            {
                throw new Exception($"Invalid state to start installing: { sessionState }");
            }

            ReadOnlyCollection<UpdateInstall> updates = GetUpdatesForInstall();
            var updatesToStart = new List<UpdateInstall>(ids.Count);
            var missingIds = new List<uint>();
            foreach (uint id in ids)
            {
                UpdateInstall update = updates.FirstOrDefault(u => u.Id == id);
                if (update != null)
                {
                    updatesToStart.Add(update);
                }
                else
                {
                    missingIds.Add(id);
                }
            }

            if (missingIds.Count > 0)
            {
                installFlowController.SetAllInstallsToCanceled();
                throw new ArgumentException("unknown ids: " + missingIds.FlattenList(), nameof(ids));
            }

            // Late validation in case the download directory was deleted after download but before
            // install, or if it was just invalid to begin with
            if (IsValidDownloadDirectory(GetDownloadDirectory()) == false)
            {
                installFlowController.SetAllInstallsToCanceled();
                throw new Exception("Invalid download directory");
            }

            // InstallDrivers is called before the state becomes Installing, the reverse of
            // StartDownloads, so a GetResults arriving in between still sees Ready.
            installFlowController.InstallDrivers(new ReadOnlyCollection<UpdateInstall>(updatesToStart), true, GetDownloadDirectory());
            SetState(SessionState.Installing);
        }

        /// <summary>
        /// Install progress is keyed by the uint id itself, so no conversion is needed; unknown ids
        /// throw and null is passed on unchanged.
        /// </summary>
        internal void CancelInstall(uint? id)
        {
            var installFlowController = GetInstallFlowController();
            if (id.HasValue && installFlowController.InstallProgressById.ContainsKey(id.Value) == false)
            {
                throw new ArgumentException($"unknown id {id.Value}", nameof(id.Value));
            }
            installFlowController.CancelInstall(id);
        }

        /// <summary>
        /// Snapshot of install progress under the key "Installs", built the same way as the
        /// download snapshot.
        /// </summary>
        internal Dictionary<string, object> GetInstallProgress()
        {
            var allProgress = new List<InstallStatus>(GetInstallFlowController().InstallProgressById.Values);
            var result = new Dictionary<string, object>
            {
                ["Installs"] = allProgress,
            };
            return result;
        }

        /// <summary>
        /// Returns null both for an id not in the update list and when building the detail throws,
        /// which is logged. The directory handed back is the subfolder path from
        /// GetDownloadDirectory, the one StartInstalls validated.
        /// </summary>
        internal InstallDetail GetInstallDetail(uint id)
        {
            var update = GetUpdatesForInstall().FirstOrDefault(u => u.Id == id);
            if (update == null)
            {
                return null;
            }

            try
            {
                return new InstallDetail
                {
                    DownloadDirectory = GetDownloadDirectory(),
                    FileName = update.FileName,
                    FileSize = update.Size,
                    FileHash = update.Hash,
                    FileHashSha1 = update.HashSha1,
                    FileUrl = update.DownloadUrl,
                    InstallOptions = update.InstallOptions,
                    FirstHardwareId = update.FirstHardwareId
                };
            }
            catch (Exception e)
            {
                _logging.TraceError(e, GetType(), "GetInstallDetail");
                return null;
            }
        }

        /// <summary>
        /// All returns true for an empty list, so a session with no updates also counts as fully
        /// successful and calls SetAutoDetectDetails(0, false); one update with any other status
        /// skips the call.
        /// </summary>
        internal void InstallsComplete(ISettings settings)
        {
            bool isSuccess = GetUpdatesForInstall().All(
                u => u.InstallationStatus == InstallationStatus.Success);

            if (isSuccess)
            {
                AutoCheckScanController autoCheckScanController = new AutoCheckScanController(settings);
                autoCheckScanController.SetAutoDetectDetails(0, false);
            }
        }

        /// <summary>
        /// Fills a mutable template through the getters and wraps it in a new UiData; GetUpdates
        /// supplies a fresh list, while the component collections are the session's own references.
        /// </summary>
        public UiData GetUiData()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            MutableUiData mutableUiData = new MutableUiData
            {
                Updates = GetUpdates(),
                ComputerComponent = GetComputerComponent(),
                DeviceComponents = GetDeviceComponents(),
                SoftwareComponents = GetSoftwareComponents(),
                IsIntelSystem = IsIntelSystem(),
                Manufacturer = GetManufacturer(),
                ManufacturerSupportUri = GetManufacturerSupportUri(),
                ManufacturerSoftwareUri = GetManufacturerSoftwareUri(),
                AnyApplicableSoftware = GetAnyApplicableSoftware()
            };

            return new UiData(mutableUiData);
        }

        /// <summary>
        /// Getters read without the save lock; only writes are serialized against Save.
        /// </summary>
        internal bool GetAnyApplicableSoftware()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.AnyApplicableSoftware;
        }

        /// <summary>
        /// Persisted setters all share this shape: a null-session check outside the lock, then the
        /// assignment and the dirty mark under the save lock so Save sees both or neither.
        /// </summary>
        internal void SetAnyApplicableSoftware(bool anyAvailableSoftware)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.AnyApplicableSoftware = anyAvailableSoftware;
                _dirty = true;
            }
        }

        /// <summary>
        /// Returns a new list on each call, or null when no updates are stored; Enumerable.Cast
        /// throws InvalidCastException for any element that isn't an Update.
        /// </summary>
        public ReadOnlyCollection<Update> GetUpdates()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            if (_session.Updates == null)
            {
                return null;
            }
            return new ReadOnlyCollection<Update>(
                _session.Updates.Cast<Update>().ToList());
        }

        /// <summary>
        /// Same fresh-list view for downloads; StartDownloads looks requested ids up in this copy,
        /// and Cast throws for any element that isn't an UpdateDownload.
        /// </summary>
        internal ReadOnlyCollection<UpdateDownload> GetUpdatesForDownload()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            if (_session.Updates == null)
            {
                return null;
            }
            return new ReadOnlyCollection<UpdateDownload>(
                _session.Updates.Cast<UpdateDownload>().ToList());
        }

        /// <summary>
        /// Unlike the two views above, returns the stored collection itself, so callers get null
        /// when no updates exist and share the instance the session holds.
        /// </summary>
        internal ReadOnlyCollection<UpdateInstall> GetUpdatesForInstall()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.Updates;
        }

        /// <summary>
        /// Replaces the whole list; SetIsDownloadedInternal relies on this to publish rebuilt
        /// downloaded flags.
        /// </summary>
        internal void SetUpdates(ReadOnlyCollection<UpdateInstall> updates)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.Updates = updates;
                _dirty = true;
            }
        }

        public ReadOnlyCollection<SystemComponent> GetSoftwareComponents()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.SoftwareComponents;
        }

        public void SetSoftwareComponents(ReadOnlyCollection<SystemComponent> softwareComponents)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.SoftwareComponents = softwareComponents;
                _dirty = true;
            }
        }

        public ReadOnlyCollection<DeviceComponent> GetDeviceComponents()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.DeviceComponents;
        }

        public void SetDeviceComponents(ReadOnlyCollection<DeviceComponent> deviceComponents)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.DeviceComponents = deviceComponents;
                _dirty = true;
            }
        }

        public SystemComponent GetComputerComponent()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ComputerComponent;
        }

        public void SetComputerComponent(SystemComponent computerComponent)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.ComputerComponent = computerComponent;
                _dirty = true;
            }
        }

        public ReadOnlyCollection<Device> GetDevices()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.Devices;
        }


        /// <summary>
        /// Kept separate from GetDevices; each list has its own setter and both are persisted.
        /// </summary>
        public ReadOnlyCollection<Device> GetScsiDevices()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ScsiDevices;
        }

        public void SetDevices(ReadOnlyCollection<Device> devices)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.Devices = devices;
                _dirty = true;
            }
        }

        public void SetScsiDevices(ReadOnlyCollection<Device> scsiDevices)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.ScsiDevices = scsiDevices;
                _dirty = true;
            }
        }

        public SystemInventory GetSystemInventory()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.SystemInventory;
        }

        public void SetSystemInventory(SystemInventory systemInventory)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.SystemInventory = systemInventory;
                _dirty = true;
            }
        }

        internal string GetManufacturer()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.Manufacturer;
        }

        internal void SetManufacturer(string manufacturer)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.Manufacturer = manufacturer;
                _dirty = true;
            }
        }

        internal Uri GetManufacturerSupportUri()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ManufacturerSupportUri;
        }

        internal void SetManufacturerSupportUri(Uri manufacturerSupportUri)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.ManufacturerSupportUri = manufacturerSupportUri;
                _dirty = true;
            }
        }

        internal Uri GetManufacturerSoftwareUri()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ManufacturerSoftwareUri;
        }

        internal void SetManufacturerSoftwareUri(Uri manufacturerSoftwareUri)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.ManufacturerSoftwareUri = manufacturerSoftwareUri;
                _dirty = true;
            }
        }

        /// <summary>
        /// Configuration getters return the stored collections directly, or null before a setter
        /// has assigned them.
        /// </summary>
        public ReadOnlyCollection<SoftwareConfiguration> GetDriverConfigurations()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.DriverConfigurations;
        }

        public ReadOnlyCollection<SoftwareConfiguration> GetProgramConfigurations()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ProgramConfigurations;
        }

        public ReadOnlyCollection<SoftwareConfiguration> GetOptaneRstConfigurations()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.OptaneRstConfigurations;
        }

        public SoftwareConfiguration GetBiosConfiguration()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.BiosConfiguration;
        }
        
        public SsdToolboxConfiguration GetSsdToolboxConfiguration()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.SsdToolboxConfiguration;
        }

        public void SetDriverConfigurations(ReadOnlyCollection<SoftwareConfiguration> driverConfigurations)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.DriverConfigurations = driverConfigurations;
                _dirty = true;
            }
        }

        public void SetProgramConfigurations(ReadOnlyCollection<SoftwareConfiguration> programConfigurations)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.ProgramConfigurations = programConfigurations;
                _dirty = true;
            }
        }

        public void SetOptaneRstConfigurations(ReadOnlyCollection<SoftwareConfiguration> optaneRstConfigurations)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.OptaneRstConfigurations = optaneRstConfigurations;
                _dirty = true;
            }
        }

        public void SetBiosConfiguration(SoftwareConfiguration biosConfiguration)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.BiosConfiguration = biosConfiguration;
                _dirty = true;
            }
        }

        public void SetSsdToolboxConfiguration(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.SsdToolboxConfiguration = ssdToolboxConfiguration;
                _dirty = true;
            }
        }

        /// <summary>
        /// Null means no id is stored, which the HasValue test near the end of the class reports as
        /// false.
        /// </summary>
        public uint? GetIntelSystemId()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.IntelSystemId;
        }

        /// <summary>
        /// Setting null also turns the system flag in UiData to false, since that flag is derived
        /// from HasValue.
        /// </summary>
        public void SetIntelSystemId(uint? intelSystemId)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.IntelSystemId = intelSystemId;
                _dirty = true;
            }
        }
        
        /// <summary>
        /// IsValidSession compares only the Id of this value with the current OS.
        /// </summary>
        public DownloadCenterOperatingSystem GetOperatingSystem()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.OperatingSystem;
        }

        public void SetOperatingSystem(DownloadCenterOperatingSystem operatingSystem)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock(_sessionSaveLock)
            {
                _session.OperatingSystem = operatingSystem;
                _dirty = true;
            }
        }

        /// <summary>
        /// Polled by the wait loops in GetResults, StartDownloads and StartInstalls, so a SetState
        /// from another task is what ends those waits.
        /// </summary>
        internal SessionState GetState()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.State;
        }

        /// <summary>
        /// Marks dirty like other persisted setters, so each transition is written on the next
        /// Save.
        /// </summary>
        internal void SetState(SessionState state)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.State = state;
                _dirty = true;
            }
        }

        internal DateTime? GetLastComputerDataUpdate()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.LastComputerDataUpdate;
        }

        /// <summary>
        /// No lock and no dirty mark: the property isn't serialized, so a save would not record it
        /// anyway.
        /// </summary>
        internal void SetLastComputerDataUpdate(DateTime? lastComputerDataUpdate)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            _session.LastComputerDataUpdate = lastComputerDataUpdate;
        }

        internal DateTime? GetLastDownloadCenterDataUpdate()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.LastDownloadCenterDataUpdate;
        }

        internal void SetLastDownloadCenterDataUpdate(DateTime? lastDownloadCenterDataUpdate)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.LastDownloadCenterDataUpdate = lastDownloadCenterDataUpdate;
                _dirty = true;
            }
        }

        internal DateTime? GetLastIntelSystemIdCheck()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.LastIntelSystemIdCheck;
        }

        internal void SetLastIntelSystemIdCheck(DateTime? lastIntelSystemIdCheck)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.LastIntelSystemIdCheck = lastIntelSystemIdCheck;
                _dirty = true;
            }
        }

        /// <summary>
        /// Language, source environment and the override flag have getters only; they change only
        /// when a new session is created.
        /// </summary>
        internal UserLanguage GetUserLanguage()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.UserLanguage;
        }

        internal SourceEnvironment GetSourceEnvironment()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.SourceEnvironment;
        }

        internal bool GetOverrideIntelDetection()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.OverrideIntelDetection;
        }

        /// <summary>
        /// Appends DOWNLOAD_DIRECTORY_SUBFOLDER to the stored base, or returns null when the base
        /// is null or whitespace. Example: a stored base equal to the temp path returns the temp
        /// path combined with the subfolder name, and that combined path is what validation and the
        /// flow controllers receive.
        /// </summary>
        internal string GetDownloadDirectory()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            if (!string.IsNullOrWhiteSpace(_session.DownloadDirectory))
            {
                return Path.Combine(_session.DownloadDirectory, DOWNLOAD_DIRECTORY_SUBFOLDER);
            }

            return null;
        }

        /// <summary>
        /// Stores the value as the base; the subfolder is added only when reading.
        /// </summary>
        internal void SetDownloadDirectory(string downloadDirectory)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.DownloadDirectory = downloadDirectory;
                _dirty = true;
            }
        }

        internal string GetReportFilePath()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.ReportFilePath;
        }

        internal void SetReportFilePath(string reportFilePath)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            lock (_sessionSaveLock)
            {
                _session.ReportFilePath = reportFilePath;
                _dirty = true;
            }
        }

        #region IGNORED FROM SERIALIZATION
        
        /// <summary>
        /// Private: used only to compare the session's version with the running one.
        /// </summary>
        private Version GetAssociatedIdsaVersion()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.AssociatedIdsaVersion;
        }

        private DownloadFlowController GetDownloadFlowController()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.DownloadFlowController;
        }

        /// <summary>
        /// Flow controllers aren't serialized, so their setters neither lock nor mark the session
        /// dirty.
        /// </summary>
        private void SetDownloadFlowController(DownloadFlowController downloadFlowController)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            _session.DownloadFlowController = downloadFlowController;
        }

        private InstallFlowController GetInstallFlowController()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.InstallFlowController;
        }

        private void SetInstallFlowController(InstallFlowController installFlowController)
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            _session.InstallFlowController = installFlowController;
        }

        private string GetUserDownloadDirectory()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.UserDownloadsDirectory;
        }

        /// <summary>
        /// Not persisted and not locked; ResolveAndSetDownloadDirectoryWithFallbackSync clears it
        /// before each helper-based resolve.
        /// </summary>
        internal void SetUserDownloadsDirectory(string userDownloadsDirectory)
        {
            if (_session == null) 
            {
                throw new NullReferenceException();
            }

            _session.UserDownloadsDirectory = userDownloadsDirectory;
        }
        
        /// <summary>
        /// The only accessor that tolerates a missing session, answering false instead of throwing.
        /// </summary>
        internal bool IsFirstScanCompleted()
        {
            if (_session == null)
            {
                return false;
            }

            return _session.IsFirstScanCompleted;
        }

        /// <summary>
        /// One-way: nothing here resets it except Create replacing the whole session.
        /// </summary>
        internal void SetIsFirstScanCompleted()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            _session.IsFirstScanCompleted = true;
        }

        /// <summary>
        /// True exactly when a system id is stored; the id's value doesn't matter, so 0 counts as
        /// present.
        /// </summary>
        public bool IsIntelSystem()
        {
            if (_session == null)
            {
                throw new NullReferenceException();
            }

            return _session.IntelSystemId.HasValue;
        }

        #endregion IGNORED FROM SERIALIZATION

        #region PRIVATE MEMBERS

        /// <summary>
        /// System.Version overloads ==, so this compares version components rather than references;
        /// versions differing only in the revision component don't match, and a null stored version
        /// never matches a non-null running one.
        /// </summary>
        private bool IsSessionValidForRunningVersion()
        {
            if (GetAssociatedIdsaVersion() == _currentDsaVersion)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Lets other code ask whether GetUsersDownloadDirectory currently holds its reentry flag,
        /// reading it under the same lock.
        /// </summary>
        internal bool GettingUsersDownloadDirectory()
        {
            lock (_getUsersDownloadDirectoryLock)
            {
                return _gettingUsersDownloadDirectory;
            }
        }

        #endregion PRIVATE MEMBERS
    }
}
