/*
 * An exception that carries nothing but its message, which defaults to empty; it has no
 * inner-exception constructor.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsOpenFolderFailedException : Exception
    {
        public SettingsOpenFolderFailedException() : base(string.Empty) { }
        public SettingsOpenFolderFailedException(string message) : base(message) { }
    }
}
