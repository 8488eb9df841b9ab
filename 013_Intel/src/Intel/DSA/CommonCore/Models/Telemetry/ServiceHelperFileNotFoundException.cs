using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Service helper file not found exception.
    /// Thrown when the service helper misses a file it loads.
    /// </summary>
    public class ServiceHelperFileNotFoundException : Exception
    {
        public ServiceHelperFileNotFoundException() : base(string.Empty)
        {
        }

        public ServiceHelperFileNotFoundException(string message) : base(message)
        {
        }

        public ServiceHelperFileNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
