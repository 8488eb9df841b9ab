using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// File size incorrect exception.
    /// Thrown when the size of a downloaded file is not the expected one.
    /// </summary>
    public class FileSizeIncorrectException : Exception
    {
        public FileSizeIncorrectException() : base(string.Empty)
        {
        }

        public FileSizeIncorrectException(string message) : base(message)
        {
        }

        public FileSizeIncorrectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
