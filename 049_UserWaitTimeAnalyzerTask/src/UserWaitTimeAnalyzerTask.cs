/*
 * Reads mouse icon state rows from the collector database and writes them as prefixed rows into an
 * output file in the collector data folder. Execute runs the steps in order:
 * GenerateIconStatesData builds the table through IconState.GetMouseIconStates, DataTableIsValid
 * decides whether to go on, and LogIconStates opens its own database connection to fetch the
 * per-system row header and write the rows. Each stage logs its failures as Fatal instead of
 * passing them to the caller. GetAppLaunchEvents separately marks event rows whose foreground
 * process appears among process-create records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AnalyzerTask;
using Intel.SUR.Common;


namespace UserWaitTimeAnalyzerTask
{
    public class UserWaitTimeAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "UserWaitTimeAnalyzerTask";
        /// <summary>
        /// Passed to logDataTableResults as the file name prefix for the files LogIconStates
        /// writes.
        /// </summary>
        public const string UserWaitTimeAtlFilePrefix = "V8_2_USERWAIT";

        public UserWaitTimeAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        { }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine qeresult = null;
            try
            {
                // generate data:
                DataTable dtIconStates = GenerateIconStatesData(options);
                // A rejected table ends the run before any file is written. A null or empty table
                // from GenerateIconStatesData reaches this check unchanged.
                if (!DataTableIsValid(dtIconStates, AssemblyVersion.ToString(), ID, options.SystemGuid, options.Logger)) return;

                // log
                LogIconStates(options, dtIconStates);
            }
            catch (Exception ex)
            {
                // Any exception stops here, so Execute never throws. The ATL message carries only
                // ex.Message, while the service log gets the full ex.ToString() with its stack
                // trace.
                LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Fatal, Intel.SUR.Common.SvcLogger.AtlErrorCodes.INTERNAL_ERROR,
                  "Exception while running User Wait Type analyzer task: " + ex.Message, ID);
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.Fatal, "Exception while running User Wait Type Analyzer Task " + ex.ToString());
                return;
            }
            finally
            {
                if (qeresult != null) { qeresult.CloseDBConnection(); }
            }
        }


        #region output to v8 files
        private void LogIconStates(AnalyzerTaskExecutionOptions options, DataTable dtIconStates)
        {
            DBQueryEngine qeresult = new DBQueryEngine();
            try
            {
                // The connection must be open before GetV8RowHeader and logDataTableResults are
                // called on this engine, and the finally block closes it even when either one
                // throws.
                qeresult.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                string rowPrefix = "";

                // rowPrefix is replaced by the out value, which logResultsConfig then uses as the
                // prefix for every written row.
                qeresult.GetV8RowHeader(options.SystemGuid, out rowPrefix);
                //log one row per time stamp to file
                LogQueryResultsConfig logResultsConfig = new LogQueryResultsConfig();
                logResultsConfig.Prefix = rowPrefix;
                logResultsConfig.DirectoryPath = options.CollectorDataLocation;
                logResultsConfig.FilenamePrefix = UserWaitTimeAtlFilePrefix;
                qeresult.logDataTableResults(logResultsConfig, dtIconStates);
            }
            catch (Exception ex)
            {
                // This error is swallowed, so Execute treats the run as finished. It is reported
                // as PROCESSING_ERROR with an empty task id.
                LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Fatal, Intel.SUR.Common.SvcLogger.AtlErrorCodes.PROCESSING_ERROR, "Error Logging the Icon States data to v8 file. Error: " + ex.ToString(), "");
            }
            finally
            {
                if (qeresult != null) { qeresult.CloseDBConnection(); }
            }
        }
        #endregion

        #region Data extraction

        public static DataTable GenerateIconStatesData(AnalyzerTaskExecutionOptions options)
        {
            DataTable dtIconStates = null;
            try{
                
                dtIconStates = IconState.GetMouseIconStates(options.IdcDatabaseFilename, options.Logger);

                if (dtIconStates == null || dtIconStates.Rows.Count == 0) return dtIconStates;
            }
            catch(Exception ex){
                // Rewraps any failure as a plain Exception that keeps the original text in its
                // message. Execute's catch then logs it.
                throw new Exception("Enountered unforeseen error while generating icon states data. Error: " + ex.ToString());
            }


            return dtIconStates;
        }
        
        /// <summary>
        /// Adds a boolean AppLaunch column to events and returns the same table, or null if the
        /// query or the matching fails. The connection is closed in finally on every path.
        /// </summary>
        private static DataTable GetAppLaunchEvents(DataTable events, SvcLogger logger, string dbFilePath)
        {
            DataTable dtAppLaunch = null;
            DBQueryEngine dbqe = new DBQueryEngine();
            dbqe.InitDBConnection(dbFilePath, logger);

            string strQuery;
            try
            {
                strQuery = 
            @"            
                SELECT SS.measurement_time, 
                        SS.session_id AS session_id, 
	                    SS.private_data AS pid, 
	                    SS.value as ForegroundAppName
	            FROM  inputs III INNER JOIN counters_string_time_data SS 
		            ON III.id_input=SS.id_input  
                    AND III.session_id=SS.session_id
	            WHERE III.input_description IN ('OS::PROCESS:CREATE_EXECNAME::') 
                    AND MEASUREMENT_TIME is not null";

                dtAppLaunch = dbqe.RetrieveTableData(strQuery);

                // When the query finds nothing, this returns the launch table itself (null or
                // empty), not events, and events gets no AppLaunch column.
                if (dtAppLaunch == null || dtAppLaunch.Rows.Count == 0) return dtAppLaunch;
                
                events.Columns.Add(IconStateCols.AppLaunch.Key, IconStateCols.AppLaunch.Value);

				foreach( DataRow row in events.Rows ){
					// Each event scans the whole launch table and compares pids as strings, so
					// numeric and text pids still match. For example, an event with pid 1234 is
					// marked true if any launch row's pid converts to "1234".
					bool matched = dtAppLaunch.AsEnumerable().Any(r => r[IconStateCols.CurrentForegroundPid.Key].ToString() == row[IconStateCols.CurrentForegroundPid.Key].ToString());
                    row[IconStateCols.AppLaunch.Key] = matched;
				}                               
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Fatal, "AnalyzerHelper - GetCurrentForegroundProcess - GetDataFromDB failed: " + ex.ToString());
                // A null result is how the caller learns the lookup failed.
                events = null;
            }
            finally
            {
                if (dbqe != null) dbqe.CloseDBConnection();
            }
            return events;
        }
        

        #endregion

        #region helpers
        /// <summary>
        /// Builds one comma-separated header line: five interval and guid names, then the
        /// IconStateCols keys in column order, with no separator after AcdcStatus.
        /// </summary>
        private string BuildHeader()
        {
            StringBuilder output = new StringBuilder();
            char seperator = ',';
            
            output.Append("Guid").Append(seperator);
            output.Append("Interval_start_utc").Append(seperator);
            output.Append("Interval_end_utc").Append(seperator);
            output.Append("Interval_local_start").Append(seperator);
            output.Append("Interval_local_end").Append(seperator);

            output.Append(IconStateCols.MeasurementTime.Key).Append(seperator); 
            output.Append(IconStateCols.IconState.Key).Append(seperator); 
            output.Append(IconStateCols.Duration.Key).Append(seperator); 
            output.Append(IconStateCols.CurrentForegroundPid.Key).Append(seperator); 
            output.Append(IconStateCols.CurrentForegroundAppName.Key).Append(seperator); 
            output.Append(IconStateCols.CurrentForegroundAppTs.Key).Append(seperator); 
            output.Append(IconStateCols.NextForegroundPid.Key).Append(seperator); 
            output.Append(IconStateCols.NextForegroundAppName.Key).Append(seperator); 
            output.Append(IconStateCols.NextForegroundAppTs.Key).Append(seperator); 
            output.Append(IconStateCols.AcdcStatus.Key);

            return output.ToString();
        }
        #endregion
    }
}
