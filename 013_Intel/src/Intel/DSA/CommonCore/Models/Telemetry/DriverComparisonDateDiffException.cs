/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class DriverComparisonDateDiffException : Exception
    {
        public DriverComparisonDateDiffException() : base(string.Empty) { }
        public DriverComparisonDateDiffException(string message) : base(message) { }
        public DriverComparisonDateDiffException(string message, Exception inner) : base(message, inner) { }
    }
}
