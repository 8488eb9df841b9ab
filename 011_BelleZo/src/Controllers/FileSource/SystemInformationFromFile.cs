/*
 * Supplies system information from a JSON file instead of querying the machine. The constructor
 * reads the file once, and ParseSettings turns each recognized top-level property into a typed
 * value in _data. Each getter then looks up its fixed key and casts the stored object back to the
 * type ParseSettings gave it. Nothing is read after construction, so the values stay fixed for the
 * object's lifetime. A getter whose key was absent or could not be converted throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelleZo.Interfaces;
using BelleZo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelleZo.Controllers.FileSource
{
    public class SystemInformationFromFile : ISystemInformation
    {
        /// <summary>
        /// Keyed by JSON property name; each value is a string, bool, int or
        /// DetectedOperatingSystem, depending on the key, as chosen in ParseSettings.
        /// </summary>
        private readonly Dictionary<string, object> _data;

        /// <summary>
        /// The file name defaults to "sysinfo.json"; a missing file makes construction throw
        /// FileNotFoundException, so no instance exists without parsed data.
        /// </summary>
        public SystemInformationFromFile(string directory, string filename = "sysinfo.json")
        {
            string path = Path.Combine(directory, filename);

            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }

            string contents = File.ReadAllText(path);


            _data = ParseSettings(contents);
        }

        public DetectedOperatingSystem GetOperatingSystem()
        {
            // Each getter below follows the same pattern: the key exists only if ParseSettings
            // converted that property, and the cast matches the type stored for that key;
            // otherwise a plain Exception is thrown.
            if (_data.ContainsKey("OperatingSystem"))
            {
                return ((DetectedOperatingSystem)_data["OperatingSystem"]);
            }

            throw new Exception();
        }

        public string GetIntelSystemBiosVersion(uint intelSystemId)
        {
            // The file holds no value for this lookup, so the call always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public string GetBiosVersionWmi()
        {
            if (_data.ContainsKey("BiosVersionWmi"))
            {
                return ((string)_data["BiosVersionWmi"]);
            }

            throw new Exception();

        }

        public string GetBiosVersionRegistry()
        {
            if (_data.ContainsKey("BiosVersionRegistry"))
            {
                return ((string)_data["BiosVersionRegistry"]);
            }

            throw new Exception();
        }

        public bool IsOsLtsc()
        {
            if (_data.ContainsKey("IsOsLtsc"))
            {
                return ((bool)_data["IsOsLtsc"]);
            }

            throw new Exception();
        }

        public string GetDiskDriveCaption(string diskDriveDeviceId)
        {
            if (_data.ContainsKey("DiskDriveCaption"))
            {
                return ((string)_data["DiskDriveCaption"]);
            }

            throw new Exception();
        }

        public string GetDiskDriveFirmwareVersion(string diskDriveDeviceId)
        {
            if (_data.ContainsKey("DiskDriveFirmwareVersion"))
            {
                return ((string)_data["DiskDriveFirmwareVersion"]);
            }

            throw new Exception();
        }

        public string GetMotherboardManufacturer()
        {
            if (_data.ContainsKey("MotherboardManufacturer"))
            {
                return ((string)_data["MotherboardManufacturer"]);
            }

            throw new Exception();
        }

        public string GetMotherboardModel()
        {
            if (_data.ContainsKey("MotherboardModel"))
            {
                return ((string)_data["MotherboardModel"]);
            }

            throw new Exception();
        }

        public int GetProcessorId()
        {
            if (_data.ContainsKey("ProcessorId"))
            {
                return ((int)_data["ProcessorId"]);
            }

            throw new Exception();
        }

        /// <summary>
        /// Keeps only the known property names, each converted to the type its getter expects, and
        /// the default case skips unknown names. Any conversion that throws is swallowed by the
        /// empty catch, so that property is simply missing and its getter throws later, instead of
        /// construction failing.
        /// </summary>
        private Dictionary<string, object> ParseSettings(string json)
        {
            Dictionary<string, object> items = new Dictionary<string, object>();
            JObject parsedData = JsonConvert.DeserializeObject<JObject>(json);

            foreach (JProperty prop in parsedData.Properties())
            {
                try
                {
                    switch (prop.Name)
                    {
                        case "DiskDriveCaption":
                        case "DiskDriveFirmwareVersion":
                        case "MotherboardManufacturer":
                        case "MotherboardModel":
                        case "BiosVersionRegistry":
                        case "BiosVersionWmi":
                            items.Add(prop.Name, prop.Value.ToObject<string>());
                            continue;
                        case "IsOsLtsc":
                            items.Add(prop.Name, prop.Value.ToObject<bool>());
                            continue;
                        case "ProcessorId":
                            items.Add(prop.Name, prop.Value.ToObject<int>());
                            continue;
                        case "OperatingSystem":
                            // The three fields are read from the nested object; if any one fails
                            // to convert, the exception skips the Add and no OperatingSystem entry
                            // is stored at all.
                            JObject os = prop.Value.ToObject<JObject>();
                            DetectedOperatingSystem osObj = new DetectedOperatingSystem
                            {
                                Version = (string)os["Version"],
                                IsWindowsServer = (bool)os["IsWindowsServer"],
                                Is64Bit = (bool)os["Is64Bit"]
                            };
                            items.Add(prop.Name, osObj);
                            continue;
                        default:
                            continue;
                    }
                }
                catch
                {
                }

            }

            return items;
        }
    }
}
