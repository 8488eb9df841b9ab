namespace Intel.SUR.Common
{
    /// <summary>
    /// Collects the service's own metrics: here the configuration values it runs with, written to the service log.
    /// </summary>
    public class MetricsCollector
    {
        private static readonly MetricsCollector _instance = new MetricsCollector();

        public static MetricsCollector Instance { get { return _instance; } }

        private MetricsCollector()
        {
        }

        public void LogConfiguration(string name, string value, string component, string details, SvcLogger logger)
        {
            if (logger != null)
            {
                logger.Log(SvcLogger.LogLevel.Info, string.Format("Configuration {0}.{1} = {2} {3}", component, name, value, details).TrimEnd());
            }
        }
    }
}
