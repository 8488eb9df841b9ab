/*
 * Runs the C state analysis. It finds the processor-time counters in the OSIL input library and
 * queries their samples. It groups them by day, because the duration is fixed to Daily, and has
 * CStateSummaries summarize the groups and write the report file. If there are no counters or no
 * data, it logs a warning and stops without writing a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using AnalyzerTask;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class CStateAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "CStateAnalyzerTask";

        public CStateAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(CStateAnalyzerTask.ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Fixed to Daily, so GetFilePrefix returns "V8CState" and Transform groups samples by
        /// calendar day. Changing this one value switches both the file prefix and the grouping.
        /// </summary>
        private static SummaryDuration GetSummaryDuration()
        {
            return SummaryDuration.Daily;
        }

        public static string GetFilePrefix()
        {
            SummaryDuration duration = GetSummaryDuration();
            switch (duration)
            {
                case SummaryDuration.Daily:
                    return "V8CState";
                case SummaryDuration.Hourly:
                    return "V8_1_CSTATE_HRLY";
                default:
                    // Can only be reached by a SummaryDuration value other than Daily or Hourly.
                    throw new NotSupportedException("unknown duration specified: " + duration.ToString());
            }
        }

        public string[] GetProcessorTimeCounterNames(DCADataContext db)
        {
            // Keeps the distinct OSIL input names that contain both "PROCESSOR TIME" and
            // "OS:PROCESSOR". The match is case-sensitive, so names must use these upper-case
            // forms.
            string[] counters = DCADBHelper.GetInputNameIDsByInputLibraryName(db, "OSIL").Distinct().Where(x => x.Contains("PROCESSOR TIME") && x.Contains("OS:PROCESSOR")).ToArray();
            return counters;
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // open db connection
            using (DCADataContext dataContext = DCADBHelper.GetDCADataContext(false))
            {
                // create query to fetch processor time counter data
                string[] counters = GetProcessorTimeCounterNames(dataContext);
                // ExecuteDBQuery throws on an empty input array, so this check must come before
                // it.
                if (counters == null || counters.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DCA_ANALYZER_INPUT_ERROR, "No C State counter found.");
                    return;
                }

                CStateSummaries summaries = new CStateSummaries(GetSummaryDuration());

                // Order matters: query, then group with Transform, then Analyze. Analyze expects
                // groups keyed by DateTimeGroupByParam.
                DCADBQueryResult queryResult = summaries.ExecuteDBQuery(dataContext, counters);
                if (queryResult != null && queryResult.DoubleData != null)
                {
                    var groups = summaries.Transform(queryResult.DoubleData);
                    summaries.Analyze(groups);
                }
                else
                {
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DCA_ANALYZER_INPUT_ERROR, "No C state data to analyze");
                    return;
                }
            }
        }
    }
}
