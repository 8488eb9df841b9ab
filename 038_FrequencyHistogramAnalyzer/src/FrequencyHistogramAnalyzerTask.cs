/*
 * Builds a per-interval histogram of IA frequency against active core count. Each ACDC event
 * interval from the IDC database gets one SQL query. The query pivots QNR_SAMPLER counter samples
 * into one row per measurement time and private_data value, then counts the samples sharing each
 * frequency/core pair. Each counted row is tagged with its interval's start, event name and
 * duration and added to a single table. That table is written as one output with a V8 header and
 * the file prefix. The database connection is opened only after intervals are found and is closed
 * in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AnalyzerTask;
using Intel.SUR.Common;

namespace FrequencyHistogramAnalyzer
{
    public class FrequencyHistogramAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// ID is handed to the base class and tags error messages; FilePrefix names the output
        /// files and tags the no-data warnings.
        /// </summary>
        private const string ID = "FrequencyHistogram";
        private const string FilePrefix = "V8_2_FREQUENCY_HISTOGRAM";

        public FrequencyHistogramAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            var analyzer = AnalyzerHelper.Instance;
            DBQueryEngine queryEngine = null;
            var resultTable = new DataTable();
            try
            {
                var acdcIntervals = analyzer.GetDisplayACDCIntervals(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger, 0d);
                var intervalCount = acdcIntervals.Rows.Count;

                // This return happens before the query engine exists, so the finally block finds
                // it null and closes nothing.
                if (intervalCount <= 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.IntervalScriptNoDataFound, "No ACDC event interval data", FilePrefix);
                    return;
                }

                queryEngine = new DBQueryEngine();
                var dbopen = queryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                if (!dbopen)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.GenericAnalyzerTaskLoadError, "Failed to open IDC database file", ID);
                    return;
                }

                resultTable.Columns.Add("ts", typeof(string));
                resultTable.Columns.Add("event_name", typeof(string));
                resultTable.Columns.Add("duration", typeof(Int32));
                resultTable.Columns.Add("ia_freq_mhz", typeof(Int64));
                resultTable.Columns.Add("ia_active_cores", typeof(Int32));
                resultTable.Columns.Add("nrs", typeof(Int32));

                foreach (DataRow intervalRow in acdcIntervals.Rows)
                {
                    var startTime = intervalRow.Field<DateTime>("ts");
                    // For example, ts 10:00:00 with duration 90.5 gives an end of 10:01:30.5,
                    // which the seconds-only format below writes as 10:01:30.
                    var endTime = startTime.AddSeconds(intervalRow.Field<double>("duration"));

                    // The inner query takes, per (measurement_time, private_data) with
                    // private_data 1 to 5, the IA_FREQ and IA_C0_CORES_COUNT values, using 0 where
                    // one is absent. The outer query counts samples per pair, so three samples at
                    // 2400 with 4 cores become one row 2400, 4, 3. The HAVING clause drops pairs
                    // with no frequency but keeps zero cores.
                    var sqlCmdString = string.Format(@"SELECT 
                        {0},
                        {1}, 
                        count(*) as {2}
                        from
                        (
	                        select measurement_time,
	                        private_data,
	                        max(case when i.input_description='IA_FREQ' then u.value else 0 end) as {0},
	                        max(case when i.input_description='IA_C0_CORES_COUNT' then u.value else 0 end) as {1}
	                        FROM inputs i inner join INPUT_LIBRARIES l
	                        inner join counters_ull_time_data u 
	                        on i.id_input=u.id_input and i.session_id=u.session_id
	                        and i.id_input_library=l.id_input_library and i.session_id=l.session_id
	                        where l.name='QNR_SAMPLER' 
	                        and measurement_time is not null 
	                        and measurement_time >= datetime('{3}')
	                        and measurement_time < datetime('{4}')
	                        and u.private_data >= 1 and u.private_data <=5 
	                        and i.input_description IN ('IA_FREQ','IA_C0_CORES_COUNT')
	                        group by measurement_time,private_data
                        ) group by {0},{1} 
                        having {0} > 0 and {1} >= 0",
            "ia_freq_mhz", "ia_active_cores", "nrs", startTime.ToString("yyyy-MM-dd HH:mm:ss"), endTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    var queryResults = queryEngine.RetrieveTableData(sqlCmdString);

                    foreach (DataRow row in queryResults.Rows)
                    {

                        var datarow = resultTable.NewRow();
                        // Interval fields are repeated on every histogram row of that interval,
                        // and the cast truncates the duration, so 90.7 becomes 90.
                        datarow.SetField("ts", intervalRow.Field<DateTime>("ts").ToDCAReportString());
                        datarow.SetField("event_name", intervalRow.Field<string>("event_name"));
                        datarow.SetField("duration", (int)intervalRow.Field<double>("duration"));
                        datarow.SetField("ia_freq_mhz", row.Field<Int64>("ia_freq_mhz"));
                        datarow.SetField("ia_active_cores", row.Field<Int64>("ia_active_cores"));
                        datarow.SetField("nrs", row.Field<Int64>("nrs"));
                        resultTable.Rows.Add(datarow);
                    }
                }

                // If no interval produced any histogram rows, only a warning is logged and no file
                // is written.
                if (resultTable.Rows.Count > 0)
                {
                    LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                    string v8ReportHeader;
                    // The header built from the system GUID becomes the prefix of the logged
                    // output, which goes to the collector data location.
                    queryEngine.GetV8RowHeader(options.SystemGuid, out v8ReportHeader, '\u0001');
                    logConfig.Prefix = v8ReportHeader;

                    logConfig.DirectoryPath = options.CollectorDataLocation;
                    logConfig.FilenamePrefix = FilePrefix;

                    queryEngine.logDataTableResults(logConfig, resultTable);
                }
                else
                {
                    LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.IntervalScriptNoDataFound, "No frequency and core data found in intervals", FilePrefix);
                }
            }
            catch (Exception ex)
            {
                // An exception inside the loop abandons the remaining intervals, and since writing
                // happens after the loop, no partial results are written.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.GenericAnalyzerTaskLoadError,
                    "Exception while running analyzer task: " + ex.ToString(), ID);
            }
            finally
            {
                // The null-conditional covers the early return taken before the engine was
                // created.
                queryEngine?.CloseDBConnection();
            }
        }
    }
}
