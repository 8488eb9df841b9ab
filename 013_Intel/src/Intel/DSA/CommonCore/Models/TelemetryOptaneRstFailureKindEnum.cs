namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail OptaneRstFailureKind; the callers name none yet.
    /// </summary>
    public enum TelemetryOptaneRstFailureKindEnum
    {
    }
}
