/*
 * Formats each message as one line holding the local time, the level name, the component given at
 * construction and the text, and appends it to a file in the folder given. The LogLevel enum maps
 * many spellings onto the five values 0 to 4, and those values index the level names written in
 * the line, so the alias FATAL is written as CRITICAL. Writes through one logger are serialized by
 * its lock. A line that fails with an I/O or access error is dropped without an exception reaching
 * the caller.
 */
using System;
using System.IO;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Text logger of the SUR service and its analyzer tasks: one line per message, appended to a file.
    /// </summary>
    public class SvcLogger
    {
        /// <summary>
        /// Severity of a message. The task assemblies were written against several spellings of the
        /// same levels; each spelling is an alias of one of five levels.
        /// </summary>
        public enum LogLevel
        {
            Verbose = 0,
            DiagnosticFinest = Verbose,

            Info = 1,
            INFO = Info,
            INFORM = Info,
            Information = Info,

            Warning = 2,
            WARNING = Warning,
            WARN = Warning,
            Warn = Warning,
            LOG_LEVEL_WARN = Warning,

            Error = 3,
            ERROR = Error,
            ERR = Error,
            Err = Error,
            error = Error,
            LOG_ERROR = Error,
            LOG_LEVEL_ERROR = Error,
            ATLTRACE_CATEGORY_ERROR = Error,

            Critical = 4,
            CriticalError = Critical,
            Fatal = Critical,
            FATAL = Critical
        }

        /// <summary>
        /// Codes that an analyzer task attaches to the messages it logs through AnalyzerTaskBase.LogAtlMessage.
        /// </summary>
        public enum AtlErrorCodes
        {
            NONE = 0,
            ANALYZER_DB_QUERY_ENGINE_ERROR,
            ATL_EINTERNAL,
            ATL_EINVALIDPARAM,
            ATL_ENODATA,
            ATL_ERR_DATA_INCOMPLETE,
            ATL_ERR_DATA_RETRIEVAL_FAILED,
            ATL_ERR_FILE_IO,
            ATL_ERR_LOG_FAILURE,
            ATL_ERR_NO_DATA,
            ATL_ERR_SURANALYSISFAILED,
            ATL_ERR_UNCATEGORIZED_ERROR,
            AnalyzerRunTimeError,
            DASM_INVOCATION_EXCEPTION,
            DB_CONN_FAILED,
            DCA_ANALYZER_INPUT_ERROR,
            DataProcessingError,
            DfxLogDataNotFound,
            ERROR,
            ERROR_SUR_TOOLS_NO_OSPERFCTR_COLLECTED,
            EXCEPTION,
            EXCEPTION_ENCOUNTERED,
            EXC_INPROC,
            EXECUTION,
            EXTERNAL_INTEL_DLL,
            ExecError,
            FAILED_TO_SET_VERSIONIFNO,
            FEATURE_FAILED,
            GENERAL_ERROR,
            GenericAnalyzerTaskLoadError,
            INPUT_OUTPUT,
            INTERNAL_ERROR,
            InternalError,
            Internal_Error,
            IntervalScriptNoDataFound,
            InvalidInputData,
            NO_DATA,
            NoData,
            PROCESSING_ERROR,
            QueryError,
            Runtime,
            SYSTEM_ERROR,
            SYSTEM_INFORMATION,
            TASK_EXEC_FAILED,
            TaskExecutionError,
            TaskFailedToRetrieveData,
            TaskHasNoOutput,
            TaskRuntimeFailure,
            USER_ERROR,
            UnableToFindModule,
            Validation,
            analyzerLoadFailure
        }

        /// <summary>
        /// Indexed by the LogLevel value, from Verbose (0) giving VERBOSE to Critical (4) giving
        /// CRITICAL, so every alias writes its level's name; for example, LOG_LEVEL_WARN (2) writes
        /// WARNING. A LogLevel cast from any other number makes Log throw IndexOutOfRangeException
        /// before the lock is taken.
        /// </summary>
        private static readonly string[] LevelNames = { "VERBOSE", "INFO", "WARNING", "ERROR", "CRITICAL" };

        /// <summary>
        /// One lock per instance, so lines from threads sharing this logger are appended one at a
        /// time and do not interleave.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _component;
        private readonly string _logFilePath;

        public SvcLogger(string folder, string component, string fileName)
        {
            _component = component;
            // A null folder leaves just the file name, which then resolves against the working
            // directory.
            _logFilePath = Path.Combine(folder ?? string.Empty, fileName);
        }

        public void Log(LogLevel level, string message)
        {
            // The line, with the time of the call to the millisecond, is built before the lock is
            // taken.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                DateTime.Now, LevelNames[(int)level], _component, message);
            lock (_lock)
            {
                try
                {
                    string folder = Path.GetDirectoryName(_logFilePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        // Creating the folder on every call lets logging go on if the folder is
                        // removed while the service runs; CreateDirectory does nothing when it
                        // already exists.
                        Directory.CreateDirectory(folder);
                    }
                    // AppendAllText opens, appends and closes the file on each call, so no handle
                    // stays open between messages.
                    File.AppendAllText(_logFilePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // a log line that cannot be written must not stop the service
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
