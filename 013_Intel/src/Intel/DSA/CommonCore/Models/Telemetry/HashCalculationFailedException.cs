using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Hash calculation failed exception.
    /// Thrown when the hash of a downloaded file cannot be calculated.
    /// </summary>
    public class HashCalculationFailedException : Exception
    {
        public HashCalculationFailedException() : base(string.Empty)
        {
        }

        public HashCalculationFailedException(string message) : base(message)
        {
        }

        public HashCalculationFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
