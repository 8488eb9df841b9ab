/*
 * The constructor calls the wrapped reader's source environment, Intel detection override,
 * concurrent downloads and language getters once and stores each result in a readonly field. Those
 * four getters return the stored values, while every other member forwards each call to the
 * wrapped reader. So a change to one of the four settings made after construction is only seen by
 * a new instance, and the forwarded members always reflect the wrapped reader's current state.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The settings that decide a session (source environment, Intel detection override, concurrent downloads and
    /// language), read once when this is made, so that one session action sees one set of values. The other
    /// settings are read through.
    /// </summary>
    public class CachedSettingsController : ISettingsRead
    {
        /// <summary>
        /// The wrapped reader, kept for the members that read through; this class never disposes or
        /// replaces it.
        /// </summary>
        private readonly ISettingsRead _settings;
        private readonly SourceEnvironment _sourceEnvironment;
        private readonly bool _overrideIntelDetection;
        private readonly int _concurrentDownloads;
        private readonly LanguageSetting _languageSetting;

        /// <summary>
        /// The four reads happen here, in this order, so settings must not be null, and an
        /// exception from any of those getters means no instance is built.
        /// </summary>
        public CachedSettingsController(ISettingsRead settings)
        {
            _settings = settings;
            _sourceEnvironment = settings.GetSourceEnvironment();
            _overrideIntelDetection = settings.GetOverrideIntelDetection();
            _concurrentDownloads = settings.GetConcurrentDownloads();
            _languageSetting = settings.GetLanguageSetting();
        }

        /// <summary>
        /// Returns the construction-time value even if the underlying setting has changed since;
        /// for example, a source environment switched after this object was made is not seen here.
        /// </summary>
        public SourceEnvironment GetSourceEnvironment() => _sourceEnvironment;

        public bool GetOverrideIntelDetection() => _overrideIntelDetection;

        public int GetConcurrentDownloads() => _concurrentDownloads;

        public LanguageSetting GetLanguageSetting() => _languageSetting;

        /// <summary>
        /// Forwarded rather than cached, so this and IsLanguageSettingValid judge the current
        /// setting, which can differ from the language setting cached at construction.
        /// </summary>
        public UserLanguage GetSystemDefaultLanguage() => _settings.GetSystemDefaultLanguage();

        public bool IsLanguageSettingValid() => _settings.IsLanguageSettingValid();

        public int GetResultsRefreshCount() => _settings.GetResultsRefreshCount();

        public long GetResultsRefreshTicks() => _settings.GetResultsRefreshTicks();

        public int GetNumberUpdatesAvailable() => _settings.GetNumberUpdatesAvailable();

        public string GetAvailableUpdateIds() => _settings.GetAvailableUpdateIds();

        public NotificationFrequencyEnum GetNotificationFrequency() => _settings.GetNotificationFrequency();

        public bool GetAutoDownload() => _settings.GetAutoDownload();

        public bool GetBetaOptIn() => _settings.GetBetaOptIn();

        /// <summary>
        /// The directory getters read through on every call, so paths can change between two calls
        /// in one session.
        /// </summary>
        public string GetDsaDirectory() => _settings.GetDsaDirectory();

        public string GetDsaDirectoryNoFallback() => _settings.GetDsaDirectoryNoFallback();

        public bool GetDsaDirectoryFallback() => _settings.GetDsaDirectoryFallback();

        public string GetDownloadsDirectory() => _settings.GetDownloadsDirectory();

        public string GetDownloadsDirectoryBase() => _settings.GetDownloadsDirectoryBase();

        public bool GetDownloadsDirectoryFallback() => _settings.GetDownloadsDirectoryFallback();

        public bool IsCustomDownloadsDirectory() => _settings.IsCustomDownloadsDirectory();

        public string GetDsaDownloadDirectory() => _settings.GetDsaDownloadDirectory();

        public string GetDsaDataDirectory() => _settings.GetDsaDataDirectory();

        public string GetDataSourceDirectory() => _settings.GetDataSourceDirectory();

        public string GetDsaLogDirectory() => _settings.GetDsaLogDirectory();

        public string GetDsaServiceLogDirectory() => _settings.GetDsaServiceLogDirectory();

        public string GetDsaLocalLogDirectory() => _settings.GetDsaLocalLogDirectory();

        public string GetDsaInstallsLogDirectory() => _settings.GetDsaInstallsLogDirectory();

        public bool GetDataEnvironmentFlag() => _settings.GetDataEnvironmentFlag();

        public bool GetDisableAutoSelfUpdate() => _settings.GetDisableAutoSelfUpdate();

        /// <summary>
        /// Logs whatever the wrapped reader reports, which can differ from the four values cached
        /// in this instance.
        /// </summary>
        public void LogSettings(ILogging logging) => _settings.LogSettings(logging);
    }
}
