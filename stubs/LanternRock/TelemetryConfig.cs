// Stand-in for Intel's LanternRock telemetry SDK (class Intel.TelemetryConfig), which is not served.
// Only the members that 013 LanternRockTelemetry sets.
namespace Intel
{
    /// <summary>
    /// Settings of a telemetry store.
    /// </summary>
    public class TelemetryConfig
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string TelemetryId { get; set; }
        public string StoreFolder { get; set; }
    }
}
