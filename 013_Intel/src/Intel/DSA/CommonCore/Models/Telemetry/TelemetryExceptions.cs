/*
 * Declares two exception types, each with the usual three constructors, for reporting specific
 * conditions by type.
 */
using System;
namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class InvalidBiosComparisonVersionRegistryException : Exception
    {
        /// <summary>
        /// Passes string.Empty, so Message is empty rather than the framework's generated default
        /// text.
        /// </summary>
        public InvalidBiosComparisonVersionRegistryException() : base(string.Empty) { }
        public InvalidBiosComparisonVersionRegistryException(string message) : base(message) { }
        public InvalidBiosComparisonVersionRegistryException(string message, Exception inner) : base(message, inner) { }
    }

    public class ForceUpgradeInitiatedException : Exception
    {
        public ForceUpgradeInitiatedException() : base(string.Empty) { }
        public ForceUpgradeInitiatedException(string message) : base(message) { }
        public ForceUpgradeInitiatedException(string message, Exception inner) : base(message, inner) { }
    }
}
