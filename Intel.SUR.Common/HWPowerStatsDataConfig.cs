using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the HW power statistics task (HWPowerStatsConfig): the CPU signatures it runs on,
    /// its metrics and the shortest AC/DC event it reports.
    /// </summary>
    [DataContract]
    public class HWPowerStatsDataConfig
    {
        [DataMember]
        public long[] ValidCpuSignatures { get; set; }

        [DataMember]
        public HWPowerMetricConfig[] PercentileMetrics { get; set; }

        [DataMember]
        public HWPowerMetricConfig[] SubeventPercentileMetrics { get; set; }

        [DataMember]
        public HWPowerMetricConfig[] HistogramMetrics { get; set; }

        [DataMember]
        public int MinEventDurationThresholdMs { get; set; }
    }
}
