using System;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// The layout of a log line's message: where it comes from, what it says and its data, tab-separated.
    /// </summary>
    public static class LoggingHelper
    {
        public static string FormatMessage(string message, Type type, string data = "", string callingMemberName = "")
        {
            var formatted = $"{type?.FullName}.{callingMemberName}\t{message}";
            return string.IsNullOrEmpty(data) ? formatted : formatted + "\t" + data;
        }
    }
}
