using System;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Computer
{
    /// <summary>
    /// Finds the installed version of a program from the uninstall entry that its installer GUID names
    /// (SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{GUID}, in the 64-bit or the 32-bit view).
    /// </summary>
    public class VersionDetectionController : LoggingBaseClass, IVersionDetection
    {
        private const string UNINSTALL_SUBKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private readonly uint _telemetrySessionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionDetectionController"/> class.
        /// </summary>
        /// <param name="telemetrySessionId">Telemetry session the detection belongs to</param>
        public VersionDetectionController(uint telemetrySessionId)
        {
            _telemetrySessionId = telemetrySessionId;
        }

        /// <summary>
        /// Gets the DisplayVersion of the program's uninstall entry, or null if it is not installed.
        /// </summary>
        public string GetVersion(DetectionType detectionType, string detectionValue)
        {
            if (detectionType != DetectionType.Guid || !Guid.TryParse(detectionValue, out Guid installerGuid))
            {
                Logging.TraceWarning($"Cannot detect a version by {detectionType} {detectionValue}", GetType());
                return null;
            }
            var subkey = UNINSTALL_SUBKEY + installerGuid.ToString("B").ToUpperInvariant();
            using (var key = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, subkey))
            {
                var version = key?.GetValue("DisplayVersion") as string;
                return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
            }
        }
    }
}
