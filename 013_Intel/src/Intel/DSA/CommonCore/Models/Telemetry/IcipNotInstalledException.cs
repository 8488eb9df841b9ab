/*
 * Plain exception type with an empty or given message and no constructor for chaining an inner
 * exception.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class IcipNotInstalledException : Exception
    {
        public IcipNotInstalledException() : base(string.Empty) { }
        public IcipNotInstalledException(string message) : base(message) { }
    }
}
