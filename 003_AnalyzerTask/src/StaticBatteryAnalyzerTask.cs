/*
 * Builds a per-session battery report from the collector database and writes it to a V8BATTINFO
 * file in the collector data folder. It opens a working database in that folder and attaches the
 * collector database as IDC_DATABASE. It then splits sessions into valid and invalid tables from
 * their open and close timestamps, derives one overall analysis interval, and merges both session
 * sets into all_session_ids. A final query pivots battery chemistry, capacity and count readings
 * for each session and measurement time, and LogQueryResults writes the rows out. The statements
 * must run in the order shown, because each later statement reads tables or views created by the
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    public class StaticBatteryAnalyzerTask : AnalyzerTaskBase
    {
        
        /// <summary>
        /// ID for the Analyzer Task
        /// </summary>
        public const string ID = "StaticBatteryAnalyserTask";
       
        /// <summary>
        /// List of dependent tasks, parameters
        /// </summary>
        public StaticBatteryAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        /// <summary>
        /// Analyse data
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so that the finally block can close whatever connection was
            // opened, even after a failure.
            DBQueryEngine db = null;
            try
            {
                // Pairs each design-capacity or full-charge reading with the ACPI-BATTERY string
                // readings that share its measurement time and private_data, and with
                // battery-count readings that share only its time. It then collapses each session,
                // time and private_data group into one row through max(case ...). A missing
                // chemistry shows as NA and a missing number as 0. The text is only executed at
                // the end, after all_session_ids and analysis_interval exist.
                string batteryQuery = @"select strftime('%Y-%m-%d %H:%M:%S',e.interval_start_utc) as interval_start_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_utc) as interval_end_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_start_local) as interval_start_local,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_local) as interval_end_local, 
					a.measurement_time as ts,b.private_data as private_data,
					coalesce( max( case when b.input_description = 'ACPI-BATTERY:::CHEMISTRY::' then b.value end ), 'NA' ) as chemistry,
                    max( case when a.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' then a.value else 0 end ) as designed_capacity,
                    max( case when a.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:' then a.value else 0 end ) as full_charge_capacity,
                    max( case when c.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::' then c.value else 0 end ) as battery_count 
                    from 
					(select a.SESSION_ID,
                    datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and  a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID
                    where b.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' or b.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:') a
					left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where a.name = 'ACPI-BATTERY') b 
					on a.measurement_time=b.measurement_time and a.private_data = b.private_data
                    left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where b.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::') c		
					on a.measurement_time=c.measurement_time 
					INNER join all_session_ids e on e.session_id = a.session_id  
                    cross join analysis_interval
					group by  e.session_id,b.measurement_time, b.private_data";

                db = new DBQueryEngine();

                // Tables and views created below go into battery.atldb, while the source data
                // stays in the attached database.
                string tmp_db_sql_filename = Path.Combine(options.CollectorDataLocation, "battery.atldb");
                db.InitDBConnection(tmp_db_sql_filename, options.Logger);

                // Attach the IDC database
                string attachquery = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                // Single quotes in the path are doubled so the path stays one SQL string literal,
                // and a null path becomes an empty string. Unqualified names such as db_meta_data
                // that are not found in the working database resolve to the attached one under
                // SQLite's name lookup.
                db.RunQuery(attachquery);

                // Create valid_session_ids table - to get the list of sessions that can be analyzed
                string query = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // A session is valid only when all four timestamp keys are present and non-null
                // and it runs more than 180 seconds; a session opened at 10:00:00 and closed at
                // 10:02:00 gives 120 and is left out.
                string query2 = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
                     strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from 
					 (select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
						and value is not NULL group by session_id) a 
                     inner join 
					 (select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,
                     max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,
                     max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,
                     max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local 
					 from db_meta_data
					 where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
					 and value is not NULL group by session_id) b 
                     on a.session_id = b.session_id 
					 where numrows = 4 
					 and 
						strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";

                // The create statement must run before the insert, and both must run before the
                // invalid-session query, which excludes sessions already listed here.
                db.RunQuery(query);
                db.RunQuery(query2);
                
                // Need this table temporarily to get analysis interval
                string tmp_all_session_ids_sqlquery = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // This pivot includes every session, whether valid or not, and keeps the raw
                // values without datetime(), so the analysis interval covers every session in the
                // metadata.
                string tmp_all_session_ids_sqlquery2 = @"insert into tmp_all_session_ids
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

                // The table must be filled before analysis_interval is used, because that view
                // reads it.
                db.RunQuery(tmp_all_session_ids_sqlquery);
                db.RunQuery(tmp_all_session_ids_sqlquery2);

                // Create analysis_interval view
                string analysis_intervalsqlquery = @"create view analysis_interval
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

                // The view returns the earliest UTC open and latest UTC close over all sessions,
                // paired with the local open time of the session that opened first and the local
                // close time of the session that closed last. Limit 1 keeps a single row when
                // several sessions tie on those times. Because it is a view, it is evaluated each
                // time it is read, after the temporary table has been filled.
                db.RunQuery(analysis_intervalsqlquery);

                string invalid_session_idsSqlQuery = @"create table invalid_session_ids
                                                        (
                                                        	analysis_open_time_utc datetime,
                                                        	analysis_close_time_utc	datetime,
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime,
                                                        	interval_sec int,
                                                        	reason text
                                                        )";

                // Lists every metadata session not in valid_session_ids, with the reason it was
                // rejected. A missing UTC timestamp gives a null interval_sec. A close time before
                // the open time gives a negative value. A run of 3 minutes or less falls into the
                // third case. Sessions rejected only for missing local keys, or lasting exactly
                // 180 seconds, match no case, so their reason is null.
                string invalid_session_idsSqlQuery2 = @"insert into invalid_session_ids
                                                    SELECT
                                                	a.analysis_open_time_utc,
                                                	a.analysis_close_time_utc,
                                                	session_id,
                                                	open_time_utc,
                                                	close_time_utc,
                                                	open_time_local,
                                                	close_time_local,
                                                	interval_sec,
                                                	case
                                                		when interval_sec is null then 'Missing open/close utc timestamp'
                                                		when interval_sec < 0 then 'Invalid time stamps. close_time_utc < open_time_utc'
                                                		when interval_sec < 180 then 'Session less than three minutes long.'
                                                	end as reason
                                                from
                                                (
                                                select
                                                	b.session_id,
                                                	b.open_time_utc,
                                                	b.close_time_utc,
                                                	b.open_time_local,
                                                	b.close_time_local,
                                                	strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) as interval_sec
                                                from
                                                (
                                                	select 
                                                		session_id, 
                                                		count(*) as numrows
                                                	from
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                ) a
                                                inner join	
                                                (
                                                	select 
                                                		session_id,
                                                		max(case	
                                                			when key = 'OPEN_TIME_UTC' then datetime(value)
                                                		end ) as open_time_utc,
                                                		max(case 
                                                			when key = 'CLOSE_TIME_UTC' then datetime(value)
                                                		end ) as close_time_utc,
                                                		max(case
                                                			when key = 'OPEN_TIME_LOCAL' then datetime(value)
                                                		end ) as open_time_local,
                                                		max(case
                                                			when key = 'CLOSE_TIME_LOCAL' then datetime(value)
                                                		end ) as close_time_local
                                                	from 
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                )	b
                                                on
                                                	a.session_id = b.session_id
                                                where
                                                	a.session_id not in ( select session_id from valid_session_ids )
                                                ) qa
                                                cross join
                                                (
                                                select 
                                                	min( open_time_utc) as analysis_open_time_utc,
                                                	max( close_time_utc) as analysis_close_time_utc
                                                from	
                                                	valid_session_ids 
                                                ) a";

                // If there are no valid sessions, the min/max subquery still yields one row of
                // nulls, so invalid sessions are kept with empty analysis bounds.
                db.RunQuery(invalid_session_idsSqlQuery);
                db.RunQuery(invalid_session_idsSqlQuery2);


                // Create all_session_ids table. all_session_ids {valid}+{invalid}
                string all_session_ids_sqlquery = @"create table all_session_ids
                                                    (
                                                    	interval_start_utc datetime,
                                                    	interval_end_utc	datetime,
                                                    	interval_start_local datetime,
                                                    	interval_end_local	datetime,
                                                    	session_id int,
                                                    	open_time_utc datetime,
                                                    	close_time_utc datetime,
                                                    	open_time_local datetime,
                                                    	close_time_local datetime,
                                                    	interval_sec int,
                                                    	is_valid text,
                                                    	reason text
                                                    )";
                // analysis_interval has at most one row, so this cross join only stamps the
                // interval columns on each invalid session; if the view is empty, no rows are
                // inserted.
                string all_session_ids_sqlquery2 = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";

                // Valid sessions are added after the invalid ones, with an empty reason instead of
                // null.
                string all_session_ids_sqlquery3 = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid' as is_valid,'' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";

                // all_session_ids must be filled before the battery query runs, because that query
                // joins to it for each session's interval columns.
                db.RunQuery(all_session_ids_sqlquery);
                db.RunQuery(all_session_ids_sqlquery2);
                db.RunQuery(all_session_ids_sqlquery3);

                // Get battery info from database
                LogQueryResultsConfig logQueryResultsConfig = new LogQueryResultsConfig();
                logQueryResultsConfig.Query = batteryQuery;
                // Each output row is prefixed with the system GUID, and the file goes to the
                // collector data folder under the V8BATTINFO prefix.
                logQueryResultsConfig.Prefix = options.SystemGuid;
                logQueryResultsConfig.DirectoryPath = options.CollectorDataLocation;
                logQueryResultsConfig.FilenamePrefix = "V8BATTINFO";
                db.LogQueryResults(logQueryResultsConfig);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged under the V8BATTINFO tag and ends the
                // task without rethrowing.
                LogAtlMessage(SvcLogger.LogLevel.CriticalError, SvcLogger.AtlErrorCodes.DataProcessingError, "Exception while running static battery analyzer task: " + ex.ToString(), "V8BATTINFO");
            }
            finally
            {
                // db is null only if creating the query engine itself failed; otherwise the
                // connection is closed on both success and failure.
                if (db != null)
                {
                    db.CloseDBConnection();
                }
            }
        }

        
    }
}
