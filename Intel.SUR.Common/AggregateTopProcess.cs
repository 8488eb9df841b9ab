namespace Intel.SUR.Common
{
    /// <summary>
    /// The CPU use of one process in a period: its CPU utilization samples and their average.
    /// </summary>
    public class AggregateTopProcess
    {
        public AggregateTopProcess(string name, int totalSamplesInInterval, double avgCpuUtilization)
        {
            Name = name;
            TotalSamplesInInterval = totalSamplesInInterval;
            AvgCpuUtilization = avgCpuUtilization;
        }

        public string Name { get; private set; }

        public int TotalSamplesInInterval { get; private set; }

        public double AvgCpuUtilization { get; private set; }
    }
}
