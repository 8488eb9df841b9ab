using System;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface ILogging
    /// </summary>
    public interface ILogging : IDisposable
    {
        /// <summary>
        /// Initialize logs.
        /// </summary>
        /// <param name="logDirectory">The log directory.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sharedLog">Whether shared log</param>
        /// <param name="rollingLogs">The rolling logs.</param>
        void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true);

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        bool IsActive { get; }

        /// <summary>
        /// Gets the directory the log is written to.
        /// </summary>
        string LogDirectory { get; }

        /// <summary>
        /// Traces the information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="type">Type</param>
        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="type">Type</param>
        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="type">Type</param>
        void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">Exception</param>
        /// <param name="type">Type</param>
        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">Exception</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="type">Type</param>
        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="type">Type</param>
        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">Exception</param>
        /// <param name="type">Type</param>
        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">Exception</param>
        /// <param name="data">Data</param>
        /// <param name="type">Type</param>
        void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Saves the log file.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="fileName">Name of the file.</param>
        void SaveLogFile(string contents, string fileName);

        /// <summary>
        /// Saves the log file.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="fileName">Name of the file.</param>
        void SaveLogFile(XmlDocument document, string fileName);

        /// <summary>
        /// Saves the log file no backup.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="fileName">Name of the file.</param>
        void SaveLogFileNoBackup(string contents, string fileName);

        /// <summary>
        /// Writes the error to event log.
        /// </summary>
        /// <param name="errorMessage">The message.</param>
        /// <param name="type">Type</param>
        void WriteErrorToEventLog(string errorMessage, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Writes the warning to event log.
        /// </summary>
        /// <param name="warningMessage">The message.</param>
        /// <param name="type">Type</param>
        void WriteWarningToEventLog(string warningMessage, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Writes the information to event log.
        /// </summary>
        /// <param name="infoMessage">The message.</param>
        /// <param name="type">Type</param>
        void WriteInfoToEventLog(string infoMessage, Type type, [CallerMemberName] string callingMemberName = "");
    }
}
