using System;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// What kind of build this is, and the version of the running DSA program.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// .NET Framework 4.8: the lowest "Release" value under NDP\v4\Full.
        /// </summary>
        private const int REQUIRED_DOT_NET_RELEASE = 528040;

        public static Version DsaVersion { get; set; }

        public static string DsaVersionString { get; set; }

        public static bool IsDevBuild()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public static bool IsBetaBuild()
        {
#if BETA
            return !IsDevBuild();
#else
            return false;
#endif
        }

        public static bool IsProdBuild()
        {
            return !IsDevBuild() && !IsBetaBuild();
        }

        /// <summary>
        /// Compares two versions given as their numbers (as the masks give them); a missing number counts as 0.
        /// </summary>
        /// <returns>Less than 0 if the first is older, 0 if they are equal, more than 0 if the first is newer.</returns>
        public static int CompareVersions(int[] first, int[] second)
        {
            for (int i = 0; i < Math.Max(first.Length, second.Length); i++)
            {
                int difference = (i < first.Length ? first[i] : 0).CompareTo(i < second.Length ? second[i] : 0);
                if (difference != 0)
                {
                    return difference;
                }
            }

            return 0;
        }

        /// <summary>
        /// True if .NET Framework 4.8 or later is installed, or if this runs on Mono, which brings its own.
        /// </summary>
        public static bool IsRequiredDotNetVersionInstalled()
        {
            int? release = null;
            try
            {
                release = new Controllers.Computer.BaseRegistryController().GetIntValue(RegistryHive.LocalMachine,
                    Controllers.Computer.BaseRegistryController.DOT_NET_FRAMEWORK_VERSIONS_SUBKEY + @"v4\Full", "Release");
            }
            catch
            {
                // not installed or not readable
            }

            return release.HasValue ? release.Value >= REQUIRED_DOT_NET_RELEASE : Type.GetType("Mono.Runtime") != null;
        }
    }
}
