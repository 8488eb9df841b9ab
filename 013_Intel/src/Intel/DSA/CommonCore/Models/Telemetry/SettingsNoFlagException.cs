/*
 * Exception type with only two constructors: an empty message or a given message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsNoFlagException : Exception
    {
        public SettingsNoFlagException() : base(string.Empty) { }
        public SettingsNoFlagException(string message) : base(message) { }
    }
}
