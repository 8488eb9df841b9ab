using System;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The period in which <see cref="AnalyzerHelper.GetTopCpuAggregateProcesses"/> ranks the processes.
    /// </summary>
    public class TopProcessConfiguration
    {
        public TopProcessConfiguration(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }
    }
}
