/*
 * Builds per-interval histogram rows for hardware power metrics and writes them to one output
 * file. Execute runs each configured metric through GetAggregateStatsForIntervals, which asks
 * AnalyzerHelper for binned counts per interval and relabels bin keys with GenereateNameForKey. It
 * then appends a per-core frequency histogram that GenerateICLInstantFrequencyHistogram computes
 * with its own SQL query. Both builders emit the same eight columns in the same order, so Merge
 * stacks their rows into one table. Only after all data is gathered does Execute open a
 * connection, fetch the row header prefix and write the table.
 */
using System;
using System.Data;
using System.Data.Common;

using Intel.SUR.Common;

namespace HWPowerStats
{
    public class HWPowerStatsHisto
    {
        private const string ID                                    = "HWPowerStatsHisto";
        /// <summary>
        /// Filename prefix passed to logDataTableResults for the merged output.
        /// </summary>
        public  const string V8_HW_POWER_STATS_HISTO               = "V8_4_ACDC_HISTO_USAGE";
        /// <summary>
        /// These names are used twice: input interval rows must have ts (DateTime), event_name
        /// (string) and duration (double seconds), and all eight names form the output schema both
        /// builders share.
        /// </summary>
        private const string EventTimestampColumn                         = "ts";
        private const string EventNameColumn                              = "event_name";
        private const string EventDurationColumn                          = "duration";
        private const string MetricName                                   = "metric_name";
        private const string AttributeLevel1Column                        = "attribute_metric_level1";
        private const string AttributeLevel2Column                        = "attribute_metric_level2";
        private const string NumberOfSamplesColumn                        = "nrs";
        private const string Count                                        = "count";



        /// <summary>
        /// Writing happens only after every builder returns, and any exception is logged, not
        /// rethrown. A failure in one metric or in the frequency query therefore leaves no output
        /// file for this run.
        /// </summary>
        public void Execute(Options options)
        {
            DBQueryEngine query_engine = new DBQueryEngine();
            AnalyzerHelper analyzer_helper = AnalyzerHelper.Instance;

            try
            {
                DataTable query_results = new DataTable();
            
                // The first Merge into the column-less table takes on the source schema, and later
                // merges with identical columns only append rows.
                for (int i = 0; i < options.Metrics.Length; i++)
                {
                    query_results.Merge(GetAggregateStatsForIntervals(options.Metrics[i].MetricName, 
                                                                      options.Metrics[i].MaxValue,
                                                                      options.Metrics[i].OutputType,
                                                                      options.Intervals,
                                                                      options.Metrics[i].Bins,
                                                                      options.dbfilepath, 
                                                                      options.Logger));
                }


                // This runs on every call whatever metrics are configured; its errors arrive
                // wrapped and land in the catch below.
                query_results.Merge(GenerateICLInstantFrequencyHistogram(options.Intervals,
                                                                        options.dbfilepath,
                                                                        options.Logger));

                // Execution goes on, and the empty table is still handed to logDataTableResults.
                if (query_results.Rows.Count == 0)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Error, "No data exists: HWPowerStatsHisto");
                    
                    // do not throw exception to let other stats to dump as well
                }

                string prefix = null;

                // The connection is opened only here because it serves just GetV8RowHeader and the
                // write. The builders query by file path or through their own engine.
                query_engine.InitDBConnection(options.dbfilepath, options.Logger);

                LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                // GetV8RowHeader derives prefix from the system GUID, and logConfig carries it to
                // the writer with the target directory and filename prefix.
                query_engine.GetV8RowHeader(options.SystemGuid, out prefix);
                logConfig.Prefix = prefix;
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = V8_HW_POWER_STATS_HISTO;
                query_engine.logDataTableResults(logConfig, query_results);
            }
            catch (Exception e)
            {
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running HWPowerStatsHisto task: " + e.ToString());
            }
            finally
            {
                // CloseDBConnection is reached even when an exception came before InitDBConnection
                // was called.
                if (query_engine != null)
                {
                    query_engine.CloseDBConnection();
                }
            }
        }


        /// <summary>
        /// For each interval, yields one row per (core, frequency) pair holding that pair's sample
        /// count and the core's total. It uses its own DBQueryEngine, which is opened here and
        /// closed in finally. A failed connection or query error is rethrown as a new Exception
        /// holding the original text.
        /// </summary>
        private DataTable GenerateICLInstantFrequencyHistogram(DataTable intervals,
                                                            string dbFileName,
                                                            SvcLogger logger)
        {
            DataTable result_table = new DataTable();
            DBQueryEngine db = new DBQueryEngine();
            try
            {
                if (!db.InitDBConnection(dbFileName, logger))
                {
                    throw  new Exception("Failed to connect to DB");
                }

                string metricName ="STS::CORE:INSTANT_FREQ:MHZ:";
                string coreIdName = "coreId";
                string coreFreqName = "coreFreq";
                // Reusing the output column constants as SQL aliases lets the rows below read
                // results back by the same names.
                string totalCoreFreqCount = Count;
                string numberOfCoreFreqSamples = NumberOfSamplesColumn;

                // Rows are filled by index 0 to 7, so reordering or inserting a column here shifts
                // values into the wrong columns.
                result_table.Columns.Add(EventTimestampColumn, typeof(string));
                result_table.Columns.Add(EventNameColumn, typeof(string));
                result_table.Columns.Add(EventDurationColumn, typeof(int));
                result_table.Columns.Add(MetricName, typeof(string));
                result_table.Columns.Add(AttributeLevel1Column, typeof(string));
                result_table.Columns.Add(NumberOfSamplesColumn, typeof(int));
                result_table.Columns.Add(AttributeLevel2Column, typeof(string));
                result_table.Columns.Add(Count, typeof(int)); 

                foreach (DataRow interval in intervals.Rows)
                {
                    // The window is [ts, ts + duration). For example, ts 10:00:00 with duration
                    // 2.5 ends at 10:00:02.5, but the format below drops fractions, so the query
                    // uses 10:00:00 to 10:00:02.
                    DateTime startTime = interval.Field<DateTime>(EventTimestampColumn);
                    DateTime endTime = startTime.AddSeconds(interval.Field<double>(EventDurationColumn));
                    // Each UNION ALL branch reads the same samples and takes one byte of VALUE
                    // times 100: core 1 bits 0–7, core 2 bits 8–15, core 3 bits 16–23, core 4 bits
                    // 24–31. VALUE 0x1E1C1A18 gives 2400, 2600, 2800 and 3000. The window sum of
                    // count(*) per core_id is the core's total, so 3 samples at 2400 and 1 at 3000
                    // give rows (1,2400,3,4) and (1,3000,1,4).
                    string query = String.Format(@"SELECT core_id as {0},Core_Freq as {1},count(*) as {2}, sum(count(*)) over (PARTITION by core_id) as {3}
                    FROM
                    (
                    SELECT 
                    1 as core_id,
                    (VALUE & 0XFF) * 100 as Core_Freq
                    FROM INPUTS I
                    INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
                    where INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::'
                    and measurement_time is not null
                    and measurement_time >= datetime('{4}')
                    and measurement_time < datetime('{5}')
                    UNION ALL

                    SELECT 
                    2 as core_id,
                    (( VALUE >> 8)& 0XFF) * 100 as Core_Freq
                    FROM INPUTS I
                    INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
                    where INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::' 
                    and measurement_time is not null
                    and measurement_time >= datetime('{4}')
                    and measurement_time < datetime('{5}')
                    UNION ALL

                    SELECT 
                    3 as core_id,
                    (( VALUE >> 16)& 0XFF) * 100 as Core_Freq
                    FROM INPUTS I
                    INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
                    where INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::'
                    and measurement_time is not null
                    and measurement_time >= datetime('{4}')
                    and measurement_time < datetime('{5}') 
                    UNION ALL

                    SELECT 
                    4 as core_id,
                    (( VALUE >> 24)& 0XFF) * 100 as Core_Freq
                    FROM INPUTS I
                    INNER JOIN COUNTERS_ULL_TIME_DATA U on I.ID_INPUT=U.ID_INPUT and I.SESSION_ID=U.SESSION_ID
                    where INPUT_DESCRIPTION='ICL:STS::IA_FREQ_RATIO_PER_CORE_MASK::'
                    and measurement_time is not null
                    and measurement_time >= datetime('{4}')
                    and measurement_time < datetime('{5}')
                    )
                    group by core_id,Core_Freq
                    ", coreIdName, 
                    coreFreqName, 
                    totalCoreFreqCount, 
                    numberOfCoreFreqSamples, 
                    startTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    endTime.ToString("yyyy-MM-dd HH:mm:ss"));

                // A null result skips this interval.
                DataTable results = db.RetrieveTableData(query);
                if (results == null)
                {
                    continue;
                }

                foreach (DataRow row in results.Rows)
                {
                    DataRow eachrow = result_table.NewRow();
                    // Duration becomes whole milliseconds, e.g. 2.5 s gives 2500. Integer results
                    // are read as long, and Convert.ToInt32 throws OverflowException outside Int32
                    // range, which the catch wraps.
                    eachrow.SetField<string>(0, CommonHelper.ToDCAReportStringMs(interval.Field<DateTime>(EventTimestampColumn)));
                    eachrow.SetField <string>(1,interval.Field<string>(EventNameColumn));
                    eachrow.SetField<int>(2,((int)(interval.Field<double>(EventDurationColumn)*1000)));
                    eachrow.SetField<string>(3,metricName);
                    // level1 holds the core id and level2 the frequency value as text. nrs gets
                    // the per-core total and count the per-frequency count.
                    eachrow.SetField<string>(4,row.Field<long>(coreIdName).ToString());
                    eachrow.SetField<int>(5, Convert.ToInt32(row.Field<long>(numberOfCoreFreqSamples)));
                    eachrow.SetField<string>(6,row.Field<long>(coreFreqName).ToString());
                    eachrow.SetField<int>(7,Convert.ToInt32(row.Field<long>(totalCoreFreqCount)));
                    result_table.Rows.Add(eachrow);
                }
            }

               
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Exception encountered during GenerateICLInstantFrequencyHistogram. Details: {0}", e.ToString()));
            }
            finally
            {
                db.CloseDBConnection();
            }
            return result_table;
        }


        /// <summary>
        /// Calls AnalyzerHelper.GetIntervalData once per interval, reusing one configuration whose
        /// window fields are overwritten each pass. The bin width, in metric units, becomes a
        /// quantizer of 1/bin, e.g. bin 0.5 gives 2. GenereateNameForKey maps keys back by
        /// multiplying by bin.
        /// </summary>
        private DataTable GetAggregateStatsForIntervals(string metric,
                                                        double max_value,
                                                        AnalysisType output_type,
                                                        DataTable interval_table,
                                                        double bin,
                                                        string dbfilepath, 
                                                        SvcLogger logger)
        {
            DataTable result_table = new DataTable();
            AnalyzerHelper analyzer_helper = AnalyzerHelper.Instance;
                
            AnalyzerHelperConfiguration config = new AnalyzerHelperConfiguration();
            config.Metric = metric;
            config.MaxValue = max_value;
            config.OutputType = output_type;
            config.ReportDataWithinDurationOnly = true;
            config.HistBinQuantizer = 1.0 / bin;
                
            result_table.Columns.Add(EventTimestampColumn,      typeof(string));
            result_table.Columns.Add(EventNameColumn,           typeof(string));
            result_table.Columns.Add(EventDurationColumn,       typeof(int));
            result_table.Columns.Add(MetricName,                typeof(string));
            result_table.Columns.Add(AttributeLevel1Column,     typeof(string));
            result_table.Columns.Add(NumberOfSamplesColumn,     typeof(int));
            result_table.Columns.Add(AttributeLevel2Column,     typeof(string));
            result_table.Columns.Add(Count,                     typeof(int)); 

            foreach (DataRow interval in interval_table.Rows)
            {
                config.TimeStamp = interval.Field<DateTime>(EventTimestampColumn);
                // The window starts 5 seconds after ts while keeping the full duration, covering
                // [ts+5, ts+5+duration). Output rows still report the unshifted ts.
                config.TimeStamp = config.TimeStamp.AddSeconds(5);
                config.DurationAfterSecs = interval.Field<double>(EventDurationColumn);

                DataTable tr = analyzer_helper.GetIntervalData(config, dbfilepath, logger);
                // Intervals with no data come back null and add no rows.
                if (tr == null) continue;

                foreach (DataRow r in tr.Rows)
                {
                    DataRow eachrow = result_table.NewRow();
                    eachrow.SetField<string>(0, CommonHelper.ToDCAReportStringMs(interval.Field<DateTime>(EventTimestampColumn)));
                    eachrow.SetField <string>(1, interval.Field<string>(EventNameColumn));
                    eachrow.SetField<int>(2,((int)(interval.Field<double>(EventDurationColumn)*1000)));
                    eachrow.SetField<string>(3, metric);
                    // Results are read by name: PRIVATE_DATA goes to level1, TOTAL to nrs, KEY
                    // relabeled as a bin value to level2, and VALUE to count. Fields are set by
                    // index and depend on the column order above.
                    eachrow.SetField<string>(4, r.Field<string>("PRIVATE_DATA"));
                    eachrow.SetField<int>(5, r.Field<int>("TOTAL"));
                    eachrow.SetField<string>(6, GenereateNameForKey(r.Field<string>("KEY"), bin));
                    eachrow.SetField<int>(7, r.Field<int>("VALUE"));
                    result_table.Rows.Add(eachrow);
                    
                }
            }
            return result_table;
        }

        /// <summary>
        /// Turns an integer bin key into its value in metric units, e.g. key "7" with bin 0.5 gives
        /// "3.5". A NaN bin returns the key unchanged. A non-integer key makes Int32.Parse throw
        /// FormatException, which propagates to Execute's catch.
        /// </summary>
        private string GenereateNameForKey(String key, Double bin)
        {
            if (Double.IsNaN(bin)) return key;

            Double key_double = Int32.Parse(key);
            return (key_double * bin).ToString();
        }
    }
}
