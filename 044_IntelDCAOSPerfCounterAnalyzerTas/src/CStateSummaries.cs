/*
 * Builds one CStateSummary per group of processor samples. It takes the CPU id from the group's
 * counter name and summarizes each group's histogram. It keeps the list in Results and writes all
 * of them through a CStateReport.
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
    public class CStateSummaries : DailyOrHourlySummariesBase
    {
        public CStateSummaries(SummaryDuration duration)
            : base(duration)
        {
        }

        /// <summary>
        /// Stays null until Analyze has finished its loop; it then holds one summary per group, in
        /// the order the groups were enumerated.
        /// </summary>
        public List<CStateSummary> Results { get; private set; }

        public override void Analyze(System.Linq.IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples)
        {
            if (groupedSamples == null)
            {
                throw new ArgumentNullException("groupedSamples", "CStateSample is null.");
            }

            List<CStateSummary> summaries = new List<CStateSummary>();
            foreach (IGrouping<DateTimeGroupByParam, Data<double?>> group in groupedSamples)
            {
                // group.Key.Input is the counter description that Transform put in the key, so
                // each counter and time period gets its own summary.
                CStateSummary summary = new CStateSummary(GetCPUID(group.Key.Input), group.ToList(), Duration);
                summary.Summarize();
                summaries.Add(summary);
            }

            // save results
            this.Results = summaries;

            GenerateCStateReport(summaries);
        }

        private void GenerateCStateReport(List<CStateSummary> summaries)
        {
            CStateReport report = new CStateReport(summaries);
            report.GenerateReport();
        }

        /// <summary>
        /// Returns the text after the last colon. For example, "A:B:3" gives "3", and a name with
        /// no colon comes back whole. A null, blank or trailing-colon name logs a warning and gives
        /// an empty string, and the summary is still made.
        /// </summary>
        private string GetCPUID(string counterName)
        {
            if (string.IsNullOrWhiteSpace(counterName))
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "CounterName is null or white spaces");
                return string.Empty;
            }

            string strSection = counterName.Split(':').LastOrDefault();
            if (string.IsNullOrWhiteSpace(strSection))
            {
                DCADBHelper.Logger.Log(SvcLogger.LogLevel.Warning, "Cannot find CPU ID from counter name: " + counterName);
                return string.Empty;
            }

            return strSection;
        }

    }
}
