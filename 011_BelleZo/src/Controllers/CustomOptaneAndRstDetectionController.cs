using System;
using System.Collections.Generic;
using System.Linq;
using BelleZo.Helpers;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Finds the Optane memory / Rapid Storage Technology configurations that apply to this computer: a component
    /// applies when one of its detection values (hardware ids, wildcards allowed) matches a device, and its
    /// installed version is the version of that device's driver. An Optane configuration needs Optane memory.
    /// </summary>
    public class CustomOptaneAndRstDetectionController : LoggingBaseClass
    {
        public ISystemInformation SystemInformation { get; set; }

        /// <summary>
        /// Whether the computer has Optane memory.
        /// </summary>
        public bool IsOptaneCapable(IReadOnlyCollection<Device> devices, uint telemetrySessionId)
        {
            return devices.Any(d => d.Name?.IndexOf("Optane", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public List<DetectedCustomOptaneRst> DetectCustomRstOptane(IReadOnlyCollection<SoftwareConfiguration> optaneRstConfigurations, bool isOptaneCapable, IReadOnlyCollection<Device> devices, uint telemetrySessionId)
        {
            var detected = new List<DetectedCustomOptaneRst>();
            foreach (var configuration in optaneRstConfigurations)
            {
                if (!isOptaneCapable && configuration.Name?.IndexOf("Optane", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                foreach (var component in configuration.Components)
                {
                    var device = devices.FirstOrDefault(d => component.DetectionValues.Any(id => DownloadCenterRecordHelper.GetHardwareIdRegexMatch(d.HardwareIdsForComparison, id) != null));
                    var driver = device?.Drivers?.Where(d => d.IsInstalled).OrderByDescending(d => d.Version).FirstOrDefault();
                    if (driver?.Version != null)
                    {
                        Logging.TraceInformation($"{configuration.Id} matches {device.DeviceId}, driver {driver.Version}", GetType(), nameof(DetectCustomRstOptane));
                        detected.Add(new DetectedCustomOptaneRst
                        {
                            Version = driver.Version.ToString(),
                            Configuration = configuration,
                            MatchedComponent = component,
                            MatchedDevice = device
                        });
                        break;
                    }
                }
            }

            return detected;
        }
    }
}
