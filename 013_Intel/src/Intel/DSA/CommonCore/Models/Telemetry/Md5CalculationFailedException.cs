using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// MD5 calculation failed exception.
    /// Thrown when MD5 calculation failed.
    /// </summary>
    public class Md5CalculationFailedException : Exception
    {
        /// <summary>
        /// Passes an empty message, so Message reads empty instead of the runtime's default text.
        /// </summary>
        public Md5CalculationFailedException() : base(string.Empty)
        {
        }
        public Md5CalculationFailedException(string message) : base(message)
        {
        }

        public Md5CalculationFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
