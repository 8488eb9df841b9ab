using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the HW meta analyzer task (HWMetaConfig).
    /// </summary>
    [DataContract]
    public class HWMetaDataConfig
    {
        [DataMember]
        public MetricStatsConfig[] HWMetricStatsConfig { get; set; }

        [DataMember]
        public MetricHistoConfig[] HWMetricHistoConfig { get; set; }

        [DataMember]
        public MetricHistoConfig HWMetaPkgRAP { get; set; }
    }
}
