/*
 * Builds daily histograms of hardware metrics from the collector database and writes them, plus an
 * hourly PSYS power statistics table, to output files. Analyze first calls SetConfigValues to pick
 * the metric list from policy or from defaults. For each metric it then fills ten evenly spaced
 * bin edges into a HistogramStats, has DBQueryEngine.RetrieveHistogram produce the rows, merges
 * them into one DataTable and logs an outlier count. A turbo-estimate histogram computed wholly in
 * SQL is merged next, the combined table is written once, and the hourly query is logged last
 * under its own file prefix.
 */
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Data;

namespace HWMetaAnalyzer
{
    internal class HWMeta_HWMetricHisto
    {
        /// <summary>
        /// The default 0..100 range fits percentage metrics. DefaultHistogramMax is also the
        /// divisor that turns TolerancePercent into a fraction in the outlier query.
        /// </summary>
        private const double DefaultHistogramMax = 100;
        private const double DefaultHistogramMin = 0;
        /// <summary>
        /// With max 100 and tolerance 2, the upper outlier cut-off is 100 + 100 * (2 / 100) = 102.
        /// </summary>
        private const double DefaultTolerancePercent = 2;

        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            // Created before the try so that the finally block can close it even when
            // InitDBConnection throws.
            DBQueryEngine db_conn = new DBQueryEngine();
            #region VARIABLES
            // bins for CORE AVG FREQ
            DataTable AvgFrqRetData = new DataTable();
            #endregion // VARIABLES
            try
            {
                db_conn.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                // Needs the open connection, because policy entries are checked against the metric
                // types stored in this database. It must run before the loop, since it replaces
                // MetricHistoConfigList.
                SetConfigValues(db_conn, options.Logger);
                string RowHdr = null;
                db_conn.GetV8RowHeader(options.SystemGuid, out RowHdr);

                #region GENERIC_HISTOGRAM_GENERATION
                // iterate for each metric
                // create histrogram table for each metri

                uint num_bins = 10;

                // Each configured metric gets its own HistogramStats with ten bins. If the list is
                // empty, this loop produces nothing, but the turbo histogram and the hourly table
                // are still attempted.
                foreach (MetricHistoConfig metricConfig in MetricHistoConfigList)
                {
                    HistogramStats stats = new HistogramStats(num_bins)
                    {
                        HistogramMax = metricConfig.HistogramMax,
                        HistogramMin = metricConfig.HistogramMin,
                        MetricName = metricConfig.MetricName,
                        TolerancePercent = metricConfig.TolerancePercent
                    };

                    // When a MaxMetricName is set, the upper bound comes from that metric's stored
                    // value instead of the configured one. A stored value of zero or below keeps
                    // the configured max and logs a warning.
                    if (!String.IsNullOrWhiteSpace(metricConfig.MaxMetricName))
                    {
                        double readMaxValue = db_conn.GetMetricValue(metricConfig.MaxMetricName);
                        if (readMaxValue > 0)
                        {
                            stats.HistogramMax = readMaxValue;
                        }
                        else
                        {
                            task.LogAtlMessage(
                                SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                                String.Format("No {0} value found", metricConfig.MaxMetricName), "HWMETRICSATL");
                        }
                    }

                    // Chipset temperature with 10..110 gives (110 - 10) / 10 = 10, so the edges
                    // become 10, 20, ..., 100. Only the lower edge of each bin is stored; the top
                    // bound travels to RetrieveHistogram in stats.HistogramMax.
                    double histMetricBinStep = (stats.HistogramMax - stats.HistogramMin) / num_bins;

                    for (int i = 0; i < (long)num_bins; i++)
                    {
                        stats.HistBins[i] = stats.HistogramMin + i * histMetricBinStep;
                    }

                    // Only a non-empty result is merged. A null or empty table logs a warning and
                    // the loop moves on to the next metric.
                    DataTable tmp_table = db_conn.RetrieveHistogram(stats);
                    if (tmp_table != null && tmp_table.Rows.Count > 0)
                        AvgFrqRetData.Merge(tmp_table);
                    else
                    {
                        task.LogAtlMessage(
                            SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                            String.Format("No metrics found to merge from {0} table", stats.MetricName), "HWMETRICSATL");
                    }

                    // The inner try keeps an outlier-count failure for one metric from stopping
                    // the rest of the metrics or the final write; it is logged as an error
                    // instead.
                    try
                    {
                        // calculate outliers above the min/max for display in the log.
                        string outliers_query = string.Format(CultureInfo.InvariantCulture,
                                    @"SELECT 
                                                                    I.input_description
                                                                    ,count(*) as outlier_count
                                                                    FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                                                    ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID 
                                                                    WHERE I.input_description = '{0}' AND (D.VALUE < {1} OR D.VALUE > {2})
                                                                    GROUP BY I.INPUT_DESCRIPTION", EscapeSqlLiteral(stats.MetricName), stats.HistogramMin, stats.HistogramMax + (stats.HistogramMax * (stats.TolerancePercent / DefaultHistogramMax)));

                        // The query counts this metric's rows below HistogramMin or above
                        // HistogramMax plus TolerancePercent of it: for min 0, max 100 and
                        // tolerance 2, that is VALUE < 0 OR VALUE > 102. InvariantCulture keeps
                        // '.' as the decimal mark in the SQL, and the metric name is escaped for
                        // the quoted literal.
                        DataTable outliers_tbl = db_conn.RetrieveTableData(outliers_query);
                        if (outliers_tbl != null && outliers_tbl.Rows.Count > 0)
                        {
                            // Column 1 is outlier_count, read as Int64 because SQLite returns
                            // COUNT as a 64-bit integer. Grouping by a single description gives at
                            // most one row, so only row 0 is read.
                            Int64 count = outliers_tbl.Rows[0].Field<Int64>(1);
                            if (count > 0)
                            {
                                // The message shows the configured max, not the tolerance-widened
                                // cut-off used in the query.
                                string line = string.Format("For {0} there are {1} entries that are out of bounds (min: {2}, max: {3}, tolerance%: {4}). These values have been filtered from aggregation.", stats.MetricName, count, stats.HistogramMin, stats.HistogramMax, stats.TolerancePercent);
                                task.LogAtlMessage(
                                SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.InvalidInputData,
                                        line, "");
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        task.LogAtlMessage(
                                SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.InternalError,
                                "Error occured getting outlier counts: " + ex.ToString(), "");
                    }
                }

                #endregion


                // The turbo-estimate histogram needs two metadata frequencies read from the
                // database, the low and the all-core turbo frequency.
                String metric_iats_percent = "HW::CORE:IA_TURBO_ESTIMATE_IMPROVED:PERCENT:";
                String  metric_ia_lfm = "HW_META:::IA_LFM_MHZ::";
                String metric_ia_turbo_freq = "HW_META:::IA_ALL_CORE_TURBO_FREQ_MHZ::";
                double ia_ltl_mhz = db_conn.GetMetricValue(metric_ia_lfm);
                double ia_all_core_turbo_freq_mhz = db_conn.GetMetricValue(metric_ia_turbo_freq);

                // Both frequencies must be positive, which also keeps the division in the SQL from
                // using a zero range. If either is missing, a critical message is logged and only
                // this histogram is skipped.
                if(ia_all_core_turbo_freq_mhz > 0 && ia_ltl_mhz > 0)
                {
                    // Each HWIL core average frequency sample with PRIVATE_DATA > 0 is mapped to a
                    // percentage. At or above the turbo frequency it becomes 100, at or below the
                    // low frequency it becomes 0, and in between it is placed linearly. For low
                    // 800, turbo 4000 and a sample of 2400, 100 * (2400 - 800) / (4000 - 800) =
                    // 50, which lands in bin4 (>40 and <=50). Results are grouped per day and per
                    // instance, with fixed width-10 bins; bin0 includes 0 and bin9 takes
                    // everything above 90.
                    String query_gen_META_IATS_PERCENT_Histo = String.Format(CultureInfo.InvariantCulture,
                                @"
                                select date(t.MEASUREMENT_TIME) as measurement_time, '{0}' as metric_name, T.PRIVATE_DATA as instance, COUNT(*) as samples, ROUND(AVG(adjusted_value),2) as mean, 
                                cast(0 as float) as HistMin,100.0 as HistMax,
		  	                    sum(case when adjusted_value >=0 and adjusted_value <= 10 then 1 else 0 end) as bin0,
			                    sum(case when adjusted_value >10 and adjusted_value <= 20 then 1 else 0 end) as bin1,
			                    sum(case when adjusted_value >20 and adjusted_value <= 30 then 1 else 0 end) as bin2,
			                    sum(case when adjusted_value >30 and adjusted_value <= 40 then 1 else 0 end) as bin3,
			                    sum(case when adjusted_value >40 and adjusted_value <= 50 then 1 else 0 end) as bin4,
		                        sum(case when adjusted_value >50 and adjusted_value <= 60 then 1 else 0 end) as bin5,
			                    sum(case when adjusted_value >60 and adjusted_value <= 70 then 1 else 0 end) as bin6,
			                    sum(case when adjusted_value >70 and adjusted_value <= 80 then 1 else 0 end) as bin7,
			                    sum(case when adjusted_value >80 and adjusted_value <= 90 then 1 else 0 end) as bin8,
			                    sum(case when adjusted_value >90 then 1 else 0 end) as bin9,
                                cast(round(max(adjusted_value),3) as float) as maxval
			                    

			
	                            FROM ( SELECT (D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,D.private_data,
                                case when D.VALUE >= {1} then 100  when D.VALUE <= {2} then 0 when D.VALUE > {2} and D.VALUE < {1} then 100 * (D.VALUE - {2})/({1} - {2}) end as adjusted_value
	                            FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and  I.SESSION_ID=L.SESSION_ID
                                WHERE I.input_description= 'HW::CORE:AVG_FREQ:MHZ:' and L.NAME='HWIL' and D.PRIVATE_DATA > 0 )  T
						        GROUP BY date(T.MEASUREMENT_TIME), T.INPUT_DESCRIPTION ,T.PRIVATE_DATA", metric_iats_percent, ia_all_core_turbo_freq_mhz, ia_ltl_mhz ); 

                    // An empty result is reported as critical but throws nothing, so the
                    // histograms already merged are still written.
                    DataTable tmp_table = db_conn.RetrieveTableData(query_gen_META_IATS_PERCENT_Histo);
                    if (tmp_table != null && tmp_table.Rows.Count > 0)
                        AvgFrqRetData.Merge(tmp_table);
                    else
                    {
                        task.LogAtlMessage(
                            SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                                        "Missing or Invalid Core Avg Freq Metric, so failed to generate histogram",
                                        "HWMETRICSATL");
                    }
                }
                else
                {
                    task.LogAtlMessage(
                            SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.DfxLogDataNotFound,
                            "Missing HW meta metrics LFM freq or LFM turbo freq, " + 
                            "so failed to generate Turbo estimate histogram",
                            "HWMETRICSATL");
                }

                // The single write for every merged histogram, under the caller's FilePrefix. It
                // is reached even when nothing was merged.
                LogQueryResultsConfig logconfig = new LogQueryResultsConfig();
                logconfig.Prefix = RowHdr;
                logconfig.DirectoryPath = options.CollectorDataLocation;
                logconfig.FilenamePrefix = FilePrefix;
                db_conn.logDataTableResults(logconfig, AvgFrqRetData);

                // PSYS RAP hourly stats - its a stats table 
                // and not used for histogram generation

                String query_gen_Gt_psys_rap_active_freq_hrly = @"SELECT datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') , I.INPUT_DESCRIPTION,D.private_data,count(*),ROUND(AVG(D.VALUE),2),ROUND(MAX(D.VALUE),2)   
                                         FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                         ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                         INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
                                         WHERE I.input_description IN ('HW:::PSYS_RAP:WATTS:') and L.NAME='HWIL' AND D.PRIVATE_DATA > 0
								         GROUP BY datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') , I.INPUT_DESCRIPTION ,D.PRIVATE_DATA ";


                // The hourly query truncates each timestamp to the hour by dividing unix seconds
                // by 3600 and multiplying back, so 10:47:12 becomes 10:00:00. It is written under
                // the fixed prefix V8HWMETRIC_HOURLYSTATS rather than FilePrefix, so it goes to a
                // separate output.
                LogQueryResultsConfig logconfig_hourly = new LogQueryResultsConfig();
                logconfig_hourly.Prefix = RowHdr;
                logconfig_hourly.Query = query_gen_Gt_psys_rap_active_freq_hrly;
                logconfig_hourly.DirectoryPath = options.CollectorDataLocation;
                logconfig_hourly.FilenamePrefix = "V8HWMETRIC_HOURLYSTATS";
                db_conn.LogQueryResults(logconfig_hourly);
            }
            catch (Exception ex)
            {
                // An exception here skips all remaining steps of this method, including both
                // writes if they had not run yet. It is reported only through the task.
                task.LogAtlMessage(SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.InternalError, 
                          "Exception while running HWMeta_MetricHisto analyzer task: " + ex.ToString(), "HWMETRICSATL");
            }
            finally
            {
                // Closes the connection after success or after a caught exception.
                if (db_conn != null)
                    db_conn.CloseDBConnection();
            }
        }

        /// <summary>
        /// Starts empty and is replaced wholesale by SetConfigValues on each Analyze call.
        /// </summary>
        private List<MetricHistoConfig> MetricHistoConfigList = new List<MetricHistoConfig>();
        /// <summary>
        /// Percentages use 0..100, and chipset temperature uses 10..110. Core temperature takes its
        /// max from the stored TJ max metric when that value is positive.
        /// </summary>
        private readonly List<MetricHistoConfig> defaultMetricHistoConfig = new List<MetricHistoConfig>
        {
            new MetricHistoConfig("HW::CORE:C0:PERCENT:", DefaultHistogramMax, DefaultHistogramMin, DefaultTolerancePercent),
            new MetricHistoConfig("HW:::GT_C0_RESIDENCY::", DefaultHistogramMax, DefaultHistogramMin, DefaultTolerancePercent),
            new MetricHistoConfig("HW:::CHIPSET_TEMPERATURE:CENTIGRADE:", 110, 10, DefaultTolerancePercent),
            new MetricHistoConfig("HW::CORE:TEMPERATURE:CENTIGRADE:", DefaultHistogramMax, DefaultHistogramMin, DefaultTolerancePercent, "HW_META:::TJ_MAX::")
        };

        /// <summary>
        /// Doubles each single quote so a name can sit inside a quoted SQL literal; null passes
        /// through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The defaults are assigned first, so every early return leaves a usable list.
        /// </summary>
        private void SetConfigValues(Intel.SUR.Common.DBQueryEngine db_conn, SvcLogger logger)
        {
            //Setting --> Take the default values by default
            MetricHistoConfigList = defaultMetricHistoConfig;

            // A missing level anywhere along the policy chain falls back to the defaults.
            if (PolicyManager.Instance == null
                || PolicyManager.Instance.Policy == null
                || PolicyManager.Instance.Policy.HWMetaConfig == null)
            {
                logger.Log(SvcLogger.LogLevel.Warning, "HW Meta policy config not found. HWMetricHisto will use default values.");
                return;
            }

            Intel.SUR.Common.AnalyzerHelper analyzer_helper = Intel.SUR.Common.AnalyzerHelper.Instance;
            // See if metricHistoConfig is not null.
            if(PolicyManager.Instance.Policy.HWMetaConfig.HWMetricHistoConfig != null)
            {

                logger.Log(SvcLogger.LogLevel.Warning, "HWMetricHisto using policy hw_metric_histo.");

                var mhcConfigList = new List<Intel.SUR.Common.MetricHistoConfig>(); 

                // A policy entry is kept only when its name is not blank and GetMetricDataType
                // finds a defined type for it in this database; other entries are logged and
                // dropped.
                foreach(var config_item in PolicyManager.Instance.Policy.HWMetaConfig.HWMetricHistoConfig)
                {
                    if(String.IsNullOrWhiteSpace(config_item.MetricName) || analyzer_helper.GetMetricDataType(db_conn, config_item.MetricName) == Intel.SUR.Common.DataType.METRICS_TYPE_UNDEFINED)
                        logger.Log(SvcLogger.LogLevel.Warning, "Metric data " + config_item.MetricName + " doesn't exist");
                    else
                        mhcConfigList.Add(config_item);
                }
                // Replaces the defaults entirely rather than adding to them. If every entry was
                // dropped, the list is empty and no per-metric histograms are built.
                MetricHistoConfigList = mhcConfigList;
            }
            else
            {
                logger.Log(SvcLogger.LogLevel.Warning, "HW Metric Histo policy config not found. Use default values.");
            }

        }
    }
}
