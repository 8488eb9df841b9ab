namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: details that describe a session.
    /// </summary>
    public enum TelemetrySessionDetail
    {
        Settings
    }
}
