using System;
using System.Data;
using System.Globalization;

namespace Intel.SUR.Common
{
    public partial class AnalyzerHelper
    {
        // Power notifications that the OS input library records (unsigned counters) at every change:
        // the power source (Windows' GUID_ACDC_POWER_SOURCE: 0 = AC, 1 = DC, 2 = short-term DC) and
        // the display state (GUID_CONSOLE_DISPLAY_STATE: 0 = off, 1 = on, 2 = dimmed).
        private const string PowerSourceInput = "OS:::ACDC_POWER_SOURCE::";
        private const string DisplayStateInput = "OS:::CONSOLE_DISPLAY_STATE::";

        /// <summary>
        /// The intervals of equal power source and display state from startTime on, one row each: ts (start),
        /// event_name (AC_DISPLAY_ON, AC_DISPLAY_OFF, DC_DISPLAY_ON or DC_DISPLAY_OFF) and duration (seconds, until the
        /// next change or the session's close). Intervals shorter than minDurationSecs are left out.
        /// Null when the database cannot be read.
        /// </summary>
        public DataTable GetDisplayACDCIntervals(DateTime startTime, string dbFilePath, SvcLogger logger, double minDurationSecs = 0)
        {
            var intervals = new DataTable();
            intervals.Columns.Add("ts", typeof(DateTime));
            intervals.Columns.Add("event_name", typeof(string));
            intervals.Columns.Add("duration", typeof(double));

            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                DataTable changes = engine.RetrieveTableData(string.Format(
                    "SELECT D.SESSION_ID, strftime('%Y-%m-%d %H:%M:%f', D.MEASUREMENT_TIME), I.INPUT_DESCRIPTION, D.VALUE, " +
                    "(SELECT strftime('%Y-%m-%d %H:%M:%f', MAX(M.VALUE)) FROM DB_META_DATA M WHERE M.SESSION_ID = D.SESSION_ID AND M.KEY = 'CLOSE_TIME_UTC') " +
                    "FROM COUNTERS_ULL_TIME_DATA D INNER JOIN INPUTS I ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID " +
                    "WHERE I.INPUT_DESCRIPTION IN ('{0}', '{1}') ORDER BY D.SESSION_ID, D.MEASUREMENT_TIME", PowerSourceInput, DisplayStateInput));

                object session = null;
                string power = null, display = null, current = null;
                DateTime since = DateTime.MinValue, sessionClose = DateTime.MinValue;
                foreach (DataRow change in changes.Rows)
                {
                    if (!Equals(change[0], session))
                    {
                        AddInterval(intervals, current, since, sessionClose, startTime, minDurationSecs);
                        session = change[0];
                        power = display = current = null;
                        sessionClose = change.IsNull(4) ? DateTime.MinValue : ParseAtlTime(change[4]);
                    }

                    bool off = Convert.ToInt64(change[3]) == 0;
                    if (PowerSourceInput.Equals(change[2]))
                    {
                        power = off ? "AC" : "DC";
                    }
                    else
                    {
                        display = off ? "DISPLAY_OFF" : "DISPLAY_ON";
                    }

                    string name = power == null || display == null ? null : power + "_" + display;
                    if (name != current)
                    {
                        DateTime ts = ParseAtlTime(change[1]);
                        AddInterval(intervals, current, since, ts, startTime, minDurationSecs);
                        current = name;
                        since = ts;
                    }
                }
                AddInterval(intervals, current, since, sessionClose, startTime, minDurationSecs);
                return intervals;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Error, "AnalyzerHelper GetDisplayACDCIntervals failed: " + ex.Message);
                return null;
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }

        private static void AddInterval(DataTable intervals, string name, DateTime start, DateTime end, DateTime startTime, double minDurationSecs)
        {
            double duration = (end - start).TotalSeconds;
            if (name != null && start >= startTime && duration > 0 && duration >= minDurationSecs)
            {
                intervals.Rows.Add(start, name, duration);
            }
        }

        private static DateTime ParseAtlTime(object text)
        {
            return DateTime.ParseExact(Convert.ToString(text), DateTimeFormatAtlMs, CultureInfo.InvariantCulture);
        }
    }
}
