using System;
using System.Collections.Generic;
using System.Linq;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The values of the requested metrics that the collector recorded at one measurement time.
    /// </summary>
    public class SampleData
    {
        private readonly List<MetricData> _metrics = new List<MetricData>();

        public SampleData(DateTime measurementTime)
        {
            MEASUREMENT_TIMESTAMP = measurementTime;
        }

        public DateTime MEASUREMENT_TIMESTAMP { get; private set; }

        internal List<MetricData> Metrics { get { return _metrics; } }

        public List<MetricData> GetMetricsById(MetricsMap.metrics id)
        {
            return _metrics.Where(m => m.id == id).ToList();
        }
    }
}
