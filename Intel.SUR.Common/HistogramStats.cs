namespace Intel.SUR.Common
{
    /// <summary>
    /// Describes a histogram of one double metric for <see cref="DBQueryEngine.RetrieveHistogram"/>:
    /// bin i counts the values above HistBins[i] up to HistBins[i + 1]; the last bin counts the values above its edge.
    /// </summary>
    public class HistogramStats
    {
        public HistogramStats(uint numBins, string identifier = "Daily")
        {
            HistBins = new double[numBins];
            Identifier = identifier;
            IncludeMetricName = true;
            IncludeHistMin = true;
            IncludeHistMax = true;
        }

        /// <summary>
        /// Period of one histogram: "Daily" or "Hourly".
        /// </summary>
        public string Identifier { get; private set; }

        public string MetricName { get; set; }

        /// <summary>
        /// Lower edges of the bins.
        /// </summary>
        public double[] HistBins { get; private set; }

        public double HistogramMin { get; set; }

        public double HistogramMax { get; set; }

        /// <summary>
        /// Values up to this percent above HistogramMax still count; larger ones are left out.
        /// </summary>
        public double TolerancePercent { get; set; }

        public bool IncludeMetricName { get; set; }

        public bool IncludeHistMin { get; set; }

        public bool IncludeHistMax { get; set; }
    }
}
