/*
 * Builds WiFi usage reports from a SQLite collector database that has a second database attached.
 * Execute first derives shared session tables: valid sessions that carry all four open/close
 * timestamps and last more than 180 seconds, invalid sessions with a reason, and a one-row
 * analysis interval view. It then runs four sections in order: interface card, state, error and
 * access point. Each section queries into a DataTable, drops rows whose values fail regex shape
 * checks, and writes the table through the query engine's logger. All sections share one
 * connection and the session tables. The AP section also reads wifi_state_summary, which the state
 * section builds, so the sections must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

namespace WifiAnalyzer
{
    /// <summary>
    /// Analyzer task that the base class runs through Execute; every result is written to files in
    /// the collector data location rather than returned.
    /// </summary>
    public class WifiAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
		/// <summary>
		/// Task identifier passed to the base constructor; other code can refer to this task by it.
		/// </summary>
		public const string ID = "WifiAnalyzerTask";

		/// <summary>
		/// Forwards the fixed ID, the dependency list and the optional parameter string to the base
		/// task unchanged.
		/// </summary>
		public WifiAnalyzerTask(List<string> dependencies, string paramString = null)
			: base(ID, dependencies, paramString) { }

        /// <summary>
        /// Runs the whole analysis on one connection. Failures during setup (connection, attach,
        /// session tables, invalid-row count) are caught by the outer handler and end the task.
        /// Each report section has its own handler, so a failure in one section is logged and the
        /// next section still runs. A later section then fails only if it needs a table the failed
        /// section never created.
        /// </summary>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
			// Declared outside the try so the finally block can close the connection even when
			// setup throws part way through.
			Intel.SUR.Common.DBQueryEngine queryEngine = null;
            
			try
			{
                queryEngine = new Intel.SUR.Common.DBQueryEngine();

				//Attach master DB and create the OS connection
				string collectorDb = System.IO.Path.Combine(options.CollectorDataLocation, "wifi.atldb");
				// Opens wifi.atldb in the collector folder as the main database. Unqualified table
				// names in the queries below resolve against it.
				queryEngine.InitDBConnection(collectorDb, options.Logger);

				// Single quotes in the path are doubled so the name stays one SQL string literal,
				// and a null file name is replaced before escaping. The IDC_DATABASE alias is what
				// the invalid-session query and the error query use to read the attached database.
				string strAttachQuery = @"ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
				queryEngine.RunQuery(strAttachQuery);

				// Create the valid sessions table
                string strCreateQuery = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
				// A session is valid only when db_meta_data has exactly four non-null rows for the
				// four open/close keys and close_time_utc is more than 180 seconds after
				// open_time_utc. Subquery a counts the key rows, and subquery b pivots them into
				// columns through max(case ...). For example, open 10:00:00 and close 10:02:00
				// give interval_sec 120, so the session is excluded. A session with a key stored
				// twice counts more than four rows and is also excluded.
				string strValidSessionsQuery = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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

				// SQLite rejects CREATE TABLE for a name that already exists, so every table
				// created in this method must be absent from the database beforehand.
				queryEngine.RunQuery(strCreateQuery);
				queryEngine.RunQuery(strValidSessionsQuery);
                string strCreateQuery1 = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // Pivots every session's four timestamps without any validity filter and without
                // datetime() conversion. The min and max taken in the analysis_interval view
                // therefore compare the stored text values.
                string strAllSessionsQuery1 = @"insert into tmp_all_session_ids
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
                queryEngine.RunQuery(strCreateQuery1);
                queryEngine.RunQuery(strAllSessionsQuery1);
                // The view holds the overall span: the earliest open_time_utc and the latest
                // close_time_utc over all sessions. It joins back to tmp_all_session_ids to pick
                // up the local open time of the session that opened first and the local close time
                // of the session that closed last. Limit 1 keeps one row when several sessions
                // tie. If no session matches both ends, the view is empty, and every cross join
                // with it below yields no rows.
                string strCreateViewQuery = @"create view analysis_interval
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
                queryEngine.RunQuery(strCreateViewQuery);
				//create invalid sessions
				string strCreateInvalidTableQuery = @"create table invalid_session_ids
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
                // Takes every session in the attached database's metadata that is not in
                // valid_session_ids and gives it a reason. A null interval means a UTC timestamp
                // is missing. A negative interval means close comes before open. An interval below
                // 180 seconds means the session is short. The cross join stamps each row with the
                // earliest open and latest close among the valid sessions.
                string strCreateQuery2 = @"insert into invalid_session_ids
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
				queryEngine.RunQuery(strCreateInvalidTableQuery);
				queryEngine.RunQuery(strCreateQuery2);


				// Combined table that tags each session as 'valid' or 'invalid' and copies the
				// analysis interval onto every row. The card query joins on it to limit its rows
				// to known sessions.
				string strCreateQuery3 = @"create table all_session_ids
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
				// Cross joining with the one-row analysis_interval view adds the interval columns
				// to each invalid session. An empty view would insert nothing.
				string strQueryInsertInvalid = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";
			    
				// Valid sessions get an empty reason string, so that column is never null for
				// them.
				string strQueryInsertValid = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";
				queryEngine.RunQuery(strCreateQuery3);
				queryEngine.RunQuery(strQueryInsertInvalid);
				queryEngine.RunQuery(strQueryInsertValid);

				// Counts WIFI interface-state readings whose value is not one of the ten known
				// state names. count(*) always returns exactly one row, which the state and AP
				// sections read at index 0 to decide whether to produce output at all.
				string strInvalidRows = @"select 
                                        count(*) as no_of_rows
                                        from input_libraries a 
										inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                        where a.name = 'WIFI' and b.input_description='NET:WIFI:INTERFACE:STATE::' 
										and c.value not in ('IDLE','SCANNING','CONNECTING','AUTHENTICATING','CONNECTED','DISCONNECTING','DISCONNECTED','UNAVAILABLE','FAILED','DISABLED')";

				DataTable dtInvalidRows = new DataTable();
				dtInvalidRows = queryEngine.RetrieveTableData(strInvalidRows);

                #region WiFi card
                try
				{
					// Returns, for each distinct value recorded under the connected-interface-name
					// input, the earliest measurement time at which it appears, with the analysis
					// interval formatted to whole seconds. The join to db_meta_data repeats rows
					// per metadata key, but the group by collapses them back to one row per card
					// value.
					string strQuery = @"select strftime('%Y-%m-%d %H:%M:%S',f.interval_start_utc) as interval_start_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_utc) as interval_end_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_local) as interval_start_local,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_local) as interval_end_local,
                                        min( datetime( c.measurement_time) ) as dt,
                                        case when b.input_description ='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' then c.value end  AS interface_card 
                                        from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID inner join db_meta_data d on d.SESSION_ID=c.SESSION_ID
                                        inner join all_session_ids e on e.session_id= c.session_id 
                                        cross join analysis_interval f where a.name = 'WIFI' and b.input_description='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' 
                                        group by  f.interval_start_utc, f.interval_end_utc, f.interval_start_local, f.interval_end_local, interface_card";
					DataTable dtWifiCard = new DataTable();
					dtWifiCard = queryEngine.RetrieveTableData(strQuery);

					// Walks the rows backwards so that index positions still to be visited stay
					// correct whenever Delete removes a row from the collection outright.
					for (int i = dtWifiCard.Rows.Count - 1; i >= 0; i--)
					{
						// A value counts as an address here when it is six two-character
						// alphanumeric groups joined by colons, or five alphanumeric runs joined
						// by hyphens.
						bool IsMAC = System.Text.RegularExpressions.Regex.IsMatch(dtWifiCard.Rows[i]["interface_card"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$")
						 || System.Text.RegularExpressions.Regex.IsMatch(dtWifiCard.Rows[i]["interface_card"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
						// By the way the operators group, a row is deleted when its value is
						// neither address-shaped nor one of the nine listed states before
						// DISABLED, or when it equals DISABLED exactly. The rows kept are
						// therefore address-shaped values and the listed state names other than
						// DISABLED.
						if ((!IsMAC) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "IDLE")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "SCANNING")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "CONNECTING")) &&
						   (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "AUTHENTICATING")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "CONNECTED")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "DISCONNECTING")) &&
						   (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "DISCONNECTED")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "UNAVAILABLE")) && (!(dtWifiCard.Rows[i]["interface_card"].ToString() == "FAILED")) || dtWifiCard.Rows[i]["interface_card"].ToString() == "DISABLED")
						{
							dtWifiCard.Rows[i].Delete();
						}
					}
					// Commits the pending deletions so that rows marked Deleted are gone before
					// the table is written.
					dtWifiCard.AcceptChanges();

					// Output is keyed by the system GUID and written to the collector folder with
					// a per-report file name prefix. The other three sections repeat this pattern
					// with their own prefixes.
					Intel.SUR.Common.LogQueryResultsConfig logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
					logResultsConfig.Prefix = options.SystemGuid;
					logResultsConfig.DirectoryPath = options.CollectorDataLocation;
					logResultsConfig.FilenamePrefix = "V8WIFICARD";
					queryEngine.logDataTableResults(logResultsConfig, dtWifiCard);
				}
				catch (Exception ex)
				{
					LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Exception while running WiFi card: " + ex.ToString() + "V8WiFiCARD", "");
				}
				#endregion WiFi card
                #region WiFi STATE
				try
				{
					// Staging table for a single timeline. Datatype 1 marks WiFi state readings,
					// and datatype 0 marks rows that only end the previous state's duration.
					string strCreateQuery4 = @"create table tmp_wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";
					// Inserts WiFi interface-state readings from valid sessions. The group by on
					// measurement_time alone keeps one row per timestamp, even when readings from
					// different sessions share that time.
					string strQuery4 = @"insert into tmp_wifi_state_summary 
												SELECT  c.measurement_time, 
														c.value as state,
														c.session_id,
														1 as datatype
													from input_libraries a 
													inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
													inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
													inner join valid_session_ids d on b.session_id = d.session_id 
												where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
													group by c.measurement_time 
													order by c.measurement_time;";
					// Adds power up/down events from valid sessions as datatype 0 rows, with the
					// input description stored as the state text. Their only role is to bound the
					// duration of the state row just before them.
					string strQuery5 = @"insert into tmp_wifi_state_summary 
												SELECT  c.measurement_time, 
														b.input_description as state,
														c.session_id,
														0 as datatype
													from input_libraries a 
													inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
													inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
													inner join valid_session_ids d on b.session_id = d.session_id 
												where a.name = 'SYSTEMPOWERSTAT' and b.input_description in ('OS:::SSTATE_UP::','OS:::SSTATE_DOWN::')
													group by c.measurement_time 
													order by c.measurement_time;";
					// Adds one CLOSE_TIME marker per valid session that has WiFi state data, timed
					// at the session's local close time. The join fans out over every state
					// reading, and grouping by key and session reduces that to a single marker per
					// session.
					string strQuery6 = @"insert into tmp_wifi_state_summary 
												SELECT  e.value, 
														'CLOSE_TIME' as state,
														e.session_id,
														0 as datatype
													from input_libraries a
													inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
													inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
													inner join valid_session_ids d on a.session_id = d.session_id 
													inner join DB_META_DATA e on e.session_id = d.session_id
													where e.key IN ('CLOSE_TIME_LOCAL') and a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
													group by e.key, e.session_id
													order by e.key;";
					queryEngine.RunQuery(strCreateQuery4);
					queryEngine.RunQuery(strQuery4);
					queryEngine.RunQuery(strQuery5);
					queryEngine.RunQuery(strQuery6);

					string strCreateQuery5 = @"create table wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";
					// Copies the staged rows sorted by time and then datatype, so rowids in
					// wifi_state_summary rise in time order. At an equal timestamp, a datatype 0
					// row gets the lower rowid. The duration queries rely on this: they treat
					// rowid + 1 as the next event.
					string strQuery7 = @"insert into wifi_state_summary 
												SELECT  measurement_time, 
														wifi_state,
														session_id,
														datatype
													from tmp_wifi_state_summary a 
												order by a.measurement_time asc, a.datatype asc;";


					queryEngine.RunQuery(strCreateQuery5);
					queryEngine.RunQuery(strQuery7);


					// Any unknown state value anywhere in the data suppresses the whole state
					// report, and only an error is logged.
					if (Convert.ToInt32(dtInvalidRows.Rows[0]["no_of_rows"]) > 0)
					{
						LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Wifi state contains invalid data", "");
					}
					else
					{
						// Pairs each row with the row whose rowid is one higher in the same
						// session. Duration is the next row's time minus this row's time. With no
						// next row in that session, it falls back to the interval's local end.
						// Example: CONNECTED at 10:00:00 followed by OS:::SSTATE_DOWN:: at
						// 10:05:00 gives 300 seconds. Only datatype 1 rows are reported, so power
						// and close markers end durations but never appear as rows themselves.
						string strQuery8 = @"select 
										strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
										strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
										strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
										strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
										strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
										wifi_state,
										duration
										from
										(
											select 
												a.wifi_state,
												a.measurement_time as ts,
												d.interval_start_utc,
												d.interval_end_utc,
												d.interval_start_local,
												d.interval_end_local,
												IFNULL(strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time)), strftime('%s', datetime(d.interval_end_local)) - strftime( '%s', datetime(a.measurement_time))) as duration
											from
											(
												select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
											) a
											left join
											(
												select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
											) b
											on
												a.row_num + 1 = b.row_num
											and
												a.session_id = b.session_id
											inner join
												valid_session_ids c
											on
												a.session_id = c.session_id
										    cross join
										        analysis_interval d
											where 
												a.datatype != 0
										) a
										order by 
											ts asc;";
						DataTable dt = new DataTable();
						dt = queryEngine.RetrieveTableData(strQuery8);

						// Drops state rows whose value is address-shaped, using the same two
						// patterns as the card section, so only state text is written.
						for (int i = dt.Rows.Count - 1; i >= 0; i--)
						{
							bool IsMAC = System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["wifi_state"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$")
						     || System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["wifi_state"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
							if (IsMAC)
							{
								dt.Rows[i].Delete();
							}
						  
						}
						dt.AcceptChanges();

						Intel.SUR.Common.LogQueryResultsConfig logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
						logResultsConfig.Prefix = options.SystemGuid;
						logResultsConfig.DirectoryPath = options.CollectorDataLocation;
						logResultsConfig.FilenamePrefix = "V8WIFISTATE";
						queryEngine.logDataTableResults(logResultsConfig, dt);
					}
				}
				catch (Exception ex)
				{
					LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Exception while running WiFi state: " + ex.ToString() + "V8WiFiSTATE", "");
				}
				#endregion WiFi STATE
                #region WiFi ERROR
				try
				{
                    // Reuses the setup variable for the error table. The table is created in the
                    // main database but filled from the attached database's tables.
                    strCreateQuery = @"create table wifi_error_summary(session_id,dt, error_string, ap_id, cnt_errors)";
                    // Each error reading is paired with every BSSID reading of the same library
                    // and session, and count(*) counts those pairs. Groups are calendar day, error
                    // text and eight characters of the BSSID value starting at position 10. dt is
                    // SQLite's bare column value taken from one row of each group.
                    string strQuery = @"insert into wifi_error_summary SELECT c.session_id,(c.measurement_time) as dt, c.value as error_string, 
                        substr(e.value,10,8) as ap, count(*) as error_count from IDC_DATABASE.input_libraries a inner join IDC_DATABASE.inputs b 
                        on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join IDC_DATABASE.inputs d on a.ID_INPUT_LIBRARY = d.ID_INPUT_LIBRARY 
                        and a.SESSION_ID = d.SESSION_ID inner join IDC_DATABASE.counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and c.SESSION_ID = b.SESSION_ID 
                        inner join IDC_DATABASE.counters_STRING_TIME_DATA e on d.ID_INPUT = e.ID_INPUT and e.SESSION_ID = d.SESSION_ID 
                        where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:ERROR::' and d.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' 
                        group by date(c.measurement_time), c.value, substr(e.value,10,8) order by c.measurement_time";
                    queryEngine.RunQuery(strCreateQuery);
                    queryEngine.RunQuery(strQuery);

                    // Keeps only errors from valid sessions and adds the formatted analysis
                    // interval to each row.
                    string strQuery1 = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%S',dt) as ts, error_string, ap_id, cnt_errors from wifi_error_summary a inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval";

					DataTable dt = new DataTable();
					dt = queryEngine.RetrieveTableData(strQuery1);

					for (int i = dt.Rows.Count - 1; i >= 0; i--)
					{
						// An error string shaped like an address is removed, and so is any row
						// whose ap_id is not exactly three colon-joined two-character groups.
						bool IsMAC = System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["error_string"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$")
						                   || System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["error_string"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                        bool IsApMAC = System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["ap_id"].ToString(),"^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");
						if (IsMAC || (!IsApMAC))
						{
							dt.Rows[i].Delete();
						}
					 
					}
					dt.AcceptChanges();

					Intel.SUR.Common.LogQueryResultsConfig logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
					logResultsConfig.Prefix = options.SystemGuid;
					logResultsConfig.DirectoryPath = options.CollectorDataLocation;
					logResultsConfig.FilenamePrefix = "V8WIFIERROR";
					queryEngine.logDataTableResults(logResultsConfig, dt);
				}
				catch (Exception ex)
				{
					LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Exception while running WiFi error: " + ex.ToString() + "V8WiFiERROR", "");
				}
				#endregion WiFi ERROR
                #region WiFi AP
				// This section needs wifi_state_summary from the state section. If the state
				// section failed before creating that table, the query here throws and the handler
				// below logs it.
				try
				{
					//Code to get the values for timestamp, only when wifi data is valid
					if (Convert.ToInt32(dtInvalidRows.Rows[0]["no_of_rows"]) > 0)
					{
						LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Wifi ap contains invalid data", "");
					}
					else
					{
                        // Column order must match the insert below: the 13 columns of i.*, then
                        // duration.
                        strCreateQuery = @"CREATE TABLE wifi_ap_summary (
												interval_start_utc datetime,
												interval_end_utc datetime,
												interval_start_local datetime,
												interval_end_local datetime, 
												ts datetime, 
												wifi_state varchar(255), 
												ap_id varchar(20),
												full_ap_id varchar(50), 
												security int, 
												link_speed int, 
												cypher_algorithm int, 
												authentication_algorithm int, 
												rss int, 
												duration int);";
                        // Subquery i pivots, per session and measurement time, the numeric AP
                        // counters that share a timestamp with a BSSID reading and a CONNECTED
                        // state reading. ap_id keeps the first eight characters of the BSSID, and
                        // full_ap_id keeps the whole value. Subquery o computes durations from
                        // consecutive wifi_state_summary rowids and falls back to the session's
                        // local close time. The two are joined on the timestamp truncated to
                        // seconds plus an equal state, so each AP row takes its state row's
                        // duration.
                        string strQuery = @"insert into wifi_ap_summary
						select i.*,o.duration as duration 
                        from (select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%f',a.measurement_time) as ts, max(case when d.input_description = 'NET:WIFI:INTERFACE:STATE::' then d.value else '' end) as wifi_state,
                        max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then substr(b.value,1,8) else '' end) as ap_id, 
						max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then b.value else '' end) as full_ap_id,
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\SECURITY::' then a.value else 0 end) as security, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:' then a.value else  0 end ) as link_speed, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::' then a.value else 0 end ) as cypher_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::' then a.value else 0 end) as authentication_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LEVEL:%:' then a.value else 0 end) as rss 
                        from 
						    		(select a.SESSION_ID, c.measurement_time, b.input_description, c.value from input_libraries a 
						    		inner join 
						    			inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
						    		inner join 
						    			counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
						    		where a.name = 'WIFI' and b.input_description in ('NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\SECURITY::', 'NET:WIFI:AP:CONNECTED\LEVEL:%:', 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:')) a 
						    		inner join 
						    		(select a.SESSION_ID, d.measurement_time, b.input_description,d.value from input_libraries a inner join inputs b 
						    			on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join  counters_STRING_TIME_DATA d 
						    			on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
						    			where b.input_description in ('NET:WIFI:AP:CONNECTED\BSSID::')) b 
						    		on a.measurement_time = b.measurement_time and a.SESSION_ID = b.SESSION_ID 
						    		inner join
						    		(select a.SESSION_ID, d.measurement_time, b.input_description, d.value 
						    			from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
						    			inner join counters_STRING_TIME_DATA d on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
						    			where b.input_description in ('NET:WIFI:INTERFACE:STATE::') and value='CONNECTED') d 
						    		on a.measurement_time = d.measurement_time and a.SESSION_ID = d.SESSION_ID 
						    		inner join valid_session_ids c  on c.session_id = d.session_id  cross join analysis_interval
						    		group by a.measurement_time, a.SESSION_ID) i 
						    		inner join
						    		(select 
						    		d.interval_start_utc,
                                    d.interval_end_utc,
                                    d.interval_start_local,
                                    d.interval_end_local,
						    			a.measurement_time as ts,a.wifi_state,
						    		IFNULL(strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time)),strftime('%s', datetime(c.close_time_local)) - strftime( '%s', datetime(a.measurement_time))) as duration 
						    			from 
						    			(select rowid as row_num,session_id,measurement_time, wifi_state from wifi_state_summary order by measurement_time asc) a 
						    			left join 
						    			(select rowid as row_num, session_id,measurement_time, wifi_state  from wifi_state_summary order by measurement_time asc) b 
						    			on a.row_num + 1 = b.row_num 
						    			inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval d) o 
						    		on strftime('%Y-%m-%d %H:%M:%S',i.ts)= strftime('%Y-%m-%d %H:%M:%S',o.ts) and i.wifi_state=o.wifi_state;";

                        // The correlated subquery counts distinct full BSSIDs that share this
                        // ap_id on the same calendar day, up to and including this row's time. For
                        // example, if prefix 'aa:bb:cc' shows one full BSSID at 09:00 and a second
                        // at 11:00, the rows read 'aa:bb:cc@1' and then 'aa:bb:cc@2'.
                        string strQuery1 = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
									strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
									wifi_state,
									ap_id||'@'||(select count(distinct full_ap_id) from wifi_ap_summary t2 where t2.ts <= t1.ts and date(t2.ts)=date(t1.ts) and t2.ap_id=t1.ap_id) as ap_id,
									security, 
									link_speed, 
									cypher_algorithm, 
									authentication_algorithm, 
									rss, 
									duration
									from wifi_ap_summary t1
									order by ts ;";

                        queryEngine.RunQuery(strCreateQuery);
                        queryEngine.RunQuery(strQuery);

						DataTable dt = new DataTable();
						dt = queryEngine.RetrieveTableData(strQuery1);

						for (int i = dt.Rows.Count - 1; i >= 0; i--)
						{
                            // Keeps only ap_id values made of three colon-joined two-character
                            // groups, then '@' and a single digit.
                            bool IsMAC = System.Text.RegularExpressions.Regex.IsMatch(dt.Rows[i]["ap_id"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}@[0-9]$");
							if (!IsMAC)
							{
								dt.Rows[i].Delete();
							}
						}
						dt.AcceptChanges();
						// Name columns hold the enum member names for the numeric algorithm codes.
						// Enum.GetName yields null for a code the enum does not define.
						dt.Columns.Add("Cypher Algorithm");
						dt.Columns.Add("Authentication Algorithm");
						foreach (DataRow dr in dt.Rows)
						{
							dr["Cypher Algorithm"]= Enum.GetName(typeof(_intel_wifi_cypher_algorithms), dr["cypher_algorithm"]); 
							dr["Authentication Algorithm"]=Enum.GetName(typeof(_intel_wifi_authentification_algorithms), dr["authentication_algorithm"]);
						}
						// The numeric code columns and duration are removed only after the names
						// are filled, because the loop above reads the codes.
						dt.Columns.Remove("cypher_algorithm");
						dt.Columns.Remove("authentication_algorithm");
						dt.Columns.Remove("duration");
                        // After the removals, 12 columns remain, and ordinals 0 to 11 place each
                        // of them in the final report order. DataColumnCollection finds
                        // 'wifi_State' by a case-insensitive match.
                        dt.Columns["interval_start_utc"].SetOrdinal(0);
                        dt.Columns["interval_end_utc"].SetOrdinal(1);
                        dt.Columns["interval_start_local"].SetOrdinal(2);
                        dt.Columns["interval_end_local"].SetOrdinal(3);
                        dt.Columns["ts"].SetOrdinal(4);
                        dt.Columns["wifi_State"].SetOrdinal(5);
                        dt.Columns["ap_id"].SetOrdinal(6);
                        dt.Columns["security"].SetOrdinal(7);
                        dt.Columns["link_speed"].SetOrdinal(8);
						dt.Columns["Cypher Algorithm"].SetOrdinal(9);
						dt.Columns["Authentication Algorithm"].SetOrdinal(10);
                        dt.Columns["rss"].SetOrdinal(11);

						Intel.SUR.Common.LogQueryResultsConfig logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
						logResultsConfig.Prefix = options.SystemGuid;
						logResultsConfig.DirectoryPath = options.CollectorDataLocation;
						logResultsConfig.FilenamePrefix = "V8WIFIAP";
						queryEngine.logDataTableResults(logResultsConfig, dt);
					}
				}
				catch (Exception ex)
				{
					LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Exception while running WiFi AP: " + ex.ToString() + "V8WiFiAP", "");
				}
				#endregion WiFi AP
			}
			catch (Exception ex)
			{
				// Catches setup failures only. Section failures are logged by their own handlers
				// with the section name appended.
				LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.TaskExecutionError, "Exception while running WiFi analyzer task: " + ex.ToString(), "");
			}
			finally
			{
				// queryEngine stays null when the constructor threw, and closing is skipped in
				// that case.
				if (queryEngine != null)
				{
				string strDetachQuery = @"DETACH '" + options.IdcDatabaseFilename + "'";
				queryEngine.CloseDBConnection();
                
			    }
		
		}
        
		}
        
		#region enums


        /// <summary>
        /// Maps the authentication codes stored in the WiFi counters to names for the AP report.
        /// The numeric values must match the stored codes.
        /// </summary>
        private enum _intel_wifi_authentification_algorithms
        {
            UNKNOWN = 0,
            OPEN = 1,
            SHARED_KEY_80211 = 2,
            WPA = 3,
            PSK = 4,
            WPA_NONE = 5,
            RSNA = 6,
            RSNA_PSK = 7
        };
        /// <summary>
        /// Maps the cipher codes stored in the WiFi counters to names for the AP report's 'Cypher
        /// Algorithm' column.
        /// </summary>
        private enum _intel_wifi_cypher_algorithms
        {
            UNKNOWN = 0,
            NONE = 1,
            WEP40 = 2,
            TKIP = 3,
            CCMP = 4,
            WEP104 = 5,
            WPA_USE_GROUP = 6,
            WEP = 7
        };
        #endregion
    }
}
