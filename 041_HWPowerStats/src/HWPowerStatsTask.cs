/*
 * Checks the device CPU signature against an allow list and, on a match, keeps only the configured
 * metrics that have data. It then hands the surviving histogram and percentile metrics to
 * HWPowerStatsHisto and HWPowerStatsPercentile, together with AC/DC intervals read from the same
 * database file. SetConfigValues must run first, because Execute reads everything from
 * HWPowerStatsConfig. The database connection is opened only to validate the platform and the
 * metrics, and is closed in a finally block before any output is generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Intel.SUR.Common;



namespace HWPowerStats
{
    /// <summary>
    /// Analyzer task that turns the raw hardware power metrics in the database into histogram and
    /// percentile outputs, with defaults that policy can override.
    /// </summary>
    public class HWPowerStatsTask : AnalyzerTask.AnalyzerTaskBase
    {
        private const string ID = "HWPowerStatsTask";
        private const string V8_HW_POWER_STATS = "V8HWPOWERSTATS";
        /// <summary>
        /// Holds the settings in effect for the current run. SetConfigValues fills it and Execute
        /// reads it, so it is shared state between the two methods.
        /// </summary>
        internal HWPowerStatsDataConfig HWPowerStatsConfig = new HWPowerStatsDataConfig();

        /// <summary>
        /// Events shorter than this are left out of the interval table. Execute converts the value
        /// to seconds, so 5000 becomes 5.0.
        /// </summary>
        private const int DefaultMinEventDurationThresholdMs = 5000;
        /// <summary>
        /// Allow list of CPU signatures used when policy supplies none or an empty list. Execute
        /// compares the value read from the database against each entry for an exact match.
        /// </summary>
        private readonly long[] DefaultValidCpuSignatures = new long[] { 0x406E, 0x506E, 0x806E, 0x906E, 0x6066, 0x6067, 0x706E };
        /// <summary>
        /// Passed to the percentile generator as Options.Bins. It is assigned only after the
        /// histogram run, so the histogram generator never receives it.
        /// </summary>
        private readonly double[] Percentile_Bins = new double[] { 50.0, 75.0, 90.0, 99.0 };

        // HWPowerStats panel properties
        private const double DefaultDisableMaxValue = 0;
        /// <summary>
        /// Fallback bin value for a histogram metric whose configured Bins is zero or negative.
        /// </summary>
        private const double DefaultHistogramBinValue = 100;
        private const AnalysisType DefaultPercentileMetricsOutputType = AnalysisType.Percentile_CSV;
        private const AnalysisType DefaultHistogramMetricsOutputType = AnalysisType.Histogram_CSV;

        /// <summary>
        /// Default percentile metric list, replaced as a whole when policy supplies a non-empty
        /// list. Each entry passes DefaultDisableMaxValue as its third argument and a per-metric
        /// limit as its fourth.
        /// </summary>
        private readonly HWPowerMetricConfig[] DefaultPercentileMetrics =
        {
            // C-State residency metrics
            new HWPowerMetricConfig("HW::CORE:C0:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::CORE:C1_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::CORE:C3_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::CORE:C6_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::CORE:C7_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
			new HWPowerMetricConfig("HW::PACKAGE:C0_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C2_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C3_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C6_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C7_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C8_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C9_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::PACKAGE:C10_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            // RAPL power metrics
            new HWPowerMetricConfig("HW::PACKAGE:RAP:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 300),
            new HWPowerMetricConfig("HW:::PSYS_RAP:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW:::SLP_S0_RESIDENCY:PERCENT:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 102),
            new HWPowerMetricConfig("HW::CORE:AVG_FREQ:MHZ:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 7000),
            new HWPowerMetricConfig("HW::CORE:TEMPERATURE:CENTIGRADE:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 120),

            new HWPowerMetricConfig("HW:::EPP::", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 200),

            new HWPowerMetricConfig("ACPI-BATTERY:::SYSTEM_POWER_IN_DC:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 300),
            new HWPowerMetricConfig("HW::PACKAGE:IA_POWER:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 200),
            new HWPowerMetricConfig("HW::PACKAGE:GT_POWER:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 200),
            new HWPowerMetricConfig("HW::PACKAGE:DRAM_POWER:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 200),
            new HWPowerMetricConfig("HW::PACKAGE:PKG_POWER_MINUS_IA_AND_GT:WATTS:", DefaultPercentileMetricsOutputType, DefaultDisableMaxValue, 200)
        };

        /// <summary>
        /// Default histogram metric list. Two entries ask for Histogram_Json output with a bin
        /// value of 1, and the average-frequency entry uses the default bin value and CSV output.
        /// </summary>
        private readonly HWPowerMetricConfig[] DefaultHistogramMetricsConfig =
        {
                new HWPowerMetricConfig("IA_FREQ", AnalysisType.Histogram_Json, 1, DefaultDisableMaxValue), 
                new HWPowerMetricConfig("HW::CORE:AVG_FREQ:MHZ:", DefaultHistogramMetricsOutputType, DefaultHistogramBinValue, DefaultDisableMaxValue),
                new HWPowerMetricConfig("IA_C0_CORES_COUNT", AnalysisType.Histogram_Json, 1, DefaultDisableMaxValue)
        };

        /// <summary>
        /// Set to true by the signature loop in Execute when the device matches an allowed
        /// signature.
        /// </summary>
        private bool ValidPlatform = false;
        // Constructor
        public HWPowerStatsTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        /// <summary>
        /// Runs in two phases. The first phase validates the platform and builds filtered metric
        /// lists against an open connection. The second phase generates the outputs from those
        /// lists after the connection is closed.
        /// </summary>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            AnalyzerHelper analyzerHelper = AnalyzerHelper.Instance;

            // Set config
            // Default Values
            SetConfigValues(options);

            // Check whether this is a platform we should run HWPowerStats analyzer task on
            // Open a DB connection, run the query on RawData, and close the connection.
            DBQueryEngine dbEngine = null;

            // Histogram and Percentile metrics configuration lists.
            List<HWPowerMetricConfig> histogramMetricsConfig = new List<HWPowerMetricConfig>();
            List<HWPowerMetricConfig> percentileMetricsConfig = new List<HWPowerMetricConfig>();

            try
            {
                // The connection is opened inside the try so that the finally block can close it,
                // including after the early return on an unsupported CPU.
                dbEngine = new DBQueryEngine();
                dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // The signature is read from the same database file that holds the metric data.
                long cpu = analyzerHelper.GetCpuSignature(dbEngine);
                options.Logger.Log(SvcLogger.LogLevel.Info, "Device CPU signature:" + cpu.ToString());

                // A linear search that stops at the first exact match. With an empty signature
                // list, no device is accepted.
                foreach (var CpuSignature in HWPowerStatsConfig.ValidCpuSignatures)
                {
                    if (cpu == CpuSignature)
                    {
                        ValidPlatform = true;
                        break;
                    }
                }

                // Returning here skips both generators. The finally block still runs and closes
                // the connection.
                if (!ValidPlatform)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Info, "Current device CPU signature:" + cpu.ToString() + " Not a valid signature");
                    // Nothing after the outer try/finally runs on this path, so no intervals are
                    // queried and no output is written.
                    return;
                }
                try
                {
                    // Each configured histogram metric is checked against the database. Metrics
                    // with an unknown data type are logged and dropped, so a policy entry with no
                    // data does not fail the run.
                    foreach (HWPowerMetricConfig metricconfig in HWPowerStatsConfig.HistogramMetrics)
                    {
                        // Only process metric if it has data available.
                        if (analyzerHelper.GetMetricDataType(dbEngine, metricconfig.MetricName) != Constants.HWP_METRIC_DATATYPE_UNKNOWN)
                        {
                            // A fresh config is built so that non-positive or Default values from
                            // policy are replaced before use. For example, a policy entry with
                            // Bins 0, MaxValue -5 and OutputType Default becomes Bins 100,
                            // MaxValue 0 and Histogram_CSV.
                            HWPowerMetricConfig newmetric = new HWPowerMetricConfig(metricconfig.MetricName, AnalysisType.Histogram_CSV, 0, 0);
                            // Refer to HWPowerStatsHisto.cs or bkm for HWPowerMetricConfig class parameter descriptions.
                            newmetric.Bins = metricconfig.Bins > 0 ? metricconfig.Bins : DefaultHistogramBinValue;
                            newmetric.MaxValue = metricconfig.MaxValue > 0 ? metricconfig.MaxValue : DefaultDisableMaxValue;
                            // Only AnalysisType.Default triggers the fallback. An explicit
                            // Histogram_Json from the defaults or from policy is kept.
                            newmetric.OutputType = metricconfig.OutputType != AnalysisType.Default ? metricconfig.OutputType : DefaultHistogramMetricsOutputType;
                            histogramMetricsConfig.Add(newmetric);
                        }
                        else
                        {
                            options.Logger.Log(SvcLogger.LogLevel.Info, "Metric data "+ metricconfig.MetricName + " does not exist");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here stops the histogram list where it is. Metrics added before
                    // the failure are kept, and percentile validation still runs.
                    options.Logger.Log(SvcLogger.LogLevel.Info, String.Format("Exception while validating HW Power Stats Histogram metrics: {0}. ", ex.Message));
                }
                options.Logger.Log(SvcLogger.LogLevel.Info, "Valid HWPowerStats Histogram_Metrics: " + string.Join(", ", histogramMetricsConfig.Select(metric => metric.MetricName)));

                // Validate metrics to be processed. Only metrics with data available will be processed.
                
                try
                {
                    // Same filter as the histogram loop. Only MaxValue and OutputType are carried
                    // over, and the percentile points come from Percentile_Bins instead.
                    foreach (HWPowerMetricConfig metricconfig in HWPowerStatsConfig.PercentileMetrics)
                    {
                        // Only process metric if it has data available.
                        if (analyzerHelper.GetMetricDataType(dbEngine, metricconfig.MetricName) != Constants.HWP_METRIC_DATATYPE_UNKNOWN)
                        {
                            HWPowerMetricConfig newmetric = new HWPowerMetricConfig(metricconfig.MetricName, AnalysisType.Percentile_CSV, 0, 0);
                            // Refer to HWPowerStatsPercentile.cs or bkm for HWPowerMetricConfig class parameter descriptions.
                            newmetric.MaxValue = metricconfig.MaxValue > 0 ? metricconfig.MaxValue : DefaultDisableMaxValue;
                            // An entry whose OutputType is Default gets Percentile_CSV. Any other
                            // value from the defaults or from policy is used as given.
                            newmetric.OutputType = metricconfig.OutputType != AnalysisType.Default ? metricconfig.OutputType : DefaultPercentileMetricsOutputType;
                            percentileMetricsConfig.Add(newmetric);
                        }
                        else
                        {
                            options.Logger.Log(SvcLogger.LogLevel.Info, "Metric data " + metricconfig.MetricName + " does not exist");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As in the histogram loop, a failure stops only this list and keeps the
                    // metrics already added.
                    options.Logger.Log(SvcLogger.LogLevel.Info, String.Format("Exception while validating HW Power Stats Histogram metrics: {0}. ", ex.Message));
                }
                options.Logger.Log(SvcLogger.LogLevel.Info, "Valid HWPowerStats Percentile_Metrics: " + string.Join(", ", percentileMetricsConfig.Select(metric => metric.MetricName)));

            }
            catch (Exception ex)
            {
                // Errors raised while opening the database or reading the signature land here.
                // Execution then continues into the generation block with whatever metric lists
                // were built, which may be empty.
                LogAtlMessage(SvcLogger.LogLevel.Err, SvcLogger.AtlErrorCodes.ATL_ERR_SURANALYSISFAILED, "Exception while running HWPowerStats analyzer task: " + ex.ToString(), ID);
            }
            finally
            {
                // Null when the DBQueryEngine constructor itself threw, so there is nothing to
                // close.
                if (dbEngine != null)
                {
                    dbEngine.CloseDBConnection();
                }
            }
            

            // Generation runs only after the connection above has been closed. Each generator
            // receives the database file path and opens its own access to the data.
            try
            {

                // Measure Histogram and Percentile parameters
                // Create Options structure to pass HWPowerStats histogram and percentile metrics configuration.

                double minEventDurationThresholdSecs = Convert.ToDouble(HWPowerStatsConfig.MinEventDurationThresholdMs) / 1000;
                // Builds the AC/DC interval table once, filtered by the minimum event duration.
                // The same table is shared by both generators.
                DataTable intervals = analyzerHelper.GetDisplayACDCIntervals(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger, minEventDurationThresholdSecs);

                // Generate HWPowerStats histogram metrics
                Options task_options = new Options();

                // One Options object serves both runs. Only Metrics and Bins change between the
                // histogram and percentile calls, and the path, location, GUID, logger and
                // intervals stay the same.
                task_options.dbfilepath = options.IdcDatabaseFilename;
                task_options.CollectorDataLocation = options.CollectorDataLocation;
                task_options.SystemGuid = options.SystemGuid;
                task_options.Logger = options.Logger;
                task_options.Intervals = intervals;

                HWPowerStatsHisto hwpowerstatshisto = new HWPowerStatsHisto();
                // Lists are copied to arrays at call time, so both generators see only the metrics
                // that passed validation.
                task_options.Metrics = histogramMetricsConfig.ToArray();
                hwpowerstatshisto.Execute(task_options);
                
                // Generate HWPowerStats percentile metrics
                HWPowerStatsPercentile hwpowerstatspercentile = new HWPowerStatsPercentile();
                // Metrics is overwritten here, so the histogram generator must be done with the
                // object before this line.
                task_options.Metrics = percentileMetricsConfig.ToArray();
                // Bins is set only for the percentile run, which computes values at 50, 75, 90 and
                // 99.
                task_options.Bins = Percentile_Bins;
                hwpowerstatspercentile.Execute(task_options);

        }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.Err, SvcLogger.AtlErrorCodes.ATL_ERR_SURANALYSISFAILED, "Exception while running HWPowerStats analyzer task: " + ex.ToString(), ID);
            }
        }
        /// <summary>
        /// Resets all four settings to their defaults first, so each call starts clean, and then
        /// lets each policy value override its setting independently. Any setting that policy
        /// leaves null, empty or zero keeps its default.
        /// </summary>
        public void SetConfigValues(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // Set default config values.
            HWPowerStatsConfig.MinEventDurationThresholdMs = DefaultMinEventDurationThresholdMs;
            // Default arrays are assigned directly, and later policy assignments replace them
            // without merging. A policy list of two signatures means only those two are accepted.
            HWPowerStatsConfig.ValidCpuSignatures = DefaultValidCpuSignatures;
            HWPowerStatsConfig.PercentileMetrics = DefaultPercentileMetrics;
            HWPowerStatsConfig.HistogramMetrics = DefaultHistogramMetricsConfig;

            // Every step of the policy chain is checked for null. With no policy section, all
            // defaults stay in place and a message is logged.
            if (PolicyManager.Instance != null && PolicyManager.Instance.Policy != null && PolicyManager.Instance.Policy.HWPowerStatsConfig != null)
            {
                // Min Event Duration Threshold
                int minEventDurationThresholdMs = PolicyManager.Instance.Policy.HWPowerStatsConfig.MinEventDurationThresholdMs;
                // Zero means the policy left the threshold unset, so the 5000 ms default is kept.
                if (minEventDurationThresholdMs != 0)
                {
                    // Negative values are clamped to zero, so no events are dropped for being
                    // short. For example, -100 becomes 0 and 2000 stays 2000.
                    HWPowerStatsConfig.MinEventDurationThresholdMs = minEventDurationThresholdMs > 0 ? minEventDurationThresholdMs : 0;
                    options.Logger.Log(SvcLogger.LogLevel.Info, String.Format("HWPowerStatsTask policy min_event_duration_threshold_ms config set: {0}", HWPowerStatsConfig.MinEventDurationThresholdMs));
                }

                // Valid Cpu Signature
                if (PolicyManager.Instance.Policy.HWPowerStatsConfig.ValidCpuSignatures != null)
                {
                    // An empty signature array counts as unset. This prevents an empty policy list
                    // from blocking every device.
                    if (PolicyManager.Instance.Policy.HWPowerStatsConfig.ValidCpuSignatures.Length != 0)
                    {
                        HWPowerStatsConfig.ValidCpuSignatures = PolicyManager.Instance.Policy.HWPowerStatsConfig.ValidCpuSignatures;
                        options.Logger.Log(SvcLogger.LogLevel.Info, "HWPowerStatsTask using policy valid_cpu_signatures config: " + String.Join(", ", HWPowerStatsConfig.ValidCpuSignatures));
                    }
                }

                // Metric configuration properties.
                // HWPowerStats histogram metrics.
                if (PolicyManager.Instance.Policy.HWPowerStatsConfig.HistogramMetrics != null)
                {
                    // A non-empty policy histogram list replaces the default list completely. Its
                    // entries are still checked for data and defaulted field by field in Execute.
                    if (PolicyManager.Instance.Policy.HWPowerStatsConfig.HistogramMetrics.Length != 0)
                    {
                        HWPowerStatsConfig.HistogramMetrics = PolicyManager.Instance.Policy.HWPowerStatsConfig.HistogramMetrics;
                        options.Logger.Log(SvcLogger.LogLevel.Info, "HWPowerStatsTask using policy histogram_metrics config.");
                    }
                }
                // HWPowerStats percentile metrics.
                if (PolicyManager.Instance.Policy.HWPowerStatsConfig.PercentileMetrics != null)
                {
                    // A non-empty policy percentile list replaces the default list completely,
                    // under the same rules as the histogram list.
                    if (PolicyManager.Instance.Policy.HWPowerStatsConfig.PercentileMetrics.Length != 0)
                    {
                        HWPowerStatsConfig.PercentileMetrics = PolicyManager.Instance.Policy.HWPowerStatsConfig.PercentileMetrics;
                        options.Logger.Log(SvcLogger.LogLevel.Info, "HWPowerStatsTask using policy percentile_metrics config.");
                    }
                }
            }
            else
            {
                // Reached when the policy manager, its policy or its HWPowerStats section is null.
                options.Logger.Log(SvcLogger.LogLevel.Info, "HW Power Stats Config policy config not found. Use default values.");
            }
        }
    }
}
