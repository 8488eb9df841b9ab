/*
 * Writes daily count, average, minimum and maximum for each HWIL hardware metric and instance to
 * an output file, limited to a whitelist of metrics that may each carry a value ceiling. Analyze
 * takes the whitelist from policy when present, or from DefaultKnownHWILMetricsList otherwise.
 * BuildMetricQueryCondition turns it into an SQL condition, which is placed into the query field
 * and passed to DBQueryEngine.LogQueryResults with the row header. If the condition comes out
 * empty, no connection is opened and a warning is logged instead.
 */
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace HWMetaAnalyzer
{
    internal class HWMeta_HWMetricStats
    {
        /// <summary>
        /// The second argument is the value ceiling. Rows at or above it are excluded through
        /// D.VALUE &lt; max, so core average frequency samples of 7000 MHz or more are left out.
        /// </summary>
        private List<MetricStatsConfig> DefaultKnownHWILMetricsList = new List<MetricStatsConfig>
        {
            new MetricStatsConfig("HW::CORE:TEMPERATURE:CENTIGRADE:", 120),
            new MetricStatsConfig("HW::CORE:AVG_FREQ:MHZ:", 7000),
            new MetricStatsConfig("HW::CORE:C0:PERCENT:", 102),
            new MetricStatsConfig("HW::PACKAGE:RAP:WATTS:", 300),
            new MetricStatsConfig("HW:::PSYS_RAP:WATTS:", 300),
            new MetricStatsConfig("HW:::GT_C0_RESIDENCY::", 102),
            new MetricStatsConfig("HW:::CHIPSET_TEMPERATURE:CENTIGRADE:", 120)
        };

        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            String metricWhitelistLike = String.Empty;
            
            // A missing level anywhere along the policy chain selects the built-in list.
            if (PolicyManager.Instance == null
                || PolicyManager.Instance.Policy == null
                || PolicyManager.Instance.Policy.HWMetaConfig == null
                || PolicyManager.Instance.Policy.HWMetaConfig.HWMetricStatsConfig == null)
            {
                options.Logger.Log(SvcLogger.LogLevel.Warning, "HW metric stats data policy config not found. HWMetricStats will use default values.");

                var message = String.Join(", ", DefaultKnownHWILMetricsList.Select(metric => metric.MetricName));
                metricWhitelistLike = BuildMetricQueryCondition(DefaultKnownHWILMetricsList, true);
            }
            else
            {
                options.Logger.Log(SvcLogger.LogLevel.Warning, "HWMetricStats using policy hw_metric_stats.");
                metricWhitelistLike = BuildMetricQueryCondition(PolicyManager.Instance.Policy.HWMetaConfig.HWMetricStatsConfig.ToList(), true);
            }

            // The condition is empty when the list is empty or every name in it is blank; querying
            // stops here in that case.
            if (string.IsNullOrWhiteSpace(metricWhitelistLike))
            {
                task.LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.DfxLogDataNotFound, 
                    String.Format("No MetricStats to be queried"), "HWMETRICSATL");
                return;
            }


            #region QUERIES
            // Wrapping the condition in parentheses keeps its ORs from escaping the surrounding
            // ANDs. Rows must be HW: metrics from the HWIL library with PRIVATE_DATA > 0, and are
            // grouped and ordered by day, description and instance.
            query = String.Format(@"SELECT date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,D.private_data,count(*),ROUND(AVG(D.VALUE),2),ROUND(MIN(D.VALUE),2),ROUND(MAX(D.VALUE),2)   
                                                FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
                                            WHERE I.input_description LIKE('HW:%') and L.NAME='HWIL' AND D.PRIVATE_DATA > 0
											and ( {0} ) GROUP BY date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION ,D.PRIVATE_DATA
											order by date(D.MEASUREMENT_TIME),I.INPUT_DESCRIPTION,D.PRIVATE_DATA", metricWhitelistLike);
            #endregion


            DBQueryEngine db_conn = new DBQueryEngine();
            try
            {
                db_conn.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                string RowHdr = null;

                db_conn.GetV8RowHeader(options.SystemGuid, out RowHdr);

                LogQueryResultsConfig logconfig = new LogQueryResultsConfig();
                logconfig.Prefix = RowHdr;
                logconfig.DirectoryPath = options.CollectorDataLocation;
                logconfig.FilenamePrefix = FilePrefix;
                logconfig.Query = query;
                db_conn.LogQueryResults(logconfig);
            }
            catch (Exception ex)
            {
                task.LogAtlMessage(SvcLogger.LogLevel.Critical, SvcLogger.AtlErrorCodes.InternalError, 
                          "Exception while running HWMeta_MetricStats analyzer task: " + ex.ToString(), "HWMETRICSATL");
            }
            finally
            {
                if (db_conn != null)
                    db_conn.CloseDBConnection();
            }
        }

        /// <summary>
        /// Instance field that Analyze fills before handing it to LogQueryResults.
        /// </summary>
        String query = String.Empty;

        /// <summary>
        /// Build query conditions.
        ///   Whitelist: LIKE, with an upper bound on the value when a max value is given.
        ///   Otherwise: NOT LIKE.
        /// </summary>
        private string BuildMetricQueryCondition(List<MetricStatsConfig> metrics, bool whitelist)
        {
            // An empty list yields an empty string, which Analyze treats as nothing to query.
            if (metrics.Count == 0)
            {
                return String.Empty;
            }

            string queryCondition = String.Empty;
            List<string> queryFilters = new List<string>(); 

            if (whitelist)
            {
                foreach (var metric in metrics)
                {
                    if (!String.IsNullOrWhiteSpace(metric.MetricName))
                    {
                        // For ("HW::CORE:C0:PERCENT:", 102), this produces (I.input_description
                        // LIKE ( 'HW::CORE:C0:PERCENT:' ) AND D.VALUE < 102). A MaxValue of zero
                        // or less gives the LIKE test alone. InvariantCulture keeps '.' decimals
                        // in the ceiling.
                        if (metric.MaxValue > 0)
                        {
                            queryFilters.Add(String.Format(System.Globalization.CultureInfo.InvariantCulture, "(I.input_description LIKE ( '{0}' ) AND D.VALUE < {1})", EscapeSqlLiteral(metric.MetricName), metric.MaxValue));
                        }
                        else
                        {
                            queryFilters.Add(String.Format("(I.input_description LIKE ( '{0}' ))", EscapeSqlLiteral(metric.MetricName)));
                        }
                    }
                }
            }
            else
            {
                foreach (var metric in metrics)
                {
                    queryFilters.Add(String.Format("(I.input_description NOT LIKE ( '{0}' ))", EscapeSqlLiteral(metric.MetricName), metric.MaxValue));
                }
            }

            // Whitelist filters join with OR, so a row matching any entry passes. The other mode
            // joins with AND, so a row must match none. A single filter gets no joiner.
            queryCondition = String.Join(whitelist ? " OR " : " AND ", queryFilters);

            return queryCondition;
        }

        /// <summary>
        /// Doubles each single quote so a name fits inside a quoted SQL literal; null passes
        /// through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
