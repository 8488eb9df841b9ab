namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: names of the sessions that group events.
    /// </summary>
    public enum TelemetrySessionName
    {
        ShellOperations,
        Scan,
        ScanDownloadOnly,
        PopulateSession
    }
}
