/*
 * Reads the active foreground process rows from the database file named in the options and adds a
 * DesktopRatio column to them, computed per row from the window and desktop pixel counts. It then
 * drops the raw size columns and writes the table through the query engine, using a row header
 * fetched for this system. The query engine connection is opened first and closed in the finally
 * block. If the table comes back null, or any exception is thrown, an error is logged and the task
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Intel.SUR.Common;
using AnalyzerTask;

namespace PelmeTec
{
    /// <summary>
    /// Foreground analyzer task
    /// Calculates window/desktop ratios of the active foreground processes
    /// </summary>
    public class RensaVo : AnalyzerTaskBase
    {
        #region constants
        public const string ID = "RensaVo";
        private const string FilePrefix = "V8_3_Frgnd";
        #endregion

        public RensaVo(List<string> dependencies, string paramString = null) :
            base(RensaVo.ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// The execute function that is called internally by the Analyzer Task framework
        /// to execute the analyzer task. 
        /// </summary>
        /// <param name="options">Common Analyzer options</param>
        /// <see cref="AnalyzerTask.AnalyzerTaskExecutionOptions"/>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine qe = null;
            try
            {
                qe = new DBQueryEngine();
                qe.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                AnalyzerHelper ah = AnalyzerHelper.Instance;

                DataTable dt = ah.GetActiveForegroundProcess(DateTime.MinValue,
                    options.IdcDatabaseFilename, options.Logger);

                if (dt == null)
                {
                    LogAtlMessage(SvcLogger.LogLevel.ERROR,
                        SvcLogger.AtlErrorCodes.ANALYZER_DB_QUERY_ENGINE_ERROR,
                        "Foreground data extraction failed",
                        FilePrefix);
                    return;
                }

                dt.Columns.Add("DesktopRatio", typeof(double));
                foreach(DataRow dr in dt.Rows)
                {
                    // Convert.ToUInt64 throws on DBNull or negative values, which sends the whole
                    // task to the catch block.
                    var screenSurfacePixel = Convert.ToUInt64(dr["DesktopSurfacePixel"]);
                    var windowPixelSize = Convert.ToUInt64(dr["WindowPixelSize"]);

                    // A zero desktop size would divide by zero. Such rows get -1 when the window
                    // still has pixels and 0 otherwise, which keeps them apart from real ratios.
                    if (screenSurfacePixel != 0)
                    {
                        // The multiplication is done in double, so it cannot overflow a ulong. The
                        // result is rounded to three decimals: for example 500000 / 2073600 gives
                        // 241.13 after scaling, which rounds to 241 and becomes 0.241.
                        dr["DesktopRatio"] = Math.Round((windowPixelSize * 1000.0) / screenSurfacePixel) / 1000.0;
                    }
                    else
                    {
                        // Inside this else i.e say if DesktopSurfacePixel = 0
						if (windowPixelSize != 0)
                            dr["DesktopRatio"] = -1;
                        else
                            dr["DesktopRatio"] = 0;
                    }
                }
                // The source columns are removed only after every ratio is computed. Remove throws
                // if a column is absent, and that falls into the catch.
                dt.Columns.Remove("DesktopSurfacePixel");
                dt.Columns.Remove("WindowPixelSize");
                dt.Columns.Remove("DisplayPixelSize");
                dt.Columns.Remove("Window_width");
                dt.Columns.Remove("Window_height");
				
				string rowHeader = null;
                qe.GetV8RowHeader(options.SystemGuid, out rowHeader);

                LogQueryResultsConfig logConfig = new LogQueryResultsConfig();
                // The system's V8 row header is used as the prefix of the logged results.
                logConfig.Prefix = rowHeader;
                logConfig.DirectoryPath = options.CollectorDataLocation;
                logConfig.FilenamePrefix = FilePrefix;

                qe.logDataTableResults(logConfig, dt);
            }
            catch (Exception e)
            {
                LogAtlMessage(SvcLogger.LogLevel.ERROR,
                       SvcLogger.AtlErrorCodes.ANALYZER_DB_QUERY_ENGINE_ERROR,
                       "Exception while running foreground analyzer task: " + e.ToString(),
                       FilePrefix);
            }
            finally
            {
                // qe is still null if the constructor threw. Otherwise the connection is closed on
                // success, on the early return and on an exception alike.
                if (qe != null)
                {
                    qe.CloseDBConnection();
                }
            }
        }
    }
}
