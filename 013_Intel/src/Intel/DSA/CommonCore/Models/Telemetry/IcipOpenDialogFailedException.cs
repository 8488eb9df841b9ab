/*
 * Exception type adding nothing to Exception beyond two constructors: an empty message, or a given
 * one.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class IcipOpenDialogFailedException : Exception
    {
        public IcipOpenDialogFailedException() : base(string.Empty) { }
        public IcipOpenDialogFailedException(string message) : base(message) { }
    }
}
