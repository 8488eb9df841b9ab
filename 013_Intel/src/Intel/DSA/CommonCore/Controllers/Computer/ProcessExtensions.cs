using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The user session that the service's helper processes run in.
    /// </summary>
    public static class ProcessExtensions
    {
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// True if a user is logged on at the console. Off Windows there are no console sessions: the service runs
        /// as the logged-on user, so there is one.
        /// </summary>
        public static bool ActiveUserSessionExists()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return true;
            }

            return WTSGetActiveConsoleSessionId() != INVALID_SESSION_ID;
        }
    }
}
