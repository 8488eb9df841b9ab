using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// A metric whose daily statistics are reported; values from MaxValue on are left out when MaxValue is above 0.
    /// </summary>
    [DataContract]
    public class MetricStatsConfig
    {
        public MetricStatsConfig(string metricName, double maxValue)
        {
            MetricName = metricName;
            MaxValue = maxValue;
        }

        [DataMember]
        public string MetricName { get; set; }

        [DataMember]
        public double MaxValue { get; set; }
    }
}
