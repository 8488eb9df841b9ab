/*
 * Exception type carrying only a message and an optional inner exception. The parameterless form
 * uses an empty message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class MostRecentDriverDiffException : Exception
    {
        public MostRecentDriverDiffException() : base(string.Empty) { }
        public MostRecentDriverDiffException(string message) : base(message) { }
        public MostRecentDriverDiffException(string message, Exception inner) : base(message, inner) { }
    }
}
