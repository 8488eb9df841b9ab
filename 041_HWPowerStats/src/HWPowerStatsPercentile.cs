/*
 * Computes count, average, min, max and chosen percentiles of hardware power metrics over event
 * intervals and subevent intervals, writing two output files. Execute opens one DBQueryEngine that
 * every builder call shares. First, GetAggregateStatsForIntervals runs each configured metric over
 * options.Intervals, and the result is written with the event-level prefix. Next, subevent
 * intervals are read from PnPEventsDb and the metric list comes from policy or a built-in default,
 * with BLOB-typed metrics dropped. GetAggregateStatsForSubeventIntervals then produces the second
 * file. The same Bins array both names the percentile columns and tells AnalyzerHelper which
 * percentiles to compute.
 */
using System;
using System.Data;

using Intel.SUR.Common;
using System.Data.Common;
using System.Collections.Generic;

namespace HWPowerStats
{
    public class HWPowerStatsPercentile
    {
        private const string ID                                    = "HWPowerStatsPercentile";
        /// <summary>
        /// Filename prefixes for the event-level output and the subevent-level output.
        /// </summary>
        public  const string EventLevelOutputFilePrefix            = "V8_4_ACDC_POWER_USAGE";
        public  const string SubeventLevelOutputFilePrefix         = "V8_4_ACDC_SUBEVENT_POWER_USAGE";
        /// <summary>
        /// ts, event_name and duration are read from input interval rows and reused as output
        /// column names. The subevent_* names are likewise read from PnPEventsDb rows and written
        /// out.
        /// </summary>
        private const string EventNameColumn                       = "event_name";
        private const string EventTsColumn                         = "ts";
        private const string EventDurationColumn                   = "duration";
        private const string SubeventCategoryColumn                = "subevent_category";
        private const string SubeventNameColumn                    = "subevent_name";
        private const string SubeventTsColumn                      = "subevent_ts";
        private const string SubeventDurationColumn                = "subevent_duration";
        private const string MetricNameColumn                      = "MetricName";
        private const string AttributeMetricLevel1Column           = "AttributeMetricLevel1";
        private const string NumberOfSamplesColumn                 = "NumberOfSampels";
        private const string AvgValColumn                          = "AvgVal";
        private const string MinValColumn                          = "MinVal";
        private const string MaxValColumn                          = "MaxVal";
        /// <summary>
        /// Joined with each bin truncated to an integer to name one output column per percentile,
        /// e.g. bin 95 gives Percentile95.
        /// </summary>
        private const string PercentileColumn                      = "Percentile";

        //
        // The subevent level metrics are fetched from the policy file.
        // If they are empty in the policy then the following default list will be used.
        //

        private const AnalysisType DefaultPercentileMetricsOutputType =
                                   AnalysisType.Percentile;


        /// <summary>
        /// Used only when the policy supplies no subevent metric array. Execute builds new config
        /// objects from these instead of changing them, so the defaults stay the same from call to
        /// call.
        /// </summary>
        private readonly HWPowerMetricConfig[] DefaultSubeventPercentileMetrics =
        {
            new HWPowerMetricConfig("OS:PROCESSOR::% PROCESSOR TIME::_TOTAL",
                                    AnalysisType.Percentile,
                                    0,
                                    0),
            new HWPowerMetricConfig("HW::PACKAGE:RAP:WATTS:",
                                    AnalysisType.Percentile,
                                    0,
                                    300),
            new HWPowerMetricConfig("HW::CORE:AVG_FREQ:MHZ:",
                                    AnalysisType.Percentile,
                                    0,
                                    7000)
        };

        /// <summary>
        /// The event-level file is written before subevent work starts. A missing events database
        /// or empty subevent table therefore leaves that file written while the subevent file is
        /// skipped. Exceptions are logged, not rethrown. The finally block disposes the events
        /// database and closes the query connection on every path, including the early return.
        /// </summary>
        public void Execute(Options options)
        {
            DBQueryEngine query_engine = new DBQueryEngine();
            AnalyzerHelper analyzer_helper = AnalyzerHelper.Instance;
            PnPEventsDb eventsDb = null;

            try
            {
                DataTable query_results = new DataTable();
                // This engine is passed into every builder call, and they query through it with
                // GetIntervalDataFromDB.
                query_engine.InitDBConnection(options.dbfilepath, options.Logger);

                for (int i = 0; i < options.Metrics.Length; i++)
                {
                    query_results.Merge( GetAggregateStatsForIntervals( options.Metrics[i].MetricName,
                                                                        options.Metrics[i].MaxValue,
                                                                        options.Metrics[i].OutputType, 
                                                                        options.Intervals, 
                                                                        options.Bins, 
                                                                        query_engine, 
                                                                        options.Logger));
                }

                // Only a warning is logged; the empty table is still written, so the event-level
                // file exists even without data.
                if (query_results.Rows.Count == 0)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Warning,
                                   "No data exists: HWPowerStatsPercentile");
                }

                string prefix = null;
                LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                query_engine.GetV8RowHeader(options.SystemGuid, out prefix);
                logConfig.Prefix = prefix;
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = EventLevelOutputFilePrefix;
                query_engine.logDataTableResults(logConfig, query_results);

                // Query subevent level metrics.

                eventsDb = new PnPEventsDb(options.CollectorDataLocation, options.Logger);
                // A failed connection throws, ending the run after the event-level file is already
                // written.
                if (!eventsDb.InitConnection())
                {
                    throw new Exception("Error connecting to PnP events db: " +
                                        "HWPowerStatsPercentile");
                }

                DataTable eventIntervalsTable = eventsDb.GetDataTable();
                // Returning here still runs the finally block, so eventsDb is disposed and the
                // connection closed.
                if (eventIntervalsTable == null || eventIntervalsTable.Rows.Count <= 0)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Warning,
                                       "No pnpEventIntervals data exists: " +
                                       "HWPowerStatsPercentile");
                    return;
                }
  
                query_results = new DataTable();
                query_engine.InitDBConnection(options.dbfilepath, options.Logger);
                HWPowerMetricConfig[] metrics = DefaultSubeventPercentileMetrics;

                // if custom metricConfig is supported.
                if (PolicyManager.Instance.Policy != null &&
                    PolicyManager.Instance.Policy.HWPowerStatsConfig != null &&
                    PolicyManager.Instance.Policy.HWPowerStatsConfig.SubeventPercentileMetrics != null)
                {
                     metrics = PolicyManager.Instance.Policy.HWPowerStatsConfig.SubeventPercentileMetrics;
                }

                List<HWPowerMetricConfig> metricsList = new List<HWPowerMetricConfig>();
                foreach (HWPowerMetricConfig metric in metrics)
                {
                    // Metrics stored as BLOB are skipped, so they produce no subevent rows.
                    if (analyzer_helper.GetMetricDataType(query_engine, metric.MetricName) == AnalyzerHelper.DataType.BLOB)
                    {
                        // For Time Histograms
                        continue;
                    }
                
                    // A new config per metric leaves the policy or default objects unchanged.
                    // MaxValue of 0 or less becomes 0 and an Unknown output type becomes
                    // Percentile, e.g. MaxValue -1 with Unknown yields 0 and Percentile.
                    HWPowerMetricConfig config = new HWPowerMetricConfig(metric.MetricName,
                                                                            AnalysisType.Percentile,
                                                                            0,
                                                                            0);
                    config.MaxValue = metric.MaxValue > 0 ? metric.MaxValue : 0;
                    config.OutputType = metric.OutputType == AnalysisType.Unknown ? 
                                        AnalysisType.Percentile : metric.OutputType;
                    metricsList.Add(config);
                }
                // From here metrics holds only the filtered, normalized configs, so its length can
                // be smaller than the source list.
                metrics = metricsList.ToArray();

                // Every metric's table has the same columns, so after the first Merge sets the
                // schema the rest only append rows.
                for (int i = 0; i < metrics.Length; i++)
                {
                    query_results.Merge( GetAggregateStatsForSubeventIntervals( metrics[i].MetricName,
                                                                                metrics[i].MaxValue,
                                                                                metrics[i].OutputType, 
                                                                                eventIntervalsTable, 
                                                                                options.Bins, 
                                                                                query_engine, 
                                                                                options.Logger));
                }

                if (query_results.Rows.Count == 0)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Warning,
                                       "No data exists: HWPowerStatsPercentile");
                }

                // The prefix is fetched again and logConfig is reused, with only the filename
                // prefix changed.
                query_engine.GetV8RowHeader(options.SystemGuid, out prefix);
                logConfig.Prefix = prefix;
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = SubeventLevelOutputFilePrefix;
                query_engine.logDataTableResults(logConfig, query_results);
            }
            catch(Exception e)
            {
                options.Logger.Log(SvcLogger.LogLevel.Error, 
                                   "Exception while running HWPowerStatsPercentile task: " +
                                   e.ToString());
            }
            finally
            {
                if (eventsDb != null)
                {
                    eventsDb.Dispose();
                }

                if (query_engine != null)
                {
                    query_engine.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// For each interval in intervalTable, queries the window [ts, ts + duration seconds)
        /// through the shared connection and adds one output row per AnalyzerHelper result row. One
        /// configuration object is reused, with only its window fields changed per interval. Unlike
        /// the histogram task, the window start is not shifted.
        /// </summary>
        private DataTable GetAggregateStatsForIntervals(string metric,
                                                        double maxValue,
                                                        AnalysisType analysisType,
                                                        DataTable intervalTable,
                                                        double[] bins,
                                                        DBQueryEngine db,
                                                        SvcLogger logger)
        {
            DataTable resultTable = new DataTable();
            AnalyzerHelper analyzerHelper = AnalyzerHelper.Instance;

            AnalyzerHelperConfiguration config = new AnalyzerHelperConfiguration();
            config.Metric = metric;
            config.MaxValue = maxValue;
            config.OutputType = analysisType;
            config.Percentiles = bins;
            config.ReportDataWithinDurationOnly = true;

            resultTable.Columns.Add(EventTsColumn,          typeof(string));
            resultTable.Columns.Add(EventNameColumn,        typeof(string));
            resultTable.Columns.Add(EventDurationColumn,    typeof(int));
            resultTable.Columns.Add(MetricNameColumn,       typeof(string));
            resultTable.Columns.Add(AttributeMetricLevel1Column,typeof(string));
            resultTable.Columns.Add(NumberOfSamplesColumn,  typeof(int));
            resultTable.Columns.Add(AvgValColumn,           typeof(double));
            resultTable.Columns.Add(MinValColumn,           typeof(double));
            resultTable.Columns.Add(MaxValColumn,           typeof(double));

            // Percentile columns follow MaxVal in the order of bins.
            for (int i = 0; i < bins.Length; i++)
            {
                // Bins are truncated when naming columns, so 99 and 99.5 both map to Percentile99,
                // and the second Columns.Add throws DuplicateNameException.
                resultTable.Columns.Add(PercentileColumn + ((int)bins[i]).ToString(),
                                        typeof(double));
            }

            foreach (DataRow interval in intervalTable.Rows)
            {
                config.TimeStamp = interval.Field<DateTime>(EventTsColumn);
                config.DurationAfterSecs = interval.Field<double>(EventDurationColumn);

                DataTable tr = analyzerHelper.GetIntervalDataFromDB(db, config, logger);
                // A null result skips the interval; an empty table simply adds no rows.
                if (tr == null) continue;

                foreach (DataRow r in tr.Rows)
                {
                    DataRow eachrow = resultTable.NewRow();
                    // Timestamps go through ToDCAReportStringMs, and duration becomes truncated
                    // milliseconds, e.g. 1.2345 s gives 1234.
                    eachrow.SetField<string>(EventTsColumn,
                                             CommonHelper.ToDCAReportStringMs(interval.Field<DateTime>(EventTsColumn)));
                    eachrow.SetField<string>(EventNameColumn, 
                                             interval.Field<string>(EventNameColumn));
                    eachrow.SetField<int>(EventDurationColumn,
                                          (int)(interval.Field<double>(EventDurationColumn) * 1000));
                    eachrow.SetField<string>(MetricNameColumn, 
                                             metric);
                    eachrow.SetField<string>(AttributeMetricLevel1Column,
                                             r.Field<string>("PRIVATE_DATA"));
                    // The sample count is read from COUNT as long.
                    eachrow.SetField<long>(NumberOfSamplesColumn,
                                          r.Field<long>("COUNT"));
                    // Statistics are rounded to two decimals, e.g. 41.236 becomes 41.24.
                    eachrow.SetField<double>(AvgValColumn, Math.Round(r.Field<double>("AVERAGE"), 2));
                    eachrow.SetField<double>(MinValColumn, Math.Round(r.Field<double>("MIN"), 2));
                    eachrow.SetField<double>(MaxValColumn, Math.Round(r.Field<double>("MAX"), 2));

                    for (int i = 0; i < bins.Length; i++)
                    {
                        // Each value is read from the result column named by bins[i].ToString()
                        // plus _PERCENTILE, e.g. bin 95 reads 95_PERCENTILE. It is stored under
                        // the truncated output name.
                        eachrow.SetField<double>(PercentileColumn + ((int)bins[i]).ToString(),
                                                Math.Round(r.Field<double>(bins[i].ToString() + "_PERCENTILE"), 2));
                    }

                    resultTable.Rows.Add(eachrow);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Works like GetAggregateStatsForIntervals, but the query window comes from each row's
        /// subevent_ts and subevent_duration. Each output row also carries the parent event's ts,
        /// name and duration, plus the subevent category, name, timestamp and duration from the
        /// same row. Every intervalTable row must hold both event and subevent columns with the
        /// types read below.
        /// </summary>
        private DataTable GetAggregateStatsForSubeventIntervals(string metric,
                                                                double maxValue,
                                                                AnalysisType analysisType,
                                                                DataTable intervalTable,
                                                                double[] bins,
                                                                DBQueryEngine db,
                                                                SvcLogger logger)
        {
            DataTable resultTable = new DataTable();
            AnalyzerHelper analyzerHelper = AnalyzerHelper.Instance;

            AnalyzerHelperConfiguration config = new AnalyzerHelperConfiguration();
            config.Metric = metric;
            config.MaxValue = maxValue;
            config.OutputType = analysisType;
            config.Percentiles = bins;
            config.ReportDataWithinDurationOnly = true;

            resultTable.Columns.Add(EventTsColumn,          typeof(string));
            resultTable.Columns.Add(EventNameColumn,        typeof(string));
            resultTable.Columns.Add(EventDurationColumn,    typeof(int));
            resultTable.Columns.Add(SubeventCategoryColumn, typeof(string));
            resultTable.Columns.Add(SubeventNameColumn,     typeof(string));
            resultTable.Columns.Add(SubeventTsColumn,       typeof(string));
            resultTable.Columns.Add(SubeventDurationColumn, typeof(int));
            resultTable.Columns.Add(MetricNameColumn,       typeof(string));
            resultTable.Columns.Add(AttributeMetricLevel1Column,typeof(string));
            resultTable.Columns.Add(NumberOfSamplesColumn,  typeof(int));
            resultTable.Columns.Add(AvgValColumn,           typeof(double));
            resultTable.Columns.Add(MinValColumn,           typeof(double));
            resultTable.Columns.Add(MaxValColumn,           typeof(double));

            for (int i = 0; i < bins.Length; i++)
            {
                resultTable.Columns.Add(PercentileColumn + ((int)bins[i]).ToString(),
                                        typeof(double));
            }

            foreach (DataRow interval in intervalTable.Rows)
            {
                // The window covers [subevent_ts, subevent_ts + subevent_duration seconds); the
                // event-level ts and duration only label the row.
                config.TimeStamp = interval.Field<DateTime>(SubeventTsColumn);
                config.DurationAfterSecs = interval.Field<double>(SubeventDurationColumn);

                DataTable tr = analyzerHelper.GetIntervalDataFromDB(db, config, logger);
                // Empty results are skipped along with null ones, before any row is built.
                if (tr == null || tr.Rows.Count == 0)
                    continue;

                foreach (DataRow r in tr.Rows)
                {
                    DataRow eachrow = resultTable.NewRow();
                    eachrow.SetField<string>(EventTsColumn,
                                             CommonHelper.ToDCAReportStringMs(interval.Field<DateTime>(EventTsColumn)));
                    eachrow.SetField<string>(EventNameColumn,
                                             interval.Field<string>(EventNameColumn));
                    eachrow.SetField<int>(EventDurationColumn,
                                          (int)(interval.Field<double>(EventDurationColumn) * 1000));
                    eachrow.SetField<string>(SubeventCategoryColumn,
                                             interval.Field<string>(SubeventCategoryColumn));
                    eachrow.SetField<string>(SubeventNameColumn,
                                             interval.Field<string>(SubeventNameColumn));
                    eachrow.SetField<string>(SubeventTsColumn,
                                             CommonHelper.ToDCAReportStringMs(interval.Field<DateTime>(SubeventTsColumn)));
                    // Subevent duration is converted like the event duration, from seconds to
                    // truncated milliseconds.
                    eachrow.SetField<int>(SubeventDurationColumn,
                                          (int) (interval.Field<double>(SubeventDurationColumn) * 1000));
                    eachrow.SetField<string>(MetricNameColumn, 
                                             metric);
                    eachrow.SetField<string>(AttributeMetricLevel1Column, 
                                             r.Field<string>("PRIVATE_DATA"));
                    eachrow.SetField<long>(NumberOfSamplesColumn,
                                           r.Field<long>("COUNT"));
                    eachrow.SetField<double>(AvgValColumn, 
                                             Math.Round(r.Field<double>("AVERAGE"), 2));
                    eachrow.SetField<double>(MinValColumn, 
                                             Math.Round(r.Field<double>("MIN"), 2));
                    eachrow.SetField<double>(MaxValColumn, 
                                             Math.Round(r.Field<double>("MAX"), 2));

                    for (int i = 0; i < bins.Length; i++)
                    {
                        // The lookup and rounding match the event-level builder: the untruncated
                        // bin text plus _PERCENTILE is read, and the value is stored under the
                        // truncated column name.
                        eachrow.SetField<double>(PercentileColumn + ((int)bins[i]).ToString(),
                                                Math.Round(r.Field<double>(bins[i].ToString() + "_PERCENTILE"),
                                                           2));
                    }

                    resultTable.Rows.Add(eachrow);
                }
            }
            return resultTable;
        }
    }
}
