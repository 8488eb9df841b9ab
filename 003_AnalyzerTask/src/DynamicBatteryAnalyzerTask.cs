/*
 * Turns battery and power samples from the collector database into a timeline of power events and
 * writes that timeline as one delimited text file. Execute walks the samples in the order they are
 * returned. It tracks the latest remaining time, charge and power state, and adds an Event for
 * each resume, suspend or AC/DC switch, between a session start marker and a session end marker.
 * Consolidate then drops events that fall within ten seconds of a neighbour, AddDurations gives
 * each remaining event the time until the next one, and LogEvents writes one line per event. The
 * steps must run in that order, because durations are measured only between the events that
 * survive consolidation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Analyzer task registered under ID; FILE_PREFIX is the output file name prefix and also the
    /// tag on every log message the task emits.
    /// </summary>
    public class DynamicBatteryAnalyzerTask : AnalyzerTaskBase
    {
        //ID for the Analyzer Task.
        public const string ID = "BatteryAnalyserTask";
        public const string FILE_PREFIX = "V8BATTEVENTS";

        /// <summary>
        /// List of dependent tasks, parameters
        /// </summary>
        public DynamicBatteryAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DIRECT_DB_ACCESS direct_db_access = new DIRECT_DB_ACCESS();
            MetricsList myMetrics = new MetricsList();
            myMetrics.Add_DynamicBattery();
            // A null result means the query failed and an empty list means no battery data; both
            // end the task without writing a file.
            List<SampleData> sample_data = direct_db_access.GetSampleData(options.IdcDatabaseFilename, options.Logger, myMetrics);
            if(sample_data == null)
            {
                LogAtlMessage(SvcLogger.LogLevel.CriticalError, SvcLogger.AtlErrorCodes.QueryError, "Error while running query to generate data.", FILE_PREFIX);
                return;
            }
            if (sample_data.Count <= 0)
            {
                LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NoData, "No battery events were extracted from raw data", FILE_PREFIX);
                return;
            }            
            int order = 0;
            List<MetricData> temp_metric;
            List<Event> breakpoints = new List<Event>();
            string System_power_state = "POWERON";
            string Event_type = "UN";
            // The value -1 means no reading seen yet, so events recorded before the first battery
            // reading carry -1 in these fields.
            float battery_percent_remaining = -1;
            double battery_minutes_remaining = -1;
            // The uint.MaxValue reading is treated as an unknown remaining time rather than as a
            // real number.
            ulong max_value = uint.MaxValue;

            // The start marker takes the first sample's timestamp, order -1, and the default state
            // POWERON with type UN.
            breakpoints.Add(new Event(-1, EventType.SESSION_START, sample_data.First().MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
            foreach (SampleData d in sample_data)
            {
                // These are separate ifs, not else-ifs, so one sample can add several events, in
                // the order resume, suspend, AC/DC; only the first value of each metric is read.
                if ((temp_metric = d.GetMetricsById(MetricsMap.metrics.BATTERY_TIME_REMAINING)).Any())
                {
                    // The sentinel maps to -1; any other value is divided by 60, so 5400 becomes
                    // 90.0.
                    if (max_value == temp_metric[0].ival)
                        battery_minutes_remaining = -1;
                    else
                        battery_minutes_remaining = temp_metric[0].ival / 60.0;
                }
                if ((temp_metric = d.GetMetricsById(MetricsMap.metrics.BATTERY_POWER)).Any())
                {
                    battery_percent_remaining = temp_metric[0].ival;
                }
                if ((temp_metric = d.GetMetricsById(MetricsMap.metrics.PLATFORM_POWERRESUME)).Any())
                {
                    System_power_state = "POWERON";
                    // The event copies the current battery values, so a reading in the same sample
                    // is already applied before the event is built.
                    breakpoints.Add(new Event(order, EventType.OS_SSTATE_UP, d.MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
                }
                if ((temp_metric = d.GetMetricsById(MetricsMap.metrics.PLATFORM_POWERSUSPEND)).Any())
                {
                    System_power_state = "POWEROFF";
                    breakpoints.Add(new Event(order, EventType.OS_SSTATE_DOWN, d.MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
                    // The reset comes after Add, so the suspend event still carries the old AC/DC
                    // type, and later events show UN until the next AC/DC reading.
                    Event_type = "UN";
                }
                if ((temp_metric = d.GetMetricsById(MetricsMap.metrics.BATTERY_ACDCMODE)).Any())
                {
                    // 0 selects DC and 1 selects AC; any other value changes neither the type nor
                    // the event list.
                    switch (temp_metric[0].ival)
                    {
                        case 0:
                            Event_type = "DC";
                            breakpoints.Add(new Event(order, EventType.DC, d.MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
                            break;
                        case 1:
                            Event_type = "AC";
                            breakpoints.Add(new Event(order, EventType.AC, d.MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
                            break;
                        default:
                            break;
                    }
                }

            }
            // The end marker takes the last sample's timestamp; Consolidate removes it again if it
            // is still last, so it mainly bounds the ten-second merge check.
            breakpoints.Add(new Event(order, EventType.SESSION_END, sample_data.Last().MEASUREMENT_TIMESTAMP, System_power_state, Event_type, battery_percent_remaining, battery_minutes_remaining));
            Consolidate(breakpoints);
            AddDurations(breakpoints, options);
            LogEvents(breakpoints, options);

        }


        /// <summary>
        /// Writes one line per event, prefixed with the row header from the database in place of
        /// the raw SystemGuid; returns false after logging if fetching the header or writing fails,
        /// and no file is written when the header fails.
        /// </summary>
        private bool LogEvents(List<Event> events, AnalyzerTaskExecutionOptions options)
        {
            string systemSemiUniqueIdForEachRow = options.SystemGuid;
            string output_folder = options.CollectorDataLocation;

            try
            {
                DBQueryEngine rh = new DBQueryEngine();
                rh.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                string rowHeader;
                rh.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                systemSemiUniqueIdForEachRow = rowHeader;
                rh.CloseDBConnection();
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.CriticalError, SvcLogger.AtlErrorCodes.DataProcessingError, "Exception in getting row headers: " + ex.ToString(), FILE_PREFIX);
                return false;
            }
            try
            {
                StringBuilder output_str = new StringBuilder();
                foreach (Event b in events)
                {
                    output_str.Append(systemSemiUniqueIdForEachRow).Append(CommonHelper.Delimiter);
                    output_str.Append(CommonHelper.ToDCAReportString(b.time)).Append(CommonHelper.Delimiter);
                    output_str.Append(b.System_power_state).Append(CommonHelper.Delimiter);
                    output_str.Append(b.Event_type).Append(CommonHelper.Delimiter);
                    output_str.Append(b.duration).Append(CommonHelper.Delimiter);
                    output_str.Append(b.battery_minutes_remaining).Append(CommonHelper.Delimiter);
                    output_str.Append(b.battery_percent_remaining).AppendLine();
                }
                string filename = Path.Combine(output_folder, CommonHelper.GenerateDCAStandardFilename(FILE_PREFIX, ".V8", "_"));
                // The file is created only when at least one line was built.
                if (output_str.ToString().Length > 0)
                {
                    File.WriteAllText(filename, output_str.ToString(), new UTF8Encoding());
                }
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.CriticalError, SvcLogger.AtlErrorCodes.NoData, "Exception in logging events: " + ex.ToString(), FILE_PREFIX);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Each event's duration is the gap in seconds to the following event, so events at
        /// 10:00:00 and 10:05:00 give the first a duration of 300.
        /// </summary>
        private void AddDurations(List<Event> breakpoints, AnalyzerTaskExecutionOptions options)
        {
            char delimiter = (char)1;
            DBQueryEngine rh = new DBQueryEngine();
            rh.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
            string rowHeader;

            rh.GetV8RowHeader(options.SystemGuid, out rowHeader, delimiter);
            rh.CloseDBConnection();

            Event curr_breakpoint = breakpoints.First();
            foreach (Event f in breakpoints.Skip(1))
            {
                curr_breakpoint.duration = (f.time - curr_breakpoint.time).TotalSeconds;
                curr_breakpoint = f;
            }
            // The last event is measured up to the last field of the row header, split on
            // character 1 and parsed as a date; a field that cannot be parsed throws out of
            // Execute.
            curr_breakpoint.duration = Convert.ToDateTime(rowHeader.Split(delimiter).Last()).Subtract(curr_breakpoint.time).TotalSeconds;
        }

        /// <summary>
        /// Among events closer than ten seconds, suspend or resume wins over everything else, then
        /// AC/DC wins over the markers. The later event is tested before the earlier one, so when
        /// both are the same kind the earlier one is dropped.
        /// </summary>
        private void Consolidate(List<Event> breakpoints)
        {
            Event curr_breakpoint = breakpoints.First();
            int size = breakpoints.Count;
            foreach (Event f in breakpoints.Skip(1))
            {
                // For example, AC at 10:00:00 and suspend at 10:00:05 remove the AC event; two
                // start or end markers close together match no rule and both stay.
                if (f.time - curr_breakpoint.time < TimeSpan.FromSeconds(10))
                {

                    if (f.event_type == EventType.OS_SSTATE_UP || f.event_type == EventType.OS_SSTATE_DOWN) breakpoints.Remove(curr_breakpoint);
                    else if (curr_breakpoint.event_type == EventType.OS_SSTATE_UP || curr_breakpoint.event_type == EventType.OS_SSTATE_DOWN) breakpoints.Remove(f);
                    else if (f.event_type == EventType.AC || f.event_type == EventType.DC) breakpoints.Remove(curr_breakpoint);
                    else if (curr_breakpoint.event_type == EventType.AC || curr_breakpoint.event_type == EventType.DC) breakpoints.Remove(f);

                    // After a removal the scan restarts from the beginning, and the return stops
                    // this foreach from advancing over a list that has changed, which would make
                    // the List enumerator throw.
                    if (breakpoints.Count < size)
                    {
                        Consolidate(breakpoints);
                        return;
                    }
                }
                curr_breakpoint = f;
            }
            if (breakpoints.Last().event_type == EventType.SESSION_END) breakpoints.RemoveAt(breakpoints.Count - 1);
        }

    }

    /// <summary>
    /// One point on the timeline, holding the battery and power state copied at the moment it was
    /// recorded; duration is filled in later by AddDurations.
    /// </summary>
    class Event
    {
        public Event(int order, EventType event_type, DateTime time, string System_power_state, string Event_type, float battery_percent_remaining, double battery_minutes_remaining)
        {
            this.order = order;
            this.event_type = event_type;
            this.time = time;
            this.System_power_state = System_power_state;
            this.Event_type = Event_type;
            this.battery_percent_remaining = battery_percent_remaining;
            this.battery_minutes_remaining = battery_minutes_remaining;
        }

        public EventType event_type { get; set; }
        public int order { get; set; }
        public DateTime time { get; set; }
        public string System_power_state;
        public string Event_type;
        public float battery_percent_remaining;
        public double battery_minutes_remaining;
        public double duration;

    }
    /// <summary>
    /// Kinds of timeline points; Consolidate ranks them, and only AC, DC and the two sleep-state
    /// kinds decide which of two close events is removed.
    /// </summary>
    enum EventType
    {
        SESSION_START,
        SESSION_END,
        AC,
        DC,
        OS_SSTATE_UP,
        OS_SSTATE_DOWN,
        UNKNOWN
    }

    // USED metrics
    // BATTERY_POWER
    // PLATFORM_POWERRESUME
    // PLATFORM_POWERSUSPEND
    // BATTERY_ACDCMODE
    // BATTERY_TIME_REMAINING
}
