/*
 * Exception type whose message defaults to empty; it holds no data and no cause.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsSetFailedException : Exception
    {
        public SettingsSetFailedException() : base(string.Empty) { }
        public SettingsSetFailedException(string message) : base(message) { }
    }
}
