namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Telemetry: a snapshot of the system, written whole by <see cref="Interfaces.ITelemetryWriter.WriteSnapshot"/>.
    /// No caller fills one in yet.
    /// </summary>
    public class TelemetrySnapshot
    {
    }
}
