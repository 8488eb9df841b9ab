using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the system usage by foreground application task (SystemUsagebyFgndAppConfig): the metrics
    /// it aggregates, and which foreground intervals count (duration, share of the desktop, process names).
    /// </summary>
    [DataContract]
    public class SystemUsagebyFgndAppDataConfig
    {
        [DataMember]
        public List<MetricConfig> MetricsConfig { get; set; }

        /// <summary>
        /// Share of the desktop (0 to 1) that the foreground window must exceed.
        /// </summary>
        [DataMember]
        public double AppDesktopOccupancyThreshold { get; set; }

        [DataMember]
        public int MinFgndDurationThresholdMs { get; set; }

        [DataMember]
        public int WindowTimeinMsForDataAnalysisStart { get; set; }

        [DataMember]
        public int WindowTimeinMsForDataAnalysisEnd { get; set; }

        [DataMember]
        public string[] FilterProcesses { get; set; }
    }
}
