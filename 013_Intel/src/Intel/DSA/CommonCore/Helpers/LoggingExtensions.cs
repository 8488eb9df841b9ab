/*
 * Adds a TraceInformation overload that finds the caller's type from the stack, so callers pass
 * only the message.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class LoggingExtensions
    {
        /// <summary>
        /// Traces a message as information of the calling type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceInformation(this ILogging logging, string message, [CallerMemberName] string callingMemberName = "")
        {
            // NoInlining keeps this method a real frame, so frame 1 is the caller; if no method or
            // type is found, LoggingExtensions stands in.
            Type callingType = new StackFrame(1, false).GetMethod()?.DeclaringType;
            logging.TraceInformation(message, callingType ?? typeof(LoggingExtensions), callingMemberName);
        }
    }
}
