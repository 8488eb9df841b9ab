/*
 * Typed read and save operations for named settings; int, bool and DateTime reads return nullable
 * types, so a missing setting can come back as null.
 */
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface containing the logic to Set/Save settings.
    /// </summary>
    public interface ISettingsSource
    {
        int? ReadIntSetting(string settingName);
        string ReadStringSetting(string settingName);
        bool? ReadBoolSetting(string settingName);
        DateTime? ReadDateTimeSetting(string settingName);
        /// <summary>
        /// Unlike ReadBoolSetting, returns a plain bool, so a flag has no separate unset state.
        /// </summary>
        bool ReadFlag(string settingName);

        // Write
        void SaveIntSetting(string settingName, int value);
        void SaveStringSetting(string settingName, string value);
        void SaveBoolSetting(string settingName, bool value);
        void SaveDateTimeSetting(string settingName, DateTime value);
        void SaveFlagSetting(string settingName, bool value);
    }
}
