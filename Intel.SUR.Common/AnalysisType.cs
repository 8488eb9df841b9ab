namespace Intel.SUR.Common
{
    /// <summary>
    /// What an analyzer task computes over the samples of a metric in an interval
    /// (see <see cref="AnalyzerHelper.GetIntervalData"/> and <see cref="AnalyzerHelper.GetIntervalDataFromDB"/>).
    /// </summary>
    public enum AnalysisType
    {
        /// <summary>
        /// Not set (in the policy): the task's default applies.
        /// </summary>
        Default = 0,
        Unknown = Default,
        Percentile,
        Percentile_CSV,
        Histogram_CSV,
        Histogram_Json,

        /// <summary>
        /// Statistics over all instances (PRIVATE_DATA) of the metric together, reported as instance "0".
        /// </summary>
        MultipleAnalysisGroups,

        /// <summary>
        /// Statistics of each instance (PRIVATE_DATA) of the metric on its own.
        /// </summary>
        MultipleAnalysisGroupsMultiplePersistedData
    }
}
