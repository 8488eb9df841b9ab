/*
 * Builds an hourly network-throughput summary from the collector's session database and writes it
 * out as a result file. Execute opens the local database, attaches the IDC database, and builds
 * two session tables from db_meta_data. A view derives the overall analysis window from one of
 * those tables, and the final query reads the other table and the view. The final query groups
 * bytes received/sent counters by direction, device and hour, and the resulting table is written
 * out through the query engine. The steps must run in the order shown, because each later
 * statement reads what an earlier one created; any exception is logged, and the connection is
 * closed in every case.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Intel.SUR.Common;

using AnalyzerTask;

using System.Data;
namespace NetworkBandwidthAnalyzer
{
    /// <summary>
    /// Analyzer task that produces the network consumption result; all of its work happens in
    /// Execute.
    /// </summary>
    public class NetworkBandwidthAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Identifier handed to the base class as this task's ID.
        /// </summary>
        public const string ID = "NetworkBandwidthAnalyzerTask";
        /// <summary>
        /// Filename prefix of the written result file.
        /// </summary>
        private const string FilePrefix = "V8_2_NETWORK_CONSUMPTION";
        // Constructor
        public NetworkBandwidthAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
            return;
        }

        /// <summary>
        /// Runs the whole pipeline on one connection, in this order: connect, attach, build the
        /// session tables, create the view, query, then write. Failures are logged and not
        /// rethrown.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can close a connection that was opened
            // before an exception.
            DBQueryEngine q = null;

            try
            {
                q = new DBQueryEngine();
                // The database file is expected in the collector data folder under this fixed
                // name.
                string localdbpath = Path.Combine(options.CollectorDataLocation, "networkbandwidth.atldb");
                q.InitDBConnection(localdbpath, options.Logger);

                // Single quotes are doubled so the path can sit inside the quoted SQL literal
                // below; for example a folder named it's becomes it''s. A null filename stays
                // null.
                string idcDbPath = options.IdcDatabaseFilename == null ? null : options.IdcDatabaseFilename.Replace("'", "''");
                string attachQuery = "ATTACH '" + idcDbPath + "' AS IDC_DATABASE";
                q.RunQuery(attachQuery);

                // Create Temporary Interval Table
                string create_valid_session_table = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Pivots the four open/close timestamps of each session from key/value rows into
                // columns. Subquery a counts a session's non-null rows for those four keys, and
                // numrows = 4 keeps only sessions that have exactly four such rows. A session that
                // repeats one of the keys counts more than four and is dropped. The session must
                // also last more than 180 seconds by its UTC times. For example, 10:00:00 to
                // 10:03:00 gives 180 and is excluded, while 10:03:01 gives 181 and is kept.
                string insert_valid_session_ids = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
              
                // The table must exist before the insert; the network query below joins on it to
                // keep only valid sessions.
                q.RunQuery(create_valid_session_table);
                q.RunQuery(insert_valid_session_ids);

                string create_all_session_ids_table = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";


                // Pivots the same four keys for every session, with no completeness or duration
                // filter and without converting through datetime(). This table therefore also
                // includes short or partial sessions, and it feeds only the analysis_interval
                // view.
                string insert_all_session_ids = @"insert into tmp_all_session_ids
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

                // Must be filled before the view is created and read, since the view selects from
                // this table.
                q.RunQuery(create_all_session_ids_table);
                q.RunQuery(insert_all_session_ids);



                // Finds the overall span as the earliest UTC open and the latest UTC close across
                // all sessions. It joins back to find the session that opened first (for the local
                // start) and the one that closed last (for the local end). If several sessions
                // share those times, limit 1 keeps a single row. If no row matches both joins, the
                // view is empty.
                string create_analysis_interval_view = @"create view analysis_interval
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

                // The view must exist before the main query, which cross joins it.
                q.RunQuery(create_analysis_interval_view);




                string sql = @"select 
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_utc) as interval_start_utc,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_utc) as interval_end_utc,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_local) as interval_start_local,
                                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_local) as interval_end_local,
                                                    	interval_hr as dt_hr,
                                                    	count( * ) as nr_samples, 
                                                    	cast(max( value ) as int) as max_network_throughput,
                                                    	cast(min( value ) as int) as min_network_throughput,
                                                    	cast(avg( value ) as int) as avg_network_throughput,
	                                                    input_description,
	                                                    CASE WHEN devuse.device_friendly_name IS NULL THEN 'Other'
	                                                        ELSE devuse.device_friendly_name END AS device_name
                                                    from 
                                                    ( 
                                                    	select 
                                                    		max(a.SESSION_ID), 
                                                    		c.measurement_time, 
                                                            datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch') interval_hr,
		                                                    CASE
		                                                    WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::'
		                                                    WHEN b.input_description like 'OS:NETWORK INTERFACE::BYTES SENT/SEC::%' THEN 'OS:NETWORK INTERFACE::BYTES SENT/SEC::'
		                                                    ELSE NULL END as input_description,
		                                                    REPLACE(REPLACE(b.input_description, 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::', ''), 'OS:NETWORK INTERFACE::BYTES SENT/SEC::', '') as network_interface,
                                                    		sum(distinct(c.value) ) as value
                                                    	from  
                                                    		input_libraries a 
                                                    	inner join       
                                                    		inputs b 
                                                    	on 
                                                    		a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                                    	and     
                                                    		a.SESSION_ID = b.SESSION_ID 
                                                    	inner join        
                                                    		counters_double_time_data c 
                                                    	on 
                                                    		b.id_input = c.id_input 
                                                    	and 
                                                    		a.session_id = c.session_id 
                                                    	inner join
                                                    		valid_session_ids d
                                                    	on
                                                    		a.session_id = d.session_id
                                                    	where 
                                                    		a.NAME = 'OSIL' 
                                                    	and      
                                                    		(b.input_description like 'OS:NETWORK INTERFACE::BYTES RECEIVED/SEC::%'
                                                             or b.input_description like 'OS:NETWORK INTERFACE::BYTES SENT/SEC::%')
															group by input_description, c.measurement_time, datetime((strftime('%s', measurement_time) / 3600) * 3600, 'unixepoch')
                                                    ) d 
                                                    left join 
                                                    (
	                                                    SELECT
		                                                    DISTINCT device_friendly_name
		                                                    , UPPER(REPLACE(REPLACE(REPLACE(REPLACE(device_friendly_name, '/', '_'), '(', '['), ')', ']'), '#', '_')) AS device_name_cleaned
	                                                    FROM
	                                                    (
		                                                       SELECT
						                                                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
						                                                    A.PRIVATE_DATA as PRIVATE_DATA,
						                                                    MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::' THEN A.VALUE END) AS dev_guid,
						                                                    MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::' THEN A.VALUE END) AS device_friendly_name
					                                                    FROM
						                                                    (
							                                                    SELECT
								                                                    I.INPUT_DESCRIPTION,
								                                                    S.MEASUREMENT_TIME,
								                                                    S.PRIVATE_DATA,
								                                                    S.VALUE
							                                                    FROM INPUTS I
							                                                    INNER JOIN COUNTERS_STRING_TIME_DATA  S
							                                                    ON I.ID_INPUT = S.ID_INPUT AND I.SESSION_ID=S.SESSION_ID
							                                                    WHERE (
								                                                    I.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::'
								                                                    OR I.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::'
								                                                    )
						                                                    ) A 
					                                                    GROUP BY
					                                                    A.MEASUREMENT_TIME, A.PRIVATE_DATA
	                                                    ) WHERE dev_guid = 'GUID_DEVINTERFACE_NET'
                                                    ) devuse ON d.network_interface = devuse.device_name_cleaned
                                                    cross join	
                                                    	analysis_interval f
                                                    group by 
                                                    	input_description,
                                                        device_name,
                                                    	interval_hr";

                DataTable resultsNetworkBandwidth = new DataTable();
                // The table created above is replaced by the one the engine returns.
                resultsNetworkBandwidth = q.RetrieveTableData(sql);

                // The output is named from the system GUID and FilePrefix and written to the
                // collector data folder.
                LogQueryResultsConfig networkBandwidthQueryResultDetails = new LogQueryResultsConfig();

                networkBandwidthQueryResultDetails.Prefix = options.SystemGuid;
                networkBandwidthQueryResultDetails.DirectoryPath = options.CollectorDataLocation;
                networkBandwidthQueryResultDetails.FilenamePrefix = FilePrefix;
                // Writes the query result to disk; this step is skipped if any earlier step threw.
                q.logDataTableResults(networkBandwidthQueryResultDetails, resultsNetworkBandwidth);
            }
            catch (Exception ex)
            {
                // Catches every exception from connecting, attaching, building the tables or
                // querying. The exception is logged with this error code and not rethrown, so a
                // failure leaves no result file.
                LogAtlMessage(SvcLogger.LogLevel.error, SvcLogger.AtlErrorCodes.analyzerLoadFailure, "Exception while running network bandwidth analyzer task: " + ex.ToString(), "V8Network_Consumption");
            }
            finally
            {
                // q is still null if the constructor itself threw, so there is no connection to
                // close.
                if (q != null)
                {
                    // Runs on both success and failure, so the database file is released either
                    // way.
                    q.CloseDBConnection();
                }
            }
        }
    }
}
