/*
 * Writes the daily maximum of each HWIL input whose description starts with HW_META:: to an output
 * file, using one SQL query over the collector database. The query text goes to
 * DBQueryEngine.LogQueryResults together with the system's row header, the output directory and
 * the caller-supplied file prefix. Any exception is reported through the task and the service
 * logger, and the connection is closed on both paths.
 */
using Intel.SUR.Common;
using System;
using System.Data.SQLite;

namespace HWMetaAnalyzer
{
    public class HWMeta_HWMeta
    {
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, HWMetaAnalyzerTask task, string FilePrefix)
        {
            #region QUERY
            // Groups by calendar day and input description, so each metadata input gives one row
            // per day holding its largest value. Only rows joined to the HWIL input library within
            // the same session qualify.
            String query = @"   SELECT date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION,MAX(D.VALUE)   FROM INPUTS I inner join COUNTERS_DOUBLE_TIME_DATA D 
                                                ON I.ID_INPUT = D.ID_INPUT AND  I.SESSION_ID = D.SESSION_ID 
                                                INNER JOIN input_libraries L  ON I.ID_INPUT_LIBRARY=L.ID_INPUT_LIBRARY and I.SESSION_ID=L.SESSION_ID
                                            WHERE I.input_description LIKE('HW_META::%') and L.NAME='HWIL'  GROUP BY date(D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION ";
            #endregion

            DBQueryEngine db_conn = new DBQueryEngine();
            try
            {
                db_conn.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                string RowHdr = null;
                // The row header is read through the connection opened just above, so it must
                // follow InitDBConnection; it becomes the prefix on each written row.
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
                          "Exception while running HWMetrics_Metadata analyzer task: " + ex.Message, "HWMETRICSATL");
                options.Logger.Log(SvcLogger.LogLevel.Critical, "Exception while running HWMetricsMeta " + ex.ToString());
            }
            finally
            {
                // Runs after success and after any caught exception, so the connection opened in
                // the try is closed either way.
                if (db_conn != null)
                    db_conn.CloseDBConnection();
            }
        }
    }
}
