/*
 * Turns the JSON drive report returned by IRMFUU into a list of DetectedSsd records. GetDrives
 * parses the report and, outside production builds, saves the raw text to a log file. It then maps
 * each device's property map through GetStringValue, which reduces missing or blank values to
 * null.
 */
using BelleZo.Interfaces;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Collections.Generic;
using BelleZo.Models.CustomDetection;
using Newtonsoft.Json;

using DSASsdInterop;

namespace BelleZo.Controllers.CustomDetection
{
    public class SsdDetectionController : ISsdDetection
    {
        private readonly ILogging _logging = null;

        public SsdDetectionController(ILogging logging)
        {
            _logging = logging;
        }

        public List<DetectedSsd> GetDrives()
        {
            var successJsonResult = new IRMFUU().GetDriveInfo();
            Dictionary<string, Dictionary<string, Object>> devices;
            try
            {
                // The outer keys are discarded; only each device's property map is read.
                devices = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(successJsonResult);
            }
            catch (JsonException)
            {
                _logging?.TraceError("Bad IRMFUU JSON: " + successJsonResult, GetType(), nameof(GetDrives));
                // Rethrows after logging the raw text, so callers still see the parse failure.
                throw;
            }

            if (!Common.IsProdBuild())
            {
                try
                {
                    _logging?.SaveLogFile(successJsonResult, "irmfuu-results.json");
                }
                catch (Exception e)
                {
                    // A failed dump is only traced, so drive detection still returns its list.
                    _logging?.TraceError("Error while dumping results", e, GetType(), nameof(GetDrives));
                }
            }

            var ssds = new List<DetectedSsd>();
            foreach (var device in devices.Values)
            {
                var ssd = new DetectedSsd
                {
                    DeviceName = GetStringValue(device, "ModelNumber"),
                    DevicePath = GetStringValue(device, "DevicePath"),
                    DeviceNameDisplay = GetStringValue(device, "ProductFamily"),
                    InstalledFirmwareVersion = GetStringValue(device, "Firmware"),
                    SerialNumber = GetStringValue(device, "SerialNumber"),
                };

                if (ssd.DevicePath != null)
                {
                    // Each doubled backslash becomes a single one, so a path written with escaped
                    // separators reads as a normal Windows path.
                    ssd.DevicePath = ssd.DevicePath.Replace(@"\\", @"\");
                }

                ssds.Add(ssd);
            }
            return ssds;
        }

        private static string GetStringValue(Dictionary<string, object> values, string name)
        {
            if (values.ContainsKey(name))
            {
                // Non-string values such as numbers are converted with ToString, and
                // whitespace-only text counts as absent.
                var result = values[name]?.ToString();
                if (!string.IsNullOrWhiteSpace(result))
                {
                    return result;
                }
            }
            return null;
        }
    }
}
