/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class DriverComparisonVersionDiffException : Exception
    {
        public DriverComparisonVersionDiffException() : base(string.Empty) { }
        public DriverComparisonVersionDiffException(string message) : base(message) { }
        public DriverComparisonVersionDiffException(string message, Exception inner) : base(message, inner) { }
    }
}
