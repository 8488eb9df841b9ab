namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: user actions.
    /// </summary>
    public enum TelemetryUserActionValueEnum
    {
        OpenTrayContextMenu
    }
}
