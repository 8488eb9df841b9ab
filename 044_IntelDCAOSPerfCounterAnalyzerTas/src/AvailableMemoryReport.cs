/*
 * Defines the report type for available-memory summaries; it hands the memory task's file prefix
 * and the summaries to the generic report writer.
 */
using System.Collections.Generic;

using Intel.SUR.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class AvailableMemoryReport : Report<AvailableMemorySummary>
    {
        public IEnumerable<AvailableMemorySummary> Summaries { get; private set; }

        public AvailableMemoryReport(IEnumerable<AvailableMemorySummary> summaries) :
            base(MemorySampleAnalyzerTask.GetFilePrefix(), summaries)
        {

        }

    }
}
