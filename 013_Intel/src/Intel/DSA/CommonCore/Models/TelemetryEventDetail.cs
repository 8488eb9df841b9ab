/*
 * Members carry no explicit values, so each number is its position: ReasonCode is 0 and HardwareId
 * is 10.
 */
namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Telemetry: details that describe an event.
    /// </summary>
    public enum TelemetryEventDetail
    {
        ReasonCode,
        ExceptionType,
        DetailExceptionType,
        HandledExceptionKind,
        UnexpectedDataKind,
        Manufacturer,
        Model,
        Number,
        TelemetryEventDetail_TypeOfHandledException,
        TelemetryEventDetail_KindOfHandledException,
        /// <summary>
        /// Inserting a member above this one shifts its number.
        /// </summary>
        HardwareId
    }
}
