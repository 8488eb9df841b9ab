using System;
using System.Collections.Generic;
using System.Linq;
using BelleZo.Controllers.Network;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers
{
    /// <summary>
    /// The download center's operating system that this computer runs.
    /// </summary>
    public partial class DownloadCenterOperatingSystemController : LoggingBaseClass, IDownloadCenterOperatingSystem
    {
        private readonly ConfigurationController _configuration;
        private readonly ISystemInformation _systemInformation;

        public DownloadCenterOperatingSystemController(ConfigurationController configuration, ISystemInformation systemInformation, uint telemetrySessionId)
        {
            _configuration = configuration;
            _systemInformation = systemInformation;
        }

        /// <summary>
        /// The download center's operating system that this computer runs (same version, bitness and server kind),
        /// from the configuration's OS list, or from the built-in list when that cannot be read.
        /// </summary>
        /// <returns>The operating system, or null if the download center has none for this computer.</returns>
        public DownloadCenterOperatingSystem GetDownloadCenterOs()
        {
            List<DownloadCenterOperatingSystem> operatingSystems;
            try
            {
                operatingSystems = _configuration.GetOperatingSystems();
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to get the OS list, using the built-in one", e, GetType(), nameof(GetDownloadCenterOs));
                operatingSystems = new ConfigurationFallbackController().GetOperatingSystems();
            }

            var detectedOperatingSystem = _systemInformation.GetOperatingSystem();
            var operatingSystem = operatingSystems.FirstOrDefault(os => os.Version == detectedOperatingSystem.Version &&
                                                                        os.Is64Bit == detectedOperatingSystem.Is64Bit &&
                                                                        os.IsServer == detectedOperatingSystem.IsWindowsServer);
            if (operatingSystem == null)
            {
                Logging.TraceError($"No download center OS for version {detectedOperatingSystem.Version}, 64-bit: {detectedOperatingSystem.Is64Bit}, server: {detectedOperatingSystem.IsWindowsServer}", GetType(), nameof(GetDownloadCenterOs));
            }

            return operatingSystem;
        }
    }
}
