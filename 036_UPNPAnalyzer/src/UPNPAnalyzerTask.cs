/*
 * Opens a database file from the collector data folder and attaches a second database to it. It
 * then builds a per-session time table and a one-row analysis interval view from session metadata,
 * and runs a single query that pivots UPnP device properties and writes the rows out through the
 * query engine. All steps share one DBQueryEngine created in Execute, and the table and view must
 * exist before the final query, because that query cross-joins the view. Any exception is logged,
 * and the connection is closed whenever the engine was created.
 */
using AnalyzerTask;
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.SUR.Common;
using System.IO;

namespace UPNPAnalyzer
{
    public class UPNPAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Passed to the base constructor as this task's identifier.
        /// </summary>
        public const string ID = "UPNPAnalyzerTask";

        /// <summary>
        /// Both the dependency list and the optional parameter string are forwarded to the base
        /// class unchanged.
        /// </summary>
        public UPNPAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {            
        }

        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can reach it; it stays null if the
            // constructor throws.
            DBQueryEngine dbQueryEngine = null;
            try
            {                                
                dbQueryEngine = new DBQueryEngine();
                                                                
                // The file name is fixed, and only the folder comes from the options.
                string dbPath = Path.Combine(options.CollectorDataLocation, "upnp.atldb");
                dbQueryEngine.InitDBConnection(dbPath, options.Logger);


                // A null file name becomes an empty string before escaping, so Replace never runs
                // on null. Doubling single quotes keeps a path such as O'Brien (sent as O''Brien)
                // inside the SQL string literal.
                string attachQuery = @"ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + @"' AS IDC_DATABASE";
                dbQueryEngine.RunQuery(attachQuery);

              
               // create intervals for every session id
            string createInterval = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";


            // Pivots key/value metadata into one row per session_id: each CASE yields NULL for
            // rows with other keys, and max ignores NULLs, so it keeps that key's value. If a key
            // repeats, the largest string wins, and a session missing a key gets NULL in that
            // column.
            string createIntervalValues = @"insert into tmp_all_session_ids
                                                        select 
                                                        	session_id,
                                                        	max(case	
                                                        		when key = 'OPEN_TIME_UTC' then (value)
                                                        	end ) as open_time_utc,
                                                        	max(case 
                                                        		when key = 'CLOSE_TIME_UTC' then (value)
                                                        	end ) as close_time_utc,
                                                        	max(case
                                                        		when key = 'OPEN_TIME_LOCAL' then (value)
                                                        	end ) as open_time_local,
                                                        	max(case
                                                        		when key = 'CLOSE_TIME_LOCAL' then (value)
                                                        	end ) as close_time_local
                                                        from 
                                                        	db_meta_data
                                                        group by
                                                        	session_id";


            // The table must be created before the insert that fills it.
            dbQueryEngine.RunQuery(createInterval);
            dbQueryEngine.RunQuery(createIntervalValues);


            // Finds the earliest open and latest close time across all sessions, then joins back
            // to take the local open time of the session that opened first (b) and the local close
            // time of the one that closed last (c). LIMIT 1 keeps one row when several sessions
            // share those times; if no session matches, the view is empty.
            string createFunction = @"create view analysis_interval
                                                    as
                                                    select distinct 
                                                    	datetime(a.interval_start_utc) as interval_start_utc,
                                                    	datetime(a.interval_end_utc) as interval_end_utc,
                                                    	datetime(b.open_time_local) as interval_start_local,
                                                    	datetime(c.close_time_local) as interval_end_local
                                                    from
                                                    (
                                                    	select
                                                    		min( open_time_utc ) as interval_start_utc,
                                                    		max( close_time_utc ) as interval_end_utc
                                                    	from	
                                                    		tmp_all_session_ids 
                                                    ) a
                                                    inner join	
                                                    	tmp_all_session_ids b
                                                    on
                                                    	a.interval_start_utc = b.open_time_utc
                                                    inner join	
                                                    	tmp_all_session_ids c
                                                    on
                                                    	a.interval_end_utc = c.close_time_utc
                                                    limit 1";


            dbQueryEngine.RunQuery(createFunction);



            // The inner query pivots six UPnP string inputs into columns, one row per
            // measurement_time. The outer query groups by model name and number, so
            // min(measurement_time) is the first time each pair was seen. The cross join repeats
            // the single interval row on every result, and an empty interval view yields no rows
            // at all.
            string query = @"select datetime(T.interval_start_utc),datetime(T.interval_end_utc), datetime(T.interval_start_local),datetime(T.interval_end_local),
                        datetime(min(measurement_time)) as  First_device_detected,Model_name,Model_URL, Model_number,Model_description, manufacturer, Manufacturer_URL 
                        from (select  measurement_time, max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_NAME::' then S.VALUE end) as Model_name,
                        max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_URL::' then S.VALUE end) as Model_URL, 
                        max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_NUMBER::' then S.VALUE end) as Model_number, 
                        max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_DESCRIPTION::' then S.VALUE end) as Model_description, 
                        max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MANUFACTURER_URL::' then S.VALUE end) as Manufacturer_URL, 
                        max(case when I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MANUFACTURER::' then S.VALUE end) as MANUFACTURER 
                        from  INPUTS I INNER JOIN COUNTERS_STRING_TIME_DATA  S on I.ID_INPUT = S.ID_INPUT  and I.session_id = S.session_id
                        where (I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_NAME::' OR I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_URL::' OR I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_NUMBER::' OR I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MODEL_DESCRIPTION::' OR I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MANUFACTURER_URL::' OR I.INPUT_DESCRIPTION='NET:UPNP:DEVICE:MANUFACTURER::') 
                        group by (S.measurement_time)) 
                        cross join analysis_interval T 
                        group by  MODEL_name, model_number order by measurement_time";

                LogQueryResultsConfig logQueryResultsConfig = new LogQueryResultsConfig();
                logQueryResultsConfig.Query = query;
                // Output goes to the same folder the source database was read from.
                logQueryResultsConfig.Prefix = options.SystemGuid;
                logQueryResultsConfig.DirectoryPath = options.CollectorDataLocation;
                logQueryResultsConfig.FilenamePrefix = "V8UPNP";

                dbQueryEngine.LogQueryResults(logQueryResultsConfig);                              
                
            }
            catch (Exception e)
            {
                // The exception is swallowed after logging, so Execute returns normally even when
                // a step fails.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.AnalyzerRunTimeError,
                                "Exception while running UPNP analyzer task: " + e.ToString(), "V8UPNP");
            }
            finally
            {
                // Null only when the engine constructor itself threw, and in that case there is no
                // connection to close.
                if (dbQueryEngine != null)
                {
                 dbQueryEngine.CloseDBConnection();
                }
            }
        }
    }
}
