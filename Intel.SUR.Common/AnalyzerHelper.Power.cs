using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Intel.SUR.Common
{
    public partial class AnalyzerHelper
    {
        // CPUID leaf 1 EAX of the processor, recorded by the HW meta input library.
        private const string CpuIdInput = "HW_META:::CPUID::";

        // Sampled CPU utilization (percent, double counter) of each process; PRIVATE_DATA is the process's executable name.
        private const string ProcessCpuUtilizationInput = "OS::PROCESS:CPU_UTILIZATION:PERCENT:";

        private static readonly string[] NumericCounterTables = { "COUNTERS_DOUBLE_TIME_DATA", "COUNTERS_ULL_TIME_DATA", "COUNTERS_LL_TIME_DATA" };

        private static readonly KeyValuePair<Common.DataType, string>[] CounterTables =
        {
            new KeyValuePair<Common.DataType, string>(Common.DataType.DOUBLE, "COUNTERS_DOUBLE_TIME_DATA"),
            new KeyValuePair<Common.DataType, string>(Common.DataType.ULL, "COUNTERS_ULL_TIME_DATA"),
            new KeyValuePair<Common.DataType, string>(Common.DataType.LL, "COUNTERS_LL_TIME_DATA"),
            new KeyValuePair<Common.DataType, string>(Common.DataType.STRING, "COUNTERS_STRING_TIME_DATA"),
            new KeyValuePair<Common.DataType, string>(Common.DataType.BLOB, "COUNTERS_BLOB_TIME_DATA"),
            new KeyValuePair<Common.DataType, string>(Common.DataType.UUID, "COUNTERS_UUID_TIME_DATA")
        };

        /// <summary>
        /// The <see cref="Common.DataType"/> values that tasks compare GetMetricDataType's result with, under their names.
        /// </summary>
        public static class DataType
        {
            public const Common.DataType BLOB = Common.DataType.BLOB;
        }

        public static class MetricDataType
        {
            public const Common.DataType Unknown = Common.DataType.METRICS_TYPE_UNDEFINED;
        }

        /// <summary>
        /// The counters table that holds samples of the metric; METRICS_TYPE_UNDEFINED when the database has none.
        /// </summary>
        public Common.DataType GetMetricDataType(DBQueryEngine db, string metricName)
        {
            foreach (var table in CounterTables)
            {
                if (db.RetrieveTableData(SamplesQuery(table.Value, metricName, "D.VALUE", string.Empty) + " LIMIT 1").Rows.Count > 0)
                {
                    return table.Key;
                }
            }
            return Common.DataType.METRICS_TYPE_UNDEFINED;
        }

        /// <summary>
        /// The processor's signature: CPUID leaf 1 EAX without the stepping (e.g. 0x806E); 0 when the database has none.
        /// </summary>
        public long GetCpuSignature(DBQueryEngine db)
        {
            double cpuId = db.GetMetricValue(CpuIdInput);
            return cpuId > 0 ? (long)cpuId >> 4 : 0;
        }

        /// <summary>
        /// The topNumber processes with the most CPU use in the period, most first, followed by those of
        /// includeProcessNames that are not among them. Empty when the database cannot be read.
        /// </summary>
        public IEnumerable<AggregateTopProcess> GetTopCpuAggregateProcesses(string dbFilePath, int topNumber, string[] includeProcessNames,
            SvcLogger logger, TopProcessConfiguration period)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return new List<AggregateTopProcess>();
                }

                string query = "SELECT CAST(D.PRIVATE_DATA AS TEXT), COUNT(*), AVG(D.VALUE) FROM INPUTS I INNER JOIN COUNTERS_DOUBLE_TIME_DATA D " +
                    "ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID WHERE I.INPUT_DESCRIPTION = '" + ProcessCpuUtilizationInput + "'" +
                    TimeCondition(period.StartTime, period.EndTime) + " GROUP BY CAST(D.PRIVATE_DATA AS TEXT) ORDER BY SUM(D.VALUE) DESC, 1";
                var processes = engine.RetrieveTableData(query).Rows.Cast<DataRow>()
                    .Select(r => new AggregateTopProcess(Convert.ToString(r[0]), Convert.ToInt32(r[1]), Convert.ToDouble(r[2], CultureInfo.InvariantCulture)))
                    .ToList();

                var top = processes.Take(topNumber).ToList();
                if (includeProcessNames != null)
                {
                    top.AddRange(processes.Skip(topNumber).Where(p => includeProcessNames.Contains(p.Name)));
                }
                return top;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "AnalyzerHelper GetTopCpuAggregateProcesses failed: " + ex.Message);
                return new List<AggregateTopProcess>();
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

        /// <summary>
        /// Histogram of the metric's samples in the configured interval, per instance: PRIVATE_DATA, TOTAL (the instance's
        /// samples), KEY (bin number, floor(value * HistBinQuantizer)) and VALUE (samples in the bin). Null when the
        /// database cannot be read.
        /// </summary>
        public DataTable GetIntervalData(AnalyzerHelperConfiguration config, string dbFilePath, SvcLogger logger)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                var histogram = new DataTable();
                histogram.Columns.Add("PRIVATE_DATA", typeof(string));
                histogram.Columns.Add("TOTAL", typeof(int));
                histogram.Columns.Add("KEY", typeof(string));
                histogram.Columns.Add("VALUE", typeof(int));

                foreach (var instance in GetIntervalSamples(engine, config))
                {
                    foreach (var bin in instance.GroupBy(v => (long)Math.Floor(v * config.HistBinQuantizer)).OrderBy(b => b.Key))
                    {
                        histogram.Rows.Add(instance.Key, instance.Count(), bin.Key.ToString(CultureInfo.InvariantCulture), bin.Count());
                    }
                }
                return histogram;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "AnalyzerHelper GetIntervalData failed for " + config.Metric + ": " + ex.Message);
                return null;
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

        /// <summary>
        /// Statistics of the metric's samples in the configured interval, per instance: PRIVATE_DATA, COUNT, AVERAGE, MIN,
        /// MAX and, for each configured percentile p, "p_PERCENTILE" (the nearest-rank value). Null when the query fails.
        /// </summary>
        public DataTable GetIntervalDataFromDB(DBQueryEngine db, AnalyzerHelperConfiguration config, SvcLogger logger)
        {
            try
            {
                double[] percentiles = config.Percentiles ?? new double[0];
                var stats = new DataTable();
                stats.Columns.Add("PRIVATE_DATA", typeof(string));
                stats.Columns.Add("COUNT", typeof(long));
                stats.Columns.Add("AVERAGE", typeof(double));
                stats.Columns.Add("MIN", typeof(double));
                stats.Columns.Add("MAX", typeof(double));
                foreach (double p in percentiles)
                {
                    stats.Columns.Add(p.ToString(CultureInfo.InvariantCulture) + "_PERCENTILE", typeof(double));
                }

                foreach (var instance in GetIntervalSamples(db, config))
                {
                    double[] values = instance.OrderBy(v => v).ToArray();
                    var row = stats.Rows.Add(instance.Key, values.LongLength, values.Average(), values[0], values[values.Length - 1]);
                    for (int i = 0; i < percentiles.Length; i++)
                    {
                        row[5 + i] = values[Math.Max((int)Math.Ceiling(percentiles[i] / 100 * values.Length) - 1, 0)];
                    }
                }
                return stats;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "AnalyzerHelper GetIntervalDataFromDB failed for " + config.Metric + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The metric's numeric samples from DurationBeforeSecs before TimeStamp to DurationAfterSecs after it (without end
        /// unless ReportDataWithinDurationOnly), below MaxValue when that is set, grouped by instance: each PRIVATE_DATA
        /// on its own, or all as instance "0" for <see cref="AnalysisType.MultipleAnalysisGroups"/>.
        /// </summary>
        private static IEnumerable<IGrouping<string, double>> GetIntervalSamples(DBQueryEngine db, AnalyzerHelperConfiguration config)
        {
            DateTime from = config.TimeStamp.AddSeconds(-config.DurationBeforeSecs);
            string condition = TimeCondition(from, config.ReportDataWithinDurationOnly ? config.TimeStamp.AddSeconds(config.DurationAfterSecs) : DateTime.MaxValue);
            if (config.MaxValue > 0)
            {
                condition += string.Format(CultureInfo.InvariantCulture, " AND D.VALUE < {0}", config.MaxValue);
            }

            string query = string.Join(" UNION ALL ", NumericCounterTables.Select(t => SamplesQuery(t, config.Metric, "CAST(D.PRIVATE_DATA AS TEXT), D.VALUE", condition)));
            bool allInstances = config.OutputType == AnalysisType.MultipleAnalysisGroups;
            return db.RetrieveTableData(query).Rows.Cast<DataRow>()
                .GroupBy(r => allInstances ? "0" : Convert.ToString(r[0]), r => Convert.ToDouble(r[1], CultureInfo.InvariantCulture))
                .OrderBy(g => g.Key)
                .ToList();
        }

        private static string SamplesQuery(string table, string metricName, string columns, string condition)
        {
            return "SELECT " + columns + " FROM INPUTS I INNER JOIN " + table + " D ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID " +
                "WHERE I.INPUT_DESCRIPTION = '" + QuoteSql(metricName) + "'" + condition;
        }

        private static string TimeCondition(DateTime from, DateTime to)
        {
            return " AND D.MEASUREMENT_TIME >= '" + from.ToString(DateTimeFormatAtlMs, CultureInfo.InvariantCulture) + "'" +
                (to == DateTime.MaxValue ? string.Empty : " AND D.MEASUREMENT_TIME <= '" + to.ToString(DateTimeFormatAtlMs, CultureInfo.InvariantCulture) + "'");
        }

        internal static string QuoteSql(string text)
        {
            return (text ?? string.Empty).Replace("'", "''");
        }
    }
}
