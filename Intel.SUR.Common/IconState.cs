using System;
using System.Data;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The mouse icon (cursor) states that the collector recorded, with the foreground applications around them.
    /// </summary>
    public static class IconState
    {
        // At every change of the mouse icon the collector records the icon's name (string counter).
        private const string MouseIconInput = "OS:::MOUSE_ICON_STATE::";
        private const string ForegroundAppInput = "OS:::FOREGROUND_APP::";
        private const string AcDcInput = "ACPI-BATTERY:::AC_DC::";

        /// <summary>
        /// One row per mouse icon change (see <see cref="IconStateCols"/>): its time, the icon, how long it stayed
        /// (until the next change or the session's close), the foreground application at that time (process id,
        /// name, since when), the next foreground application after it, and the power source (AC or DC).
        /// Null when the database cannot be read.
        /// </summary>
        public static DataTable GetMouseIconStates(string dbFilePath, SvcLogger logger)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                string query = string.Format(
                    "WITH icons AS (SELECT C.SESSION_ID AS s, C.MEASUREMENT_TIME AS t, C.VALUE AS icon, " +
                    "LEAD(C.MEASUREMENT_TIME) OVER (PARTITION BY C.SESSION_ID ORDER BY C.MEASUREMENT_TIME) AS next_t " +
                    "FROM COUNTERS_STRING_TIME_DATA C INNER JOIN INPUTS I ON I.ID_INPUT = C.ID_INPUT AND I.SESSION_ID = C.SESSION_ID " +
                    "WHERE I.INPUT_DESCRIPTION = '{0}'), " +
                    "fg AS (SELECT F.SESSION_ID AS s, F.MEASUREMENT_TIME AS t, F.PRIVATE_DATA AS pid, F.VALUE AS app " +
                    "FROM COUNTERS_STRING_TIME_DATA F INNER JOIN INPUTS I ON I.ID_INPUT = F.ID_INPUT AND I.SESSION_ID = F.SESSION_ID " +
                    "WHERE I.INPUT_DESCRIPTION = '{1}') " +
                    "SELECT strftime('%Y-%m-%d %H:%M:%f', i.t) AS {3}, i.icon AS {4}, " +
                    "CAST(ROUND((julianday(COALESCE(i.next_t, (SELECT MAX(M.VALUE) FROM DB_META_DATA M WHERE M.SESSION_ID = i.s AND M.KEY = 'CLOSE_TIME_UTC'))) " +
                    "- julianday(i.t)) * 86400000) AS INTEGER) AS {5}, " +
                    "c.pid AS {6}, c.app AS {7}, strftime('%Y-%m-%d %H:%M:%f', c.t) AS {8}, " +
                    "n.pid AS {9}, n.app AS {10}, strftime('%Y-%m-%d %H:%M:%f', n.t) AS {11}, " +
                    "CASE (SELECT U.VALUE FROM COUNTERS_ULL_TIME_DATA U INNER JOIN INPUTS UI ON UI.ID_INPUT = U.ID_INPUT AND UI.SESSION_ID = U.SESSION_ID " +
                    "WHERE UI.INPUT_DESCRIPTION = '{2}' AND U.SESSION_ID = i.s AND U.MEASUREMENT_TIME <= i.t ORDER BY U.MEASUREMENT_TIME DESC LIMIT 1) " +
                    "WHEN 1 THEN 'AC' WHEN 0 THEN 'DC' END AS {12} " +
                    "FROM icons i " +
                    "LEFT JOIN fg c ON c.s = i.s AND c.t = (SELECT MAX(t) FROM fg WHERE s = i.s AND t <= i.t) " +
                    "LEFT JOIN fg n ON n.s = i.s AND n.t = (SELECT MIN(t) FROM fg WHERE s = i.s AND t > i.t) " +
                    "ORDER BY i.s, i.t",
                    MouseIconInput, ForegroundAppInput, AcDcInput,
                    IconStateCols.MeasurementTime.Key, IconStateCols.IconState.Key, IconStateCols.Duration.Key,
                    IconStateCols.CurrentForegroundPid.Key, IconStateCols.CurrentForegroundAppName.Key, IconStateCols.CurrentForegroundAppTs.Key,
                    IconStateCols.NextForegroundPid.Key, IconStateCols.NextForegroundAppName.Key, IconStateCols.NextForegroundAppTs.Key,
                    IconStateCols.AcdcStatus.Key);

                return engine.RetrieveTableData(query);
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "IconState GetMouseIconStates failed: " + ex.Message);
                return null;
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }
    }
}
