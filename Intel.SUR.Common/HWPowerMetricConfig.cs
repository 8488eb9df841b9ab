using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// A metric of the HW power statistics: what is computed (OutputType), the width of its histogram bins (Bins)
    /// and the value from which samples are left out (MaxValue, none when 0).
    /// </summary>
    [DataContract]
    public class HWPowerMetricConfig
    {
        public HWPowerMetricConfig(string metricName, AnalysisType outputType, double bins, double maxValue)
        {
            MetricName = metricName;
            OutputType = outputType;
            Bins = bins;
            MaxValue = maxValue;
        }

        [DataMember]
        public string MetricName { get; set; }

        [DataMember]
        public AnalysisType OutputType { get; set; }

        [DataMember]
        public double Bins { get; set; }

        [DataMember]
        public double MaxValue { get; set; }
    }
}
