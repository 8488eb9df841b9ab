/*
 * Implements the logging interface with methods that discard everything, except the event log
 * writes, which still go to EventLogHelper.
 */
using System;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers
{
  public class NoLogging : ILogging
  {
    public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true)
    {
    }

    /// <summary>
    /// Reports active, so LoggingBaseClass helpers do call the trace methods here, and those calls
    /// do nothing.
    /// </summary>
    public bool IsActive => true;
    /// <summary>
    /// There is no log directory, so callers get null here.
    /// </summary>
    public string LogDirectory => null;
    /// <summary>
    /// Each trace and save method ignores its arguments. None of these parameters has a
    /// compiler-filled caller-name default.
    /// </summary>
    public void TraceInformation(string message, Type type, string callingMemberName)
    {
    }

    public void TraceInformation(string message, string data, Type type, string callingMemberName)
    {
    }

    public void TraceWarning(string message, Type type, string callingMemberName)
    {
    }

    public void TraceWarning(string message, string data, Type type, string callingMemberName)
    {
    }

    public void TraceWarning(Exception ex, Type type, string callingMemberName)
    {
    }

    public void TraceWarning(string message, Exception ex, Type type, string callingMemberName)
    {
    }

    public void TraceWarning(string message, Exception ex, string data, Type type, string callingMemberName)
    {
    }

    public void TraceError(string message, Type type, string callingMemberName)
    {
    }

    public void TraceError(string message, string data, Type type, string callingMemberName)
    {
    }

    public void TraceError(Exception ex, Type type, string callingMemberName)
    {
    }

    public void TraceError(Exception ex, string data, Type type, string callingMemberName)
    {
    }

    public void TraceError(string message, Exception ex, Type type, string callingMemberName)
    {
    }

    public void TraceError(string message, Exception ex, string data, Type type, string callingMemberName)
    {
    }

    public void SaveLogFile(string contents, string fileName)
    {
    }

    public void SaveLogFile(XmlDocument document, string fileName)
    {
    }

    public void SaveLogFileNoBackup(string contents, string fileName)
    {
    }

    /// <summary>
    /// Unlike tracing, event log writes are passed through, so errors are still recorded when file
    /// logging is off.
    /// </summary>
    public void WriteErrorToEventLog(string errorMessage, Type type, [CallerMemberName] string callingMemberName = "")
    {
      EventLogHelper.WriteErrorToEventLog(errorMessage, type, callingMemberName);
    }
    public void WriteWarningToEventLog(string warningMessage, Type type, [CallerMemberName] string callingMemberName = "")
    {
      EventLogHelper.WriteWarningToEventLog(warningMessage, type, callingMemberName);
    }

    public void WriteInfoToEventLog(string infoMessage, Type type, [CallerMemberName] string callingMemberName = "")
    {
      EventLogHelper.WriteInfoToEventLog(infoMessage, type, callingMemberName);
    }

    /// <summary>
    /// Nothing is held, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
