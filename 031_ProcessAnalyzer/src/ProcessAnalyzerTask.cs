/*
 * Builds a per-process usage summary from collected session data and writes it out as a table.
 * Execute opens the local Process.atldb database, attaches the IDC database, and then creates two
 * session tables and an interval view, in that order, because the final aggregate query joins all
 * three. It then runs that query into a DataTable, adds file description and company name read
 * from each process's executable on the local disk, drops the path column, and hands the table to
 * the query engine's logger. Every step shares the single dbQuery connection. Any exception stops
 * the remaining steps and is logged rather than rethrown, and the connection is closed in all
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using Intel.SUR.Common;
using AnalyzerTask;

namespace ProcessAnalyzer
{
    // This SUR analyzer generates process summary table.
    public class ProcessAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Identifier this task passes to the base class; the constructor below supplies it as the
        /// task's own ID.
        /// </summary>
        public const string ID = "ProcessAnalyzerTask";
        /// <summary>
        /// Forwards the fixed ID together with the caller's dependency list and optional parameter
        /// string to AnalyzerTaskBase; the constructor does nothing else.
        /// </summary>
        public ProcessAnalyzerTask(List<string> dependencies, string paramString = null) : base(ProcessAnalyzerTask.ID, dependencies,paramString) { }

        // Execute all actions related to this analyzer task
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so that the finally block can reach it; it stays null only
            // if the DBQueryEngine constructor itself throws.
            DBQueryEngine dbQuery = null;
            try
            {
                dbQuery = new DBQueryEngine();
                // The working tables and view created below live in this file, so they are built
                // alongside the collected data rather than in the attached IDC database.
                string processDataFilePath = Path.Combine(options.CollectorDataLocation, "Process.atldb");
                dbQuery.InitDBConnection(processDataFilePath, options.Logger);

                // The IDC database path is embedded as a SQL string literal, so each single quote
                // is doubled to keep the literal intact (for example, O'Brien becomes O''Brien); a
                // null filename becomes an empty string instead of throwing. The alias
                // IDC_DATABASE is the schema name that the main query uses for its
                // input_libraries, inputs and counters_* tables.
                string query = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
                dbQuery.RunQuery(query);

                // Holds one row per session whose timing metadata is complete; interval_sec is the
                // UTC session length in whole seconds.
                string queryToRunLocal_CreateTable_1 = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Subquery a counts the non-null rows for the four time keys in each session, and
                // subquery b pivots those keys into columns, using max(case ...) to keep the one
                // non-null value for each key. A session is kept only when the count is 4 and its
                // UTC length exceeds 180 seconds. For example, open 10:00:00 and close 10:02:30
                // gives 150 and is dropped, while a close of 10:05:00 gives 300 and is stored with
                // interval_sec 300. The count is of rows rather than of distinct keys.
                string queryToRunLocal_InsertData_1 = "insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,\r\n                     strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from \r\n\t\t\t\t\t (select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \r\n\t\t\t\t\t\tand value is not NULL group by session_id) a \r\n                     inner join \r\n\t\t\t\t\t (select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,\r\n                     max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,\r\n                     max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,\r\n                     max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local \r\n\t\t\t\t\t from db_meta_data\r\n\t\t\t\t\t where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \r\n\t\t\t\t\t and value is not NULL group by session_id) b \r\n                     on a.session_id = b.session_id \r\n\t\t\t\t\t where numrows = 4 \r\n\t\t\t\t\t and \r\n\t\t\t\t\t\tstrftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";

                // Run query - create tables
                dbQuery.RunQuery(queryToRunLocal_CreateTable_1);
                // The create statements have no "if not exists", so running against a
                // Process.atldb that already holds these objects raises an error and skips to the
                // catch block.
                dbQuery.RunQuery(queryToRunLocal_InsertData_1);

                // Unlike valid_session_ids, this table takes every session in db_meta_data with no
                // completeness or length filter, and its columns hold the raw stored values.
                string queryToRunLocal_CreateTable_2 = "create table tmp_all_session_ids\r\n                                                        (\r\n                                                        \tsession_id int,\r\n                                                        \topen_time_utc datetime,\r\n                                                        \tclose_time_utc datetime,\r\n                                                        \topen_time_local datetime,\r\n                                                        \tclose_time_local datetime\r\n                                                        )";

                // Each session becomes one row. The max(case ...) columns ignore nulls, so a key
                // missing from a session leaves that column null instead of dropping the session.
                // Values are copied as stored, without datetime(), so their format is whatever
                // db_meta_data holds.
                string queryToRunLocal_InsertData_2 = "insert into tmp_all_session_ids\r\n                                                        select \r\n                                                        \tsession_id,\r\n                                                        \tmax(case\t\r\n                                                        \t\twhen key = 'OPEN_TIME_UTC' then (value)\r\n                                                        \tend ) as open_time_utc,\r\n                                                        \tmax(case \r\n                                                        \t\twhen key = 'CLOSE_TIME_UTC' then (value)\r\n                                                        \tend ) as close_time_utc,\r\n                                                        \tmax(case\r\n                                                        \t\twhen key = 'OPEN_TIME_LOCAL' then (value)\r\n                                                        \tend ) as open_time_local,\r\n                                                        \tmax(case\r\n                                                        \t\twhen key = 'CLOSE_TIME_LOCAL' then (value)\r\n                                                        \tend ) as close_time_local\r\n                                                        from \r\n                                                        \tdb_meta_data\r\n                                                        group by\r\n                                                        \tsession_id";

                dbQuery.RunQuery(queryToRunLocal_CreateTable_2);
                dbQuery.RunQuery(queryToRunLocal_InsertData_2);

                // Produces at most one row: the earliest open_time_utc and the latest
                // close_time_utc over all sessions, plus the local open time of the session that
                // matches the earliest UTC open and the local close time of the session that
                // matches the latest UTC close. The min and max compare the stored text, so they
                // follow time order only when the values share one sortable format. The limit
                // keeps a single row when several sessions tie. When tmp_all_session_ids is empty,
                // min and max are null, the joins match nothing, and the view is empty.
                string queryToRunLocal_CreateView_1 = "create view analysis_interval\r\n                                                    as\r\n                                                    select distinct \r\n                                                    \tdatetime(a.interval_start_utc) as interval_start_utc,\r\n                                                    \tdatetime(a.interval_end_utc) as interval_end_utc,\r\n                                                    \tdatetime(b.open_time_local) as interval_start_local,\r\n                                                    \tdatetime(c.close_time_local) as interval_end_local\r\n                                                    from\r\n                                                    (\r\n                                                    \tselect\r\n                                                    \t\tmin( open_time_utc ) as interval_start_utc,\r\n                                                    \t\tmax( close_time_utc ) as interval_end_utc\r\n                                                    \tfrom\t\r\n                                                    \t\ttmp_all_session_ids \r\n                                                    ) a\r\n                                                    inner join\t\r\n                                                    \ttmp_all_session_ids b\r\n                                                    on\r\n                                                    \ta.interval_start_utc = b.open_time_utc\r\n                                                    inner join\t\r\n                                                    \ttmp_all_session_ids c\r\n                                                    on\r\n                                                    \ta.interval_end_utc = c.close_time_utc\r\n                                                    limit 1";

                // The view must exist before the main query runs, because that query cross joins
                // it to stamp the interval onto every row.
                dbQuery.RunQuery(queryToRunLocal_CreateView_1);

                // Variables
                DataTable dt = new DataTable();
                string filename;
                // The innermost subqueries read IDC counters. b holds string values (file name,
                // exec name, version), a holds unsigned counters from the PROCESS library, and d
                // holds double counters such as CPU seconds. a and d are left-joined to b on
                // session, measurement time and private_data, so a sample keeps its names even
                // without numeric counters. Only sessions in valid_session_ids survive. The cross
                // join adds the single analysis_interval row, so an empty view yields no output at
                // all. The middle group pivots one row per sample. The outer group sums each
                // counter per session, process name and version, counts distinct private_data
                // values as num_runs, averages avg_memory and takes the largest peak_memory. For
                // example, two samples with private_data p1 and p2 and total_run values of 1000
                // and 2000 give num_runs 2 and total_run 3000. start_time is not aggregated in the
                // outer select, so SQLite takes it from one row of each group, reads it as Unix
                // seconds and formats it.
                string queryToRunLocal = "select \r\n" +
                    "                             strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,\r\n" +
                    "                             strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,\r\n" +
                    "                             strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,\r\n" +
                    "                             strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,\r\n" +
                    "                             proc_name, \r\n" +
                    "                        \t version, \r\n" +
                    "                             max(filename) as file_name, \r\n" +
                    "                             strftime('%Y-%m-%d %H:%M:%S', datetime(start_time, 'unixepoch')) as first_start_time,\r\n" +
                    "                             count(distinct private_data) as num_runs,\r\n" +
                    "                             sum(total_run) as total_run,sum(cpu_user_sec) as cpu_user_sec,\r\n" +
                    "                             sum(cpu_kernel_sec) as cpu_kernel_sec,\r\n" +
                    "                             sum(io_read) as io_read,\r\n" +
                    "                             sum(io_write) as io_write,\r\n" +
                    "                             sum(io_other) as io_other,\r\n" +
                    "                             sum(page_fault) as page_fault,\r\n" +
                    "                             sum(hard_page_fault) as hard_page_fault,\r\n" +
                    "                             sum(disk_read_iobytes) as disk_read_iobytes,\r\n" +
                    "                             sum(disk_write_iobytes) as disk_write_iobytes,\r\n" +
                    "                             sum(tcpip_sendbytes) as tcpip_sendbytes,\r\n" +
                    "                             sum(tcpip_receivebytes) as tcpip_receivebytes,\r\n" +
                    "                             sum(udpip_sendbytes) as udpip_sendbytes,\r\n" +
                    "                             sum(udpip_receivebytes) as udpip_receivebytes,\r\n" +
                    "                             avg(avg_memory) as avg_memory,\r\n" +
                    "                             max(peak_memory) as peak_memory \r\n" +
                    "                        from \r\n" +
                    "                        (\r\n" +
                    "                             select \r\n" +
                    "                                  b.session_id,\r\n" +
                    "                                  b.measurement_time as ts,\r\n" +
                    "                                  b.private_data,\r\n" +
                    "                        \t\t  e.interval_start_utc, \r\n" +
                    "                        \t\t  e.interval_end_utc,\r\n" +
                    "                        \t\t  e.interval_start_local,\r\n" +
                    "                        \t\t  e.interval_end_local,\r\n" +
                    "                                  max( case when b.input_description = 'OS::PROCESS:FILENAME::' then b.value else null end ) as filename,\r\n" +
                    "                                  max( case when b.input_description = 'OS::PROCESS:EXECNAME::' then b.value else null end ) as proc_name,\r\n" +
                    "                                  max( case when b.input_description = 'OS::PROCESS:VERSION::' then b.value else null end ) as version,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:START_TIME::' then a.value else null end ) as start_time,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:RUNNING_TIME:MS:' then a.value else null end ) as total_run,\r\n" +
                    "                                  max( case when d.input_description = 'OS::PROCESS:USER:SECS:' then d.value else null end ) as cpu_user_sec,\r\n" +
                    "                                  max( case when d.input_description = 'OS::PROCESS:KERNEL:SECS:' then d.value else null end ) as cpu_kernel_sec,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:IOREAD:BYTES:' then a.value else  null end ) as io_read,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:IOWRITE:BYTES:' then a.value else null end ) as io_write,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:IOOTHER:BYTES:' then a.value else null end ) as io_other,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:PAGEFAULTS::' then a.value else null end ) as page_fault,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:HARD_PAGEFAULTS::' then a.value else null end ) as hard_page_fault, \r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_READ:BYTES:' then a.value else null end ) as disk_read_iobytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_WRITE:BYTES:' then a.value else null end ) as disk_write_iobytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_SEND:BYTES:' then a.value else null end ) as tcpip_sendbytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_RECEIVE:BYTES:' then a.value else null end ) as tcpip_receivebytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_SEND:BYTES:' then a.value else null end ) as udpip_sendbytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_RECEIVE:BYTES:' then a.value else null end ) as udpip_receivebytes,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:WORKSET_SIZE:KBYTES:' then a.value else null end ) as avg_memory,\r\n" +
                    "                                  max( case when a.input_description = 'OS::PROCESS:PEAK_WORKSET_SIZE:KBYTES:' then a.value else null end ) as peak_memory \r\n" +
                    "                             from\r\n" +
                    "                             (\r\n" +
                    "                                  select \r\n" +
                    "                                       a.SESSION_ID,\r\n" +
                    "                                       datetime(c.measurement_time) as measurement_time,\r\n" +
                    "                                       c.private_data as private_data,\r\n" +
                    "                                       b.input_description,\r\n" +
                    "                                       c.value \r\n" +
                    "                                  from \r\n" +
                    "                                       IDC_DATABASE.input_libraries a \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.inputs b \r\n" +
                    "                                  on \r\n" +
                    "                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY \r\n" +
                    "                                  and            \r\n" +
                    "                                       a.SESSION_ID = b.SESSION_ID \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.counters_STRING_TIME_DATA c \r\n" +
                    "                                  on \r\n" +
                    "                                       b.ID_INPUT = c.ID_INPUT \r\n" +
                    "                                  and            \r\n" +
                    "                                       b.SESSION_ID = c.SESSION_ID \r\n" +
                    "                                  where \r\n" +
                    "                                       b.input_description in ('OS::PROCESS:FILENAME::','OS::PROCESS:EXECNAME::','OS::PROCESS:VERSION::') \r\n" +
                    "                             ) b \r\n" +
                    "                             left join \r\n" +
                    "                             (\r\n" +
                    "                                  select \r\n" +
                    "                                       a.SESSION_ID,\r\n" +
                    "                                       datetime(c.measurement_time) as measurement_time,\r\n" +
                    "                                       c.private_data as private_data,\r\n" +
                    "                                       b.input_description,\r\n" +
                    "                                       c.value \r\n" +
                    "                                  from \r\n" +
                    "                                       IDC_DATABASE.input_libraries a \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.inputs b \r\n" +
                    "                                  on \r\n" +
                    "                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY \r\n" +
                    "                                  and  \r\n" +
                    "                                       a.SESSION_ID = b.SESSION_ID \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.counters_ULL_TIME_DATA c \r\n" +
                    "                                  on \r\n" +
                    "                                       b.ID_INPUT = c.ID_INPUT \r\n" +
                    "                                  and            \r\n" +
                    "                                       b.SESSION_ID = c.SESSION_ID \r\n" +
                    "                                  where \r\n" +
                    "                                       a.name = 'PROCESS'\r\n" +
                    "                             ) a \r\n" +
                    "                             on \r\n" +
                    "                                  a.measurement_time = b.measurement_time \r\n" +
                    "                             and \r\n" +
                    "                                  a.private_data = b.private_data \r\n" +
                    "                             and \r\n" +
                    "                                  a.session_id = b.session_id\r\n" +
                    "                             left join \r\n" +
                    "                             (\r\n" +
                    "                                  select \r\n" +
                    "                                       a.SESSION_ID,\r\n" +
                    "                                       datetime(c.measurement_time) as measurement_time,\r\n" +
                    "                                       c.private_data as private_data,\r\n" +
                    "                                       b.input_description,\r\n" +
                    "                                       c.value \r\n" +
                    "                                  from \r\n" +
                    "                                       IDC_DATABASE.input_libraries a \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.inputs b \r\n" +
                    "                                  on \r\n" +
                    "                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY \r\n" +
                    "                                  and            \r\n" +
                    "                                       a.SESSION_ID = b.SESSION_ID \r\n" +
                    "                                  inner join \r\n" +
                    "                                       IDC_DATABASE.counters_DOUBLE_TIME_DATA c \r\n" +
                    "                                  on \r\n" +
                    "                                       b.ID_INPUT = c.ID_INPUT \r\n" +
                    "                                  and           \r\n" +
                    "                                       b.SESSION_ID = c.SESSION_ID \r\n" +
                    "                                  where \r\n" +
                    "                                       a.name = 'PROCESS'\r\n" +
                    "                             ) d \r\n" +
                    "                             on \r\n" +
                    "                                  b.measurement_time = d.measurement_time \r\n" +
                    "                             and \r\n" +
                    "                                  b.private_data = d.private_data \r\n" +
                    "                             and \r\n" +
                    "                                  b.session_id = d.session_id\r\n" +
                    "                        \t inner join\r\n" +
                    "                        \t\tvalid_session_ids f\r\n" +
                    "                        \t on\r\n" +
                    "                        \t\tb.session_id = f.session_id\r\n" +
                    "                             cross join\r\n" +
                    "                                analysis_interval e\r\n" +
                    "                             group by  \r\n" +
                    "                                  b.measurement_time,\r\n" +
                    "                                  b.private_data,\r\n" +
                    "                                  b.session_id,\r\n" +
                    "                                  e.interval_start_utc,\r\n" +
                    "                                  e.interval_end_utc,\r\n" +
                    "                                  e.interval_start_local,\r\n" +
                    "                                  e.interval_end_local\r\n" +
                    "                        ) \r\n" +
                    "                        group by \r\n" +
                    "                             session_id,\r\n" +
                    "                             proc_name,\r\n" +
                    "                             version";

                string rowHeader = null;
                // The NT object-manager path prefix; file names that begin with it have these four
                // characters cut off below, so that the path can be opened through the file
                // system.
                string fileDriveModified = @"\??\";

                dbQuery.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                // The result replaces the empty DataTable created above; its column names are the
                // aliases in the outer select, including file_name, which the loop reads and later
                // removes.
                dt = dbQuery.RetrieveTableData(queryToRunLocal);

                // Both columns are added as strings after the query columns. They stay DBNull for
                // any row whose file lookup throws.
                dt.Columns.Add("FileDescription");
                dt.Columns.Add("CompanyName");

                foreach (DataRow row in dt.Rows)
                {
                    // A null file_name arrives as DBNull, whose ToString returns an empty string,
                    // so such rows fall into the NA branch below.
                    filename = row["file_name"].ToString();
                    // For example, \??\C:\Windows\notepad.exe becomes C:\Windows\notepad.exe;
                    // other paths pass through unchanged.
                    if (filename.StartsWith(fileDriveModified))
                        filename = filename.Substring(4);
                    // Trimming comes after the prefix check, so the prefix is matched only at the
                    // very start of the raw value.
                    filename = filename.Trim();
                    // Only an empty or whitespace-only name is marked NA; a name that is present
                    // but unreadable instead leaves the two columns empty through the catch below.
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // Failure for one row, such as a missing file or an invalid path, is
                        // swallowed here so the loop continues with the remaining rows and the
                        // table is still logged.
                        try
                        {
                            // Reads the version resource of the file on the machine running this
                            // analyzer, not on the machine the data came from, so results depend
                            // on the same path existing locally.
                            FileVersionInfo info = FileVersionInfo.GetVersionInfo(filename);

                            row["FileDescription"] = info.FileDescription;
                            row["CompanyName"] = info.CompanyName;
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        // NA marks rows that have no file name at all, which keeps them distinct
                        // from rows where a lookup was tried and failed.
                        row["FileDescription"] = "NA";
                        row["CompanyName"] = "NA";
                    }
                }
                // The path is needed only for the lookup above; removing it leaves the added
                // description and company columns in its place in the logged output.
                dt.Columns.Remove("file_name");

                // These settings tell logDataTableResults where and under what names to write the
                // table: the system GUID as prefix, the collector data folder as directory and
                // V8PLIST as the file name prefix.
                LogQueryResultsConfig properties = new LogQueryResultsConfig();
                properties.Prefix = options.SystemGuid;
                properties.DirectoryPath = options.CollectorDataLocation;
                properties.FilenamePrefix = "V8PLIST";
                // Runs only if every earlier step succeeded; any exception above skips logging
                // entirely, so no partial table is written from this method.
                dbQuery.logDataTableResults(properties, dt);

            }
            catch (Exception e)
            {
                // Catches failures from every step, including opening the database, the ATTACH,
                // any create or query statement and logging. It records the full exception text
                // under the V8PLIST tag and does not rethrow, so the caller sees Execute return
                // normally even when no output was produced.
                LogAtlMessage(SvcLogger.LogLevel.ATLTRACE_CATEGORY_ERROR, SvcLogger.AtlErrorCodes.FAILED_TO_SET_VERSIONIFNO, "Exception while running Process analyzer task: " + e.ToString(), "V8PLIST");
            }
            finally 
            {
                // Guards against the case where construction failed; otherwise the connection
                // opened earlier is closed whether the task succeeded or threw.
                if (dbQuery != null)
                {
                    dbQuery.CloseDBConnection();
                }
            }
        } // method closure
    }  // class closure
}  // namespace closure
