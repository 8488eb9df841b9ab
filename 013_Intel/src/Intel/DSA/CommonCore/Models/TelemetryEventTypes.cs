/*
 * Telemetry event kinds with explicit values, where None is 0.
 */
using System;

namespace Intel.DSA.CommonCore.Models
{
    public enum TelemetryEventTypes
    {
        None = 0,
        Info = 1,
        Exception = 2
    }
}
