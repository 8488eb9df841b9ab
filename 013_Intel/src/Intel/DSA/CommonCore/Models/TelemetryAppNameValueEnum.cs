namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail AppNameValue; the callers name none yet.
    /// </summary>
    public enum TelemetryAppNameValueEnum
    {
    }
}
