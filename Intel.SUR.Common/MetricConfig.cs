using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// A metric aggregated per foreground application: its name, the value from which samples are left out
    /// (none when 0) and its <see cref="Common.AggregationType"/> number.
    /// </summary>
    [DataContract]
    public class MetricConfig
    {
        [DataMember]
        public string MetricName { get; set; }

        [DataMember]
        public double MaxValue { get; set; }

        [DataMember]
        public int AggregationType { get; set; }

        /// <summary>
        /// Identifies the configuration: the same metric with the same aggregation is configured once.
        /// </summary>
        public override string ToString()
        {
            return MetricName + ":" + AggregationType;
        }
    }
}
