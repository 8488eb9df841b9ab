/*
 * Turns packed system description records from a collection database into flat attribute tables
 * for one overall analysis interval. Execute opens the collector's OSSystem.atldb and attaches the
 * database named in the options as IDC_DATABASE. It then builds three helpers: a table of valid
 * sessions, a pivoted table of all session times, and a one-row view of the overall interval. Two
 * extraction passes follow, each reading rows whose value packs key=value pairs, splitting every
 * pair into its own output row with attr1, attr2 and value columns, and passing the table to
 * logDataTableResults. The passes fail independently, and the connection is closed whenever it was
 * created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Intel.SUR.Common;
using AnalyzerTask;
using SvcLogger = Intel.SUR.Common.SvcLogger;

namespace OSSystemAnalyzerTask
{
    /// <summary>
    /// Analyzer task registered under the ID constant; all of its work happens in Execute, which
    /// holds no state between calls apart from the database objects it creates.
    /// </summary>
    public class OSSystemAnalyzerTask : AnalyzerTaskBase
    {
        //Action name
        public const string ID = "OSSystemAnalyzerTask";

        //Column names
        const string IntervalStartUtcColumn = "interval_start_utc";
        /// <summary>
        /// The column-name constants are used both as SQL aliases in the two extraction queries and
        /// as DataTable column names. This is what lets rowVar[IntervalStartUtcColumn] read a query
        /// column and write the matching output column; renaming one side alone would break that
        /// lookup.
        /// </summary>
        const string IntervalEndUtcColumn = "interval_end_utc";
        const string IntervalStartLocalColumn = "interval_start_local";
        const string IntervalEndLocalColumn = "interval_end_local";
        const string Attr1Column = "attr1";
        const string Attr2Column = "attr2";
        const string ValueColumn = "value";

        /// <summary>
        /// Hands the fixed ID, the dependency list and the optional parameter string to the base
        /// class; nothing else is set up here.
        /// </summary>
        public OSSystemAnalyzerTask(List<string> dependencies, String paramString = null)
            : base(ID, dependencies, paramString)
        {
        }
        
       	/// <summary>
       	/// Runs the whole pipeline in a fixed order: connect, attach, build helper tables and view,
       	/// then run the two passes. Later queries name valid_session_ids, tmp_all_session_ids and
       	/// analysis_interval, so those statements must run first. Errors are logged through
       	/// LogAtlMessage and never rethrown.
       	/// </summary>
       	public override void Execute(AnalyzerTaskExecutionOptions options)
        {
        	// Declared outside the try so the finally block can see it and close the connection
        	// even when setup fails part way.
        	DBQueryEngine dbEngine = null;	// DBQueryEngine object

            // The character with code 1 separates key=value pairs inside each stored value. For
            // example, "Caption=A", char 1, "Size=10" splits into the two entries "Caption=A" and
            // "Size=10".
            char ctrlChar = (char)1;

        	try
        	{
				// A new engine is created on every Execute, so no connection is shared between
				// runs.
				dbEngine = new DBQueryEngine();

                // The working database sits in the collector data directory; the helper tables
                // created below are written into this database, not into the attached one.
                string dbFilePath = System.IO.Path.Combine(options.CollectorDataLocation, "OSSystem.atldb");
				// Must succeed before any RunQuery call; if it throws, control goes straight to
				// the outer catch and then to finally.
				dbEngine.InitDBConnection(dbFilePath, options.Logger);
				// Every single quote in the path is doubled so the path stays inside one SQL
				// string literal; for example, a path with one apostrophe gets two in the
				// statement. A null filename is replaced with an empty string before the replace.
				String attachStatement = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
				// After this call, tables of the attached file are reached with the IDC_DATABASE
				// prefix, as both extraction queries do.
				dbEngine.RunQuery(attachStatement);
				
				
				// Create a table of session ids that we care about so we don't have to filter by session_id
				// in subsequent queries.
				string tempTableQuery = "create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
				// Subquery a counts the non-null rows for the four time keys per session, and
				// subquery b pivots those keys into columns converted with datetime(). A session
				// is kept only when numrows is 4 and the UTC span exceeds 180 seconds, with
				// strftime('%s') turning each time into seconds. Example: open 10:00:00 and close
				// 10:02:30 give 150, so that session is dropped; close 10:05:00 gives 300, so it
				// is kept, with interval_sec 300.
				string tempTableData = "insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,\r\n" +
                                                                       " strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from \r\n"+
										"(select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \r\n" +
                                                "and value is not NULL group by session_id) a \r\n"+
                                                "inner join \r\n" +
                                                "(select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,\r\n" +
                                                "max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,\r\n" +
                                                "max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,\r\n" +
                                                "max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local \r\n" +
                                            "from db_meta_data\r\n" +
                                            "where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \r\n" +
                                            "and value is not NULL group by session_id) b \r\n" +
                                            "on a.session_id = b.session_id \r\n" +
                                            "where numrows = 4 \r\n" +
                                            "and " +
                                            "strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";	// only use session ids that are valid and for intervals greater than 3 minutes

				// The table must exist before the insert on the next line fills it.
				dbEngine.RunQuery( tempTableQuery );
				dbEngine.RunQuery( tempTableData );
				
				// create a temporary table where the metadata is pivoted
				string tempTableQuery1 	= 	"create table tmp_all_session_ids\r\n" +
                                            "(\r\n" +
                                            	"\tsession_id int,\r\n" +
                                            	"\topen_time_utc datetime,\r\n" +
                                            	"\tclose_time_utc datetime,\r\n" +
                                            	"\topen_time_local datetime,\r\n" +
                                            	"\tclose_time_local datetime\r\n" +
                                            ")";
				
				// Pivots the same four keys for every session, with no validity or length filter,
				// keeping the raw text values without datetime(). A session missing a key gets
				// NULL in that column, because max ignores the NULLs produced by the case branches
				// that do not match.
				string tempTableData1	=	"insert into tmp_all_session_ids\r\n" +
                                            "select \r\n" +
                                            	"\tsession_id,\r\n" +
                                            	"\tmax(case\t\r\n" +
                                            		"\t\twhen key = 'OPEN_TIME_UTC' then (value)\r\n" +
                                            	"\tend ) as open_time_utc,\r\n" +
                                            	"\tmax(case \r\n" +
                                            		"\t\twhen key = 'CLOSE_TIME_UTC' then (value)\r\n" +
                                            	"\tend ) as close_time_utc,\r\n" +
                                            	"\tmax(case\r\n" +
                                            		"\t\twhen key = 'OPEN_TIME_LOCAL' then (value)\r\n" +
                                            	"\tend ) as open_time_local,\r\n" +
                                            	"\tmax(case\r\n" +
                                            		"\t\twhen key = 'CLOSE_TIME_LOCAL' then (value)\r\n" +
                                            	"\tend ) as close_time_local\r\n" +
                                            "from \r\n" +
                                            	"\tdb_meta_data\r\n" +
                                            "group by\r\n" +
                                            	"\tsession_id";
                				
				// The create and insert must run in this order, and both must run before the
				// analysis_interval view is queried.
				dbEngine.RunQuery( tempTableQuery1 );
				dbEngine.RunQuery( tempTableData1 );
				
				// create a view of the overall analysis interval spanning all sessions in the metadata
				string tempTableQuery2 	= 	"create view analysis_interval\r\n" +
                                            "as\r\n" +
                                            "select distinct \r\n" +
                                            	"\tdatetime(a.interval_start_utc) as interval_start_utc,\r\n" +
                                            	"\tdatetime(a.interval_end_utc) as interval_end_utc,\r\n" +
                                            	"\tdatetime(b.open_time_local) as interval_start_local,\r\n" +
                                            	"\tdatetime(c.close_time_local) as interval_end_local\r\n" +
                                            "from\r\n" +
                                            "(\r\n" +
                                            	"\tselect\r\n" +
                                            		"\t\tmin( open_time_utc ) as interval_start_utc,\r\n" +
                                            		"\t\tmax( close_time_utc ) as interval_end_utc\r\n" +
                                            	"\tfrom\t\r\n" +
                                            		"\t\ttmp_all_session_ids \r\n" +
                                            ") a\r\n" +
                                            "inner join\t\r\n" +
                                            	"\ttmp_all_session_ids b\r\n" +
                                            "on\r\n" +
                                            	"\ta.interval_start_utc = b.open_time_utc\r\n" +
                                            "inner join\t\r\n" +
                                            	"\ttmp_all_session_ids c\r\n" +
                                            "on\r\n" +
                                            	"\ta.interval_end_utc = c.close_time_utc\r\n" +
                                            "limit 1";   // make sure that resulting query is only 1 record.  this may need to be changed depending on behavior of system 
			                  
				// The view takes the earliest open_time_utc and the latest close_time_utc over all
				// sessions. It then joins back to the session rows with exactly those UTC times to
				// pick up their local open and close times. With limit 1, only one row is returned
				// even if several sessions share those times. If no session matches, the view is
				// empty, and the cross joins below then yield no rows at all.
				dbEngine.RunQuery( tempTableQuery2 );

				// This empty table is replaced by the query result inside the first inner try.
				DataTable dtResults = new DataTable(); 
				Intel.SUR.Common.LogQueryResultsConfig logResultsConfig;

				//disk, chipset, motherboard
                string initialDiskChipsetMBRUNQuery = "select distinct strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_start_utc) as " + IntervalStartUtcColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_end_utc) as " + IntervalEndUtcColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_start_local) as " + IntervalStartLocalColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_end_local) as " + IntervalEndLocalColumn + ",\r\n" +
                                                                 "b.input_description, c.value \r\n" +
                                                              "from " +
                                                                 "IDC_DATABASE.input_libraries a \r\n" +
                                                              "inner join " +
                                                                 "IDC_DATABASE.inputs b " +
                                                              "on " +
                                                                 "a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY " +
                                                              "and " +
                                                                 "a.session_id=b.session_id " +
                                                              "inner join " +
                                                                 "IDC_DATABASE.counters_STRING_TIME_DATA c " +
                                                              "on " +
                                                                 "b.ID_INPUT = c.ID_INPUT " +
                                                              "and " +
                                                                 "b.session_id = c.session_id " +
                                                              "inner join" + "\r\n" +
                                                                 "valid_Session_ids d" + "\r\n" +
                                                              "on" + "\r\n" +
                                                                 "d.session_id=b.session_id" + "\r\n" +
                                                              "cross join" + "\r\n" +
                                                                 "analysis_interval e " +
                                                              "where b.input_description in ('OS:QUERY::DISKS::','OS:QUERY::CHIPSET::','OS:QUERY::MOTHERBOARD::')";


                //limited wmi data
                string initialOtherQueriesUNQuery = "select distinct strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_start_utc) as " + IntervalStartUtcColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_end_utc) as " + IntervalEndUtcColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_start_local) as " + IntervalStartLocalColumn + ",\r\n" +
                                                                                 "strftime('" + CommonHelper.SqlQueryTimestampFormat + "',e.interval_end_local) as " + IntervalEndLocalColumn + ",\r\n" +
                                               "b.input_description, c.value \r\n" +
                                               "from IDC_DATABASE.input_libraries a inner join IDC_DATABASE.inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.session_id=b.session_id inner join \r\n" +
                                               "IDC_DATABASE.counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.session_id = c.session_id \r\n" +
                                               "inner join" + "\r\n" +
                                               "valid_session_ids d" + "\r\n" +
                                               "on" + "\r\n" +
                                               "d.session_id=b.session_id" + "\r\n" +
                                               "cross join" + "\r\n" +
                                                "analysis_interval e " + "\r\n" +
                                               "where b.input_description not in ('OS:QUERY::DISKS::','OS:QUERY::CHIPSET::','OS:QUERY::MOTHERBOARD::') and " +
                                               "(b.input_description like 'OS:REGISTRY%' or b.input_description like 'OS:QUERY%' or b.input_description like 'OS:EXEC%')";

                // This pass has its own catch, so a failure here is logged under V8OSSystem_Data
                // and the generic pass below still runs.
                try
                {
                    dtResults = dbEngine.RetrieveTableData(initialDiskChipsetMBRUNQuery);
                    DataTable dtNewResults = new DataTable();

                    // The output schema is the four interval columns plus attr1, attr2 and value,
                    // all untyped. Both output tables use this same schema.
                    dtNewResults.Columns.Add(IntervalStartUtcColumn);
                    dtNewResults.Columns.Add(IntervalEndUtcColumn);
                    dtNewResults.Columns.Add(IntervalStartLocalColumn);
                    dtNewResults.Columns.Add(IntervalEndLocalColumn);
                    dtNewResults.Columns.Add(Attr1Column);
                    dtNewResults.Columns.Add(Attr2Column);
                    dtNewResults.Columns.Add(ValueColumn);

                    //looping throuh the initial query results
                    foreach (DataRow rowVar in dtResults.Rows)
                    {
                        // Index 4 is input_description, from the select order of the first query.
                        if (rowVar.ItemArray[4].ToString() == "OS:QUERY::MOTHERBOARD::")
                        {
                            // Each packed entry becomes one output row. An empty value still
                            // splits into one empty entry and therefore yields one row with an
                            // empty value.
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                DataRow newrow = dtNewResults.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = "MOTHERBOARD"; //fixed attr1
                                // An entry with '=' is stored as attr2 = the text before the first
                                // '=' and value = the text between the first and second '='.
                                // Example: "Product=X1" gives attr2 "Product" and value "X1". An
                                // entry without '=' leaves attr2 empty and puts the whole entry in
                                // value.
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults.Rows.Add(newrow);
                            }
                        }
                        else if (rowVar.ItemArray[4].ToString() == "OS:QUERY::DISKS::")
                        {
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            // The counter restarts for every source row and increases on each
                            // Caption key, before the row is built. Example: "Caption=A",
                            // "Size=1", "Caption=B" produce attr1 DISK1, DISK1, DISK2. Entries
                            // that appear before the first Caption get DISK0.
                            int countAttr1 = 0;
                            string attr1 = "DISK";
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                if (key_values[i].Split('=')[0] == "Caption")
                                    countAttr1++;
                                DataRow newrow = dtNewResults.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = attr1 + countAttr1.ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults.Rows.Add(newrow);
                            }
                        }
                        else
                        {
                            // Because the query admits only three descriptions and the first two
                            // branches take MOTHERBOARD and DISKS, only CHIPSET rows reach this
                            // branch.
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            int countAttr1 = 0;
                            string attr1 = "CHIPSET";
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                if (key_values[i].Split('=')[0] == "Caption")
                                    countAttr1++;
                                DataRow newrow = dtNewResults.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = attr1 + countAttr1.ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    // Caption keys also carry the counter in attr2. Example: the
                                    // second Caption in a row gives attr1 CHIPSET2 and attr2
                                    // Caption2, while other keys keep their plain name.
                                    if (key_values[i].Split('=')[0] == "Caption")
                                    {
                                        newrow[Attr2Column] = key_values[i].Split('=')[0] + countAttr1.ToString();
                                    }
                                    else
                                        newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults.Rows.Add(newrow);
                            }
                        }
                    }

                    // The output is handed over with the system GUID from the options as prefix,
                    // the collector directory, and the V8OSSystem_Data filename prefix.
                    logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
                    logResultsConfig.Prefix = options.SystemGuid;
                    logResultsConfig.DirectoryPath = options.CollectorDataLocation;
                    logResultsConfig.FilenamePrefix = "V8OSSystem_Data";

                    dbEngine.logDataTableResults(logResultsConfig, dtNewResults);
                }
                catch (Exception Ex)
                {
                    // The full exception text is logged, and the section name is passed as the
                    // last argument; processing then continues with the generic pass.
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ExecError, "Exception while processing OS System data: " +
                            Ex.ToString(), "V8OSSystem_Data");
                }
				
                //run the WMI generic data analyzer part

                try
                {
                    // The generic pass is isolated in the same way as the first, so its errors are
                    // logged under V8OSSystemGeneric_Data only.
                    DataTable dtResults1 = new DataTable();
                    dtResults1 = dbEngine.RetrieveTableData(initialOtherQueriesUNQuery);
                    DataTable dtNewResults1 = new DataTable();

                    dtNewResults1.Columns.Add(IntervalStartUtcColumn);
                    dtNewResults1.Columns.Add(IntervalEndUtcColumn);
                    dtNewResults1.Columns.Add(IntervalStartLocalColumn);
                    dtNewResults1.Columns.Add(IntervalEndLocalColumn);
                    dtNewResults1.Columns.Add(Attr1Column);
                    dtNewResults1.Columns.Add(Attr2Column);
                    dtNewResults1.Columns.Add(ValueColumn);

                    // These three counters are declared outside the row loop, so unlike the first
                    // pass they keep counting across all source rows with the same description.
                    // Example: two DISK_STATUS rows, each holding one Caption, produce suffixes 1
                    // and then 2 rather than 1 twice.
                    int iDiskCount = 0;
                    int iDStatus = 0;
                    int iDRAM = 0;

                    #region Looping through Results
                    //looping throuh the initial query results
                    foreach (DataRow rowVar in dtResults1.Rows)
                    {
                        if (rowVar.ItemArray[4].ToString() == "OS:QUERY::DISK_STATUS::")
                        {
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            string attr1 = "OS:QUERY::DISK_STATUS::";
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                // DISK_STATUS groups are started by a Caption key; the suffix is
                                // appended to the full description text, giving attr1 such as
                                // OS:QUERY::DISK_STATUS::1.
                                if (key_values[i].Split('=')[0] == "Caption")
                                    iDStatus++;
                                DataRow newrow = dtNewResults1.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = attr1 + iDStatus.ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults1.Rows.Add(newrow);
                            }
                        }
                        else if (rowVar.ItemArray[4].ToString() == "OS:QUERY::MEM_CHIPS::")
                        {
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            string attr1 = "OS:QUERY::MEM_CHIPS::";
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                // Memory-chip groups are started by a Capacity key rather than by
                                // Caption, so any entries that appear before the first Capacity in
                                // the whole pass carry suffix 0.
                                if (key_values[i].Split('=')[0] == "Capacity")
                                    iDRAM++;
                                DataRow newrow = dtNewResults1.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = attr1 + iDRAM.ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults1.Rows.Add(newrow);
                            }
                        }
                        else if (rowVar.ItemArray[4].ToString() == "OS:QUERY::DISK_PARTITION::")
                        {
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            string attr1 = "OS:QUERY::DISK_PARTITION::";
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                // Partition groups are started by a BootPartition key; the counter
                                // used here is the one named iDiskCount.
                                if (key_values[i].Split('=')[0] == "BootPartition")
                                    iDiskCount++;
                                DataRow newrow = dtNewResults1.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = attr1 + iDiskCount.ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults1.Rows.Add(newrow);
                            }
                        }
                        else
                        {

                            // Every other description is copied unchanged into attr1, with no
                            // counter, so repeated keys in one value produce several rows that
                            // share the same attr1 and attr2.
                            string[] key_values = rowVar.ItemArray[5].ToString().Split(ctrlChar);
                            for (int i = 0; i < key_values.Length; i++)
                            {
                                DataRow newrow = dtNewResults1.NewRow();
                                newrow[IntervalStartUtcColumn] = rowVar[IntervalStartUtcColumn];
                                newrow[IntervalEndUtcColumn] = rowVar[IntervalEndUtcColumn];
                                newrow[IntervalStartLocalColumn] = rowVar[IntervalStartLocalColumn];
                                newrow[IntervalEndLocalColumn] = rowVar[IntervalEndLocalColumn];
                                newrow[Attr1Column] = rowVar.ItemArray[4].ToString(); //fixed attr1
                                if (key_values[i].Split('=').Length > 1)
                                {
                                    newrow[Attr2Column] = key_values[i].Split('=')[0];
                                    newrow[ValueColumn] = key_values[i].Split('=')[1];
                                }
                                else
                                    newrow[ValueColumn] = key_values[i];
                                dtNewResults1.Rows.Add(newrow);
                            }
                        }
                    }
                    #endregion
                    // A fresh config is built with a different filename prefix, so the generic
                    // output is kept apart from the first pass's output.
                    logResultsConfig = new Intel.SUR.Common.LogQueryResultsConfig();
                    logResultsConfig.Prefix = options.SystemGuid;
                    logResultsConfig.DirectoryPath = options.CollectorDataLocation;
                    logResultsConfig.FilenamePrefix = "V8OSSystemGeneric_Data";

                    dbEngine.logDataTableResults(logResultsConfig, dtNewResults1);
                }
                catch (Exception Ex)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ExecError, "Exception while running OS System Generic analyzer task: " +
                            Ex.ToString(), "V8OSSystemGeneric_Data");
                }
        	}
        	catch (Exception e)
        	{
                // This catch covers the failures that the inner blocks do not: creating the
                // engine, connecting, attaching, and building the helper tables and view. After
                // any of these, neither pass runs.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ExecError, "Exception while running OS System analyzer task: " +
                            e.ToString(), "");
        	}
        	finally
        	{
        		// Null only when the DBQueryEngine constructor itself threw; otherwise the
        		// connection is closed whether the passes succeeded or not.
        		if (dbEngine != null)
        		{
                    dbEngine.CloseDBConnection();
           		}
        	}
        }
    }
    
}
