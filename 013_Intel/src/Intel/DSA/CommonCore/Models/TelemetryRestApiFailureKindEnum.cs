namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail RestApiFailureKind; the callers name none yet.
    /// </summary>
    public enum TelemetryRestApiFailureKindEnum
    {
    }
}
