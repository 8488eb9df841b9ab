using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Hash incorrect exception.
    /// Thrown when the hash of a downloaded file is not the expected one.
    /// </summary>
    public class HashIncorrectException : Exception
    {
        public HashIncorrectException() : base(string.Empty)
        {
        }

        public HashIncorrectException(string message) : base(message)
        {
        }

        public HashIncorrectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
