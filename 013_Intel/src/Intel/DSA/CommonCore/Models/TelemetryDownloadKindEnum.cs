namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail DownloadKind; the callers name none yet.
    /// </summary>
    public enum TelemetryDownloadKindEnum
    {
    }
}
