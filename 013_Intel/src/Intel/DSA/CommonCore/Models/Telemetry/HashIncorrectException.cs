using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Download hash incorrect exception.
    /// Thrown when the hash of a downloaded file is not the one the download center gives.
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
