/*
 * Values follow declaration order, from CLR = 0 to the last member at 6; reordering changes every
 * number after the change.
 */
namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: kinds of handled exceptions.
    /// </summary>
    public enum TelemetryHandledExceptionKindEnum
    {
        CLR,
        DSAPathUnsafe,
        ExceptionWhenGeneratingSystemReport,
        ReportTemplateDidNotLoad,
        TelemetryHandledExceptionKindEnum_SystemGatherControllerLoadFromXmlFile,
        TelemetryHandledExceptionKindEnum_SystemGatherControllerParseNodeXml,
        TelemetryHandledExceptionKindEnum_SystemGatherControllerParseQueryXml
    }
}
