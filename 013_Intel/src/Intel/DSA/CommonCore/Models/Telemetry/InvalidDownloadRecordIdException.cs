/*
 * Exception with an empty default message or a caller's message; no constructor attaches a cause.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class InvalidDownloadRecordIdException : Exception
    {
        public InvalidDownloadRecordIdException() : base(string.Empty) { }
        public InvalidDownloadRecordIdException(string message) : base(message) { }
    }
}
