namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail ExternalApiFailureKind; the callers name none yet.
    /// </summary>
    public enum TelemetryExternalApiFailureKindEnum
    {
    }
}
