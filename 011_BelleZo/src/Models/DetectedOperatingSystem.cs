using System;

namespace BelleZo.Models
{
    /// <summary>
    /// The operating system this program runs on.
    /// </summary>
    public class DetectedOperatingSystem
    {
        /// <summary>
        /// Major and minor version, e.g. "10.0".
        /// </summary>
        public string Version { get; set; }

        public DetectedOperatingSystem()
        {
            Version version = Environment.OSVersion.Version;
            Version = $"{version.Major}.{version.Minor}";
        }
    }
}
