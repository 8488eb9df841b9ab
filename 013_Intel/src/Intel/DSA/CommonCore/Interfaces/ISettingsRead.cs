/*
 * Read-only view of application settings: language, update and notification preferences, download
 * limits, and the directories used for program data, downloads and logs.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ISettingsRead
    {
        LanguageSetting GetLanguageSetting();
        UserLanguage GetSystemDefaultLanguage();
        bool IsLanguageSettingValid();
        SourceEnvironment GetSourceEnvironment();
        bool GetOverrideIntelDetection();
        int GetResultsRefreshCount();
        long GetResultsRefreshTicks();
        int GetNumberUpdatesAvailable();
        string GetAvailableUpdateIds();
        NotificationFrequencyEnum GetNotificationFrequency();
        bool GetAutoDownload();
        bool GetBetaOptIn();
        int GetConcurrentDownloads();

        /// <summary>
        /// Directory getters come with companion members whose names mark a fallback; those
        /// returning bool give a flag rather than a path.
        /// </summary>
        string GetDsaDirectory();
        string GetDsaDirectoryNoFallback();
        bool GetDsaDirectoryFallback();

        string GetDownloadsDirectory();
        string GetDownloadsDirectoryBase();
        bool GetDownloadsDirectoryFallback();
        bool IsCustomDownloadsDirectory();
        string GetDsaDownloadDirectory();

        string GetDsaDataDirectory();
        string GetDataSourceDirectory();

        // Logs
        string GetDsaLogDirectory();
        string GetDsaServiceLogDirectory();
        string GetDsaLocalLogDirectory();
        string GetDsaInstallsLogDirectory();


        bool GetDataEnvironmentFlag();
        bool GetDisableAutoSelfUpdate();

        /// <summary>
        /// Takes the logger as a parameter, so reporting the settings goes through whichever
        /// ILogging instance the caller passes in.
        /// </summary>
        void LogSettings(ILogging logging);
    }
}
