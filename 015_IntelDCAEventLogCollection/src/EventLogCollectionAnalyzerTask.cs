/*
 * Runs event log collection as an analyzer task. The constructor takes its settings from the
 * current policy. Execute hands those settings to an Analyzer, forces the lazy analysis and writes
 * the report as a JSON file into the upload folder. A separate method loads a finished report into
 * a database table, one row per extracted key of each event. Collection is skipped until a
 * previous analysis time is known, because that time opens the query window.
 */
namespace Intel.DCA.EventLogCollection
{
    using AnalyzerTask;
    using Events;
    using Intel.SUR.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class EventLogCollectionAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "EventLogCollectionAnalyzerTask";

        /// <summary>
        /// Read once at construction, so policy changes apply only to tasks created afterward.
        /// </summary>
        private readonly Intel.SUR.Common.EventLogCollection.Configuration m_Config;

        public EventLogCollectionAnalyzerTask(List<String> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
            m_Config = ConfigurationProvider.Instance.GetConfig(PolicyManager.Instance.Policy);
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // MinValue means no earlier run is recorded, so there is no lower bound for the event
            // time window.
            if (options.LastAnalysisTime == DateTime.MinValue)
            {
                options.Logger.Log(SvcLogger.LogLevel.Information, "Last Analysis Time not specified. Skipping event log data collection.");
            }
            else
            {
                var logs = new Analyzer(m_Config.EventLogCollection, options);
                string eventLogcollectionResultFilePath;
                // The prefix already ends in an underscore, so file names have the form
                // SURV8__<Id>_<SystemGuid>_<local timestamp>.json, with a double underscore after
                // the prefix.
                eventLogcollectionResultFilePath = Path.Combine(options.UploadDataLocation, string.Format("{0}_{1}_{2}_{3}.json", "SURV8_", Id, options.SystemGuid, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));

                options.Logger.Log(SvcLogger.LogLevel.Information, "Events analysis started");
                // Reading Analysis runs the whole collection at this point, so the two log lines
                // bracket the actual work.
                AnalysisReport analysis = logs.Analysis;
                options.Logger.Log(SvcLogger.LogLevel.Information, "Events analysis complete");

                // new UTF8Encoding() writes UTF-8 without a byte order mark.
                File.WriteAllText(eventLogcollectionResultFilePath, analysis.ToJson(), new UTF8Encoding());
                options.Logger.Log(SvcLogger.LogLevel.Information, "Events analysis written to " + eventLogcollectionResultFilePath);
            }
        }

        /// <summary>
        /// Creates the event_log table, then inserts one row per body key of each collected event.
        /// Every row repeats the report name, the report duration and the event header, and events
        /// with an empty body add no rows. Any exception is logged and swallowed, and the
        /// connection is closed in every case.
        /// </summary>
        public void event_log_table(AnalysisReport analysis, AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine DBQueryEngine = null;
            try
            {
                DBQueryEngine = new DBQueryEngine();
                DBQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                string IdcEventLogqueryString = @"create table event_log
											(
												event_name VARCHAR(100),
												duration_ms int,
												provider VARCHAR(100) ,
												event_id VARCHAR(100) ,
												create_time DATETIME ,
												channel VARCHAR(100) ,
												key_name VARCHAR(100),
												value VARCHAR(2000) 	
											);";

                DBQueryEngine.RunQuery(IdcEventLogqueryString);

                string queryString = "";

                for (int i = 0; i < analysis.Data.Count; ++i)
                {
                    for (int j = 0; j < analysis.Data[i].Data.Count; ++j)
                    {
                        // Builds the part of the row shared by all of this event's keys; it ends
                        // inside the opening quote of key_name. TimeCreated is written in local
                        // time.
                        queryString = "insert into event_log (event_name, duration_ms, provider, event_id,	create_time, channel, key_name, value) values ( '" + EscapeSql(analysis.Data[i].Name) + "', " + analysis.Data[i].Duration.ToString() + ", '" + EscapeSql(analysis.Data[i].Data[j].Header.Provider) + "', '" + analysis.Data[i].Data[j].Header.EventId.ToString() + "', '" + analysis.Data[i].Data[j].Header.TimeCreated.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.ffff") + "', '" + EscapeSql(analysis.Data[i].Data[j].Header.Channel) + "', '";

                        foreach (KeyValuePair<string, object> element in analysis.Data[i].Data[j].Body)
                        {
                            string insertQuery = queryString + EscapeSql(element.Key) + "', '" + EscapeSql(element.Value.ToString()) + "' );";
                            DBQueryEngine.RunQuery(insertQuery);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.EXCEPTION_ENCOUNTERED, "Exception while running Event Log analyzer task: " + ex.ToString(), "Event Log");
            }
            finally
            {
                if (DBQueryEngine != null)
                {
                    DBQueryEngine.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so values can sit inside quoted SQL literals; for example, it's
        /// becomes it''s. Null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
