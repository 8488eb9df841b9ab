/*
 * Reads console output and exit codes recorded for inputs of the library named ICL, normalizes
 * each output text, adds a SHA-256 hash of it, and writes the table as a log in the collector data
 * folder. Execute opens the database, queries, rewrites rows in place, gets a row prefix for the
 * system, then logs. Any exception is logged rather than thrown, and the connection is closed in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using AnalyzerTask;
using Intel.SUR.Common;

namespace Intel.DCA.CrashlogAnalyzer
{
    public class CrashlogAnalyzerTask: AnalyzerTaskBase
    {

        public new const string ID = "CrashlogAnalyzerTask";

        public CrashlogAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine engine = null;

            try
            {
                engine = new DBQueryEngine();
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Joins match on both input ID and SESSION_ID, so rows from different sessions
                // sharing an ID are not paired.
                String sqlQueryString = @"select strftime('" + CommonHelper.SqlQueryTimestampFormat + "', c.MEASUREMENT_TIME) as ts, c.PRIVATE_DATA as EXIT_CODE, c.VALUE as CONSOLE_OUTPUT from INPUTS i \n" +
"inner join INPUT_LIBRARIES l on i.ID_INPUT_LIBRARY=l.ID_INPUT_LIBRARY and i.SESSION_ID = l.SESSION_ID \n" +
"inner join COUNTERS_STRING_TIME_DATA c on i.ID_INPUT=c.ID_INPUT and i.SESSION_ID = c.SESSION_ID \n" +
"where l.NAME='ICL';";

                DataTable dataTable = engine.RetrieveTableData(sqlQueryString);

                // add column CONSOLE_OUTPUT_HASH
                dataTable.Columns.Add("CONSOLE_OUTPUT_HASH",typeof(string));

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    String consoleOutput = Convert.ToString(dataRow["CONSOLE_OUTPUT"]);

                    // Matches a line such as "oem12.inf" ending in CRLF; Replace then removes
                    // every occurrence of that exact matched text, e.g. "oem12.inf\r\nError"
                    // becomes "Error".
                    Regex re = new Regex(@"[Oo][Ee][Mm]\d+\.[Ii][Nn][Ff]\r\n");
                    Match ma = re.Match(consoleOutput);
                    if (ma.Success)
                    {
                        consoleOutput = consoleOutput.Replace(ma.Value, "");
                    }
                    // CRLF must be replaced before bare LF, or a stray CR would remain:
                    // "a\r\nb\nc" becomes "a|b|c".
                    consoleOutput = consoleOutput.Replace("\r\n", @"|");
                    consoleOutput = consoleOutput.Replace("\n", @"|");
                    dataRow["CONSOLE_OUTPUT"] = consoleOutput;
                    // Hashing after normalization makes outputs differing only in line endings or
                    // the removed line hash alike.
                    dataRow["CONSOLE_OUTPUT_HASH"] = CommonHelper.GetSHA256Hash(consoleOutput);
                }

                String rowPrefix = null;
                engine.GetV8RowHeader(options.SystemGuid, out rowPrefix);

                LogQueryResultsConfig laConfig = new LogQueryResultsConfig();
                laConfig.Prefix = rowPrefix;
                laConfig.DirectoryPath = options.CollectorDataLocation;
                laConfig.FilenamePrefix = @"V8_1_CRASHLOG";

                engine.logDataTableResults(laConfig, dataTable);
            }
            catch (Exception ex)
            {
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.Error, "Exception while running crashlog analyzer task: " + ex.ToString());
            }
            finally
            {
                // Engine stays null if its constructor threw, so there is no connection to close.
                if (engine != null)
                {
                    engine.CloseDBConnection();
                }
            }
        }
    }
}
