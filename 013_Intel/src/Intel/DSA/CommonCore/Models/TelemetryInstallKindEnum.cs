namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail InstallKind; the callers name none yet.
    /// </summary>
    public enum TelemetryInstallKindEnum
    {
    }
}
