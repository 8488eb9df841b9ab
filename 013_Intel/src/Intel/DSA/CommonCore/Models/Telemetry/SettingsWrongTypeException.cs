/*
 * Exception holding just a message, empty when none is given; nothing else is stored.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsWrongTypeException : Exception
    {
        public SettingsWrongTypeException() : base(string.Empty) { }
        public SettingsWrongTypeException(string message) : base(message) { }
    }
}
