/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class DriverComparisonDateFallbackException : Exception
    {
        public DriverComparisonDateFallbackException() : base(string.Empty) { }
        public DriverComparisonDateFallbackException(string message) : base(message) { }
        public DriverComparisonDateFallbackException(string message, Exception inner) : base(message, inner) { }
    }
}
