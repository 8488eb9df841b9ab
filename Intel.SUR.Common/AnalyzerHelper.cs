using System;
using System.Data;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Queries of the IDC database that several analyzer tasks share.
    /// </summary>
    public partial class AnalyzerHelper
    {
        /// <summary>
        /// Text format of the measurement times that the helper's tables hold.
        /// </summary>
        public const string DateTimeFormatAtlMs = "yyyy-MM-dd HH:mm:ss.fff";

        // The foreground window input library: at every change of the foreground window it records the
        // application (string counter, PRIVATE_DATA = process id) and, at the same time and process id,
        // the window's and the displays' sizes (unsigned counters).
        private const string ForegroundAppInput = "OS:::FOREGROUND_APP::";
        private const string WindowWidthInput = "OS:::FOREGROUND_WINDOW_WIDTH:PIXELS:";
        private const string WindowHeightInput = "OS:::FOREGROUND_WINDOW_HEIGHT:PIXELS:";
        private const string DisplaySizeInput = "OS:::FOREGROUND_DISPLAY_SIZE:PIXELS:";
        private const string DesktopSurfaceInput = "OS:::DESKTOP_SURFACE_SIZE:PIXELS:";

        private static readonly AnalyzerHelper _instance = new AnalyzerHelper();

        public static AnalyzerHelper Instance { get { return _instance; } }

        private AnalyzerHelper()
        {
        }

        /// <summary>
        /// The foreground applications from startTime on, one row per foreground change: measurement_time,
        /// private_data (process id), ForegroundAppName, duration_millisecs (until the next change or the session's
        /// close), Window_width, Window_height, WindowPixelSize, DisplayPixelSize and DesktopSurfacePixel.
        /// Null when the database cannot be read.
        /// </summary>
        public DataTable GetActiveForegroundProcess(DateTime startTime, string dbFilePath, SvcLogger logger)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                string query = string.Format(
                    "SELECT strftime('%Y-%m-%d %H:%M:%f', F.MEASUREMENT_TIME) AS measurement_time, F.PRIVATE_DATA AS private_data, " +
                    "F.VALUE AS ForegroundAppName, " +
                    "CAST(ROUND((julianday(COALESCE(LEAD(F.MEASUREMENT_TIME) OVER (PARTITION BY F.SESSION_ID ORDER BY F.MEASUREMENT_TIME), " +
                    "(SELECT MAX(M.VALUE) FROM DB_META_DATA M WHERE M.SESSION_ID = F.SESSION_ID AND M.KEY = 'CLOSE_TIME_UTC'))) " +
                    "- julianday(F.MEASUREMENT_TIME)) * 86400000) AS INTEGER) AS duration_millisecs, " +
                    "{0} AS Window_width, {1} AS Window_height, {0} * {1} AS WindowPixelSize, {2} AS DisplayPixelSize, {3} AS DesktopSurfacePixel " +
                    "FROM COUNTERS_STRING_TIME_DATA F INNER JOIN INPUTS I ON I.ID_INPUT = F.ID_INPUT AND I.SESSION_ID = F.SESSION_ID " +
                    "WHERE I.INPUT_DESCRIPTION = '{4}' AND F.MEASUREMENT_TIME >= '{5}' ORDER BY F.MEASUREMENT_TIME",
                    ForegroundValue(WindowWidthInput), ForegroundValue(WindowHeightInput), ForegroundValue(DisplaySizeInput),
                    ForegroundValue(DesktopSurfaceInput), ForegroundAppInput, startTime.ToString(DateTimeFormatAtlMs));

                return engine.RetrieveTableData(query);
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "AnalyzerHelper GetActiveForegroundProcess failed: " + ex.Message);
                return null;
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

        /// <summary>
        /// The value of an unsigned counter recorded with the foreground row F (same session, time and process id); 0 if none.
        /// </summary>
        private static string ForegroundValue(string input)
        {
            return "IFNULL((SELECT MAX(U.VALUE) FROM COUNTERS_ULL_TIME_DATA U INNER JOIN INPUTS UI ON UI.ID_INPUT = U.ID_INPUT AND UI.SESSION_ID = U.SESSION_ID " +
                "WHERE UI.INPUT_DESCRIPTION = '" + input + "' AND U.SESSION_ID = F.SESSION_ID AND U.MEASUREMENT_TIME = F.MEASUREMENT_TIME AND U.PRIVATE_DATA = F.PRIVATE_DATA), 0)";
        }
    }
}
