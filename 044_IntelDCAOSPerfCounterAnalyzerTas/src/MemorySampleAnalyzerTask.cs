/*
 * Runs the available-memory analysis. It finds the OSIL counters for available megabytes and
 * queries their samples. It groups them per day, since the duration is fixed to Daily, and has
 * AvailableMemorySummaries summarize them and write the report. If no counter or no data is found,
 * it logs a warning and returns without a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Intel.SUR.DBAccessLayer;
using Intel.SUR.Common;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class MemorySampleAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "MemorySampleAnalyzerTask";

        public MemorySampleAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(MemorySampleAnalyzerTask.ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Always Daily here, so the report prefix is "V8MemorySamples" and samples are grouped by
        /// calendar day.
        /// </summary>
        private static SummaryDuration GetSummaryDuration()
        {
            return SummaryDuration.Daily;
        }

        /// <summary>
        /// Chooses the report file prefix from the summary duration; AvailableMemoryReport passes
        /// this prefix to the report writer.
        /// </summary>
        public static string GetFilePrefix()
        {
            SummaryDuration duration = GetSummaryDuration();
            switch (duration)
            {
                case SummaryDuration.Daily:
                    return "V8MemorySamples";
                case SummaryDuration.Hourly:
                    return "V8_1_MEMORYSAMPLES_HRLY";
                default:
                    throw new NotSupportedException("unknown duration specified: " + duration.ToString());
            }
        }

        public string[] GetCounterName(DCADataContext db)
        {
            // Keeps the distinct OSIL input names that contain both "OS:MEMORY" and "AVAILABLE
            // MBYTES", matched case-sensitively.
            string[] counter = DCADBHelper.GetInputNameIDsByInputLibraryName(db, "OSIL").Distinct().Where(x => x.Contains("OS:MEMORY") && x.Contains("AVAILABLE MBYTES")).ToArray();
            return counter;
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // open db connection
            using (DCADataContext dataContext = DCADBHelper.GetDCADataContext(false))
            {
                // create query to fetch memory counter data
                string[] counterName = GetCounterName(dataContext);
                // Must come before ExecuteDBQuery, which throws ArgumentException on an empty
                // input array.
                if (counterName == null || counterName.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DCA_ANALYZER_INPUT_ERROR, "No memory counter found.");
                    return;
                }

                // Created with the same duration that GetFilePrefix uses, so the grouping and the
                // file name stay in step.
                AvailableMemorySummaries memoryCounterSummary = new AvailableMemorySummaries(GetSummaryDuration());

                DCADBQueryResult queryResult = memoryCounterSummary.ExecuteDBQuery(dataContext, counterName);
                if (queryResult != null && queryResult.DoubleData != null)
                {
                    // Transform groups by counter description plus day; Analyze then gives one
                    // AvailableMemorySummary per group.
                    var groups = memoryCounterSummary.Transform(queryResult.DoubleData);
                    memoryCounterSummary.Analyze(groups);
                }
                else
                {
                    // Reached when the query result or its DoubleData is null; no report file is
                    // written in that case.
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DCA_ANALYZER_INPUT_ERROR, "No Memory Sample data to analyze");
                    return;
                }
            }
        }
    }
}
