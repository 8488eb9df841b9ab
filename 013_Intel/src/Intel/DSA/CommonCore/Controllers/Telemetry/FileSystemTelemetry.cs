/*
 * Writes telemetry events and snapshots as information traces into a log file in the given folder.
 * The constructor builds and initializes the logging controller, and both write methods pass their
 * text through it, ignoring the event id and secure-directory flag.
 */
using System.Reflection;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class FileSystemTelemetry : ITelemetryWriter
    {
        private readonly LoggingController _loggingController;

        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
            _loggingController?.TraceInformation(eventData, GetType(), nameof(WriteEvent));
        }

        public void WriteSnapshot(string snapshot, bool secureDirectory)
        {
            _loggingController?.TraceInformation(snapshot, GetType(), nameof(WriteSnapshot));
        }

        public FileSystemTelemetry(string telemetryFolder, string appVersion)
        {
            // Falls back to the executing assembly when there is no entry assembly; for example,
            // assembly "App" with version "1.2" gives "App-1.2-Telemetry.log".
            var telemetryFile = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name + "-" + appVersion + "-Telemetry.log";

            _loggingController = new LoggingController(false);
            _loggingController.Initialize(telemetryFolder, telemetryFile, false, true);
        }
    }
}
