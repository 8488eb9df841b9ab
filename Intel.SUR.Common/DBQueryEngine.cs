/*
 * Holds one SQLite connection per instance: InitDBConnection opens it, every query method uses it
 * and CloseDBConnection disposes it, so callers open, query and close, usually closing in a
 * finally block. Results come back as DataTables through the private RetrieveTableData, which
 * binds named parameters; GetMetricValue and RetrieveHistogram build their SQL around it, and
 * GetSessionTimes reads the session open and close times from DB_META_DATA for the V8 row header
 * and the UTC times. logDataTableResults turns a table into a V8 report file, and LogQueryResults
 * chains a query into it. The logger passed to InitDBConnection is kept for all later messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Intel.SUR.Common
{
    /// <summary>
    /// SQLite access of the analyzer tasks: runs queries on the IDC collector's database (or on a task's scratch
    /// database that attaches it) and writes results as V8 reports.
    /// </summary>
    public class DBQueryEngine
    {
        /// <summary>
        /// Keys of DB_META_DATA; GetSessionTimes needs a value for all four of them.
        /// </summary>
        private const string OpenTimeUtcKey = "OPEN_TIME_UTC";
        private const string CloseTimeUtcKey = "CLOSE_TIME_UTC";
        private const string OpenTimeLocalKey = "OPEN_TIME_LOCAL";
        private const string CloseTimeLocalKey = "CLOSE_TIME_LOCAL";

        /// <summary>
        /// Null before InitDBConnection succeeds and after CloseDBConnection or a failed open.
        /// </summary>
        private SQLiteConnection _connection;
        private SvcLogger _logger;

        /// <summary>
        /// Opens the database file; a file that does not exist yet is created (the tasks' scratch databases).
        /// </summary>
        public bool InitDBConnection(string dbFilePath, SvcLogger logger)
        {
            // Stored before the open so that a failed open is logged too.
            _logger = logger;
            try
            {
                // Closing first lets one engine be reopened on another file without leaving the
                // earlier connection open.
                CloseDBConnection();
                _connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dbFilePath }.ConnectionString);
                _connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                Log(SvcLogger.LogLevel.Error, "Failed to open database " + dbFilePath + ": " + ex.Message);
                // After a failed open the engine is in the closed state, as after
                // CloseDBConnection.
                _connection = null;
                return false;
            }
        }

        /// <summary>
        /// A second call finds _connection null and does nothing.
        /// </summary>
        public void CloseDBConnection()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Runs a statement with no parameters; errors reach the caller.
        /// </summary>
        public void RunQuery(string query)
        {
            using (var command = new SQLiteCommand(query, _connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds no parameters, so any value in the query text is whatever the caller put there.
        /// </summary>
        public DataTable RetrieveTableData(string query)
        {
            return RetrieveTableData(query, new Dictionary<string, object>());
        }

        /// <summary>
        /// The V8 row header: the system guid and the open and close times (UTC, then local) of the database's sessions.
        /// </summary>
        public bool GetV8RowHeader(string systemGuid, out string rowHeader, char delimiter = '\u0001')
        {
            // Stays null whenever the method returns false.
            rowHeader = null;
            try
            {
                var times = GetSessionTimes();
                if (times == null)
                {
                    return false;
                }

                // Five fields: guid, open UTC, close UTC, open local, close local, each formatted
                // to the second.
                rowHeader = string.Join(delimiter.ToString(), systemGuid,
                    times[OpenTimeUtcKey].ToDCAReportString(), times[CloseTimeUtcKey].ToDCAReportString(),
                    times[OpenTimeLocalKey].ToDCAReportString(), times[CloseTimeLocalKey].ToDCAReportString());
                return true;
            }
            catch (Exception ex)
            {
                Log(SvcLogger.LogLevel.Error, "Failed to build the V8 row header: " + ex.Message);
                return false;
            }
        }

        public bool GetdbOpenCloseTimeUTC(out DateTime openTimeUtc, out DateTime closeTimeUtc)
        {
            openTimeUtc = DateTime.MinValue;
            closeTimeUtc = DateTime.MinValue;
            try
            {
                var times = GetSessionTimes();
                if (times == null)
                {
                    return false;
                }

                // DateTime.Parse of SQLite datetime() text gives Unspecified kind; SpecifyKind
                // marks the values as UTC without shifting them.
                openTimeUtc = DateTime.SpecifyKind(times[OpenTimeUtcKey], DateTimeKind.Utc);
                closeTimeUtc = DateTime.SpecifyKind(times[CloseTimeUtcKey], DateTimeKind.Utc);
                return true;
            }
            catch (Exception ex)
            {
                Log(SvcLogger.LogLevel.Error, "Failed to read the database open/close times: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Latest value of a numeric metric, found by its input description; -1 when the database has none.
        /// </summary>
        public double GetMetricValue(string metricName)
        {
            // ORDER BY and LIMIT after UNION ALL apply to the whole union, so the single row is
            // the latest sample across all three numeric tables.
            string query = string.Join(" UNION ALL ",
                new[] { "COUNTERS_DOUBLE_TIME_DATA", "COUNTERS_ULL_TIME_DATA", "COUNTERS_LL_TIME_DATA" }.Select(table =>
                    "SELECT D.VALUE AS VALUE, D.MEASUREMENT_TIME AS MEASUREMENT_TIME FROM INPUTS I INNER JOIN " + table +
                    " D ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID WHERE I.INPUT_DESCRIPTION = @name"))
                + " ORDER BY MEASUREMENT_TIME DESC LIMIT 1";

            var result = RetrieveTableData(query, new Dictionary<string, object> { { "@name", metricName } });
            // -1 for no sample or a NULL value; GetCpuSignature, for one, treats any value not
            // above 0 as none.
            if (result.Rows.Count == 0 || result.Rows[0][0] == DBNull.Value)
            {
                return -1;
            }
            return Convert.ToDouble(result.Rows[0][0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Per period (day or hour) and instance: sample count, mean, bin counts and maximum of a double metric.
        /// </summary>
        public DataTable RetrieveHistogram(HistogramStats stats)
        {
            var inv = CultureInfo.InvariantCulture;
            // "Hourly" in any case groups by hour; every other identifier groups by calendar day.
            string period = "Hourly".Equals(stats.Identifier, StringComparison.OrdinalIgnoreCase)
                ? "strftime('%Y-%m-%d %H:00:00', D.MEASUREMENT_TIME)"
                : "date(D.MEASUREMENT_TIME)";
            // Tolerance widens only the upper bound: HistogramMax 100 and TolerancePercent 10 give
            // 110.
            double upperLimit = stats.HistogramMax + (stats.HistogramMax * (stats.TolerancePercent / 100));

            var columns = new List<string> { period + " AS measurement_time" };
            if (stats.IncludeMetricName)
            {
                columns.Add("I.INPUT_DESCRIPTION AS metric_name");
            }
            columns.Add("D.PRIVATE_DATA AS instance");
            columns.Add("COUNT(*) AS samples");
            columns.Add("ROUND(AVG(D.VALUE), 2) AS mean");
            if (stats.IncludeHistMin)
            {
                // Invariant culture keeps '.' as the decimal point in the SQL text.
                columns.Add(string.Format(inv, "CAST({0} AS FLOAT) AS HistMin", stats.HistogramMin));
            }
            if (stats.IncludeHistMax)
            {
                columns.Add(string.Format(inv, "CAST({0} AS FLOAT) AS HistMax", stats.HistogramMax));
            }

            // Each bin starts at bins[i] and ends at bins[i + 1]; for bins {0, 50, 80}: bin0 is 0
            // to 50 with both ends included, bin1 above 50 to 80, bin2 above 80 up to the WHERE
            // limit. Samples below bins[0] but not below HistogramMin count in no bin.
            var bins = stats.HistBins;
            for (int i = 0; i < bins.Length; i++)
            {
                string lower = string.Format(inv, i == 0 ? "D.VALUE >= {0}" : "D.VALUE > {0}", bins[i]);
                string upper = i + 1 < bins.Length ? string.Format(inv, " AND D.VALUE <= {0}", bins[i + 1]) : string.Empty;
                columns.Add(string.Format(inv, "SUM(CASE WHEN {0}{1} THEN 1 ELSE 0 END) AS bin{2}", lower, upper, i));
            }
            columns.Add("CAST(ROUND(MAX(D.VALUE), 3) AS FLOAT) AS maxval");

            // Grouped by period and instance; ORDER BY 1 sorts on the period column, then on the
            // instance.
            string query = "SELECT " + string.Join(", ", columns) +
                " FROM INPUTS I INNER JOIN COUNTERS_DOUBLE_TIME_DATA D ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID" +
                string.Format(inv, " WHERE I.INPUT_DESCRIPTION = @name AND D.VALUE >= {0} AND D.VALUE <= {1}", stats.HistogramMin, upperLimit) +
                " GROUP BY " + period + ", D.PRIVATE_DATA ORDER BY 1, D.PRIVATE_DATA";

            return RetrieveTableData(query, new Dictionary<string, object> { { "@name", stats.MetricName } });
        }

        /// <summary>
        /// Runs the configured query and writes its rows as a V8 report.
        /// </summary>
        public bool LogQueryResults(LogQueryResultsConfig config)
        {
            try
            {
                // Errors of the query are caught here, so the method returns false instead of
                // throwing.
                return logDataTableResults(config, RetrieveTableData(config.Query));
            }
            catch (Exception ex)
            {
                Log(SvcLogger.LogLevel.Error, "Failed to log the results of " + config.FilenamePrefix + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the rows of the table to a V8 report in the configured folder: each row is the prefix and the
        /// row's values, joined by <see cref="CommonHelper.Delimiter"/>. A table without rows writes no file.
        /// </summary>
        public bool logDataTableResults(LogQueryResultsConfig config, DataTable table)
        {
            if (config == null || table == null || string.IsNullOrWhiteSpace(config.DirectoryPath))
            {
                return false;
            }
            // No rows is success without a file, so callers do not treat an empty result as a
            // failure.
            if (table.Rows.Count == 0)
            {
                Log(SvcLogger.LogLevel.Info, "No rows to report for " + config.FilenamePrefix);
                return true;
            }

            try
            {
                var report = new StringBuilder();
                foreach (DataRow row in table.Rows)
                {
                    // DBNull values become empty fields, since Convert.ToString of DBNull gives
                    // the empty string.
                    var values = row.ItemArray.Select(FormatValue);
                    if (config.Prefix != null)
                    {
                        // The prefix, when set, becomes the first field of every row.
                        values = new[] { config.Prefix }.Concat(values);
                    }
                    // Rows end with '\n' on every platform.
                    report.Append(string.Join(CommonHelper.Delimiter, values)).Append('\n');
                }

                Directory.CreateDirectory(config.DirectoryPath);
                string fileName = Path.Combine(config.DirectoryPath, CommonHelper.GenerateDCAStandardFilename(config.FilenamePrefix, ".V8", "_"));
                // UTF8Encoding with no arguments writes no byte order mark.
                File.WriteAllText(fileName, report.ToString(), new UTF8Encoding());
                Log(SvcLogger.LogLevel.Info, "Wrote " + table.Rows.Count + " rows to " + fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log(SvcLogger.LogLevel.Error, "Failed to write the " + config.FilenamePrefix + " report: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Parameters are bound by name; the command and adapter are disposed, and errors reach the
        /// caller.
        /// </summary>
        private DataTable RetrieveTableData(string query, Dictionary<string, object> parameters)
        {
            using (var command = new SQLiteCommand(query, _connection))
            {
                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }

                var table = new DataTable();
                using (var adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(table);
                }
                return table;
            }
        }

        /// <summary>
        /// Earliest open and latest close time of each kind in DB_META_DATA; null when one is missing.
        /// </summary>
        private Dictionary<string, DateTime> GetSessionTimes()
        {
            // One row per key: OPEN keys take the earliest time, CLOSE keys the latest, so several
            // sessions give the outer bounds, e.g. opens at 08:00 and 09:00 give 08:00. Values
            // that datetime() cannot read become NULL and are ignored by MIN and MAX.
            var table = RetrieveTableData(
                "SELECT KEY, CASE WHEN KEY LIKE 'OPEN%' THEN MIN(datetime(VALUE)) ELSE MAX(datetime(VALUE)) END " +
                "FROM DB_META_DATA WHERE VALUE IS NOT NULL AND KEY IN ('" + OpenTimeUtcKey + "', '" + CloseTimeUtcKey + "', '" +
                OpenTimeLocalKey + "', '" + CloseTimeLocalKey + "') GROUP BY KEY");

            // A key whose values all failed to parse has a NULL result and is dropped here, so the
            // count check below fails.
            var times = table.Rows.Cast<DataRow>().Where(r => r[1] != DBNull.Value)
                .ToDictionary(r => Convert.ToString(r[0]), r => DateTime.Parse(Convert.ToString(r[1]), CultureInfo.InvariantCulture));
            // All four times are needed; with any missing, callers return false.
            return times.Count == 4 ? times : null;
        }

        private static string FormatValue(object value)
        {
            if (value is DateTime)
            {
                // Dates are written to the second, in the same form as the row header.
                return ((DateTime)value).ToDCAReportString();
            }
            // Invariant culture keeps '.' as the decimal point of doubles in the report.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Logging is optional: with no logger, messages are dropped.
        /// </summary>
        private void Log(SvcLogger.LogLevel level, string message)
        {
            if (_logger != null)
            {
                _logger.Log(level, "DBQueryEngine: " + message);
            }
        }
    }
}
