namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: kinds of unexpected data.
    /// </summary>
    public enum TelemetryUnexpectedDataKindEnum
    {
        DSAUnknownIntelProduct,
        DriverVersionNull
    }
}
