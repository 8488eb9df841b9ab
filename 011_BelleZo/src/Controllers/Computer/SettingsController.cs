/*
 * Writes each DSA setting under a fixed name through a SettingsSourceController, while reading
 * comes from SettingsReadController. Enum settings are stored as their integer value and flags as
 * booleans, so the names here must match the ones the reader uses.
 */
using BelleZo.Interfaces;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// The DSA settings, read (<see cref="SettingsReadController"/>) and written under the same names.
    /// </summary>
    public class SettingsController : SettingsReadController, ISettings
    {
        /// <summary>
        /// Every setter writes straight through this source, even when the value has not changed.
        /// </summary>
        private readonly ISettingsSource _settings = new SettingsSourceController();

        public void SetNotificationFrequency(NotificationFrequencyEnum notificationFrequency)
        {
            // The enum's int value is what gets stored, so renumbering NotificationFrequencyEnum
            // changes the meaning of values saved before.
            _settings.SaveIntSetting("NotificationFrequency", (int)notificationFrequency);
        }

        public void SetAutoDownload(bool autoDownload)
        {
            _settings.SaveBoolSetting("AutoDownload", autoDownload);
        }

        public void SetBetaOptIn(bool betaOptIn)
        {
            _settings.SaveBoolSetting("BetaOptIn", betaOptIn);
        }

        public void SetLanguageSetting(LanguageSetting languageSetting)
        {
            _settings.SaveIntSetting("LanguageSetting", (int)languageSetting);
        }

        public void SetSourceEnvironment(SourceEnvironment sourceEnvironment)
        {
            _settings.SaveIntSetting("SourceEnvironment", (int)sourceEnvironment);
        }

        public void SetOverrideIntelDetection(bool overrideIntelDetection)
        {
            _settings.SaveBoolSetting("OverrideIntelDetection", overrideIntelDetection);
        }
    }
}
