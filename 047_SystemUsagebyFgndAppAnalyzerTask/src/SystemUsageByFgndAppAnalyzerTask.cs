/*
 * Turns foreground-application records from the collector database into per-application statistics
 * for each configured metric, and writes them as a report table. Execute reads the policy and
 * prunes its metric list with ValidateMetrics. It then filters the foreground rows by minimum
 * duration, excluded name prefixes and the share of the desktop each window covers. For every
 * surviving foreground interval, GetAggregateStatsForIntervals queries each metric over that
 * interval and appends count, average, min, max and 50/75/90 percentile rows to the table built by
 * BuildSystemUsagebyFgndAppTable. The policy object is stored in a field that Execute sets and the
 * aggregation step reads, so Execute must run first.
 */
using AnalyzerTask;
using System;
using System.Collections.Generic;
using Intel.SUR.Common;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

namespace SystemUsagebyFgndAppAnalyzerTask
{
    public class SystemUsagebyFgndAppAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        const string ID = "SystemUsagebyFgndAppAnalyzerTask";
        /// <summary>
        /// Used as the file name prefix of the written report.
        /// </summary>
        string SystemUsagebyFgndAppAtlFilePrefix = "V8_2_SystemUsagebyFgndApp";

        /// <summary>
        /// Set by Execute from the policy and pruned in place by ValidateMetrics;
        /// GetAggregateStatsForIntervals reads its metric list, so it is null until Execute has
        /// passed its policy checks.
        /// </summary>
        private Intel.SUR.Common.SystemUsagebyFgndAppDataConfig _systemUsagebyFgndAppConfig = null;
        /// <summary>
        /// class constructor
        /// </summary>
        public SystemUsagebyFgndAppAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Main execution function of the task which is called.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can close the connection whenever it
            // was created, including after an early return or an exception.
            DBQueryEngine dbengine = null;

            try
            {
                // A missing policy is an expected condition here: the task logs at Info level and
                // returns before any database work.
                if (PolicyManager.Instance == null || PolicyManager.Instance.Policy == null)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Info, "Policy config not found");
                    return;
                }

                if (PolicyManager.Instance.Policy.SystemUsagebyFgndAppConfig == null)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Info, "System Usage by Fgnd App Config Policy config not found");
                    return;
                }
                _systemUsagebyFgndAppConfig = PolicyManager.Instance.Policy.SystemUsagebyFgndAppConfig;
                // Logged once before and once after validation, so the log shows which metrics
                // ValidateMetrics dropped.
                DumpConfiguration(_systemUsagebyFgndAppConfig, options.Logger);

                dbengine = new DBQueryEngine();
                dbengine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // ValidateMetrics replaces MetricsConfig with the kept entries, so the field holds
                // the pruned list after this call.
                bool validate_metrics = ValidateMetrics(dbengine, ref _systemUsagebyFgndAppConfig, options.Logger);
                options.Logger.Log(SvcLogger.LogLevel.Info, "System Usage by Fgnd App Config Policy after validating metrics");
                DumpConfiguration(_systemUsagebyFgndAppConfig, options.Logger);

                // Validation can return true with a null list when the policy had no metrics, so
                // the null and empty checks are still needed.
                if (!validate_metrics || _systemUsagebyFgndAppConfig.MetricsConfig == null 
                        || _systemUsagebyFgndAppConfig.MetricsConfig.Count() == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_ERROR, "No metrics available in the DB file",SystemUsagebyFgndAppAtlFilePrefix);
                    return;
                }
                
                // Extract Foreground Data  - from entire analysis window
                AnalyzerHelper helper = AnalyzerHelper.Instance;
                // DateTime.MinValue is passed as the start so all foreground records in the
                // database are considered.
                DataTable dataTable_fgnd = helper.GetActiveForegroundProcess(System.DateTime.MinValue, options.IdcDatabaseFilename, options.Logger);

                if (dataTable_fgnd == null)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_ERROR, "Foreground data extraction query failed", ID);
                    return;
                }
                if (dataTable_fgnd.Rows.Count == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_INFORMATION, "Foreground data is missing", ID);
                    return;
                }
                // The filter keeps rows whose duration_millisecs meets the policy minimum and
                // whose ForegroundAppName does not start with any excluded prefix.
                string filter_query_string_temp = BuildFilterQueryonFgnd( _systemUsagebyFgndAppConfig);
                string sort_exp_temp = "measurement_time asc";

                // Sorting by measurement_time ascending makes the report rows come out in time
                // order.
                DataRow[] result_ = dataTable_fgnd.Select(filter_query_string_temp, sort_exp_temp);

                if (result_.Length == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_INFORMATION, "No Foreground data after filtering by configuration", ID);
                    return;
                }
                // CopyToDataTable gives a separate table, so the DesktopRatio column added below
                // does not alter the table returned by the helper.
                DataTable fgnd_filter_data_by_policy = result_.CopyToDataTable();
                // Makes string comparisons in later Select calls on this copy case-insensitive.
                fgnd_filter_data_by_policy.CaseSensitive = false;
                UInt64 desktopSurfacePixel = 0;
                // DesktopRatio is the fraction of the desktop covered by the foreground window,
                // rounded to two decimals; for example 1,036,800 window pixels on a 2,073,600
                // pixel desktop gives 0.5.
                fgnd_filter_data_by_policy.Columns.Add("DesktopRatio", typeof(double));
                foreach (DataRow row in fgnd_filter_data_by_policy.Rows)
                {
                    // Kept outside the loop, so after the loop it holds the value from the last
                    // row; the log message below reports that value.
                    desktopSurfacePixel = Convert.ToUInt64(row["DesktopSurfacePixel"]);
                    var windowPixelSize = Convert.ToUInt64(row["WindowPixelSize"]);

                    if (desktopSurfacePixel != 0)
                    {
                        if (desktopSurfacePixel != 0)
                            row["DesktopRatio"] = Math.Round((windowPixelSize * 1.0d) / (desktopSurfacePixel), 2);
                        else
                        {
                            if (windowPixelSize != 0)
                                row["DesktopRatio"] = -1;
                            else
                                row["DesktopRatio"] = 0;
                        }
                    }
                    else
                    {
                        // With a zero desktop size the ratio cannot be computed: a non-zero window
                        // gets -1, which fails any non-negative threshold, and an empty window
                        // gets 0.
                        if (windowPixelSize != 0)
                            row["DesktopRatio"] = -1;
                        else
                            row["DesktopRatio"] = 0;
                    }

                }
                

                // InvariantCulture keeps the decimal point as '.' in the expression, e.g.
                // threshold 0.5 gives "DesktopRatio>0.5 " on every locale. The comparison is
                // strict, so a ratio equal to the threshold is dropped.
                string filter_query_string = String.Format(System.Globalization.CultureInfo.InvariantCulture, "DesktopRatio>{0} ",
                                                            _systemUsagebyFgndAppConfig.AppDesktopOccupancyThreshold);

                string sort_exp = "measurement_time asc";

                DataRow[] FilteredRowsbyDesktopOccupancyRatio = fgnd_filter_data_by_policy.Select(filter_query_string, sort_exp);

                if (FilteredRowsbyDesktopOccupancyRatio.Length == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_INFORMATION, "No Foreground data after filtering by desktop ratio: DesktopSizeInPixels: " + desktopSurfacePixel.ToString(), ID);
                    return;
                }
                int Total_Num_FgndRows = result_.Length;

                AnalyzerHelper analyzer_helper = AnalyzerHelper.Instance;
                // The percentiles requested per metric; each becomes a column named from its
                // integer part, e.g. "percentile_75".
                double []bins=new double[] {50, 75, 90};
                DataTable result = BuildSystemUsagebyFgndAppTable(bins);
                // Fills result with one row for each combination of foreground interval, metric
                // and aggregated group the query returns.
                GetAggregateStatsForIntervals(analyzer_helper, ref  FilteredRowsbyDesktopOccupancyRatio, options.IdcDatabaseFilename, bins, ref result, options.Logger, dbengine);
                if (result.Rows.Count == 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.SYSTEM_INFORMATION, "SystemUsagebyFgndApp result set is empty", ID);
                    return;
                }
                string DCAReportHeaderInfo = null;
                // The header string built from the system GUID becomes the prefix of the written
                // output.
                dbengine.GetV8RowHeader(options.SystemGuid , out DCAReportHeaderInfo);
                LogQueryResultsConfig atlConfig = new LogQueryResultsConfig();
                atlConfig.Prefix = DCAReportHeaderInfo;
                atlConfig.DirectoryPath = options.CollectorDataLocation;
                atlConfig.FilenamePrefix = SystemUsagebyFgndAppAtlFilePrefix;
                dbengine.logDataTableResults(atlConfig, result);
                
            }
            catch (System.Exception e)
            {
                // Any failure in the steps above is logged and ends the task without writing a
                // report; the finally block still closes the database.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.SYSTEM_ERROR, "Exception while running analyzer task: " + e.ToString(), ID);
            }
            finally
            {
                if (dbengine != null)
                {
                    dbengine.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// For each foreground interval, queries every configured metric over exactly that interval
        /// and copies the aggregates into result. It reads _systemUsagebyFgndAppConfig, so Execute
        /// must have set it.
        /// </summary>
        void GetAggregateStatsForIntervals(AnalyzerHelper helper, ref DataRow[] fgnd_filtered_data, string dbfilepath, double []bins, ref DataTable result, SvcLogger logger, DBQueryEngine db)
        {
            // Column positions in the helper's query results are looked up only on the first
            // non-empty result; every later result is read with those same positions.
            bool first_flag = false;
            int nrs_index = 0,
                  max_index = 0, 
                  min_index = 0, 
                  avg_index = 0,
                  metric_data_index = 0;
            // Parallel arrays: bin_index[i] is the result column for bins[i], and
            // temp_bin_index[i] is the matching column in the query result.
            int[] bin_index = new int[bins.Length];
            int[] temp_bin_index = new int[bins.Length];

            AnalyzerHelperConfiguration cfg = new AnalyzerHelperConfiguration();

            if (fgnd_filtered_data.Count() == 0)
            {
                logger.Log(SvcLogger.LogLevel.Info, "NO foreground processes to generate stats");
                return;
            }
            
            if (_systemUsagebyFgndAppConfig.MetricsConfig.Count() == 0)
            {
                logger.Log(SvcLogger.LogLevel.Info, "NO metrics found configured in the policy");
                return;
            }
           
            int result_TimeStamp_index = result.Columns.IndexOf("ts");
            int result_Pid_index = result.Columns.IndexOf("pid");
            int result_ProcName_index = result.Columns.IndexOf("proc_name");
            int result_foregd_duration_index = result.Columns.IndexOf("duration");
            int result_MetricName_index = result.Columns.IndexOf("metric_name");
            int result_AggregationType_index = result.Columns.IndexOf("aggregation_type");
            int result_AttributeLevel1_index = result.Columns.IndexOf("attribute_level1");
            int result_nrs_index = result.Columns.IndexOf("nrs");
            int result_avg_index = result.Columns.IndexOf("avg_val");
            int result_max_index = result.Columns.IndexOf("max_val");
            int result_min_index = result.Columns.IndexOf("min_val");
            
            for (int i = 0; i < bins.Length; i++)
            {
                bin_index[i] = result.Columns.IndexOf("percentile_" + ((int)bins[i]).ToString());
            }
            if(bins.Length>0)
                cfg.Percentiles = new double[bins.Length];
            Array.Copy(bins, cfg.Percentiles, bins.Length);
           
            foreach (DataRow fgnd_row in fgnd_filtered_data)
            {
                cfg.TimeStamp = Convert.ToDateTime(fgnd_row["measurement_time"]);
                // The query window starts at the foreground timestamp and covers the foreground
                // duration in whole seconds. Integer division truncates, so 2,500 ms gives 2
                // seconds; DurationBeforeSecs 0 means no data before the switch is included.
                cfg.DurationAfterSecs = Convert.ToInt32(fgnd_row["duration_millisecs"]) / 1000;
                cfg.ReportDataWithinDurationOnly = true;
                cfg.DurationBeforeSecs = 0;

                string DCATimeStamp = CommonHelper.ToDCAReportString(Convert.ToDateTime(fgnd_row["measurement_time"]));
                // Lowercasing gives the process name one spelling in the report regardless of how
                // it was recorded.
                string foreGroundProc = (fgnd_row["ForegroundAppName"].ToString()).ToLower();
                int foregroundDurationSecs = (Convert.ToInt32(fgnd_row["duration_millisecs"]) / 1000);
                // The foreground row's PRIVATE_DATA column holds the process id written to the pid
                // column.
                int foreGroundPid = (Convert.ToInt32(fgnd_row["PRIVATE_DATA"]));
                
                for (int j = 0; j < _systemUsagebyFgndAppConfig.MetricsConfig.Count(); j++)
                {
                    cfg.Metric = _systemUsagebyFgndAppConfig.MetricsConfig[j].MetricName;
                    // Negative MaxValue settings are turned into 0 before being passed to the
                    // helper.
                    cfg.MaxValue = _systemUsagebyFgndAppConfig.MetricsConfig[j].MaxValue > 0 ? _systemUsagebyFgndAppConfig.MetricsConfig[j].MaxValue : 0;

                    // The aggregation type picks the output shape. ToBeLumpedintoOne uses the
                    // multiple-persisted-data form, types from 1 up to ALL_MetricTotalTime use
                    // plain multiple groups, and any other value skips the metric for this
                    // interval.
                    if (_systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType == Convert.ToInt16(AggregationType.ToBeLumpedintoOne))
                        cfg.OutputType = AnalysisType.MultipleAnalysisGroupsMultiplePersistedData;
                    else if (_systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType > 0 && _systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType <= (int)AggregationType.ALL_MetricTotalTime)
                        cfg.OutputType = AnalysisType.MultipleAnalysisGroups;
                    else
                        continue;

                    // Types in the 0..ALL_MetricTotalTime range are cast straight to the enum;
                    // anything else falls back to USER_Config.
                    if (_systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType <= (int)AggregationType.ALL_MetricTotalTime && _systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType >= 0)
                        cfg.AggregationOverPvtData = (AggregationType)_systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType;
                    else    //CATCHALL AggregationType
                        cfg.AggregationOverPvtData = AggregationType.USER_Config;

                    DataTable temp_fgnd_result = null;

                    try
                    {
                        temp_fgnd_result = helper.GetIntervalDataFromDB(db, cfg, logger);

                        // A metric with no samples in this interval adds no rows; the loop moves
                        // on to the next metric.
                        if (temp_fgnd_result == null || temp_fgnd_result.Rows.Count == 0)
                            continue;

                        if (!first_flag)
                        {
                            nrs_index = temp_fgnd_result.Columns.IndexOf("COUNT");
                            avg_index = temp_fgnd_result.Columns.IndexOf("AVERAGE");
                            min_index = temp_fgnd_result.Columns.IndexOf("MIN");
                            max_index = temp_fgnd_result.Columns.IndexOf("MAX");
                            metric_data_index = temp_fgnd_result.Columns.IndexOf("PRIVATE_DATA");

                            for (int i = 0; i < bins.Length; i++)
                            {
                                temp_bin_index[i] = temp_fgnd_result.Columns.IndexOf((int)bins[i] + "_percentile");
                            }
                            first_flag = true;
                        }

                    }
                    catch (Exception)
                    {
                        // A failed query for one metric only skips that metric; the remaining
                        // metrics and intervals are still processed.
                        continue;
                    }

                    foreach (DataRow row_current in temp_fgnd_result.Rows)
                    {
                        // Each row of the query result becomes one report row, tagged with the
                        // foreground interval's timestamp, pid, name and duration.
                        DataRow result_ = result.NewRow();

                        result_.SetField<string>(result_TimeStamp_index, DCATimeStamp);
                        result_.SetField<int>(result_Pid_index, foreGroundPid);
                        result_.SetField<string>(result_ProcName_index, foreGroundProc);
                        result_.SetField<string>(result_MetricName_index, cfg.Metric);
                        result_.SetField<int>(result_foregd_duration_index, foregroundDurationSecs);
                        result_.SetField<int>(result_AggregationType_index, _systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType);


                        // Positive aggregation types write a fixed "0" attribute. Otherwise the
                        // query row's PRIVATE_DATA value is copied as the level-one attribute,
                        // keeping each group of the split apart.
                        if(_systemUsagebyFgndAppConfig.MetricsConfig[j].AggregationType > 0)
                        {
                        result_.SetField<string>(result_AttributeLevel1_index, "0");
                        
                        }
                        else
                        {
                            result_.SetField<string>(result_AttributeLevel1_index, (row_current.Field<string>(metric_data_index)));
                        }

                        result_.SetField<long>(result_nrs_index, row_current.Field<long>(nrs_index));
                        // Average, min, max and each percentile are rounded to two decimals, e.g.
                        // 12.3456 becomes 12.35.
                        result_.SetField<double>(result_avg_index, Math.Round(row_current.Field<double>(avg_index), 2));
                        result_.SetField<double>(result_min_index,Math.Round(row_current.Field<double>(min_index), 2));
                        result_.SetField<double>(result_max_index,Math.Round(row_current.Field<double>(max_index), 2));
                        for (int i = 0; i < bins.Length; i++)
                        {
                            result_.SetField<double>(bin_index[i], Math.Round(row_current.Field<double>(temp_bin_index[i]), 2));                            
                        }
                        result.Rows.Add(result_);
                    }
                }
            }
        }

        /// <summary>
        /// Build SystemUsagebyFgndApp DataTable schema
        /// </summary>
        /// <param name="bins"></param>
        /// <returns></returns>
        DataTable BuildSystemUsagebyFgndAppTable(double[] bins)
        {
            // Column order and types here define the report layout. GetAggregateStatsForIntervals
            // finds its target columns by name, so renaming a column here means changing the
            // IndexOf lookups there too.
            DataTable result = new DataTable();
            result.Columns.Add("ts", typeof(string));
            result.Columns.Add("pid", typeof(int));
            result.Columns.Add("proc_name", typeof(string));
            result.Columns.Add("duration", typeof(int));
            result.Columns.Add("metric_name", typeof(string));
            result.Columns.Add("aggregation_type", typeof(short));
            result.Columns.Add("attribute_level1", typeof(string));
            result.Columns.Add("nrs", typeof(int));
            result.Columns.Add("avg_val", typeof(double));
            result.Columns.Add("min_val", typeof(double));
            result.Columns.Add("max_val", typeof(double));
            for (int i = 0; i < bins.Length; i++)
            {
                // The cast drops any fractional part, so a bin of 90.5 would also be named
                // "percentile_90".
                result.Columns.Add("percentile_" + ((int)bins[i]).ToString(), typeof(double));
            }
            return result;
        }

        /// <summary>
        /// Writes one Info log entry with the policy thresholds, the excluded process names joined
        /// by commas, and one line per metric with its aggregation type.
        /// </summary>
        private void DumpConfiguration(SystemUsagebyFgndAppDataConfig SystemUsagebyFgndAppConfig, SvcLogger svclogger)
        {
            StringBuilder strbuilder = new StringBuilder("");

            if (SystemUsagebyFgndAppConfig.MetricsConfig != null)
            {
                foreach (MetricConfig metric in SystemUsagebyFgndAppConfig.MetricsConfig)
                {
                    // Each metric is written on its own line so the list reads cleanly inside the
                    // multi-line log text.
                    strbuilder.Append("Metric Name:" + metric.MetricName + " aggregation type:" + metric.AggregationType.ToString()).AppendLine();
                }
            }

            string filterProcessesToPrint = string.Empty;
            if (SystemUsagebyFgndAppConfig.FilterProcesses != null && SystemUsagebyFgndAppConfig.FilterProcesses.Count() > 0)
            {
                filterProcessesToPrint = string.Join(",", SystemUsagebyFgndAppConfig.FilterProcesses);
            }

            string loggingstring = String.Format(@"SystemUsagebyFgndAppConfig: 
                                 AppDesktopOccupancyThreshold:{0},
                                 MinFgndDurationThresholdMs: {1},
                                 WindowTimeinMsForDataAnalysisStart: {2},
                                 WindowTimeinMsForDataAnalysisEnd: {3},
                                 Filter Processes: {4},
                                 Configured metrics list:{5}",
                                 SystemUsagebyFgndAppConfig.AppDesktopOccupancyThreshold,
                                 SystemUsagebyFgndAppConfig.MinFgndDurationThresholdMs,
                                 SystemUsagebyFgndAppConfig.WindowTimeinMsForDataAnalysisStart,
                                 SystemUsagebyFgndAppConfig.WindowTimeinMsForDataAnalysisEnd,
                                 filterProcessesToPrint,
                                 strbuilder.ToString()
                                 );

            svclogger.Log(SvcLogger.LogLevel.Info, loggingstring);
        }

        /// <summary>
        /// If any metric is not parseable or valid in DB, this method will remove it from configured list
        /// What gets aggregated is based on configured metric list
        /// logger is passed in from execute method
        /// </summary>
        /// <param name="db_conn"></param>
        /// <param name="SystemUsagebyFgndAppConfig"></param>
        /// <returns></returns>
        bool ValidateMetrics(DBQueryEngine db_conn, ref SystemUsagebyFgndAppDataConfig SystemUsagebyFgndAppConfig, SvcLogger logger)
        {
            // Returns false when no metric survives or an exception occurs. A null config or a
            // null metric list leaves the config unchanged and returns true.
            bool bResult = true;
            try
            {
                if (SystemUsagebyFgndAppConfig != null)
                {
                    Dictionary<string, int> dict = new Dictionary<string, int>();
                    List<MetricConfig> list = new List<MetricConfig>();
                    AnalyzerHelper helper = AnalyzerHelper.Instance;

                    if (SystemUsagebyFgndAppConfig.MetricsConfig != null)
                    {
                        foreach (MetricConfig config in SystemUsagebyFgndAppConfig.MetricsConfig)
                        {
                            // The config's ToString value is the duplicate key: the first entry
                            // with a given key is checked and later ones are skipped, even when
                            // the first was dropped as missing from the database.
                            string key = config.ToString();

                            // Only these four aggregation types are kept; an entry with any other
                            // type is dropped without a log line and is not added to the key set.
                            if (config.AggregationType == (int)AggregationType.ToBeLumpedintoOne
                                || config.AggregationType == (int)AggregationType.ThreadSplitByApp
                                || config.AggregationType == (int)AggregationType.USER_Config
                                || config.AggregationType == (int)AggregationType.ThreadOccupancyBins
                                )
                            {
                                if (dict.ContainsKey(key))
                                    continue;

                                // A metric counts as present when the helper can resolve a data
                                // type for its name in the database.
                                if (helper.GetMetricDataType(db_conn, config.MetricName) != AnalyzerHelper.MetricDataType.Unknown)
                                {
                                    list.Add(config);
                                }
                                else
                                {
                                    logger.Log(SvcLogger.LogLevel.Info, "Metric data " + config.MetricName + " doesn't exist");
                                }
                                dict.Add(key, 0);
                            }
                        }

                        if (list.Count() == 0)
                        {
                            bResult = false;
                        }
                        // Replaces the list on the passed object; Execute passes its own field, so
                        // the task then works with the pruned list.
                        SystemUsagebyFgndAppConfig.MetricsConfig = list;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.Info, "Exception while validating metrics:" + e.ToString());
                bResult = false;
            }

            return bResult;
        }
                
        /// <summary>
        /// Builds a DataTable Select expression. For example, a 5000 ms minimum and excluded names
        /// "foo" and "a*b" give " duration_millisecs &gt;= 5000  AND ForegroundAppName NOT LIKE
        /// 'foo*'  AND ForegroundAppName NOT LIKE 'a[*]b*'".
        /// </summary>
        private string BuildFilterQueryonFgnd(SystemUsagebyFgndAppDataConfig SystemUsagebyFgndAppConfig)
        {
            string filterstring = null;
            
            StringBuilder filterExcludeProcesses = new StringBuilder();

            string filterByMinFgndDurationThreshold = String.Format(" duration_millisecs >= {0} ",
                                    SystemUsagebyFgndAppConfig.MinFgndDurationThresholdMs);

            if (SystemUsagebyFgndAppConfig.FilterProcesses != null && SystemUsagebyFgndAppConfig.FilterProcesses.Count() > 0)
            {
                // Each excluded name starts with its own " AND", so joining with a space keeps the
                // clauses valid; the trailing '*' makes each one a prefix match.
                string query = string.Join(" ",
                    SystemUsagebyFgndAppConfig.FilterProcesses.Select(p => " AND ForegroundAppName NOT LIKE '" + EscapeSpecialCharacters(p) + "*'"));
                filterExcludeProcesses.Append(query);
            }

            filterstring = filterByMinFgndDurationThreshold + filterExcludeProcesses.ToString();
            return filterstring;
        }

        /// <summary>
        /// Makes a value usable as literal text inside a quoted LIKE pattern in a DataTable
        /// expression. For example, "it's[1]" becomes "it''s[[]1[]]".
        /// </summary>
        public  string EscapeSpecialCharacters(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // Wrapping a wildcard or bracket in brackets makes LIKE match that character
                    // literally instead of treating it as pattern syntax.
                    case '*': case '%': case '[': case ']':
                        sb.Append("[").Append(c).Append("]");
                        break;
                    // A doubled single quote stands for one quote inside the string literal, so
                    // the value cannot end the literal early.
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
