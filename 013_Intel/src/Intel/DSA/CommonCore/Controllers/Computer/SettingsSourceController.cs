/*
 * Maps named DSA settings onto values of one registry key through RegistryController. Yes/no
 * values, dates and flags are converted to and from the integer and string forms the registry
 * holds. Reads return null, or false for flags, when a value is missing, and writes create the key
 * first.
 */
using System;
using System.Globalization;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The DSA settings, as values of the registry key HKLM\SOFTWARE\Intel\DSA: numbers and yes/no values as
    /// REG_DWORD, text and times (ISO 8601) as REG_SZ. A flag is set while its value exists and is not 0.
    /// </summary>
    public class SettingsSourceController : ISettingsSource
    {
        public const RegistryHive SETTINGS_HIVE = RegistryHive.LocalMachine;
        public const string SETTINGS_SUBKEY = @"SOFTWARE\Intel\DSA";

        /// <summary>
        /// The RegistryController comes from GetInstance rather than being constructed here.
        /// </summary>
        private readonly RegistryController _registry = RegistryController.GetInstance();

        public int? ReadIntSetting(string settingName)
        {
            return _registry.GetIntValue(SETTINGS_HIVE, SETTINGS_SUBKEY, settingName);
        }

        public string ReadStringSetting(string settingName)
        {
            return _registry.GetStringValue(SETTINGS_HIVE, SETTINGS_SUBKEY, settingName);
        }

        public bool? ReadBoolSetting(string settingName)
        {
            var value = ReadIntSetting(settingName);
            // Any nonzero number reads as true, not only 1; a missing value stays null so callers
            // can choose their own default.
            return value.HasValue ? value.Value != 0 : (bool?)null;
        }

        public DateTime? ReadDateTimeSetting(string settingName)
        {
            var value = ReadStringSetting(settingName);
            // RoundtripKind restores the DateTimeKind written by the "o" format in
            // SaveDateTimeSetting; text that does not parse throws FormatException.
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public bool ReadFlag(string settingName)
        {
            return (ReadIntSetting(settingName) ?? 0) != 0;
        }

        public void SaveIntSetting(string settingName, int value)
        {
            // The key is created first so the value has a key to be written into.
            _registry.CreateKeyIfNotExist(SETTINGS_HIVE, SETTINGS_SUBKEY);
            _registry.SetIntvalue(SETTINGS_HIVE, SETTINGS_SUBKEY, settingName, value);
        }

        public void SaveStringSetting(string settingName, string value)
        {
            _registry.CreateKeyIfNotExist(SETTINGS_HIVE, SETTINGS_SUBKEY);
            _registry.SetStringValue(SETTINGS_HIVE, SETTINGS_SUBKEY, settingName, value);
        }

        public void SaveBoolSetting(string settingName, bool value)
        {
            SaveIntSetting(settingName, value ? 1 : 0);
        }

        public void SaveDateTimeSetting(string settingName, DateTime value)
        {
            SaveStringSetting(settingName, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void SaveFlagSetting(string settingName, bool value)
        {
            if (value)
            {
                SaveIntSetting(settingName, 1);
            }
            else
            {
                // Clearing deletes the value instead of writing 0, so ReadFlag then reads false
                // and ReadBoolSetting reads null.
                _registry.DeleteValue(SETTINGS_HIVE, SETTINGS_SUBKEY, settingName);
            }
        }
    }
}
