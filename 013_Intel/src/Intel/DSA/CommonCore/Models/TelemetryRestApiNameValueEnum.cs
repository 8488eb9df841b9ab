namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail RestApiNameValue; the callers name none yet.
    /// </summary>
    public enum TelemetryRestApiNameValueEnum
    {
    }
}
