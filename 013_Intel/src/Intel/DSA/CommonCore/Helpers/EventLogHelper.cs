/*
 * Formats messages through LoggingHelper and writes them to the Windows event log under a fixed
 * source. On other platforms they go to the active logger by severity, or else to trace output. A
 * per-thread flag stops re-entry, and a failure while writing becomes a trace line instead of
 * reaching the caller.
 */
using System;
using System.Diagnostics;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Writes to the Windows event log. Where there is none, the entry goes to the logger
    /// (<see cref="Global.Logging"/>), or to the trace output while no logger is active.
    /// </summary>
    public static class EventLogHelper
    {
        private const string EVENT_SOURCE = "Intel(R) Driver & Support Assistant";

        /// <summary>
        /// ThreadStatic gives each thread its own flag, so one thread writing does not silence the
        /// others.
        /// </summary>
        [ThreadStatic]
        private static bool _writing;

        public static void WriteErrorToEventLog(string errorMessage, Type type, string callingMemberName = "")
        {
            // callingMemberName is passed by name because FormatMessage's data parameter comes
            // before it.
            WriteToEventLog(LoggingHelper.FormatMessage(errorMessage, type, callingMemberName: callingMemberName), EventLogEntryType.Error);
        }

        public static void WriteWarningToEventLog(string warningMessage, Type type, string callingMemberName = "")
        {
            WriteToEventLog(LoggingHelper.FormatMessage(warningMessage, type, callingMemberName: callingMemberName), EventLogEntryType.Warning);
        }

        public static void WriteInfoToEventLog(string infoMessage, Type type, string callingMemberName = "")
        {
            WriteToEventLog(LoggingHelper.FormatMessage(infoMessage, type, callingMemberName: callingMemberName), EventLogEntryType.Information);
        }

        public static void WriteToEventLog(string message, EventLogEntryType entryType)
        {
            // a logger that fails writes its failure here: never go round again
            if (_writing)
            {
                return;
            }

            _writing = true;
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    EventLog.WriteEntry(EVENT_SOURCE, message, entryType);
                }
                else if (Global.Logging != null && Global.Logging.IsActive)
                {
                    WriteToLogger(message, entryType);
                }
                else
                {
                    Trace.WriteLine(message, entryType.ToString());
                }
            }
            catch (Exception ex)
            {
                // A failed write still leaves the message in trace output, with the exception's
                // message appended.
                Trace.WriteLine($"{message} (event log: {ex.Message})", entryType.ToString());
            }
            finally
            {
                // Reset in finally so the thread can log again after a failure.
                _writing = false;
            }
        }

        private static void WriteToLogger(string message, EventLogEntryType entryType)
        {
            // Error and Warning keep their level; every other entry type, audit types included, is
            // logged as information. The type and member name point at this helper, while the
            // message already holds the original origin from FormatMessage.
            switch (entryType)
            {
                case EventLogEntryType.Error:
                    Global.Logging.TraceError(message, typeof(EventLogHelper), nameof(WriteToEventLog));
                    break;
                case EventLogEntryType.Warning:
                    Global.Logging.TraceWarning(message, typeof(EventLogHelper), nameof(WriteToEventLog));
                    break;
                default:
                    Global.Logging.TraceInformation(message, typeof(EventLogHelper), nameof(WriteToEventLog));
                    break;
            }
        }
    }
}
