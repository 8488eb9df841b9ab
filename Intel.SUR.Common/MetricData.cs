namespace Intel.SUR.Common
{
    /// <summary>
    /// One value of a metric in a <see cref="SampleData"/>.
    /// </summary>
    public class MetricData
    {
        public MetricsMap.metrics id;

        /// <summary>
        /// The value as the collector's unsigned counter holds it.
        /// </summary>
        public ulong ival;
    }
}
