namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail ExternalApiNameValue; the callers name none yet.
    /// </summary>
    public enum TelemetryExternalApiNameValueEnum
    {
    }
}
