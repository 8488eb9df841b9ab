/*
 * Treats the OS as compatible when it is 64-bit and the detected version string equals "10.0".
 */
using BelleZo.Models;
using System;

namespace DSAArcDetect64.Models
{
    public class Os
    {
        public bool IsCompatible()
        {
            return (Is64BitOs() && IsWin10OrLater());
        }

        protected bool Is64BitOs()
        {
            return Environment.Is64BitOperatingSystem;
        }

        protected bool IsWin10OrLater()
        {
            DetectedOperatingSystem detectedOperatingSystem = new DetectedOperatingSystem();
            // This is an exact string comparison, so any other version string gives false.
            return detectedOperatingSystem.Version == "10.0";
        }
    }
}
