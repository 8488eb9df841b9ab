/*
 * Bare exception subclass whose message is empty unless passed in; no inner exception can be set.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsFolderPathNullOrEmptyException : Exception
    {
        public SettingsFolderPathNullOrEmptyException() : base(string.Empty) { }
        public SettingsFolderPathNullOrEmptyException(string message) : base(message) { }
    }
}
