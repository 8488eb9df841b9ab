/*
 * Writes a file with one delimited line per summary, taken from each summary's Report output. The
 * file name is built from the prefix given by the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Intel.SUR.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class Report<TSummary> where TSummary : ISummaryReport
    {
        public string FilePrefix { get; protected set; }
        public IEnumerable<TSummary> Summaries {get;private set;}
        public Report(string filePrefix, IEnumerable<TSummary> summaries)
        {
            this.Summaries = summaries;
            // A null or blank prefix falls back to "V8".
            this.FilePrefix = (string.IsNullOrWhiteSpace(filePrefix)) ? "V8" : filePrefix;

        }

        public virtual void GenerateReport()
        {
            // An empty collection is only logged; execution goes on, so the file is still created
            // with no lines.
            if (Summaries == null || Summaries.Count() == 0)
            {
                DCADBHelper.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.Warning, "No Available Memory Summary.  Nothing to report.");
            }

            // Append is false, so an existing file with the same name is overwritten. new
            // UTF8Encoding() writes UTF-8 without a byte-order mark.
            using (StreamWriter streamWriter = new StreamWriter(DCADBHelper.GetReportFileName(this.FilePrefix), false, new UTF8Encoding()))
            {
                foreach (var summary in Summaries)
                {
                    streamWriter.WriteLine(summary.Report());
                }
            }

        }
    }
}
