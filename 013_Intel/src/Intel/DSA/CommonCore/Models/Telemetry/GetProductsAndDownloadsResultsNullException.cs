/*
 * Exception with a message only, empty by default; it has no constructor taking an inner
 * exception.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class GetProductsAndDownloadsResultsNullException : Exception
    {
        public GetProductsAndDownloadsResultsNullException() : base(string.Empty) { }
        public GetProductsAndDownloadsResultsNullException(string message) : base(message) { }
    }
}
