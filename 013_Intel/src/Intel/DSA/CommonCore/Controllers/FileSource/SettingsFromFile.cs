/*
 * Loads a flat JSON settings file into an in-memory dictionary and serves typed reads and writes
 * against it. LoadSettings must run first; until then the dictionary is null and every read or
 * save throws NullReferenceException. ParseSettings keeps only top-level string, boolean, integer
 * and date properties. Reads return the default for missing or null entries and throw on a type
 * mismatch. Saves change only the dictionary; nothing here writes the file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.DSA.CommonCore.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Intel.DSA.CommonCore.Controllers.FileSource
{
    public class SettingsFromFile : ISettingsSource
    {
        /// <summary>
        /// Each LoadSettings call replaces this whole dictionary, dropping earlier saves.
        /// </summary>
        private Dictionary<string, object> _settingsDictionary;

        public void LoadSettings(string directory, string filename = "settings.json")
        {
            string SettingsFile = Path.Combine(directory, filename);
            if (!File.Exists(SettingsFile))
            {
                throw new FileNotFoundException();
            }

            string Json = File.ReadAllText(SettingsFile);
            _settingsDictionary = ParseSettings(Json);
        }

        public int? ReadIntSetting(string settingName)
        {
            return ReadSetting<int?>(settingName);
        }

        public string ReadStringSetting(string settingName)
        {
            return ReadSetting<string>(settingName);
        }

        public bool? ReadBoolSetting(string settingName)
        {
            return ReadSetting<bool?>(settingName);
        }

        public DateTime? ReadDateTimeSetting(string settingName)
        {
            return ReadSetting<DateTime?>(settingName);
        }

        /// <summary>
        /// Adds the key or overwrites its value, whatever type was stored before.
        /// </summary>
        public void SaveIntSetting(string settingName, int value)
        {
            _settingsDictionary[settingName] = value;
        }

        public void SaveStringSetting(string settingName, string value)
        {
            _settingsDictionary[settingName] = value;
        }
        
        public void SaveBoolSetting(string settingName, bool value)
        {
            _settingsDictionary[settingName] = value;
        }

        public void SaveDateTimeSetting(string settingName, DateTime value)
        {
            _settingsDictionary[settingName] = value;
        }

        /// <summary>
        /// Missing or null entries give default(T), which is null for string and the nullable types
        /// used here. A stored value of another type throws; for example, a setting saved as the
        /// string "5" and read through ReadIntSetting fails.
        /// </summary>
        private T ReadSetting<T>(string settingName)
        {
            // If setting not found, return default
            if (_settingsDictionary.ContainsKey(settingName) == false)
            {
                return default;
            }

            // If setting value is null, return default
            if (_settingsDictionary[settingName] == null)
            {
                return default;
            }

            // Verify type, then return value
            switch (_settingsDictionary[settingName])
            {
                // A boxed int matches when T is int?, because it unboxes to the nullable type.
                case T:
                    {
                        var v = (T)_settingsDictionary[settingName];
                        return v;
                    }
                default:
                    {
                        throw new Exception();
                    }
            }
        }

        private Dictionary<string, object> ParseSettings(string json)
        {
            var SettingsDictionary = new Dictionary<string, object>();
            var Result = JsonConvert.DeserializeObject<JObject>(json);

            foreach (var p in Result.Properties())
            {
                var PropertyName = p.Name;
                // Interpret each property according to its token type
                switch (p.Value.Type)
                {
                    case JTokenType.String:
                        SettingsDictionary.Add(PropertyName, p.Value.ToObject<string>());
                        break;
                    case JTokenType.Boolean:
                        SettingsDictionary.Add(PropertyName, p.Value.ToObject<bool>());
                        break;
                    case JTokenType.Integer:
                        // An integer outside int range makes ToObject<int> throw, so the whole
                        // load fails.
                        SettingsDictionary.Add(PropertyName, p.Value.ToObject<int>());
                        break;
                    // Json.NET parses date-like strings into Date tokens by default, so such a
                    // value is stored as DateTime and reading it with ReadStringSetting throws.
                    case JTokenType.Date:
                        SettingsDictionary.Add(PropertyName, p.Value.ToObject<DateTime>());
                        break;

                    // Floats, arrays, nested objects and nulls are dropped, so reading them
                    // returns the default.
                    default:
                        break;
                }
            }

            return SettingsDictionary;
        }
    }
}
