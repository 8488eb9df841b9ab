/*
 * Turns available-memory samples, already grouped per counter and per day or hour, into one
 * summary per group and writes them to a report. The machine's installed physical memory is read
 * once and given to every summary.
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
    public class AvailableMemorySummaries : DailyOrHourlySummariesBase
    {
        public AvailableMemorySummaries(SummaryDuration duration) :
            base(duration)
        {
        }

        public override void Analyze(IQueryable<IGrouping<DateTimeGroupByParam, Data<double?>>> groupedSamples)
        {
            if (groupedSamples == null)
                throw new ArgumentNullException("groupedSamples", "AvailableMemorySample is null.");


            // Read once per Analyze call, through a WMI query on the local machine, so every group
            // is measured against the same total in megabytes.
            ulong physicalMemorySizeInMB = MemoryHelper.GetPhysicalMemorySize();
            List<AvailableMemorySummary> summaries = new List<AvailableMemorySummary>();
            foreach (IGrouping<DateTimeGroupByParam, Data<double?>> group in groupedSamples)
            {
                // ToList takes the group's samples out of the query once, so the summary works on
                // a fixed list.
                AvailableMemorySummary summary = new AvailableMemorySummary(physicalMemorySizeInMB, group.ToList(), Duration);
                summary.Summarize();
                summaries.Add(summary);

            }

            // The report is written only after every group has been summarized.
            GenerateAvailableMemoryReport(summaries);
        }

        public void GenerateAvailableMemoryReport(IEnumerable<AvailableMemorySummary> summaries)
        {
            AvailableMemoryReport report = new AvailableMemoryReport(summaries);
            report.GenerateReport();
        }

    }
}
