/*
 * Records DSA events as JSON strings handed to an ITelemetryWriter. Each Record method picks an
 * event id and a payload, and Write wraps the payload in an envelope carrying the event name, app
 * version and OS id. Exception events find the throwing method from the exception's stack trace.
 * Snapshots skip the envelope and go to the writer's snapshot method. Envelopes written before
 * SetOsId carry a null OS id.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using Newtonsoft.Json;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// DSA telemetry: installs, downloads, exceptions and snapshots are written as JSON events by an
    /// <see cref="ITelemetryWriter"/>; the sessions and their events come from <see cref="LanternRockTelemetry"/>.
    /// </summary>
    public class TelemetryController : LanternRockTelemetry, ITelemetry
    {
        /// <summary>
        /// The format of the dates in telemetry events.
        /// </summary>
        public const string XML_DATE_FORMAT = "yyyy-MM-dd";

        private readonly ITelemetryWriter _writer;
        private readonly string _appVersion;
        /// <summary>
        /// Mutable, unlike the other fields: null until SetOsId, and read by every Write at call
        /// time.
        /// </summary>
        private string _osId;

        public TelemetryController(ITelemetryWriter writer, string appVersion)
        {
            _writer = writer;
            _appVersion = appVersion;
        }

        public void RecordAppInstall(string installResult, TelemetryInstallerType source)
        {
            Write(TelemetryEventIds.AppInstall, new { Result = installResult, Source = source.ToString() });
        }

        public void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source)
        {
            Write(TelemetryEventIds.AppUninstall, new { Result = uninstallResult, Source = source.ToString() });
        }

        public void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryInstallerType source)
        {
            Write(TelemetryEventIds.AppUpgrade, new { Result = upgradeResult, PreviousVersion = previousVersion, Source = source.ToString() });
        }

        public void RecordDownload(TelemetryUpdateDetails details)
        {
            Write(TelemetryEventIds.UpdateDownload, details);
        }

        public void RecordInstall(TelemetryUpdateDetails details)
        {
            Write(TelemetryEventIds.UpdateInstall, details);
        }

        public void RecordException(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "")
        {
            // RecordException and RecordInfo differ only in EventType; both are written under the
            // Exception event id.
            RecordException(TelemetryEventTypes.Exception, ex, type, fromIntegrationBridge, callingMemberName);
        }

        public void RecordInfo(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "")
        {
            RecordException(TelemetryEventTypes.Info, ex, type, fromIntegrationBridge, callingMemberName);
        }

        public void RecordSnapshot(TelemetrySnapshot snapshot, bool secureDirectory)
        {
            // Serialized as is, without the Event/Version/OsId envelope that Write adds.
            _writer.WriteSnapshot(JsonConvert.SerializeObject(snapshot), secureDirectory);
        }

        public void SetOsId(string osId)
        {
            _osId = osId;
        }

        public new bool GetOptIn()
        {
            return LanternRockTelemetry.GetOptIn();
        }

        /// <summary>
        /// Where an exception was thrown: the first frame of its stack trace, else the caller.
        /// </summary>
        public void GetExceptionLocation(Exception exception, Type callerType, out string methodName, out Type type, [CallerMemberName] string callingMemberName = "")
        {
            // new StackTrace(exception) lists the frames the exception passed through, frame 0
            // being where it was thrown. An exception that was never thrown has no frames, so the
            // caller's member name and type are used instead.
            var method = exception == null ? null : new StackTrace(exception).GetFrame(0)?.GetMethod();
            methodName = method?.Name ?? callingMemberName;
            type = method?.DeclaringType ?? callerType;
        }

        private void RecordException(TelemetryEventTypes eventType, Exception ex, Type type, bool fromIntegrationBridge, string callingMemberName)
        {
            // The caller's member name is passed on explicitly; otherwise CallerMemberName would
            // fill in "RecordException" here.
            GetExceptionLocation(ex, type, out string methodName, out Type exceptionType, callingMemberName);
            // With a null ex, Exception and Message serialize as null, but the event is still
            // written.
            Write(TelemetryEventIds.Exception, new
            {
                EventType = eventType.ToString(),
                Exception = ex?.GetType().FullName,
                ex?.Message,
                Type = exceptionType?.FullName,
                Method = methodName,
                FromIntegrationBridge = fromIntegrationBridge
            });
        }

        private void Write(TelemetryEventIds eventId, object eventData)
        {
            // Newtonsoft serializes anonymous types by property name, so the envelope keys are
            // Event, Version, OsId and Data, with Data nested as an object rather than a string.
            var data = JsonConvert.SerializeObject(new { Event = eventId.ToString(), Version = _appVersion, OsId = _osId, Data = eventData });
            _writer.WriteEvent(data, eventId);
        }
    }
}
