/*
 * Builds firmware table reports from collected data by running SQLite statements through one
 * DBQueryEngine connection. Execute opens the collector's ChasmFalls.atldb file, attaches the IDC
 * database, then builds session tables and an analysis_interval view that every report query
 * cross-joins to stamp each row with the overall collection window. Three pivot queries, for PTDT
 * header, version and health records, are each handed to LogQueryResults with a filename prefix of
 * their own. The steps must run in the order written, because each one reads objects the earlier
 * ones create. Any exception is logged and swallowed, and the connection is closed in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.SUR.Common;
using AnalyzerTask;

namespace ChasmFallsAnalyzer
{
    /// <summary>
    /// Analyzer task that has no state of its own beyond what AnalyzerTaskBase holds; all work
    /// happens inside a single Execute call.
    /// </summary>
    public class ChasmFallsAnalyzerTask : AnalyzerTaskBase
    {

        /// <summary>
        /// Task identifier passed to the base constructor, so every instance of this task reports
        /// the same ID.
        /// </summary>
        public const String ID = "ChasmFallsAnalyzerTask";

        /// <summary>
        /// Forwards the caller's dependency list and optional parameter string unchanged to the
        /// base class together with the fixed ID; the parameter string is not read anywhere in this
        /// class.
        /// </summary>
        public ChasmFallsAnalyzerTask(List<string> dependencies, String paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Runs the whole analysis synchronously. It reads CollectorDataLocation,
        /// IdcDatabaseFilename, Logger and SystemGuid from options, and it does not rethrow
        /// failures.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try block so the finally block can see it; it stays null if the
            // constructor throws, and the null check below then skips the close.
            DBQueryEngine db_query = null;

            try
            {
                // Every later statement goes through this one engine, so the attach, the created
                // tables and the view are all visible to the report queries.
                db_query = new DBQueryEngine();
                // The data file is expected directly inside the collector data folder under a
                // fixed name.
                string db_path = Path.Combine(options.CollectorDataLocation, "ChasmFalls.atldb");
                // The logger from options is passed in so the engine can report on the same log as
                // the task.
                db_query.InitDBConnection(db_path, options.Logger);
                // ATTACH makes the IDC database's tables usable on this connection under the
                // schema name IDC_DATABASE, next to the tables of the opened file.
                string attachDBCmd = "ATTACH '" + options.IdcDatabaseFilename + "' AS IDC_DATABASE";
                // Must run before any query below, since the session metadata and counter tables
                // are read through this connection.
                db_query.RunQuery(attachDBCmd);

                // Holds one row per session that passes the checks in the insert below;
                // interval_sec stores the session length in whole seconds.
                string createIdSessionTable = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Subquery a counts, per session, the non-null rows carrying the four open/close
                // time keys, and subquery b pivots those rows into columns with max(case ...).
                // numrows = 4 keeps only sessions with exactly four such rows, so a missing key (3
                // rows) or a repeated key (5 rows) excludes the session. strftime('%s') turns each
                // time into epoch seconds; for example, open 10:00:00 and close 10:03:00 give 180
                // and are dropped, while a close of 10:03:01 gives 181 and is kept.
                string insertSessionToTable = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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

				// Unlike valid_session_ids, this table receives every session in db_meta_data with
				// no completeness or length filter.
				string createTmpAllSessionIds = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";

				// Pivots the four time keys per session using the raw stored text, not
				// datetime(value). A session lacking a key gets NULL in that column, because max
				// over only NULLs is NULL.
				string insertTmpAllSessionIds = @"insert into tmp_all_session_ids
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
				// CREATE TABLE fails if a table of that name already exists in the file; that
				// error jumps to the catch block and skips every later step.
				db_query.RunQuery(createIdSessionTable);
                db_query.RunQuery(insertSessionToTable);
				// The create must precede its insert, and both must finish before the view below
				// is used, because the view reads this table.
				db_query.RunQuery(createTmpAllSessionIds);
				db_query.RunQuery(insertTmpAllSessionIds);
				
				// Takes the earliest open_time_utc and the latest close_time_utc across all
				// sessions, then joins back to find the session rows holding those exact values,
				// to borrow their local open and close times. min and max ignore NULLs and compare
				// the stored text values. DISTINCT plus LIMIT 1 leaves at most one row, even when
				// several sessions share the extreme times.
				string analysisIntervalView = @"create view analysis_interval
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
				
                // A view is evaluated on each use, so every report query below recomputes the
                // interval. If the view yields no row, every cross join with it yields no rows as
                // well.
                db_query.RunQuery(analysisIntervalView);

				// Subquery a collects string-valued measurements and subquery b long-valued ones,
				// both for descriptions matching the PTDT prefix; in SQLite LIKE, the underscore
				// matches any single character. They are joined on measurement time, private_data
				// and session. Grouping by time and private_data turns each measurement into one
				// row, with max(case ...) picking each named field. A field with no row falls back
				// to -1, or to 0 for OEM_ID. With m string rows and n numeric rows for a
				// measurement, the join produces m*n rows, which the grouping collapses back to
				// one.
				string ptdt_header_query = @"select
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_utc) as interval_start_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_utc) as interval_end_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_local) as interval_start_local,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_local) as interval_end_local,
					    strftime('%Y-%m-%d %H:%M:%S', a.measurement_time) as ts,
						--a.private_data as private_data,
						--a.session_id as session_id,
					    max(case when b.input_description='HW:FW:ACPI:PTDT_TABLE_LENGTH:BYTES:' then b.value else -1 end) as 'length',
						max(case when b.input_description='HW:FW:ACPI:PTDT_TABLE_REVISION::' then b.value else -1 end) as 'Revision',
						max(case when b.input_description='HW:FW:ACPI:PTDT_TABLE_CHECKSUM::' then b.value else -1 end) as 'Checksum',
						max(case when a.input_description='HW:FW:ACPI:PTDT_TABLE_OEMID::' then a.value else 0 end) as 'OEM_ID',
						max(case when a.input_description='HW:FW:ACPI:PTDT_TABLE_OEM_TABLE_ID::' then a.value else -1 end) as 'OEM_TABLEID',
					    max(case when b.input_description='HW:FW:ACPI:PTDT_TABLE_OEM_REVISION::' then b.value else -1 end) as 'OEM_Revision',
						max(case when a.input_description='HW:FW:ACPI:PTDT_TABLE_CREATOR_ID::' then a.value else -1 end) as 'Creator_ID',
						max(case when b.input_description='HW:FW:ACPI:PTDT_TABLE_CREATOR_REVISION::' then b.value else -1 end) as 'Creator_Revision'
					
						from
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
						                        ,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_STRING_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:PTDT_%'
					) a
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
						                        ,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_LL_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:PTDT_%'
					) b
					on
					            a.measurement_time = b.measurement_time 
					and
					          a.private_data = b.private_data
					and
						        a.session_id = b.session_id
					cross join 
						        analysis_interval d
					group by
					            a.measurement_time,
					            a.private_data
					order by
					            a.measurement_time,
					            a.private_data ;";

				// Describes one report for LogQueryResults: the query text plus the values used to
				// name and place its output.
				LogQueryResultsConfig ptdt_Header_Query =  new LogQueryResultsConfig();
				ptdt_Header_Query = new LogQueryResultsConfig();
				// The system GUID is used as the prefix, which ties the output to the machine
				// being analyzed.
				ptdt_Header_Query.Prefix = options.SystemGuid;
				// Output goes to the same collector folder that holds the data file.
				ptdt_Header_Query.DirectoryPath = options.CollectorDataLocation;
				// Each of the three reports uses its own filename prefix, which keeps their
				// outputs apart.
				ptdt_Header_Query.FilenamePrefix = "V8_1_PTDT_HEADER_";
				ptdt_Header_Query.Query = ptdt_header_query;
				// Runs the header query. The analysis_interval view must already exist at this
				// point, or the query fails and the remaining reports are skipped.
				db_query.LogQueryResults(ptdt_Header_Query);

				// Pivots version record fields from four counter tables: string values (a), long
				// values (b), UUID values (c) and unsigned long values (d), all filtered on the
				// version prefix. Each is inner-joined on measurement time and private_data, so a
				// measurement missing from any of the four tables produces no output row. The
				// grouping also includes session_id, so the same time and private_data in two
				// sessions give two rows. Numeric fields default to -1 and the component string
				// defaults to ''.
				string PTDT_version_query = @"select
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_utc) as interval_start_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_utc) as interval_end_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_local) as interval_start_local,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_local) as interval_end_local,
					    strftime('%Y-%m-%d %H:%M:%S', a.measurement_time) as ts,
					    max(case when b.input_description='HW:FW:ACPI:VERSION_RECORD_TYPE::' then b.value else -1 end) as 'Version_type',
						max(case when b.input_description='HW:FW:ACPI:VERSION_RECORD_LENGTH:BYTES:' then b.value else -1 end) as 'Version_Length',
						max(case when b.input_description='HW:FW:ACPI:VERSION_REVISION::' then b.value else -1 end) as 'Version_revision',
						max(case when b.input_description='HW:FW:ACPI:VERSION_RESERVED::' then b.value else -1 end) as 'version_reserved',
						max(case when d.input_description='HW:FW:ACPI:VERSION_VERSION_VALUE::' then d.value else -1 end) as 'Version_value',
					    max(case when c.input_description='HW:FW:ACPI:VERSION_ESRT_ID::' then c.value else -1 end) as 'Version_ESRT_ID',
						max(case when c.input_description='HW:FW:ACPI:VERSION_COMPONENT_ID::' then c.value else -1 end) as 'version_componentID',
						max(case when a.input_description='HW:FW:ACPI:VERSION_COMPONENT_STRING::' then a.value else '' end) as 'version_component_string'
					
						from
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											, c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_STRING_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:VERSION_%'
					) a
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_LL_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:VERSION_%'
					) b
					on
					            a.measurement_time = b.measurement_time 
					and
					          a.private_data = b.private_data
					and
						        a.session_id = b.session_id
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_UUID_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:VERSION_%'
					) c
					on
					            a.measurement_time = c.measurement_time 
					and
					          a.private_data = c.private_data
					and
						        a.session_id = c.session_id
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_ULL_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:VERSION_%'
					) d
					on
					            a.measurement_time = d.measurement_time 
					and
					          a.private_data = d.private_data
					and
						        a.session_id = b.session_id
					cross join 
						        analysis_interval d
					group by
					            a.measurement_time,
					            a.private_data
								,a.session_id
					order by
					            a.measurement_time,
					            a.private_data ;";

				// The version report uses the same prefix and folder as the header report, and a
				// different filename prefix.
				LogQueryResultsConfig ptdt_version_Query = new LogQueryResultsConfig();
				ptdt_version_Query = new LogQueryResultsConfig();
				ptdt_version_Query.Prefix = options.SystemGuid;
				ptdt_version_Query.DirectoryPath = options.CollectorDataLocation;
				ptdt_version_Query.FilenamePrefix = "V8_1_PTDT_VERSION_";
				ptdt_version_Query.Query = PTDT_version_query;
				// Runs only if the header report finished without throwing, since any earlier
				// exception leaves the try block.
				db_query.LogQueryResults(ptdt_version_Query);

				// Same pivot pattern as the version query, but over health record descriptions and
				// three sources: string (a), long (b) and UUID (c). Each is inner-joined on
				// measurement time, private_data and session. Text fields such as the device path
				// fall back to '' when absent, and numeric and UUID fields fall back to -1. Rows
				// are grouped per measurement time, private_data and session and ordered by time
				// and private_data.
				string ptdt_health_query = @"select
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_utc) as interval_start_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_utc) as interval_end_utc,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_start_local) as interval_start_local,
					strftime('%Y-%m-%d %H:%M:%S', d.interval_end_local) as interval_end_local,
					    strftime('%Y-%m-%d %H:%M:%S', a.measurement_time) as ts,
					    max(case when b.input_description='HW:FW:ACPI:HEALTH_RECORD_TYPE::' then b.value else -1 end) as 'Health_type',
						max(case when b.input_description='HW:FW:ACPI:HEALTH_RECORD_LENGTH:BYTES:' then b.value else -1 end) as 'Health_Length',
						max(case when b.input_description='HW:FW:ACPI:HEALTH_REVISION::' then b.value else -1 end) as 'Health_revision',
						max(case when b.input_description='HW:FW:ACPI:HEALTH_RESERVED::' then b.value else -1 end) as 'Health_reserved',
						max(case when b.input_description='HW:FW:ACPI:HEALTH_AMHEALTHY::' then b.value else -1 end) as 'Health_amhealthy',
					    max(case when c.input_description='HW:FW:ACPI:HEALTH_DEVICE_SIGNATURE::' then c.value else -1 end) as 'health_device_signature',
						max(case when b.input_description='HW:FW:ACPI:HEALTH_DEVICE_SPECIFIC_DATA_OFFSET:BYTES:' then b.value else -1 end) as 'health_offset',
						max(case when a.input_description='HW:FW:ACPI:HEALTH_DEVICE_PATH::' then a.value else '' end) as 'health_device_path',
						max(case when a.input_description='HW:FW:ACPI:HEALTH_DECICE_SPECIFIC_DATA::' then a.value else '' end) as 'device_specific_data'
						from
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_STRING_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:HEALTH_%'
					) a
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_LL_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:HEALTH_%'
					) b
					on
					            a.measurement_time = b.measurement_time 
					and
					          a.private_data = b.private_data
					and
						        a.session_id = b.session_id
					inner join
					(
					            select 
					                        c.measurement_time,
					                        b.input_description,
					                        c.value,
					                        c.private_data
											,c.session_id
					            from    
					                        INPUT_LIBRARIES a
					            inner join        
					                        inputs b
					            on
					                        a.id_input_library = b.id_input_library
						                and
                                            a.session_id = b.session_id
					            inner join        
					                        COUNTERS_UUID_TIME_DATA c
					            on
					                        b.id_input = c.id_input
						                and
                                            b.session_id = c.session_id
					            where  
					                        b.input_description like 'HW:FW:ACPI:HEALTH_%'
					) c
					on
					            a.measurement_time = c.measurement_time 
					and
					          a.private_data = c.private_data
					and
						        a.session_id = c.session_id
					cross join
							analysis_interval d
					group by
					            a.measurement_time,
					            a.private_data
								,a.session_id
					order by
					            a.measurement_time,
					            a.private_data ;";

				// Configured like the other two reports; only the filename prefix and query
				// differ.
				LogQueryResultsConfig ptdt_health_Query = new LogQueryResultsConfig();
				ptdt_health_Query = new LogQueryResultsConfig();
				ptdt_health_Query.Prefix = options.SystemGuid;
				ptdt_health_Query.DirectoryPath = options.CollectorDataLocation;
				ptdt_health_Query.FilenamePrefix = "V8_1_PTDT_HEALTH_";
				ptdt_health_Query.Query = ptdt_health_query;
				// Last step of the task; nothing after this touches the database except the close
				// in finally.
				db_query.LogQueryResults(ptdt_health_Query);

			}
            catch (Exception e)
            {
                // Any failure, from opening the file to writing a report, is logged here at error
                // level with the full exception text. It is not rethrown, so Execute returns
                // normally and callers cannot tell success from failure by the return alone.
                LogAtlMessage(SvcLogger.LogLevel.ERR, SvcLogger.AtlErrorCodes.EXC_INPROC, "Exception while running Chasm Falls analyzer task: " + e.ToString(), "V8PLIST");
            }
            finally
            {
                // Runs on both success and failure, so the connection is released even when a
                // query throws partway through.
                if (db_query != null)
                {
                    db_query.CloseDBConnection();
                }
            }
        }
    }
}
