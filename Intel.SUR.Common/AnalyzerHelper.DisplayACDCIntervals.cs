/*
 * Turns logged power-source, display and sleep counters into timed intervals of combined state.
 * One query merges those counter rows with each session's close time, ordered by session and then
 * by the zero-padded time text, which sorts chronologically. The loop keeps the last known power
 * and display state per session and writes out an interval whenever their combined name changes.
 * The finally block closes the connection on every path, including the early null return.
 */
using System;
using System.Data;
using System.Globalization;

namespace Intel.SUR.Common
{
    public partial class AnalyzerHelper
    {
        // Power source samples (1 = AC, 0 = DC), the display's on/off events and the system's sleep events
        // (unsigned counters); a sleep ends the running interval and leaves the display state unknown.
        private const string AcDcInput = "ACPI-BATTERY:::AC_DC::";
        private const string DisplayOnInput = "OS:::DISPLAY_ON::";
        private const string DisplayOffInput = "OS:::DISPLAY_OFF::";
        private const string SleepInput = "OS:::SSTATE_DOWN::";
        private const string SessionCloseKey = "CLOSE_TIME_UTC";

        /// <summary>
        /// The intervals of one power source and display state, from startTime on, one row each: ts (start),
        /// event_name (AC_DISPLAY_ON, AC_DISPLAY_OFF, DC_DISPLAY_ON or DC_DISPLAY_OFF) and duration (seconds, at
        /// least minDurationSeconds). An interval runs until the state changes, the system sleeps or the session closes.
        /// Null when the database cannot be read.
        /// </summary>
        public DataTable GetDisplayACDCIntervals(DateTime startTime, string dbFilePath, SvcLogger logger, double minDurationSeconds = 0)
        {
            var engine = new DBQueryEngine();
            try
            {
                if (!engine.InitDBConnection(dbFilePath, logger))
                {
                    return null;
                }

                // Close-time rows carry NULL in VALUE and the key in place of an input name, so
                // the loop falls into the sleep branch for them.
                string query = string.Format(
                    "SELECT E.SESSION_ID, strftime('%Y-%m-%d %H:%M:%f', E.MEASUREMENT_TIME), I.INPUT_DESCRIPTION, E.VALUE " +
                    "FROM COUNTERS_ULL_TIME_DATA E INNER JOIN INPUTS I ON I.ID_INPUT = E.ID_INPUT AND I.SESSION_ID = E.SESSION_ID " +
                    "WHERE I.INPUT_DESCRIPTION IN ('{0}', '{1}', '{2}', '{3}') " +
                    "UNION ALL SELECT SESSION_ID, strftime('%Y-%m-%d %H:%M:%f', VALUE), KEY, NULL FROM DB_META_DATA WHERE KEY = '{4}' " +
                    "ORDER BY 1, 2",
                    AcDcInput, DisplayOnInput, DisplayOffInput, SleepInput, SessionCloseKey);
                var changes = engine.RetrieveTableData(query);

                var intervals = new DataTable();
                intervals.Columns.Add("ts", typeof(DateTime));
                intervals.Columns.Add("event_name", typeof(string));
                intervals.Columns.Add("duration", typeof(double));

                object session = null;
                string power = null, display = null, eventName = null;
                DateTime eventStart = DateTime.MinValue;
                foreach (DataRow change in changes.Rows)
                {
                    // strftime gives NULL for a value it cannot read as a time, and such rows are
                    // skipped.
                    if (change[1] == DBNull.Value)
                    {
                        continue;
                    }
                    // A new session clears all state, so an interval still open when the previous
                    // session's rows run out is not written.
                    if (!change[0].Equals(session))
                    {
                        session = change[0];
                        power = display = eventName = null;
                    }

                    string input = (string)change[2];
                    if (input == AcDcInput)
                    {
                        // Any value but 1 counts as DC.
                        power = Convert.ToInt64(change[3]) == 1 ? "AC" : "DC";
                    }
                    else if (input == DisplayOnInput || input == DisplayOffInput)
                    {
                        display = input == DisplayOnInput ? "ON" : "OFF";
                    }
                    else
                    {
                        // On sleep or session close the display becomes unknown, so the combined
                        // name is null and the open interval ends. A later power sample alone
                        // starts nothing until a display event arrives.
                        display = null;
                    }

                    string nextEventName = power != null && display != null ? power + "_DISPLAY_" + display : null;
                    // Unchanged state, including staying unknown, neither ends nor starts an
                    // interval, so repeated samples do not split it.
                    if (nextEventName == eventName)
                    {
                        continue;
                    }

                    // A time text that does not match DateTimeFormatAtlMs makes ParseExact throw,
                    // and the catch then returns null for the whole call.
                    DateTime time = DateTime.ParseExact((string)change[1], DateTimeFormatAtlMs, CultureInfo.InvariantCulture);
                    double duration = (time - eventStart).TotalSeconds;
                    // Example with startTime 10:00: AC=1 at 10:00:00, DISPLAY_ON at 10:00:05 and
                    // DISPLAY_OFF at 10:30:05 write (10:00:05, AC_DISPLAY_ON, 1800). An interval
                    // that began before startTime is dropped whole, not clipped.
                    if (eventName != null && eventStart >= startTime && duration >= minDurationSeconds)
                    {
                        intervals.Rows.Add(eventStart, eventName, duration);
                    }
                    eventName = nextEventName;
                    eventStart = time;
                }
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
    }
}
