using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// common logging interface
    /// </summary>
    public interface ILogging : IDisposable
    {
        /// <summary>
        /// initilize the log
        /// </summary>
        /// <param name="logDirectory">directory where the log will be created if it doesn't exist</param>
        /// <param name="fileName">file name for the log</param>
        /// <param name="sharedLog">shared log</param>
        /// <param name="rollingLogs">rolling logs</param>
        void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true);

        /// <summary>
        /// Determine if the log is active (active = logging has been started)
        /// </summary>
        bool IsActive { get; }

        //Information
        /// <summary>
        /// format the logging information
        /// </summary>
        /// <param name="message">information message</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// format information message with data
        /// </summary>
        /// <param name="message">information message</param>
        /// <param name="data">data to be included with information message</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        //Warning
        /// <summary>
        /// format logging warning
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format logging warning with data
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="data">data to add to logging with warning</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format warning with exception
        /// </summary>
        /// <param name="ex">warning exception</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format warning with message and exception
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="ex">warning exception</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format warning with message, exception, and data
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="ex">warning exception</param>
        /// <param name="data">data to include in log</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        //Error
        /// <summary>
        /// format logging error
        /// </summary>
        /// <param name="message">error</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// format logging error with data
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="data">data to include in log</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// format error with exception
        /// </summary>
        /// <param name="ex">error exception</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format error with exception and data
        /// </summary>
        /// <param name="ex">error exception</param>
        /// <param name="data">data to include in log</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format error with message and exception
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="ex">error exception</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        
        /// <summary>
        /// format error with message, exception, and data
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="ex">error exception</param>
        /// <param name="data">data to include in log</param>
        /// <param name="type">logged from type</param>
        /// <param name="callingMemberName">logged from member</param>
        void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Save log file
        /// </summary>
        /// <param name="contents">Contents of log file</param>
        /// <param name="fileName">File name</param>
        void SaveLogFile(string contents, string fileName);

        /// <summary>
        /// Save log file of xml
        /// </summary>
        /// <param name="xmlDocument">Contents to save</param>
        /// <param name="fileName">File name</param>
        void SaveLogFile(XmlDocument xmlDocument, string fileName);
        
        /// <summary>
        /// save log file without backup
        /// </summary>
        /// <param name="contents">log contents</param>
        /// <param name="fileName">log file name</param>
        void SaveLogFileNoBackup(string contents, string fileName);

        /// <summary>
        /// Unlike the Trace methods, this takes no Type or caller member name. Any source context
        /// has to be written into the message text itself.
        /// </summary>
        void WriteErrorToEventLog(string errorMessage);

        /// <summary>
        /// Takes only the message text, like WriteErrorToEventLog. Nothing in this interface links
        /// it to the directory or file passed to Initialize.
        /// </summary>
        void WriteInfoToEventLog(string infoMessage);
    }
}
