using System;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace BelleZo.Models
{
    /// <summary>
    /// The operating system of this computer, read from the registry (SOFTWARE\Microsoft\Windows NT\CurrentVersion).
    /// </summary>
    public class DetectedOperatingSystem
    {
        internal const string CURRENT_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Gets or sets the version as "major.minor", e.g. "10.0".
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets whether this is a Windows Server installation.
        /// </summary>
        public bool IsWindowsServer { get; set; }

        /// <summary>
        /// Gets or sets whether the operating system is 64-bit.
        /// </summary>
        public bool Is64Bit { get; set; }

        /// <summary>
        /// Detects the operating system of this computer.
        /// </summary>
        public DetectedOperatingSystem()
        {
            var registry = RegistryController.GetInstance();
            using (var key = registry.GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, CURRENT_VERSION_SUBKEY))
            {
                var major = key == null ? null : registry.GetIntValue(key, "CurrentMajorVersionNumber");
                var minor = key == null ? null : registry.GetIntValue(key, "CurrentMinorVersionNumber");
                Version = major.HasValue ? $"{major}.{minor ?? 0}" : (string)key?.GetValue("CurrentVersion");
                IsWindowsServer = "Server".Equals((string)key?.GetValue("InstallationType"), StringComparison.OrdinalIgnoreCase);
            }
            Is64Bit = Environment.Is64BitOperatingSystem;
        }
    }
}
