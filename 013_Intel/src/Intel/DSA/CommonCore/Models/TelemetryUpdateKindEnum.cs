namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail UpdateKind; the callers name none yet.
    /// </summary>
    public enum TelemetryUpdateKindEnum
    {
    }
}
