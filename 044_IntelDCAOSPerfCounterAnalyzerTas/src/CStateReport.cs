/*
 * Report type for C state summaries; it writes each CStateSummary line to a file under the C state
 * task's prefix.
 */
using System.Collections.Generic;

using Intel.SUR.DBAccessLayer;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class CStateReport : Report<CStateSummary>
    {
        public CStateReport(IEnumerable<CStateSummary> summaries)
            : base(CStateAnalyzerTask.GetFilePrefix(), summaries)
        {
        }
    }
}
