using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// SHA-1 check is blank or null string exception.
    /// Thrown when check SHA-1 is null or blank string.
    /// </summary>
    public class Sha1BlankOrNullException : Exception
    {
        /// <summary>
        /// An empty message is passed, so Message is blank rather than the runtime's generic
        /// description.
        /// </summary>
        public Sha1BlankOrNullException() : base(string.Empty)
        {
        }

        public Sha1BlankOrNullException(string message) : base(message)
        {
        }

        public Sha1BlankOrNullException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
