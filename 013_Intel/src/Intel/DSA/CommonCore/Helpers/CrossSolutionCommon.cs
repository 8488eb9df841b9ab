using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Helpers shared by the service, the tray and the service helper.
    /// </summary>
    public static class CrossSolutionCommon
    {
        /// <summary>
        /// Hardware IDs of the devices DSA looks after: Intel's PCI, USB, HD audio and ACPI devices.
        /// A match is the part of the ID that names the device.
        /// </summary>
        public static readonly List<Regex> IncludedHardwareIdPatterns = new List<Regex>
        {
            new Regex(@"^PCI\\VEN_8086&DEV_[0-9A-F]{4}", RegexOptions.IgnoreCase),
            new Regex(@"^USB\\VID_808[67]&PID_[0-9A-F]{4}", RegexOptions.IgnoreCase),
            new Regex(@"^(HDAUDIO|INTELAUDIO)\\FUNC_[0-9A-F]{2}&VEN_8086&DEV_[0-9A-F]{4}", RegexOptions.IgnoreCase),
            new Regex(@"^ACPI\\INT[0-9A-F]{4}", RegexOptions.IgnoreCase)
        };

        /// <summary>
        /// Logs an error if a logger is set, and never throws.
        /// </summary>
        public static void SafeLogError(string message, Type type, string callingMemberName = "")
        {
            SafeLog(() => Global.Logging.TraceError(message, type, callingMemberName));
        }

        public static void SafeLogError(Exception ex, Type type, string callingMemberName = "")
        {
            SafeLog(() => Global.Logging.TraceError(ex, type, callingMemberName));
        }

        public static void SafeLogError(string message, Exception ex, Type type, string callingMemberName = "")
        {
            SafeLog(() => Global.Logging.TraceError(message, ex, type, callingMemberName));
        }

        /// <summary>
        /// Logs information if a logger is set, and never throws.
        /// </summary>
        public static void SafeLogInfo(string message, Type type, string callingMemberName = "")
        {
            SafeLog(() => Global.Logging.TraceInformation(message, type, callingMemberName));
        }

        /// <summary>
        /// Writes the trademark symbols that names spell out: (R), (TM) and (C).
        /// </summary>
        public static string FixSymbols(string text)
        {
            return text?.Replace("(R)", "®").Replace("(r)", "®").Replace("(TM)", "™").Replace("(tm)", "™").Replace("(C)", "©");
        }

        private static void SafeLog(Action log)
        {
            try
            {
                if (Global.Logging != null)
                {
                    log();
                }
            }
            catch
            {
                // logging must not break the caller
            }
        }
    }
}
