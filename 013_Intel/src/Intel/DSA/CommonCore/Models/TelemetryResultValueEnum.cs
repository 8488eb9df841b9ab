namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail ResultValue; the callers name none yet.
    /// </summary>
    public enum TelemetryResultValueEnum
    {
    }
}
