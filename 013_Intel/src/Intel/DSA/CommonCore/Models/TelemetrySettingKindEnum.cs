namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: values of the detail SettingKind; the callers name none yet.
    /// </summary>
    public enum TelemetrySettingKindEnum
    {
    }
}
