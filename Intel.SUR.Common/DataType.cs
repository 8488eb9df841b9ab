namespace Intel.SUR.Common
{
    /// <summary>
    /// Where the IDC database holds the samples of a metric: the counters table of its values
    /// (see <see cref="AnalyzerHelper.GetMetricDataType"/>).
    /// </summary>
    public enum DataType
    {
        METRICS_TYPE_UNDEFINED = 0,
        DOUBLE,
        ULL,
        LL,
        STRING,
        BLOB,
        UUID
    }
}
