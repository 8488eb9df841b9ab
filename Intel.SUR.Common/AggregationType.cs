namespace Intel.SUR.Common
{
    /// <summary>
    /// How the instances (PRIVATE_DATA) of a configured metric are aggregated in a foreground interval
    /// (the AggregationType number of a <see cref="MetricConfig"/>).
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// The samples of each instance are lumped into one row per instance.
        /// </summary>
        ToBeLumpedintoOne = 0,

        // The others aggregate all instances into one row.
        ThreadSplitByApp = 1,
        ThreadOccupancyBins = 2,
        USER_Config = 3,
        ALL_MetricTotalTime = 4
    }
}
