namespace Intel.SUR.Common
{
    /// <summary>
    /// Ids of the metrics that analyzer tasks read sample by sample through <see cref="DIRECT_DB_ACCESS"/>.
    /// </summary>
    public static class MetricsMap
    {
        public enum metrics
        {
            BATTERY_ACDCMODE,
            BATTERY_POWER,
            BATTERY_TIME_REMAINING,
            PLATFORM_POWERRESUME,
            PLATFORM_POWERSUSPEND
        }
    }
}
