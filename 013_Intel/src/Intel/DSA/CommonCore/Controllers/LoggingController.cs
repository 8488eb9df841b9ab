/*
 * Sends leveled trace messages to a rolling file through a Serilog logger that writes
 * asynchronously. Initialize must run before tracing produces file output: it checks that the
 * directory and any existing log files are safe, then replaces any previous logger. Each trace
 * overload formats its text with LoggingHelper. If a write throws, the text goes to a separate
 * failure file in the settings log directory, or to the event log if that file cannot be used.
 * Whole documents are saved to that same settings directory, after the previous copy is first
 * moved to a ".bak" file. The _isSecure flag from the constructor chooses between the service and
 * local log directories.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Serilog;
using Serilog.Sinks.File;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using PathSafetyEnum = Intel.DSA.CommonCore.Models.PathSafetyEnum;

namespace Intel.DSA.CommonCore.Controllers
{
  public class LoggingController : LoggingBaseClass, ILogging
  {
    /// <summary>
    /// Each entry is tab-separated: a timestamp with millisecond precision and UTC offset, the
    /// process id padded to six characters, a two-digit thread id, the level left-aligned in eleven
    /// characters, the message, and any remaining properties.
    /// </summary>
    private const string OUTPUT_TEMPLATE = "{Timestamp:MM/dd/yyyy HH:mm:ss.fff zzz}\t{ProcessId,6}:{ThreadId:00}\t{Level,-11}\t{Message}\t{Properties}{NewLine}";
    private const string DEFAULT_LOG_FILENAME = "Service.log";
    private const string FAILED_LOG_FILENAME = "LogFailure.log";
    private const int MAX_LOG_FILESIZE = 10485760; //10MB

    /// <summary>
    /// This is null before Initialize succeeds and after disposal; IsActive and every trace path
    /// depend on that.
    /// </summary>
    private Serilog.Core.Logger _logger;
    private readonly IFileSystemSafety _fileSystemSafety;
    private string _logFilename;
    private string _logDirectory;
    private bool _isSecure;

    public bool IsActive => _logger != null;

    public string LogDirectory => _logDirectory;

    /// <summary>
    /// Only the save and failure paths read these settings, to choose the service or local log
    /// directory; the main log directory comes from Initialize instead.
    /// </summary>
    public ISettingsRead ReadOnlySettings { private get; set; }

    #region Constructor
    public LoggingController()
    {

    }
    /// <summary>
    /// Builds the file-safety checker and the settings reader that Initialize, the save methods and
    /// the failure path all rely on.
    /// </summary>
    public LoggingController(bool isSecure)
    {
      _isSecure = isSecure;
      _fileSystemSafety = new FileSystemSafetyController(new FileSystemController());
      ReadOnlySettings = new SettingsReadController();
    }
    #endregion

    /// <summary>
    /// Any exception in this method is reported to the event log and not rethrown. Because
    /// DisposeLogger runs first, a failed call leaves _logger null, so IsActive is false and later
    /// trace writes take the failure path.
    /// </summary>
    public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true)
    {
      try
      {
        DisposeLogger();

        _logDirectory = logDirectory;

        // Check if log directory exists and is a safe directory
        var safety = _fileSystemSafety.IsDirectorySafe(_logDirectory);
        if (safety != PathSafetyEnum.SafeDirectory)
          throw new DirectoryNotSafeException($"{_logDirectory} is not safe: {safety}");
        // Runs only after the safety check passes, so an unsafe path is never created.
        Directory.CreateDirectory(_logDirectory);

        _logFilename = fileName ?? DEFAULT_LOG_FILENAME;
        var logFilePath = Path.Combine(_logDirectory, _logFilename);

        // Check if existing log files in log directory (existing log file with incremented number
        // appended) are safe - we don't want to log into them.  Don't have to check other file names
        // as they can always be overwritten since logger owns those files
        safety = CheckLogFilesSafety(logFilePath);
        if (safety != PathSafetyEnum.SafeFile)
          throw new FileNotSafeException($"{logFilePath} is not a safe log file: {safety}");

        // The file sink writes on a background worker through Async. With daily rolling, the sink
        // adds the date to the file name and keeps seven files. rollOnFileSizeLimit is false, so
        // once a file reaches 10MB, Serilog stops writing to it until the next roll instead of
        // starting a new numbered file.
        _logger = new LoggerConfiguration()
          .Enrich.WithThreadId()
          .Enrich.WithProcessId()
          .WriteTo.Async(p => p.File(
            logFilePath,
            outputTemplate: OUTPUT_TEMPLATE,
            fileSizeLimitBytes: MAX_LOG_FILESIZE,
            rollOnFileSizeLimit: false,
            shared: sharedLog,
            retainedFileCountLimit: 7,
            rollingInterval: rollingLogs ? RollingInterval.Day : RollingInterval.Infinite))
          .CreateLogger();
      }
      catch (Exception ex)
      {
        WriteErrorToEventLog($"Initialize logging failed: {ex}", GetType());
      }
    }

    #region Enhanced logging functions
    #region Info Functions and Overloads
    public void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceInformationInternal(message, type, String.Empty, callingMemberName);
    }

    public void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceInformationInternal(message, type, data, callingMemberName);
    }
    #endregion

    #region Private Info Proxy With Received Metadata
    /// <summary>
    /// When Initialize has not succeeded, _logger is null and calling Information throws, so the
    /// message goes to LogFailedLogMessage. That happens for every internal trace method.
    /// </summary>
    private void TraceInformationInternal(string message, Type type, string data, string callingMemberName)
    {
      var loggedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
      try
      {
        _logger.Information(loggedMessage);
      }
      catch (Exception ex)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Information.ToString(), ex, GetType());
      }
    }
    #endregion

    #region Warn Functions and Overloads
    public void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceWarningInternal(message, type, String.Empty, callingMemberName);
    }

    public void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceWarningInternal(message, type, data, callingMemberName);
    }

    public void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceWarningInternal(ex, type, String.Empty, callingMemberName);
    }

    public void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceWarningInternal(message, ex, type, String.Empty, callingMemberName);
    }

    public void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceWarningInternal(message, ex, type, data, callingMemberName);
    }
    #endregion

    #region Private Warn Proxy With Received Metadata
    private void TraceWarningInternal(string message, Type type, string data, string callingMemberName)
    {
      var loggedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
      try
      {
        _logger.Warning(loggedMessage);
      }
      catch (Exception ex)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Warning.ToString(), ex, GetType());
      }
    }

    private void TraceWarningInternal(Exception ex, Type type, string data, string callingMemberName)
    {
      // A null exception is logged as the text "null ex" rather than as an empty message.
      var loggedMessage = LoggingHelper.FormatMessage((ex != null ? ex.ToString() : null) ?? "null ex", type, data, callingMemberName);
      try
      {
        _logger.Warning(loggedMessage);
      }
      catch (Exception exLog)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Warning.ToString(), exLog, GetType());
      }
    }

    public void TraceWarningInternal(string message, Exception ex, Type type, string data, string callingMemberName)
    {
      // The exception is appended after a colon through its ToString(); a null exception leaves
      // just "message: ".
      var loggedMessage = LoggingHelper.FormatMessage($"{message}: {ex}", type, data, callingMemberName);
      try
      {
        _logger.Warning(loggedMessage);
      }
      catch (Exception exLog)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Warning.ToString(), exLog, GetType());
      }
    }
    #endregion

    #region Error Functions and Overloads
    public void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(message, type, String.Empty, callingMemberName);
    }

    public void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(message, type, data, callingMemberName);
    }

    public void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(ex, type, String.Empty, callingMemberName);
    }

    public void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(ex, type, data, callingMemberName);
    }

    public void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(message, ex, type, String.Empty, callingMemberName);
    }

    public void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
    {
      TraceErrorInternal(message, ex, type, data, callingMemberName);
    }
    #endregion

    #region Private Error Proxy With Received Metadata
    private void TraceErrorInternal(string message, Type type, string data, string callingMemberName)
    {
      var loggedMessage = LoggingHelper.FormatMessage(message, type, data, callingMemberName);
      try
      {
        _logger.Error(loggedMessage);
      }
      catch (Exception ex)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Error.ToString(), ex, GetType());
      }
    }

    private void TraceErrorInternal(Exception ex, Type type, string data, string callingMemberName)
    {
      var loggedMessage = LoggingHelper.FormatMessage((ex != null ? ex.ToString() : null) ?? "null ex", type, data, callingMemberName);
      try
      {
        _logger.Error(loggedMessage);
      }
      catch (Exception exLog)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Error.ToString(), exLog, GetType());
      }
    }

    private void TraceErrorInternal(string message, Exception ex, Type type, string data, string callingMemberName)
    {
      var loggedMessage = LoggingHelper.FormatMessage($"{message}: {ex}", type, data, callingMemberName);
      try
      {
        _logger.Error(loggedMessage);
      }
      catch (Exception exLog)
      {
        LogFailedLogMessage(loggedMessage, EventLogEntryType.Error.ToString(), exLog, GetType());
      }
    }
    #endregion
    #endregion

    public void SaveLogFileNoBackup(string contents, string fileName)
    {
      SaveLogFile(contents, fileName, true);
    }

    public void SaveLogFile(string contents, string fileName)
    {
      SaveLogFile(contents, fileName, false);
    }

    /// <summary>
    /// Steps in order: pick the directory by _isSecure, require it to be safe, create it through
    /// the DSA setup if it is missing, require the target file to be safe, optionally rotate the
    /// old file to ".bak", then write. Each early exit records its reason through TraceMethodEnd
    /// and writes nothing.
    /// </summary>
    private void SaveLogFile(string contents, string fileName, bool noBackup = false)
    {
      TraceMethodStart("contents: <contents>, fileName: " + fileName);

      var logDirectory = _isSecure ? ReadOnlySettings.GetDsaServiceLogDirectory() : ReadOnlySettings.GetDsaLocalLogDirectory();
      if (_fileSystemSafety.IsDirectorySafe(logDirectory) != PathSafetyEnum.SafeDirectory)
      {
        TraceMethodEnd("Log directory is not a safe directory");
        return;
      }
      if (!Directory.Exists(logDirectory))
      {
        if (!_fileSystemSafety.CreateOrVerifyDsaDirectoriesAndFiles(ReadOnlySettings, false))
        {
          TraceMethodEnd("Failed to save " + fileName + " because log directory does not exist and cannot be created");
          return;
        }
      }

      var filePath = Path.Combine(logDirectory, fileName);
      if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
      {
        TraceMethodEnd(filePath + " is not a safe file");
        return;
      }

      // make a backup of the last file
      if (!noBackup)
      {
        var backupFilePath = Path.Combine(logDirectory, fileName + ".bak");
        try
        {
          // The existing backup is deleted first, because File.Move throws when the destination
          // already exists.
          if (_fileSystemSafety.SafeFileDelete(backupFilePath))
          {
            TraceInformation("Deleted " + backupFilePath, GetType());
          }
        }
        catch (Exception ex)
        {
          TraceError("Failed to delete " + backupFilePath, ex, GetType());
        }
        try
        {
          // The move happens only when there is a previous file and the backup path passes the
          // safety check; otherwise the old file is overwritten in place.
          if (File.Exists(filePath) && _fileSystemSafety.IsFileSafe(backupFilePath) == PathSafetyEnum.SafeFile)
          {
            File.Move(filePath, backupFilePath);
            TraceInformation("Moved " + filePath + " to " + backupFilePath, GetType());

            // if move succeeded, filePath will not exists anymore, but if not recheck failed, something happened to old file
            if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
            {
              TraceMethodEnd(filePath + " is not a safe file");
              return;
            }
          }
        }
        catch (Exception ex)
        {
          TraceError("Failed to backup " + filePath, ex, GetType());
        }
      }

      // save the contents
      try
      {
        // WriteAllText creates or overwrites the file. A failure is traced and does not propagate.
        File.WriteAllText(filePath, contents);
      }
      catch (Exception ex)
      {
        TraceError("Failed to write contents to file", ex, GetType());
      }

      TraceMethodEnd();
    }

    /// <summary>
    /// The document is serialized into a string and then saved like plain text, so it gets the same
    /// safety checks and backup.
    /// </summary>
    public void SaveLogFile(XmlDocument document, string fileName)
    {
      try
      {
        using (var sw = new StringWriter())
        {
          using (var tx = new XmlTextWriter(sw))
          {
            document.WriteTo(tx);
            SaveLogFile(sw.ToString(), fileName);
          }
        }
      }
      catch (Exception ex)
      {
        TraceError("Failed to write xml to " + fileName, ex, GetType());
      }
    }

    #region EventLog methods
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
    #endregion

    public void Dispose()
    {
      DisposeLogger();
    }

    /// <summary>
    /// Dispose errors are ignored, and the field is cleared in every case so Initialize can build a
    /// new logger.
    /// </summary>
    private void DisposeLogger()
    {
      if (_logger != null)
      {
        try
        {
          _logger.Dispose();
        }
        catch
        {
          // ignored
        }
        _logger = null;
      }
    }

    /// <summary>
    /// Finds every file that shares the log file's base name and extension. For example,
    /// "Service.log" gives the pattern "Service*.log", which also matches dated or numbered copies.
    /// It returns the first unsafe status found, and SafeFile when all files pass or none exist.
    /// </summary>
    private PathSafetyEnum CheckLogFilesSafety(string logFilePath)
    {
      var logDirectory = Path.GetDirectoryName(logFilePath);
      var fileName = Path.GetFileName(logFilePath);
      var searchPattern = Path.GetFileNameWithoutExtension(fileName) + "*" + Path.GetExtension(fileName);
      var safety = PathSafetyEnum.SafeFile;
      var logFiles = Directory.GetFiles(logDirectory, searchPattern);
      foreach (var logFile in logFiles)
      {
        var thisSafety = _fileSystemSafety.IsFileSafe(logFile);
        if (thisSafety != PathSafetyEnum.SafeFile)
        {
          safety = thisSafety;
          break;
        }
      }
      return safety;
    }

    /// <summary>
    /// Builds three lines: a header, the failure exception, and the original message with its
    /// severity. These go to LogFailure.log in the settings log directory, not the Initialize
    /// directory.
    /// </summary>
    private void LogFailedLogMessage(string message, string severity, Exception logFailureException, Type type, [CallerMemberName] string callerMemberName = "")
    {
      // always try to write to the file whenever logging fails as a troubleshooting precaution
      var logMessage = new StringBuilder();
      logMessage.AppendLine($"{DateTime.Now}\tError\t{LoggingHelper.FormatMessage("Failed logging (next line: log failure reason, 2nd line: message that failed to get written)", GetType())}");
      logMessage.AppendLine($"{DateTime.Now}\tError\t{LoggingHelper.FormatMessage(logFailureException.ToString(), type, callingMemberName: callerMemberName)}");
      logMessage.AppendLine($"{DateTime.Now}\t{severity}\t{message}");
      try
      {
        var logDirectory = _isSecure ? ReadOnlySettings.GetDsaServiceLogDirectory() : ReadOnlySettings.GetDsaLocalLogDirectory();

        var filePath = Path.Combine(logDirectory, FAILED_LOG_FILENAME);
        if (_fileSystemSafety.IsFileSafe(filePath) == PathSafetyEnum.SafeFile)
        {
          // A missing file, or one that has reached 10MB, is overwritten with just these lines;
          // otherwise they are appended. The size comes from reading the whole file.
          if (!File.Exists(filePath) || (File.ReadAllBytes(filePath).Length >= MAX_LOG_FILESIZE))
          {
            File.WriteAllText(filePath, logMessage.ToString());
          }
          else
          {
            File.AppendAllText(filePath, logMessage.ToString());
          }
          // Returning here skips the event log. An unsafe failure file, or any exception while
          // writing it, falls through to the event log below.
          return;
        }
      }
      catch
      {
        // fall through
      }

      // Information failures are dropped at this point. Any other severity string that is not
      // "Error" is written as a Warning entry.
      if (severity != EventLogEntryType.Information.ToString())
      {
        var entryType = severity == EventLogEntryType.Error.ToString() ? EventLogEntryType.Error : EventLogEntryType.Warning;
        EventLogHelper.WriteToEventLog(logMessage.ToString(), entryType);
      }
    }
  }
}
