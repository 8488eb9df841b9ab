/*
 * Turns the registry values read through SettingsSourceController into typed settings with
 * defaults, and works out DSA's folders from them. Every getter goes back to the source on each
 * call, so a changed setting shows on the next call without a reload. GetDsaDirectory finds the
 * base folder, and the data, log and installs log folders sit below it. The downloads folder sits
 * below it only while no DownloadsDirectory is set.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads the DSA settings (<see cref="SettingsSourceController"/>): each is named as its getter without "Get".
    /// The DSA directory is the setting DsaDirectory, else Intel\DSA in the folder of the environment variable
    /// ProgramData, else in the common application data folder.
    /// </summary>
    public class SettingsReadController : ISettingsRead
    {
        /// <summary>
        /// Built by the field initializer, so each SettingsReadController has its own source; this
        /// class stores no setting values itself.
        /// </summary>
        private readonly ISettingsSource _settings = new SettingsSourceController();

        public LanguageSetting GetLanguageSetting()
        {
            // Reads LanguageSetting twice. IsLanguageSettingValid rejects a stored number that is
            // not a LanguageSetting member, and the ?? covers a missing value, so both give
            // SystemDefault.
            return IsLanguageSettingValid() ? (LanguageSetting)(_settings.ReadIntSetting("LanguageSetting") ?? (int)LanguageSetting.SystemDefault) : LanguageSetting.SystemDefault;
        }

        public UserLanguage GetSystemDefaultLanguage()
        {
            var language = _settings.ReadIntSetting("SystemDefaultLanguage");
            // A missing value, or a number that is not a UserLanguage member, gives En.
            return language.HasValue && Enum.IsDefined(typeof(UserLanguage), language.Value) ? (UserLanguage)language.Value : UserLanguage.En;
        }

        public bool IsLanguageSettingValid()
        {
            var language = _settings.ReadIntSetting("LanguageSetting");
            // A missing value counts as valid because GetLanguageSetting then falls back to
            // SystemDefault; only a stored number outside the enum is invalid.
            return !language.HasValue || Enum.IsDefined(typeof(LanguageSetting), language.Value);
        }

        public SourceEnvironment GetSourceEnvironment()
        {
            return (SourceEnvironment)(_settings.ReadIntSetting("SourceEnvironment") ?? (int)SourceEnvironment.Production);
        }

        public bool GetOverrideIntelDetection()
        {
            return _settings.ReadBoolSetting("OverrideIntelDetection") ?? false;
        }

        public int GetResultsRefreshCount()
        {
            return _settings.ReadIntSetting("ResultsRefreshCount") ?? 0;
        }

        public long GetResultsRefreshTicks()
        {
            // Read as text and parsed, so a missing value (null) or non-numeric text gives 0
            // rather than an exception.
            return long.TryParse(_settings.ReadStringSetting("ResultsRefreshTicks"), out long ticks) ? ticks : 0;
        }

        public int GetNumberUpdatesAvailable()
        {
            return _settings.ReadIntSetting("NumberUpdatesAvailable") ?? 0;
        }

        public string GetAvailableUpdateIds()
        {
            return _settings.ReadStringSetting("AvailableUpdateIds") ?? string.Empty;
        }

        public NotificationFrequencyEnum GetNotificationFrequency()
        {
            return (NotificationFrequencyEnum)(_settings.ReadIntSetting("NotificationFrequency") ?? (int)NotificationFrequencyEnum.Daily);
        }

        public bool GetAutoDownload()
        {
            return _settings.ReadBoolSetting("AutoDownload") ?? false;
        }

        public bool GetBetaOptIn()
        {
            return _settings.ReadBoolSetting("BetaOptIn") ?? false;
        }

        public int GetConcurrentDownloads()
        {
            // Unset means one download at a time.
            return _settings.ReadIntSetting("ConcurrentDownloads") ?? 1;
        }

        public string GetDsaDirectory()
        {
            // Whitespace-only counts as unset, the same test GetDsaDirectoryFallback uses.
            var dsaDirectory = GetDsaDirectoryNoFallback();
            if (!string.IsNullOrWhiteSpace(dsaDirectory))
            {
                return dsaDirectory;
            }

            var programData = Environment.GetEnvironmentVariable("ProgramData");
            // When the ProgramData environment variable is missing or empty, the common
            // application data folder is used instead; either way Intel\DSA is appended, so a
            // folder X gives X\Intel\DSA.
            if (string.IsNullOrEmpty(programData))
            {
                programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            return Path.Combine(programData, "Intel", "DSA");
        }

        public string GetDsaDirectoryNoFallback()
        {
            return _settings.ReadStringSetting("DsaDirectory");
        }

        public bool GetDsaDirectoryFallback()
        {
            // True exactly when GetDsaDirectory ignores the setting and builds the folder from
            // ProgramData or the common application data folder.
            return string.IsNullOrWhiteSpace(GetDsaDirectoryNoFallback());
        }

        public string GetDownloadsDirectory()
        {
            // A non-blank DownloadsDirectory is returned as stored. Otherwise Downloads goes under
            // GetDsaDirectory, which may itself be a fallback: an unset DsaDirectory with
            // ProgramData X gives X\Intel\DSA\Downloads.
            return GetDownloadsDirectoryFallback() ? Path.Combine(GetDsaDirectory(), "Downloads") : GetDownloadsDirectoryBase();
        }

        public string GetDownloadsDirectoryBase()
        {
            return _settings.ReadStringSetting("DownloadsDirectory");
        }

        public bool GetDownloadsDirectoryFallback()
        {
            return string.IsNullOrWhiteSpace(GetDownloadsDirectoryBase());
        }

        public bool IsCustomDownloadsDirectory()
        {
            return !GetDownloadsDirectoryFallback();
        }

        public string GetDsaDownloadDirectory()
        {
            return GetDownloadsDirectory();
        }

        public string GetDsaDataDirectory()
        {
            // Data and the log folders below are derived from GetDsaDirectory, so setting
            // DsaDirectory moves them all. The downloads folder moves with it only while
            // DownloadsDirectory is unset.
            return Path.Combine(GetDsaDirectory(), "Data");
        }

        /// <summary>
        /// A folder to read configuration data from instead of downloading it, or null.
        /// </summary>
        public string GetDataSourceDirectory()
        {
            return _settings.ReadStringSetting("DataSourceDirectory");
        }

        public string GetDsaLogDirectory()
        {
            return Path.Combine(GetDsaDirectory(), "Logs");
        }

        public string GetDsaServiceLogDirectory()
        {
            return GetDsaLogDirectory();
        }

        /// <summary>
        /// The logs of the programs that run as the user, in the user's local application data.
        /// </summary>
        public string GetDsaLocalLogDirectory()
        {
            // Per-user and independent of DsaDirectory: it follows the local application data
            // folder of whoever runs the code.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel", "DSA", "Logs");
        }

        public string GetDsaInstallsLogDirectory()
        {
            return Path.Combine(GetDsaLogDirectory(), "Installs");
        }

        public bool GetDataEnvironmentFlag()
        {
            // A flag is on only while its value is present and not 0.
            return _settings.ReadFlag("DataEnvironment");
        }

        public bool GetDisableAutoSelfUpdate()
        {
            return _settings.ReadFlag("DisableAutoSelfUpdate");
        }

        public void LogSettings(ILogging logging)
        {
            // Each getter in these two lines reads the settings again, so the log shows the values
            // at logging time. The directories shown are the resolved ones, fallbacks included.
            logging.TraceInformation($"Language: {GetLanguageSetting()}, system default: {GetSystemDefaultLanguage()}, " +
                $"source: {GetSourceEnvironment()}, notifications: {GetNotificationFrequency()}, auto download: {GetAutoDownload()}, " +
                $"beta: {GetBetaOptIn()}, override Intel detection: {GetOverrideIntelDetection()}, " +
                $"data environment: {GetDataEnvironmentFlag()}, auto self-update disabled: {GetDisableAutoSelfUpdate()}", GetType());
            logging.TraceInformation($"DSA directory: {GetDsaDirectory()}, downloads: {GetDownloadsDirectory()}, " +
                $"data: {GetDsaDataDirectory()}, logs: {GetDsaLogDirectory()}", GetType());
        }
    }
}
