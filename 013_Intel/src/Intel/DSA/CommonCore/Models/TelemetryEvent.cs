namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: names of the events recorded in a session.
    /// </summary>
    public enum TelemetryEvent
    {
        ScanFailed,
        HandledException,
        HandledExceptionOccurred,
        TelemetryEvent_HandledException,
        UnexpectedData,
        Device
    }
}
