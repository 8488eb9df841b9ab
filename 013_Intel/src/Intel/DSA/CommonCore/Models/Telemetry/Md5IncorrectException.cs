using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// MD5 check incorrect exception.
    /// Thrown when check MD5 is incorrect.
    /// </summary>
    public class Md5IncorrectException : Exception
    {
        public Md5IncorrectException() : base(string.Empty)
        {
        }

        public Md5IncorrectException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the original failure as InnerException so its stack trace survives the rewrap.
        /// </summary>
        public Md5IncorrectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
