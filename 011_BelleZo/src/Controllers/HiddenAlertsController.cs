/*
 * Stores per-alert "hidden" overrides as a JSON list in the data directory and applies them to
 * alert lists. SetAlertHiddenStatus validates its string arguments, confirms the alert exists
 * through the _getAlerts delegate, drops any existing entry for that id, optionally adds a new one
 * with an expiry in UTC ticks, and saves the whole list through the _setHiddenAlerts delegate.
 * CategorizeAlertsByHiddenStatus loads the list, with expired entries already pruned, and stamps
 * each incoming alert with its hidden state and localized text. Reading always goes to the file,
 * but the alert source and the writer can be swapped through the two setters. Errors are recorded
 * through telemetry or logging and become status codes or null; they are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DSACustomDetection.Models;
using BelleZo.Controllers.Session;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Resources;
using Newtonsoft.Json;

namespace BelleZo.Controllers
{
    public class HiddenAlertsController : IHiddenAlerts
    {
        /// <summary>
        /// Combined with the data directory for both the read path and the write path.
        /// </summary>
        private const string _hiddenAlertsConfigFileName = "hidden-alerts-config.json";

        /// <summary>
        /// Supplies the current alerts that an id is checked against; the default fetches them from
        /// the PersistentSession instance.
        /// </summary>
        private Func<Task<ReadOnlyCollection<Alert>>> _getAlerts;
        /// <summary>
        /// Persists the full override list and reports false on failure; the default is the private
        /// file writer SetHiddenAlerts.
        /// </summary>
        private Func<List<HiddenAlertConfig>, bool> _setHiddenAlerts;
        private readonly ISettingsRead _readOnlySettings;

        /// <summary>
        /// Builds its own SettingsReadController, which supplies the data directory.
        /// </summary>
        public HiddenAlertsController()
        {
            _getAlerts = async () => {
                var engineSession = PersistentSession.GetInstance();
                return await engineSession.GetAlerts();
            };
            _setHiddenAlerts = SetHiddenAlerts;
            _readOnlySettings = new Intel.DSA.CommonCore.Controllers.Computer.SettingsReadController();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but the settings reader comes from the
        /// caller.
        /// </summary>
        public HiddenAlertsController(ISettingsRead readOnlySettings)
        {
            _getAlerts = async () => {
                var engineSession = PersistentSession.GetInstance();
                return await engineSession.GetAlerts();
            };
            _setHiddenAlerts = SetHiddenAlerts;
            _readOnlySettings = readOnlySettings;
        }

        /// <summary>
        /// Replaces the alert source for every later SetAlertHiddenStatus call.
        /// </summary>
        public void SetGetAlerts(Func<Task<ReadOnlyCollection<Alert>>> getAlerts)
        {
            _getAlerts = getAlerts;
        }

        /// <summary>
        /// Replaces the writer used by both SetAlertHiddenStatus and the refresh paths; reading
        /// still uses the file.
        /// </summary>
        public void SetSetHiddenAlerts(Func<List<HiddenAlertConfig>, bool> setHiddenAlerts)
        {
            _setHiddenAlerts = setHiddenAlerts;
        }

        /// <summary>
        /// Returns a SetAlertHiddenStatusEnum value as an int, and hiddenUntil is a duration name
        /// rather than a date.
        /// </summary>
        public async Task<int> SetAlertHiddenStatus(string alertId, string isHidden, string hiddenUntil)
        {
            try
            {
                // Enum.TryParse also accepts numeric strings, and bool.TryParse accepts
                // "true"/"false" in any case. hiddenUntil is only required when hiding, so
                // unhiding with an empty value passes.
                if (!Enum.TryParse(alertId, out AlertIds alertIdEnum) ||
                    !bool.TryParse(isHidden, out bool isHiddenBool) ||
                    (isHiddenBool && string.IsNullOrEmpty(hiddenUntil)))
                {
                    var exception = new HideAlertsInvalidParameterException();
                    Telemetry.RecordException(exception, GetType(), false, "SetAlertHiddenStatus");
                    return (int)SetAlertHiddenStatusEnum.InvalidParameter;
                }

                var allAlerts = await _getAlerts();
                // An id that parses but is not among the current alerts is rejected before the
                // file is touched.
                if (!allAlerts.Any((Alert a) => a.Id == alertIdEnum)) 
                {
                    var exception = new HideAlertsNoMatchingIdentifiersException(alertId);
                    Telemetry.RecordException(exception, GetType(), false, "SetAlertHiddenStatus");
                    return (int)SetAlertHiddenStatusEnum.NoAlertFound;
                }

                // The loaded list already excludes expired entries, and dataChanged is not needed
                // here because the whole list is written below anyway.
                var hiddenAlerts = GetHiddenAlerts(out bool dataChanged);
                if (hiddenAlerts != null)
                {
                    // Every entry with this id is removed, and decrementing i re-checks the
                    // element that shifts into slot i. Duplicates all go, so at most one entry
                    // remains after the add below.
                    for (int i = 0; i < hiddenAlerts.Count; i++)
                    {
                        if (hiddenAlerts[i].Id == alertIdEnum)
                        {
                            hiddenAlerts.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // When unhiding, the removal above is the whole change, and the reduced list is
                // saved.
                if (isHiddenBool)
                {
                    long hiddenUntilTicks = GetHiddenUntilTicks(hiddenUntil, out string hiddenDuration);
                    // MinValue ticks marks an unknown duration name; returning here leaves the
                    // file unchanged.
                    if (hiddenUntilTicks == TimeSpan.MinValue.Ticks)
                    {
                        var exception = new HideAlertsUnsupportedDurationException(hiddenUntil);
                        Telemetry.RecordException(exception, GetType(), false, "SetAlertHiddenStatus");
                        return (int)SetAlertHiddenStatusEnum.UnsupportedDuration;
                    }

                    // Only bother to add an entry if we want to hide
                    hiddenAlerts.Add(new HiddenAlertConfig()
                    {
                        Id = alertIdEnum,
                        HiddenDuration = hiddenDuration,
                        HiddenUntil = hiddenUntilTicks,
                    });
                }

                // A false result from the writer becomes DataSaveFailed rather than an exception.
                if (!_setHiddenAlerts(hiddenAlerts))
                {
                    return (int)SetAlertHiddenStatusEnum.DataSaveFailed;
                }

                return (int)SetAlertHiddenStatusEnum.Success;
            }
            catch (Exception ex)
            {
                // Any unexpected exception, including one from the alert source, becomes the
                // Exception status.
                Telemetry.RecordException(ex, GetType(), false, "SetAlertHiddenStatus");
                return (int)SetAlertHiddenStatusEnum.Exception;
            }
        }

        /// <summary>
        /// Will use the persisted hidden alert config values to update the hidden status for incoming alerts
        /// Also acts as a filter for persisted hidden alert config values that are active
        /// </summary>
        /// <param name="alertsToCategorize"></param>
        /// <returns>List of alerts with IsHidden and HiddenUntil values updated</returns>
        public List<Alert> CategorizeAlertsByHiddenStatus(ReadOnlyCollection<Alert> alertsToCategorize, UserLanguage userLanguage)
        {
            // Returns null if anything fails, so callers get either every alert or nothing.
            try
            {
                // Expired entries are dropped here, and the file is rewritten first if any were.
                var hiddenAlerts = GetAndRefreshHiddenAlerts();
                var hiddenAlertIds = hiddenAlerts.Select((HiddenAlertConfig a) => a.Id).ToList();

                var categorizedAlerts = new List<Alert>();
                foreach (Alert alert in alertsToCategorize)
                {
                    var isHidden = false;
                    string hiddenDuration = null;
                    string hiddenUntil = null;

                    if (hiddenAlertIds.Count > 0 && hiddenAlertIds.Contains(alert.Id))
                    {
                        // Cache Hidden Status to return 
                        isHidden = true;
                        // The culture formats the expiry date, and the thread culture is set from
                        // the same language before the resource strings below are read.
                        var userCulture = Localization.CultureInfoFromUserLanguage(userLanguage);
                        Localization.SetThreadCulture(userLanguage);

                        // Cache data to return, need to keep HiddenUntil uncultured to allow recalc upon language switch
                        var hiddenAlert = hiddenAlerts.Where(a => a.Id == alert.Id).FirstOrDefault();
                        hiddenDuration = hiddenAlert.HiddenDuration;

                        var longHiddenUntil = hiddenAlert.HiddenUntil;
                        // Forever is stored as TimeSpan.MaxValue ticks (long.MaxValue), which
                        // exceeds DateTime's range, so it gets fixed text instead of a formatted
                        // date.
                        if (longHiddenUntil == TimeSpan.MaxValue.Ticks)
                        {
                            hiddenUntil = Intel.DSA.CommonCore.Resources.Resources.HiddenForever;
                        }
                        else
                        {
                            // The stored ticks are UTC and are formatted as a short date ("d") in
                            // the user's culture without conversion to local time.
                            string stringHiddenUntil = new DateTime(hiddenAlert.HiddenUntil).ToString("d", userCulture);
                            // The localized template carries an EXPIRATION_DATE placeholder that
                            // receives the formatted date.
                            hiddenUntil = Intel.DSA.CommonCore.Resources.Resources.HiddenUntil
                                .Replace("EXPIRATION_DATE", stringHiddenUntil);
                        }

                        // Refresh the file for the active overrides only
                        hiddenAlerts.Remove(hiddenAlert);
                        // Re-adds the same values, which moves the entry to the end of the list.
                        // The whole list is then saved once for each hidden alert found.
                        hiddenAlerts.Add(new HiddenAlertConfig()
                        {
                            Id = alert.Id,
                            HiddenDuration = hiddenAlert.HiddenDuration,
                            HiddenUntil = hiddenAlert.HiddenUntil,
                        });
                        // The save result is ignored, so a failed write does not change what is
                        // returned.
                        _setHiddenAlerts(hiddenAlerts);
                    }

                    // Every alert's fields are overwritten, clearing any hidden values left from
                    // an earlier call on alerts that are no longer hidden.
                    alert.IsHidden = isHidden;
                    alert.HiddenDuration = hiddenDuration;
                    alert.HiddenUntil = hiddenUntil;
                    // The incoming Alert objects are modified in place and returned in the same
                    // order.
                    categorizedAlerts.Add(alert);
                }
                
                return categorizedAlerts;
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), "CategorizeAlertsByHiddenStatus");
                return null;
            }
        }

        /// <summary>
        /// Writes back only when loading pruned entries or hit an error.
        /// </summary>
        private List<HiddenAlertConfig> GetAndRefreshHiddenAlerts()
        {
            var hiddenAlerts = GetHiddenAlerts(out bool dataChanged);
            if(dataChanged)
            {
                _setHiddenAlerts(hiddenAlerts);
            }
            return hiddenAlerts;
        }

        /// <summary>
        /// A missing or unsafe file yields an empty list with dataChanged false, meaning nothing
        /// needs rewriting.
        /// </summary>
        private List<HiddenAlertConfig> GetHiddenAlerts(out bool dataChanged)
        {
            dataChanged = false;
            var hiddenAlerts = new List<HiddenAlertConfig>();
            try
            {
                var hiddenAlertsFilePath = Path.Combine(_readOnlySettings.GetDsaDataDirectory(), _hiddenAlertsConfigFileName);
                var fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                if (File.Exists(hiddenAlertsFilePath) && 
                    fileSystemSafetyController.IsFileSafe(hiddenAlertsFilePath) == PathSafetyEnum.FileSafe)
                {
                    using (var reader = new StreamReader(hiddenAlertsFilePath))
                    {
                        // Remove expired ones... update file if any need to be removed
                        hiddenAlerts = JsonConvert.DeserializeObject<List<HiddenAlertConfig>>(reader.ReadToEnd());
                        // Iterates backwards so removals do not shift indices still to be visited.
                        // Forever entries hold long.MaxValue and never expire.
                        for (int i = hiddenAlerts.Count - 1; i >= 0; i--)
                        {
                            if(DateTime.UtcNow.Ticks > hiddenAlerts[i].HiddenUntil)
                            {
                                hiddenAlerts.RemoveAt(i);
                                dataChanged = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any read or JSON failure returns an empty list with dataChanged true, so
                // GetAndRefreshHiddenAlerts then overwrites the unreadable file with an empty
                // list.
                var exception = new GetHiddenAlertsFailedException();
                Telemetry.RecordException(exception, GetType(), false, "GetHiddenAlerts");
                hiddenAlerts = new List<HiddenAlertConfig>();
                dataChanged = true;
            }

            return hiddenAlerts;
        }

        /// <summary>
        /// Checks directory safety first, then existence, then file safety, and any failed check
        /// returns false without writing.
        /// </summary>
        private bool SetHiddenAlerts(List<HiddenAlertConfig> hiddenAlerts)
        {
            try
            {
                var fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                var dataDirectory = _readOnlySettings.GetDsaDataDirectory();
                if (fileSystemSafetyController.IsDirectorySafe(dataDirectory) != PathSafetyEnum.Safe)
                {
                    Logging.TraceError("Failed to save hidden alerts because data directory is not safe", GetType(), "SetHiddenAlerts");
                    return false;
                }
                else if (!Directory.Exists(dataDirectory))
                {
                    // Only a missing directory is created; an unsafe existing one was rejected
                    // above.
                    if (!fileSystemSafetyController.CreateOrVerifyDsaDirectoriesAndFiles(_readOnlySettings))
                    {
                        Logging.TraceError("Failed to save hidden alerts because data directory does not exist and cannot be created", GetType(), "SetHiddenAlerts");
                        return false;
                    }
                }

                var hiddenAlertFileLocation = Path.Combine(dataDirectory, _hiddenAlertsConfigFileName);
                if (fileSystemSafetyController.IsFileSafe(hiddenAlertFileLocation) != PathSafetyEnum.FileSafe)
                {
                    Logging.TraceError("Failed to save hidden alerts because file is not safe", GetType(), "SetHiddenAlerts");
                    return false;
                }

                // Since we have all the hidden alert data, re-write the entire file...
                using (StreamWriter file = new StreamWriter(hiddenAlertFileLocation))
                {
                    // The StreamWriter opened above replaces any existing content, so the file
                    // holds exactly this list.
                    var hiddenAlertsJson = JsonConvert.SerializeObject(hiddenAlerts);
                    file.Write(hiddenAlertsJson);
                }

                return true;
            }
            catch
            {
                // Write failures are recorded and reported as false to the caller.
                var exception = new SetHiddenAlertsFailedException();
                Telemetry.RecordException(exception, GetType(), false, "SetHiddenAlerts");
                return false;
            }
        }

        /// <summary>
        /// Maps a duration name to its expiry in UTC ticks and the fixed-case name to store.
        /// </summary>
        private long GetHiddenUntilTicks(string hiddenUntil, out string hiddenDurationString)
        {
            // Stays MinValue when no name matches, which the caller treats as unsupported.
            long hiddenUntilTicks = TimeSpan.MinValue.Ticks;
            hiddenDurationString = null;
            
            // Matching ignores case, so "week" is accepted, while the stored name is always
            // "Week".
            if(string.Compare(hiddenUntil, HiddenAlertDurations.Month.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                // AddMonths moves one calendar month, so the length in days depends on the current
                // month; Week is a fixed seven days.
                hiddenUntilTicks = DateTime.UtcNow.AddMonths(1).Ticks;
                hiddenDurationString = "Month";
            }
            else if (string.Compare(hiddenUntil, HiddenAlertDurations.Week.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                hiddenUntilTicks = DateTime.UtcNow.AddDays(7).Ticks;
                hiddenDurationString = "Week";
            }
            else if (string.Compare(hiddenUntil, HiddenAlertDurations.Forever.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                // long.MaxValue, which no UtcNow tick count can exceed, so the entry never
                // expires.
                hiddenUntilTicks = TimeSpan.MaxValue.Ticks;
                hiddenDurationString = "Forever";
            }

            return hiddenUntilTicks;
        }
    }
}
