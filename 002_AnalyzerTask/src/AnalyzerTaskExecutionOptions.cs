using System;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// What the service hands every analyzer task of one analysis run.
    /// </summary>
    public class AnalyzerTaskExecutionOptions
    {
        public SvcLogger Logger { get; set; }

        /// <summary>
        /// The IDC collector's SQLite database to analyze.
        /// </summary>
        public string IdcDatabaseFilename { get; set; }

        /// <summary>
        /// Folder that receives the tasks' reports (.V8).
        /// </summary>
        public string CollectorDataLocation { get; set; }

        /// <summary>
        /// Folder whose files are uploaded.
        /// </summary>
        public string UploadDataLocation { get; set; }

        public string CollectorInstallLocation { get; set; }

        public string SystemGuid { get; set; }

        public string SystemModel { get; set; }

        public string VersionDate { get; set; }

        /// <summary>
        /// Start of this analysis run.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Start of the previous analysis run.
        /// </summary>
        public DateTime LastAnalysisTime { get; set; }
    }
}
