using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// SHA-1 calculation failed exception.
    /// Thrown when SHA-1 calculation failed.
    /// </summary>
    public class Sha1CalculationFailedException : Exception
    {
        public Sha1CalculationFailedException() : base(string.Empty)
        {
        }
        public Sha1CalculationFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Wraps the underlying error as InnerException, keeping its type and stack trace for
        /// logging.
        /// </summary>
        public Sha1CalculationFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
