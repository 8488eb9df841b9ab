using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// A histogram of one double metric: values from HistogramMin to HistogramMax (plus TolerancePercent);
    /// when MaxMetricName is given, its value in the database is the histogram's maximum.
    /// </summary>
    [DataContract]
    public class MetricHistoConfig
    {
        public MetricHistoConfig(string metricName, double histogramMax, double histogramMin, double tolerancePercent, string maxMetricName = null)
        {
            MetricName = metricName;
            HistogramMax = histogramMax;
            HistogramMin = histogramMin;
            TolerancePercent = tolerancePercent;
            MaxMetricName = maxMetricName;
        }

        [DataMember]
        public string MetricName { get; set; }

        [DataMember]
        public double HistogramMax { get; set; }

        [DataMember]
        public double HistogramMin { get; set; }

        [DataMember]
        public double TolerancePercent { get; set; }

        [DataMember]
        public string MaxMetricName { get; set; }
    }
}
