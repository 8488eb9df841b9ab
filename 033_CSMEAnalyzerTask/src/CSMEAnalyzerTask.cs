/*
 * Pivots CSME firmware status readings out of the collector's CSME database into one row per
 * measurement time and writes them to a results file. Execute opens the database, attaches the IDC
 * database file, builds the query and hands it to the query engine, along with a row header
 * derived from the system GUID. Any exception is logged as an error and not rethrown. The
 * connection is closed in finally whenever the engine object was created.
 */
using System;
using System.Collections.Generic;
using Intel.SUR.Common;
using AnalyzerTask;
using System.IO;

namespace CSMEAnalyzerTask
{
    public class CSMEAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Passed to the base class as this task's identifier.
        /// </summary>
        public const string ID = "CSMEAnalyzerTask";

        public CSMEAnalyzerTask(List<String> dependencies, string paramString = null) :
            base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can reach it and close the connection.
            DBQueryEngine dbEngine = null;
            try
            {
                dbEngine = new DBQueryEngine();

                string dbFile = Path.Combine(options.CollectorDataLocation, "CSME.atldb");
                dbEngine.InitDBConnection(dbFile, options.Logger);

                // Single quotes in the file name are doubled so the name stays a valid SQL string
                // literal, e.g. a'b.db becomes 'a''b.db'. A null name becomes an empty literal.
                string attachQuery = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                dbEngine.RunQuery(attachQuery);

                // The inner UNION ALL merges the numeric counters (FWSTS1–FWSTS6 and SVN) with the
                // VERSION string counter, each joined to INPUTS on both input and session id. The
                // outer GROUP BY measurement_time turns these into columns by taking max of a CASE
                // per description, so a description missing at a timestamp shows as 0, or as ''
                // for VERSION. For example, FWSTS1=5 and VERSION='x' at the same time merge into
                // one row with FWSTS1 5, VERSION 'x' and the other columns 0.
                string query = @"select 
	                                strftime('%Y-%m-%d %H:%M:%f', measurement_time) as ts, 
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS1::' then value else 0 end) as FWSTS1,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS2::' then value else 0 end) as FWSTS2,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS3::' then value else 0 end) as FWSTS3,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS4::' then value else 0 end) as FWSTS4,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS5::' then value else 0 end) as FWSTS5,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS6::' then value else 0 end) as FWSTS6,
	                                max(case when input_description = 'FW:VPRO:ME:SVN::' then value else 0 end) as SVN,
	                                max(case when input_description = 'FW:VPRO:ME:VERSION::' then value else '' end) as VERSION
                                from
                                (
	                                select 
		                                MEASUREMENT_TIME,
		                                INPUT_DESCRIPTION,
		                                VALUE
	                                from 
	                                (
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_ULL_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:FWSTS1::','FW:VPRO:ME:FWSTS2::','FW:VPRO:ME:FWSTS3::','FW:VPRO:ME:FWSTS4::','FW:VPRO:ME:FWSTS5::','FW:VPRO:ME:FWSTS6::', 'FW:VPRO:ME:SVN::')
		
		                                UNION ALL 
		
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_STRING_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:VERSION::')
	                                )
                                )
                                group by 
	                                measurement_time;";
                string rowHeader = null;
                dbEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                LogQueryResultsConfig config = new LogQueryResultsConfig();
                {

                    config = new LogQueryResultsConfig();
                    config.Prefix = rowHeader;
                    config.DirectoryPath = options.CollectorDataLocation;
                    // Output files are written to the collector data directory with names starting
                    // with this prefix.
                    config.FilenamePrefix = "V8_1_CSMEAnalyzerTask_";
                    config.Query = query;

                    dbEngine.LogQueryResults(config);
                }
            }
            catch (Exception LocalException)
            {
                // Failures from any step, including opening or attaching the database, end up
                // here.
                this.LogAtlMessage(SvcLogger.LogLevel.LOG_ERROR, SvcLogger.AtlErrorCodes.UnableToFindModule,
                    "Exception while running Chasm Falls analyzer task: " + LocalException.ToString(), "V8PLIST");
            }
            finally
            {
                // Stays null if the DBQueryEngine constructor threw, so there is nothing to close.
                if (dbEngine != null)
                {
                    dbEngine.CloseDBConnection();
                }
            }
        }
    }
}
