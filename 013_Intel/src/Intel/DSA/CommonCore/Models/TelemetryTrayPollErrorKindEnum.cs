namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail TrayPollErrorKind; the callers name none yet.
    /// </summary>
    public enum TelemetryTrayPollErrorKindEnum
    {
    }
}
