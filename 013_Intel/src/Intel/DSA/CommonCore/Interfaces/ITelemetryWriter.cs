/*
 * Writes an event string under a TelemetryEventIds code, or a snapshot string together with a
 * secureDirectory flag.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ITelemetryWriter
    {
        void WriteEvent(
              string eventData
            , TelemetryEventIds telemetryEventId
        );

        void WriteSnapshot(
              string snapshot
            , bool secureDirectory
        );
    }
}
