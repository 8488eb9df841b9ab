using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Unsafe file exception.
    /// Thrown when a downloaded file is not a safe file.
    /// </summary>
    public class UnsafeFileException : Exception
    {
        public UnsafeFileException() : base(string.Empty)
        {
        }

        public UnsafeFileException(string message) : base(message)
        {
        }

        public UnsafeFileException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
