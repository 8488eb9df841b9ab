/*
 * Adds one setter per writable setting to ISettingsRead, so code handed only ISettingsRead can
 * read the settings but cannot change them.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// The DSA settings, read and written.
    /// </summary>
    public interface ISettings : ISettingsRead
    {
        void SetNotificationFrequency(NotificationFrequencyEnum notificationFrequency);

        void SetAutoDownload(bool autoDownload);

        void SetBetaOptIn(bool betaOptIn);

        void SetLanguageSetting(LanguageSetting languageSetting);

        void SetSourceEnvironment(SourceEnvironment sourceEnvironment);

        void SetOverrideIntelDetection(bool overrideIntelDetection);
    }
}
