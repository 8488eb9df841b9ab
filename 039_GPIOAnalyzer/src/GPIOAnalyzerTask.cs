/*
 * Builds a daily GPIO register report from the collector database for one system. Execute opens
 * the database and fetches the V8 row header. It then runs a query that keeps the highest value
 * per day and per register, and hands the query to LogQueryResults to write under the collector
 * data location. A failure at either of the first two steps logs an error and stops. Any exception
 * is logged, and the connection is closed in every case once it has been created.
 */
using AnalyzerTask;
using System.Collections.Generic;
using Intel.SUR.Common;
using System;

namespace GPIOAnalyzer
{
    public class GPIOAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "GPIOAnalyzerTask";

        /// <summary>
        /// Public and writable, so callers can change the file-name prefix of the written report
        /// before Execute runs.
        /// </summary>
        public string V8FilePrefix = "V8_1_GPIO_PINS";

        public GPIOAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine db = null;
            // Compared for exact equality with I.INPUT_DESCRIPTION once substituted into the
            // query's {0}.
            string gpioValueFilter = "HW:GPIO::REGISTER_VALUE::";
            bool bOk = false;
            
            try
            {
                #region DB connection
                db = new DBQueryEngine();
                bOk = db.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                if (bOk == false)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Error, "Failed to get DB handler ");
                    return;
                }
                #endregion

                #region Reporting
                string ReportPrefix = null;
                bOk = db.GetV8RowHeader(options.SystemGuid, out ReportPrefix, '\u0001');

                if (bOk == false)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Error, "Failed to get V8 row header ");
                    return;
                }

                // The joins match on SESSION_ID as well as on the ID columns, so rows from
                // different sessions that share an ID are not paired.
                string query =
                 @"SELECT DATE(MEASUREMENT_TIME),PRIVATE_DATA as GPIO_REGISTER,
                                       MAX(VALUE) as VALUE
                                    FROM INPUTS I
                                    INNER JOIN
                                    INPUT_LIBRARIES L
                                    on I.ID_INPUT_LIBRARY = L.ID_INPUT_LIBRARY 
                                    AND I.SESSION_ID = L.SESSION_ID
                                    INNER JOIN
                                    COUNTERS_ULL_TIME_DATA U
                                    ON I.ID_INPUT = U.ID_INPUT 
                                    AND I.SESSION_ID = U.SESSION_ID
                                    where I.INPUT_DESCRIPTION = '{0}'
                                    group by date(measurement_time),
                                    PRIVATE_DATA";

                query = string.Format(query, gpioValueFilter);
                LogQueryResultsConfig config = new LogQueryResultsConfig();
                config.Prefix = ReportPrefix; //v8report prefix. 
                config.DirectoryPath = options.CollectorDataLocation;
                config.FilenamePrefix = V8FilePrefix;
                config.Query = query;

                db.LogQueryResults(config);
                #endregion
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ERROR,
                    "Exception while running HWMetrics_Metadata analyzer task: " + ex.Message, ID);
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running HWMetricsMeta " + ex.ToString());
            }
            finally
            {
                // The finally block also runs after the early returns above, so a connection that
                // failed to initialise is still closed.
                if (db != null)
                {
                    db.CloseDBConnection();
                }
            }
        }
    }
}
