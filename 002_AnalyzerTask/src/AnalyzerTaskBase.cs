using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Base of every analyzer task (ATL) that the scheduler runs: an id, the ids of the tasks that must finish
    /// first, and the work in <see cref="Execute"/>.
    /// </summary>
    public abstract class AnalyzerTaskBase
    {
        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString)
        {
            Id = id;
            Dependencies = dependencies ?? new List<string>();
        }

        public string Id { get; private set; }

        /// <summary>
        /// Ids of the tasks that must have run before this one.
        /// </summary>
        public IEnumerable<string> Dependencies { get; private set; }

        /// <summary>
        /// The run's logger; set by the scheduler before <see cref="Execute"/>.
        /// </summary>
        public SvcLogger Logger { get; set; }

        /// <summary>
        /// Version of the assembly that holds the task.
        /// </summary>
        public Version AssemblyVersion
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        public abstract void Execute(AnalyzerTaskExecutionOptions options);

        /// <summary>
        /// Reads the version from the task's assembly file; throws when that file is gone.
        /// </summary>
        public Version GetATLAssemblyVersion()
        {
            string location = GetType().Assembly.Location;
            if (!File.Exists(location))
            {
                throw new FileNotFoundException("analyzer task assembly not found", location);
            }
            return AssemblyName.GetAssemblyName(location).Version;
        }

        public void LogAtlMessage(SvcLogger.LogLevel level, SvcLogger.AtlErrorCodes errorCode, string message, string prefix = "")
        {
            string text = string.IsNullOrEmpty(prefix) ? message : prefix + ": " + message;
            Log(level, errorCode, text, AssemblyVersion.ToString(), Id, null, Logger);
        }

        public static void Log(SvcLogger.LogLevel level, SvcLogger.AtlErrorCodes errorCode, string message, string version, string id, string systemGuid, SvcLogger logger)
        {
            if (logger != null)
            {
                logger.Log(level, string.Format("ATL {0} {1}{2} {3}: {4}", id, version, string.IsNullOrEmpty(systemGuid) ? "" : " " + systemGuid, errorCode, message));
            }
        }

        /// <summary>
        /// True when the table holds rows; otherwise logs that the task has no data.
        /// </summary>
        public static bool DataTableIsValid(DataTable table, string version, string id, string systemGuid, SvcLogger logger)
        {
            if (table != null && table.Rows.Count > 0)
            {
                return true;
            }
            Log(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.ATL_ERR_NO_DATA, "No data to report", version, id, systemGuid, logger);
            return false;
        }

        /// <summary>
        /// Writes the table as the task's V8 report, each row under the database's V8 row header.
        /// With validateTable, a table without rows is only logged.
        /// </summary>
        public static void GenerateATLOutput(DataTable table, string version, string id, string systemGuid, SvcLogger logger,
            DBQueryEngine engine, string filePrefix, string directoryPath, bool validateTable = false)
        {
            if (validateTable && !DataTableIsValid(table, version, id, systemGuid, logger))
            {
                return;
            }

            string rowHeader;
            if (!engine.GetV8RowHeader(systemGuid, out rowHeader))
            {
                Log(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "No V8 row header for " + filePrefix, version, id, systemGuid, logger);
                return;
            }

            var config = new LogQueryResultsConfig { Prefix = rowHeader, DirectoryPath = directoryPath, FilenamePrefix = filePrefix };
            if (!engine.logDataTableResults(config, table))
            {
                Log(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERR_LOG_FAILURE, "Failed to write " + filePrefix, version, id, systemGuid, logger);
            }
        }
    }
}
