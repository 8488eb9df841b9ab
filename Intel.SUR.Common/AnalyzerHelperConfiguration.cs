using System;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Request of <see cref="AnalyzerHelper.GetIntervalData"/> and <see cref="AnalyzerHelper.GetIntervalDataFromDB"/>:
    /// the metric, the interval around TimeStamp and what to compute over its samples.
    /// </summary>
    public class AnalyzerHelperConfiguration
    {
        public string Metric { get; set; }

        /// <summary>
        /// Samples from this value on are left out; 0 keeps all.
        /// </summary>
        public double MaxValue { get; set; }

        public AnalysisType OutputType { get; set; }

        /// <summary>
        /// The aggregation type of the metric's configuration.
        /// </summary>
        public AggregationType AggregationOverPvtData { get; set; }

        public DateTime TimeStamp { get; set; }

        public double DurationBeforeSecs { get; set; }

        public double DurationAfterSecs { get; set; }

        /// <summary>
        /// True: only the samples up to DurationAfterSecs after TimeStamp; false: all samples from the interval's start on.
        /// </summary>
        public bool ReportDataWithinDurationOnly { get; set; }

        /// <summary>
        /// Histogram bin of a value: floor(value * HistBinQuantizer), i.e. 1 / the bin width.
        /// </summary>
        public double HistBinQuantizer { get; set; }

        /// <summary>
        /// Percentiles (0 to 100) to compute.
        /// </summary>
        public double[] Percentiles { get; set; }
    }
}
