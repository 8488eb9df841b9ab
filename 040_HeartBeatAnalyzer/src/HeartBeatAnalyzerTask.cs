/*
 * Measures, per calendar day, how much of each day heartbeat task and heartbeat service samples
 * cover, split by whether their collection session counts as valid. Execute opens heartbeat.atldb
 * in the collector data folder and attaches the IDC database. It then runs SQLite-style statements
 * in a fixed order, each reading tables or views made by earlier ones: session validity from
 * db_meta_data timestamps, an overall analysis interval, day-boundary timestamps, and per-day
 * durations. Two final queries turn distinct sample counts into seconds and percentages, and
 * GenerateATLOutput writes each result under its own file prefix. Any exception is logged instead
 * of rethrown, and the connection is always closed.
 */
using AnalyzerTask;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Intel.SUR.Common;

namespace HeartBeatAnalyzer
{
	/// <summary>
	/// Analyzer task registered under ID; all work happens in Execute, which keeps no state between
	/// runs beyond the database it writes to.
	/// </summary>
	public class HeartBeatAnalyzerTask : AnalyzerTaskBase
	{
        /// <summary>
        /// Identifier passed to the base constructor and later used as Id when logging and writing
        /// output.
        /// </summary>
        public const String ID = "HeartBeatAnalyzerTask";
		/// <summary>
		/// File prefix for the output built from 'HEART::BEAT:TASK::' inputs.
		/// </summary>
		public const String HEARTBEAT_TASK_FILEPREFIX = "V8HEART_BEAT_TASK";
        /// <summary>
        /// File prefix for the output built from 'HEART::BEAT:SERVICE::' inputs.
        /// </summary>
        public const String HEARTBEAT_SERVICE_FILEPREFIX = "V8HEART_BEAT_SERVICE";

		/// <summary>
		/// Forwards the fixed ID with the caller's dependency list and optional parameter string to
		/// AnalyzerTaskBase.
		/// </summary>
		public HeartBeatAnalyzerTask(List<string> dependencies, string paramString = null) : base(HeartBeatAnalyzerTask.ID, dependencies, paramString) { }

		public override void Execute(AnalyzerTaskExecutionOptions options)
		{
			// Declared outside the try so the finally block can close it; if construction fails it
			// stays null and the close is skipped.
			DBQueryEngine dbEngine = null;
			try
			{

				string dataAnalysisDbFile = Path.Combine(options.CollectorDataLocation, "heartbeat.atldb");

				dbEngine = new DBQueryEngine();
				dbEngine.InitDBConnection(dataAnalysisDbFile, options.Logger);

				// Doubles each single quote so the path can sit inside the SQL string literal
				// below, e.g. a path containing x'y becomes x''y; a null name stays null.
				string idcDbFileName = options.IdcDatabaseFilename == null ? null : options.IdcDatabaseFilename.Replace("'", "''");
				// Attaching under the alias IDC_DATABASE lets the invalid-session query read
				// IDC_DATABASE.db_meta_data alongside the analysis database's own tables.
				string attachQuery = "ATTACH '" + idcDbFileName + "' AS IDC_DATABASE";
				dbEngine.RunQuery(attachQuery);

				String rowHeader;
				dbEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');

				// Holds sessions accepted for analysis, one row per session with its pivoted
				// open/close times and UTC length in seconds.
				string identifyValidSessions = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
				// Subquery a counts non-null rows among the four timestamp keys per session;
				// subquery b pivots those key/value rows into columns with max(case ...). A
				// session is kept only with four such rows and a UTC span over 180 seconds, e.g.
				// open 10:00:00 and close 10:05:00 gives 300 and is kept, while close 10:02:00
				// gives 120 and is dropped.
				string insertValues = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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

				// The table must exist before the insert runs, and both must finish before
				// invalid_session_ids is filled, since that query excludes the ids found here.
				dbEngine.RunQuery(identifyValidSessions);
				dbEngine.RunQuery(insertValues);

				// Unfiltered pivot of every session's four timestamps, used only to derive the
				// overall analysis interval.
				string makeTempTable1 = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";

				// Copies the raw value text without datetime(), so min and max in
				// analysis_interval compare the stored strings as written.
				string insertTempTable1 = @"insert into tmp_all_session_ids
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

				dbEngine.RunQuery(makeTempTable1);
				dbEngine.RunQuery(insertTempTable1);

				// A view, so it is re-evaluated on each use. It takes the earliest UTC open and
				// latest UTC close over all sessions, then joins back to the sessions holding
				// those exact values to pick up the matching local open and close times; limit 1
				// keeps one row when several sessions tie. If no session matches either extreme
				// the view is empty, and the later cross joins and date rows produce nothing.
				string analysisInterval = @"create view analysis_interval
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

				dbEngine.RunQuery(analysisInterval);

				// Sessions rejected for analysis, with the span of valid sessions and a text
				// reason attached to each row.
				string invalidSessions = @"create table invalid_session_ids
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

				// Every session in the attached database that is not in valid_session_ids gets a
				// reason from its UTC span: null for missing timestamps, negative for close before
				// open, under 180 for short sessions. The case has no else, so a session of
				// exactly 180 seconds, or a long one missing a local timestamp, is stored with a
				// null reason. The cross join adds the min open and max close of valid sessions;
				// that aggregate always yields one row, with nulls when no session is valid.
				string insertInvalidSessions = @"insert into invalid_session_ids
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

				// Runs after valid_session_ids is filled because the insert's not-in filter reads
				// it.
				dbEngine.RunQuery(invalidSessions);
				dbEngine.RunQuery(insertInvalidSessions);

				// Union of valid and invalid sessions, each row carrying the analysis interval and
				// an is_valid tag that the final queries split on.
				string createAllSessionIdsTable = @"create table all_session_ids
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

				// Tags invalid sessions as 'invalid' and keeps their reason; the cross join with
				// the one-row view copies the interval onto each session.
				string insertIntervalValid = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";

				// Valid sessions get the tag 'valid' and an empty reason.
				string insertValidSessions = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";

				dbEngine.RunQuery(createAllSessionIdsTable);
				dbEngine.RunQuery(insertIntervalValid);
				dbEngine.RunQuery(insertValidSessions);

				// Collects the timestamps that cut the analysis interval into per-day pieces.
				string constructTableDatesStart = @"create table tmp_s0_ts
											(
												ts datetime
											);";

				// Adds the local start of the analysis interval.
				string insertTableDatesStart = @"insert into tmp_s0_ts
													select
														interval_start_local
													from
														analysis_interval;";

				// Adds the local end of the analysis interval.
				string insertTableDatesEnd = @"insert into tmp_s0_ts
													select
														interval_end_local
													from
														analysis_interval;";

				// Adds each midnight strictly after the start up to the end's date. With start D
				// 14:30 and end D+2 09:00 the julianday gap casts to 1, so the seed is D+1, the
				// recursion adds D+2, and stops there because D+2 is not below date(end). With a
				// gap under one day the seed is null and the comparison stops the recursion,
				// leaving one null row.
				string insertTableDatesFillDates = @"insert into tmp_s0_ts
											WITH RECURSIVE
											  cnt(x) AS (
											     SELECT 
													case when cast( julianday( interval_end_local ) - julianday( interval_start_local ) as int) > 0 then date( interval_start_local, '+1 day' ) end from analysis_interval
											     UNION ALL
											     SELECT date( x, '+1 day' ) FROM cnt, analysis_interval where x < date( interval_end_local )
											  )
											SELECT x FROM cnt;";

				// Drops the null row the recursive seed can leave and any timestamp more than two
				// days past the current date.
				string removeNullXAndFutureTimes = @"delete from tmp_s0_ts
										where ts is NULL or ts > date('now','+2 day');";

				// Order matters: both interval ends and the fill dates must be in place before the
				// cleanup delete.
				dbEngine.RunQuery(constructTableDatesStart);
				dbEngine.RunQuery(insertTableDatesStart);
				dbEngine.RunQuery(insertTableDatesEnd);
				dbEngine.RunQuery(insertTableDatesFillDates);
				dbEngine.RunQuery(removeNullXAndFutureTimes);

				// Copy of the boundaries in time order, so that rowids follow chronology for the
				// pairing step.
				string constructTableNumbering = @"create table tmp_s0_ts_order
								(
									ts datetime
								);";

				// A fresh table gives increasing rowids in insertion order, which makes
				// consecutive rowids adjacent boundaries.
				string insertTableDatesOrdered = @"insert into tmp_s0_ts_order
											select ts from tmp_s0_ts order by ts asc;";

				dbEngine.RunQuery(constructTableNumbering);
				dbEngine.RunQuery(insertTableDatesOrdered);

				// One row per day piece: its date and its length in seconds.
				string constructTableDayDurations = @"create table tmp_dt_duration
												(
													dt datetime,
													duration float
												);";

				// Pairs each boundary with the next by rowid and labels the gap with the earlier
				// date. For the D 14:30 to D+2 09:00 example this yields D 34200, D+1 86400 and
				// D+2 32400; the last boundary has no successor and adds no row.
				string insertDayDurations = @"insert into tmp_dt_duration
												select 
													date(a.ts) as dt,
													strftime( '%s', b.ts ) - strftime( '%s', a.ts ) as duration
												from
													tmp_s0_ts_order a
												inner join	
													tmp_s0_ts_order b
												on
													a.rowid + 1 = b.rowid;";


				dbEngine.RunQuery(constructTableDayDurations);
				dbEngine.RunQuery(insertDayDurations);

				// Innermost level counts distinct measurement_time values per day, validity and
				// session for inputs whose description matches 'HEART::BEAT:TASK::' (no wildcards,
				// so LIKE acts as a case-insensitive match). The next level sums across sessions;
				// the outer pivot puts valid and invalid counts in separate columns, each
				// multiplied by 5 seconds per sample. The left join keeps days with no samples,
				// and ifnull turns their gaps into 0. E.g. 6000 valid samples give 30000 s, about
				// 34.7 percent of an 86400 s day.
				string timemarkTaskAnalysis = @"select 
												strftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,
												a.duration,
												ifnull(b.valid_on_time,0) as valid_session_on_time,
												ifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,
												ifnull(b.invalid_on_time,0) as invalid_session_on_time,
												ifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time
											from tmp_dt_duration a
											left join
											(select d.dt as dt, 
											max(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,
											max(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time
												from
												(select dt, sum(samples_count) as samples_count, is_valid
												from
												(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id
												from counters_ull_time_data a
											inner join inputs b
											on a.id_input = b.id_input and a.session_id=b.session_id
											inner join all_session_ids c
											on c.session_id=b.session_id
											where b.input_description like 'HEART::BEAT:TASK::'
												group by date(measurement_time), is_valid, b.session_id) s
												group by s.dt, is_valid) d 
												group by d.dt) b
											on a.dt=b.dt;";

				// The new DataTable is replaced by the one RetrieveTableData returns.
				DataTable tmpForTask = new DataTable();
				tmpForTask = dbEngine.RetrieveTableData (timemarkTaskAnalysis);
				// Writes the task result to the collector data folder under the task file prefix.
				AnalyzerTaskBase.GenerateATLOutput(tmpForTask, AssemblyVersion.ToString(), Id, options.SystemGuid, options.Logger, dbEngine,HEARTBEAT_TASK_FILEPREFIX, options.CollectorDataLocation, true);

				// Same computation as the task query, restricted to inputs described as
				// 'HEART::BEAT:SERVICE::'.
				string timemarkServiceAnalysis = @"select 
												strftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,
												a.duration,
												ifnull(b.valid_on_time,0) as valid_session_on_time,
												ifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,
												ifnull(b.invalid_on_time,0) as invalid_session_on_time,
												ifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time
											from tmp_dt_duration a
											left join
											(select d.dt as dt, 
											max(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,
											max(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time
												from
												(select dt, sum(samples_count) as samples_count, is_valid
												from
												(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id
												from counters_ull_time_data a
											inner join inputs b
											on a.id_input = b.id_input and a.session_id=b.session_id
											inner join all_session_ids c
											on c.session_id=b.session_id
											where b.input_description like 'HEART::BEAT:SERVICE::'
												group by date(measurement_time), is_valid, b.session_id) s
												group by s.dt, is_valid) d 
												group by d.dt) b
											on a.dt=b.dt;";

				DataTable tmpForService = new DataTable();
				tmpForService = dbEngine.RetrieveTableData(timemarkServiceAnalysis);
				// Writes the service result under the service file prefix; it runs only if every
				// earlier step succeeded.
				AnalyzerTaskBase.GenerateATLOutput(tmpForService, AssemblyVersion.ToString(), Id, options.SystemGuid, options.Logger, dbEngine,HEARTBEAT_SERVICE_FILEPREFIX, options.CollectorDataLocation, true);
			}
			catch (Exception e)
			{
				// The exception is logged with its full text and not rethrown, so any later
				// statements and the remaining outputs are skipped.
				LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.ERROR, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DASM_INVOCATION_EXCEPTION, "Exception while running heart beat analyzer task: " + e.ToString(), Id);
			}
			finally
			{
				// Runs after success or failure so the connection is released.
				if (dbEngine != null)
				{
					dbEngine.CloseDBConnection();
				}
			}

		}
    }
}
