/*
 * Trace listener that writes a line only for single-message events whose message contains a tab,
 * prefixing it with local time and event type. The other TraceEvent overloads and Write do
 * nothing. LogSize totals the characters of non-empty lines passed to WriteLine.
 */
using System;
using System.Diagnostics;

namespace Intel.DSA.CommonCore.Helpers
{
    public class DsaTraceListener : TextWriterTraceListener
    {
        public DsaTraceListener(string path) : base(path)
        { }

        /// <summary>
        /// Counts characters, not bytes; it includes the time and type prefix but not the line
        /// terminator, and starts at zero for each listener.
        /// </summary>
        public long LogSize { get; protected set; }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            // Not used
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Only write this if tabs are included in message
            if (message.Contains("\t") == false)
            { 
                return;
            }

            // For example, message "a\tb" at Information level is written as the time, a tab,
            // "Information", a tab, then "a\tb".
            WriteLine(string.Format("{0}\t{1}\t{2}", DateTime.Now, eventType, message));
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Not used
        }
        public override void Write(string message)
        {
            // Not used
        }
        public override void WriteLine(string message)
        {
            // Null or empty lines write nothing and leave LogSize unchanged.
            if (message == null || message == "")
            {
                return;
            }

            base.WriteLine(message);
            LogSize += message?.Length ?? 0;

            return;
        }
    }
}
