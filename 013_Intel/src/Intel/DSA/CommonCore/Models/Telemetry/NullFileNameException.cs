using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Null file name exception.
    /// Thrown when an update to check for on disk has no file name.
    /// </summary>
    public class NullFileNameException : Exception
    {
        public NullFileNameException() : base(string.Empty)
        {
        }

        public NullFileNameException(string message) : base(message)
        {
        }

        public NullFileNameException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
