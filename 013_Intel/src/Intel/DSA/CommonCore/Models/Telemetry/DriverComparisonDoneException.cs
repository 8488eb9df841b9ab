/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class DriverComparisonDoneException : Exception
    {
        public DriverComparisonDoneException() : base(string.Empty) { }
        public DriverComparisonDoneException(string message) : base(message) { }
        public DriverComparisonDoneException(string message, Exception inner) : base(message, inner) { }
    }
}
