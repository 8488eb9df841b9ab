using Intel.SUR.Common;

namespace HWPowerStats
{
    /// <summary>
    /// Constants of the HW power statistics task.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// GetMetricDataType's result for a metric without samples.
        /// </summary>
        public const DataType HWP_METRIC_DATATYPE_UNKNOWN = DataType.METRICS_TYPE_UNDEFINED;
    }
}
