using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// SHA-1 check incorrect exception.
    /// Thrown when check SHA-1 is incorrect.
    /// </summary>
    public class Sha1IncorrectException : Exception
    {
        /// <summary>
        /// Message ends up empty, unlike base Exception's parameterless form, which supplies
        /// default text.
        /// </summary>
        public Sha1IncorrectException() : base(string.Empty)
        {
        }

        public Sha1IncorrectException(string message) : base(message)
        {
        }

        public Sha1IncorrectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
