/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class DriverComparisonVersionFallbackException : Exception
    {
        public DriverComparisonVersionFallbackException() : base(string.Empty) { }
        public DriverComparisonVersionFallbackException(string message) : base(message) { }
        public DriverComparisonVersionFallbackException(string message, Exception inner) : base(message, inner) { }
    }
}
