namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: reasons a scan failed.
    /// </summary>
    public enum TelemetryScanFailureKindEnum
    {
        ErrorPopulatingSystemInventory
    }
}
