using System;

namespace Analyzer
{
    /// <summary>
    /// Thrown when a report file (.td5, .tdt) read back by the analyzer is corrupted.
    /// </summary>
    public class ReptReadException : Exception
    {
        public ReptReadException(string message) : base(message)
        {
        }
    }
}
