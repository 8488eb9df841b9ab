/*
 * Carries one run's inputs: metric configs, database path, system GUID, output directory, logger
 * and intervals; Bins feeds only the percentile task.
 */
using System.Data;
using Intel.SUR.Common; // For SvcLogger

namespace HWPowerStats

{
    public class Options
    {
        public Intel.SUR.Common.HWPowerMetricConfig[] Metrics { get; set; }
        public double[] Bins { get; set; }
        public string dbfilepath { get; set; }
        public string SystemGuid { get; set; }
        public string CollectorDataLocation { get; set; }
        public SvcLogger Logger { get; set; }
        public DataTable Intervals { get; set; }
    }
}
