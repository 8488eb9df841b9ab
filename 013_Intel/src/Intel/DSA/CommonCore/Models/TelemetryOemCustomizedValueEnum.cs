namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail OemCustomizedValue; the callers name none yet.
    /// </summary>
    public enum TelemetryOemCustomizedValueEnum
    {
    }
}
