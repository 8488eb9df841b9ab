/*
 * Turns display AC/DC event intervals from the IDC database into a report of which foreground
 * applications ran during each event and which processes used the most CPU meanwhile. Execute
 * reads the events first and then resolves per-event thresholds from policy or defaults. For each
 * event long enough, GetTopProcessesByForegroundAppDurations uses FilterForgroundEvents to clip
 * foreground intervals to the event and attaches top CPU processes to each one. Rows go to an
 * in-memory table that DBQueryEngine writes out, and PnP-configured events also write
 * foreground-only rows to PnPEventsDb. Both connections are released in Execute's finally block.
 */
using AnalyzerTask;
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

// Foreground/Background Apps Analyzer Task
// This goes configures based upon an ACDC Power State and will return a single row for each event that is >= a minimum threshold duration with the database row for
// every foreground application that occured during that event, and the top N processes based upon the foreground application's measurement time and durations.
// Each row contains the event name, event unixtime start, event duration, foreground's application name, measurement time, and duration,
// and the top N processes from the start and end interval of the foreground process.
namespace Intel.DCA.FgndBackgrndAppsAnalyzerTask
{
    /// <summary>
    /// Analyzer task run through Execute; an event with no qualifying foreground intervals still
    /// gets rows, holding the top processes over the whole event with empty foreground columns.
    /// </summary>
    public class FgndBackgrndAppsAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Passed to the base constructor and used as the tag on every logged message.
        /// </summary>
        public const string ID = "FgndBackgrndAppsAnalyzerTask";
        /// <summary>
        /// File name prefix handed to DBQueryEngine when the report table is written.
        /// </summary>
        public const string FilePrefix = "V8_5_FRGND_BACKGRND_APPS";
        /// <summary>
        /// Upper bound on process rows emitted per foreground interval, or per event when the
        /// whole-event fallback is used.
        /// </summary>
        private const int DefaultNumTopProcesses = 10;
        /// <summary>
        /// Defaults used when policy supplies no valid event list; only DC_DISPLAY_ON drops
        /// filtered foreground apps. Static fields are initialized before instance fields, so
        /// DefaultFilterProcesses is already set here even though it is declared further down.
        /// </summary>
        private readonly Dictionary<string, EventFgndConfig> DefaultEventConfig = new Dictionary<string, EventFgndConfig>
        {
            { "DC_DISPLAY_ON", new EventFgndConfig { MinEventDurationThresholdMs = DefaultMinEventDurationThresholdMs, MinFgndDurationThresholdMs = DefaultMinFgndDurationThresholdMs, FilterProcesses = DefaultFilterProcesses } },
            { "DC_DISPLAY_OFF", new EventFgndConfig { MinEventDurationThresholdMs = DefaultMinEventDurationThresholdMs, MinFgndDurationThresholdMs = DefaultMinFgndDurationThresholdMs } }
        };

        /// <summary>
        /// Default PnP config, which covers DC_DISPLAY_ON only and uses the PnP foreground
        /// threshold.
        /// </summary>
        private readonly Dictionary<string, EventFgndConfig> DefaultPnPEventConfig = new Dictionary<string, EventFgndConfig>
        {
            { "DC_DISPLAY_ON", new EventFgndConfig { MinEventDurationThresholdMs = DefaultMinEventDurationThresholdMs, MinFgndDurationThresholdMs = DefaultPnPMinFgndDurationThresholdMs, FilterProcesses = DefaultFilterProcesses} },
        };

        /// <summary>
        /// 60000 ms is one minute of foreground time; 120000 ms is two minutes of event time.
        /// </summary>
        private const int DefaultPnPMinFgndDurationThresholdMs = 60000;
        private const int DefaultMinFgndDurationThresholdMs = 60000;
        private const int DefaultMinEventDurationThresholdMs = 120000;

        /// <summary>
        /// Each entry becomes a prefix pattern in FilterForgroundEvents, so any foreground app name
        /// starting with one of these is dropped.
        /// </summary>
        private static readonly string[] DefaultFilterProcesses = new string[] { "DUMMY_PROCESS", "RESTRICTED PROCESS", "LOCKAPP" };
        /// <summary>
        /// Event columns, filled on every output row.
        /// </summary>
        private const string EventNameCol = "EventName";
        private const string EventTsCol = "EventTs";
        private const string EventDurationCol = "EventDuration";

        /// <summary>
        /// Foreground columns, left at their null default on whole-event fallback rows.
        /// </summary>
        private const string FrgndAppNameCol = "FrgndAppName";
        private const string FrgndAppTsCol = "FrgndAppTs";
        private const string FrgndAppDurationCol = "FrgndAppDuration";

        /// <summary>
        /// Process columns, filled from an AggregateTopProcess when one is supplied.
        /// </summary>
        private const string NumProcSamplesCol = "NumProcSamples";
        private const string ProcNameCol = "ProcName";
        private const string ProcCpuUtilizationCol = "ProcCpuUtilization";

        public FgndBackgrndAppsAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        /// <summary>
        /// Returns early without writing a report when events are missing or empty, when no row
        /// qualifies, or when logging fails. Exceptions after the events are read are caught and
        /// logged, and the finally block always disposes PnPEventsDb.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            var analyzer = AnalyzerHelper.Instance;
            DBQueryEngine dbQueryEngine = null;
            var PnPEventsDb = new PnPEventsDb(options.CollectorDataLocation, options.Logger);
            DataTable events = null;

            try
            {
                // A null table is treated as a read failure and an empty one as no data; both end
                // the run before any connection is opened.
                events = analyzer.GetDisplayACDCIntervals(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger);
                if (events == null)
                {
                    LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ATL_ERR_FILE_IO, "Error getting display ACDC intervals", ID);
                    return;
                }
                if (events.Rows.Count <= 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.INFO, SvcLogger.AtlErrorCodes.ATL_ERR_NO_DATA , "No ACDC event interval data found", ID);
                    return;
                }

            }
            catch (Exception)
            {
                // Any exception while reading the events is logged with the same error code as a
                // null result.
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ATL_ERR_FILE_IO, "Error getting display ACDC intervals", ID);
                return;
            }

            // topProcessNbr keeps this default because nothing below reassigns it.
            int topProcessNbr = DefaultNumTopProcesses;
            var eventConfigDict = DefaultEventConfig;
            var pnpEventConfigDict = DefaultPnPEventConfig;
            // The two assignments above are replaced by the out parameters, which hold the
            // defaults unless policy supplies a usable list.
            GetEventFgndPolicyConfig(out eventConfigDict, out pnpEventConfigDict);

            try
            {
                
                // A failed connection is thrown so the outer catch logs it; the finally block
                // still disposes the PnP database.
                if (!PnPEventsDb.InitConnection())
                {
                    throw new Exception("Error connecting to PnP events db: " + ID);
                }

                // The PnP table must exist before the loop, because AddForegroundAppRow is called
                // inside it.
                PnPEventsDb.CreatePnPTable();
                DataTable fgndBackgndTable = BuildFgndBackgndTable(topProcessNbr);

                foreach (DataRow item in events.Rows)
                {
                    // event_name, duration (in seconds, as a double) and ts are the columns read
                    // from each event row.
                    string eventName = item.Field<string>("event_name");
                    double eventDurationSecond = item.Field<double>("duration");
                    // The cast truncates. For example, 125.4567 s becomes 125456.7 and then 125456
                    // ms.
                    int eventDurationMs = (int)(eventDurationSecond * 1000);

                    EventFgndConfig eventConfig = null;
                    // The report dictionary and the PnP dictionary are checked independently, so
                    // an event named in both produces report rows and PnP rows.
                    bool isEventConfigured = eventConfigDict.TryGetValue(eventName, out eventConfig);
                    // Example: a 90 s DC_DISPLAY_ON event gives 90000 ms, which is below the
                    // default 120000 and is skipped.
                    if (isEventConfigured && eventConfig != null && (eventDurationMs >= eventConfig.MinEventDurationThresholdMs))
                    {
                        DateTime eventTs = item.Field<DateTime>("ts");
                        DateTime eventEndTs = eventTs.AddMilliseconds(eventDurationMs);

                        // DefaultNumTopProcesses is passed here, which equals topProcessNbr
                        // because that value is never changed.
                        var fgAppIntervals = GetTopProcessesByForegroundAppDurations(options.IdcDatabaseFilename, eventConfig, eventTs, eventEndTs, options.Logger, DefaultNumTopProcesses);
                        // Both null (an error or missing database file) and an empty list fall
                        // through to the whole-event query.
                        if (fgAppIntervals != null && fgAppIntervals.Count() > 0)
                        {
                            foreach (var fgAppInterval in fgAppIntervals)
                            {
                                // The counter restarts for each foreground interval and caps its
                                // rows at topProcessNbr, since the interval's process list can be
                                // longer.
                                int topProcess = 1;
                                foreach (var timeInterval in fgAppInterval.TopProcesses)
                                {
                                    if (topProcess <= topProcessNbr)
                                    {
                                        var row = fgndBackgndTable.NewRow();
                                        PopulateFgndBackgndRow(ref row, eventName, eventTs, eventDurationMs, fgAppInterval, timeInterval);
                                        fgndBackgndTable.Rows.Add(row);
                                        topProcess += 1;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Fallback path that takes the top processes across the whole event
                            // window and passes no foreground interval, so the foreground columns
                            // stay at their default.
                            var timePeriodConfig = new TopProcessConfiguration(eventTs, eventEndTs);
                            var topProcesses = analyzer.GetTopCpuAggregateProcesses(options.IdcDatabaseFilename, topProcessNbr, null, options.Logger, timePeriodConfig);

                            int topProcess = 1;
                            foreach (var timeInterval in topProcesses)
                            {
                                if (topProcess <= topProcessNbr)
                                {
                                    var row = fgndBackgndTable.NewRow();
                                    PopulateFgndBackgndRow(ref row, eventName, eventTs, eventDurationMs, null, timeInterval);
                                    fgndBackgndTable.Rows.Add(row);
                                    topProcess += 1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Cleared before being reused as the out argument of the PnP lookup.
                    eventConfig = null;

                    //used to have separate queries for PnP Events, but can use the same as Events. Only difference between query is different event dictionaries
                    bool isPnPEventConfigured = pnpEventConfigDict.TryGetValue(eventName, out eventConfig);
                    // Same duration check, but applied against the PnP thresholds.
                    if (isPnPEventConfigured && eventConfig != null && (eventDurationMs >= eventConfig.MinEventDurationThresholdMs))
                    {
                        DateTime eventTs = item.Field<DateTime>("ts");
                        DateTime eventEndTs = eventTs.AddMilliseconds(eventDurationMs);
                        var fgAppIntervals = GetTopProcessesByForegroundAppDurations(options.IdcDatabaseFilename, eventConfig, eventTs, eventEndTs, options.Logger, DefaultNumTopProcesses);
                        if (fgAppIntervals != null && fgAppIntervals.Count() > 0)
                        {
                            foreach (var fgAppInterval in fgAppIntervals)
                            {
                                // Converts durations to seconds for the PnP row; for example,
                                // 90500 ms becomes 90.5. No process data is written to the PnP
                                // table.
                                PnPEventsDb.AddForegroundAppRow(eventName, eventTs, eventDurationSecond, fgAppInterval.ForegroundAppName, fgAppInterval.MeasurementTime, fgAppInterval.DurationMs / 1000d);
                            }
                        }
                    }
                }

                // Only the report table is checked here; PnP rows already added stay in place, and
                // the finally block still runs.
                if (fgndBackgndTable.Rows.Count <= 0)
                {
                    LogAtlMessage(SvcLogger.LogLevel.INFO, SvcLogger.AtlErrorCodes.ATL_ERR_NO_DATA, "No events meet configured settings.", ID);
                    return;
                }

                // The query engine is opened only when there is a report to write, which is why
                // the finally block checks it for null.
                dbQueryEngine = new DBQueryEngine();
                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                // The row header prefix derived from the system GUID is stamped on the written
                // report.
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out string prefix);
                var config = new LogQueryResultsConfig { Prefix = prefix, DirectoryPath = options.CollectorDataLocation, FilenamePrefix = FilePrefix };
                // A false return means the table was not logged; this is reported as a log
                // failure.
                var report = dbQueryEngine.logDataTableResults(config, fgndBackgndTable);
                if (report == false)
                {
                    LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ATL_ERR_LOG_FAILURE, "Error in logging table results", ID);
                    return;
                }
                
            }
            catch (Exception ex)
            {
                // Catches the connection failure, row population errors and any other error in the
                // loop, so one failure abandons the whole report.
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ATL_ERR_LOG_FAILURE, "Exception while running analyzer task: " + ex.ToString(), ID);
            }
            finally
            {
                PnPEventsDb.Dispose();

                if (dbQueryEngine != null)
                {
                    dbQueryEngine.CloseDBConnection();
                }
            }
        }


        /// <summary>
        /// Always sets the event columns. Foreground columns are set only when fgAppInterval is
        /// non-null, and process columns only when process is non-null; unset columns keep their
        /// column default.
        /// </summary>
        private void PopulateFgndBackgndRow(ref DataRow row, string eventName, DateTime eventTs, int eventDurationMs, ForegroundAppInterval fgAppInterval, AggregateTopProcess process)
        {
            try
            {
                row[EventNameCol] = eventName;
                row[EventTsCol] = eventTs.ToDCAReportStringMs();
                row[EventDurationCol] = eventDurationMs;

                if (fgAppInterval != null)
                {
                    row[FrgndAppNameCol] = fgAppInterval.ForegroundAppName;
                    row[FrgndAppTsCol] = fgAppInterval.MeasurementTime.ToDCAReportStringMs();
                    row[FrgndAppDurationCol] = fgAppInterval.DurationMs;
                }

                if (process != null)
                {
                    row[NumProcSamplesCol] = process.TotalSamplesInInterval;
                    row[ProcNameCol] = process.Name;
                    // CPU utilization is rounded to two decimals; for example, 12.3456 becomes
                    // 12.35.
                    row[ProcCpuUtilizationCol] = Math.Round(process.AvgCpuUtilization, 2);
                }
            }
            catch (Exception e)
            {
                // The rethrow escapes Execute's loop and is caught by its outer handler, which
                // ends the run.
                throw new Exception("Failed to populate row: " + e.ToString());
            }
        }

        /// <summary>
        /// Starts from both default dictionaries and replaces each one only when policy has the
        /// matching list. A replacement falls back to the default if the list contains duplicate
        /// names.
        /// </summary>
        private void GetEventFgndPolicyConfig(out Dictionary<string, EventFgndConfig> eventConfigDict, out Dictionary<string, EventFgndConfig> pnpEventConfigDict)
        {
            eventConfigDict = DefaultEventConfig;
            pnpEventConfigDict = DefaultPnPEventConfig;

            // With no policy or no FgndBackgndConfig, both defaults are returned unchanged.
            if (PolicyManager.Instance.Policy != null && PolicyManager.Instance.Policy.FgndBackgndConfig!=null)
            {
                var fgndBackgndConfig = PolicyManager.Instance.Policy.FgndBackgndConfig;
                if (fgndBackgndConfig.EventsFgndConfig != null)
                {
                    var policyEventDefList = new List<EventFgndConfig>();
                    foreach (var eventDef in fgndBackgndConfig.EventsFgndConfig)
                    {
                        // Entries with blank names are dropped silently.
                        if (!string.IsNullOrWhiteSpace(eventDef.EventName))
                        {
                            // Non-positive thresholds are replaced in the policy objects
                            // themselves; for example, 0 becomes 120000 for the event and 60000
                            // for the foreground.
                            eventDef.MinEventDurationThresholdMs = eventDef.MinEventDurationThresholdMs > 0 ? eventDef.MinEventDurationThresholdMs : DefaultMinEventDurationThresholdMs;
                            eventDef.MinFgndDurationThresholdMs = eventDef.MinFgndDurationThresholdMs > 0 ? eventDef.MinFgndDurationThresholdMs : DefaultMinFgndDurationThresholdMs;
                            policyEventDefList.Add(eventDef);
                        }
                    }

                    try
                    {
                        // ToDictionary throws ArgumentException on duplicate names, and any
                        // duplicate discards the whole list. An empty list after filtering yields
                        // an empty dictionary, so no event qualifies and the defaults are not
                        // restored.
                        eventConfigDict = policyEventDefList.ToDictionary(e => e.EventName);
                    }
                    catch(ArgumentException)
                    {
                        eventConfigDict = DefaultEventConfig;
                        Logger.Log(SvcLogger.LogLevel.WARN, "FgndBackgrndAppsAnalyzerTask - invalid policy event config; duplicate events. Use default config");
                    }
                    catch (Exception ex)
                    {
                        // Any other failure while building the dictionary also reverts to the
                        // default report config.
                        eventConfigDict = DefaultEventConfig;
                        Logger.Log(SvcLogger.LogLevel.WARN, "FgndBackgrndAppsAnalyzerTask - invalid policy event config; use default: " + ex.ToString());
                    }
                }

                // The PnP list gets the same treatment; its missing foreground thresholds fall
                // back to DefaultMinFgndDurationThresholdMs, and FilterProcesses is used as given.
                if (fgndBackgndConfig.PnPEventsFgndConfig != null)
                {
                    var policyEventDefList = new List<EventFgndConfig>();
                    foreach (var eventDef in fgndBackgndConfig.PnPEventsFgndConfig)
                    {
                        if (!string.IsNullOrWhiteSpace(eventDef.EventName))
                        {
                            eventDef.MinEventDurationThresholdMs = eventDef.MinEventDurationThresholdMs > 0 ? eventDef.MinEventDurationThresholdMs : DefaultMinEventDurationThresholdMs;
                            eventDef.MinFgndDurationThresholdMs = eventDef.MinFgndDurationThresholdMs > 0 ? eventDef.MinFgndDurationThresholdMs : DefaultMinFgndDurationThresholdMs;
                            policyEventDefList.Add(eventDef);
                        }
                    }

                    try
                    {
                        pnpEventConfigDict = policyEventDefList.ToDictionary(e => e.EventName);
                    }
                    catch(ArgumentException)
                    {
                        pnpEventConfigDict = DefaultPnPEventConfig;
                        Logger.Log(SvcLogger.LogLevel.WARN, "FgndBackgrndAppsAnalyzerTask - invalid policy PnP event config; duplicate events. Use default config");
                    }
                    catch (Exception ex)
                    {
                        pnpEventConfigDict = DefaultPnPEventConfig;
                        Logger.Log(SvcLogger.LogLevel.WARN, "FgndBackgrndAppsAnalyzerTask - invalid policy PnP event config; use default: " + ex.ToString());
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the report schema. The six foreground and process columns accept null because
        /// fallback rows have no foreground data.
        /// </summary>
        private DataTable BuildFgndBackgndTable(int topProcessNbr)
        {
            try
            {
                DataTable fgndBackgndTable = new DataTable();
                fgndBackgndTable.Columns.Add(EventNameCol, typeof(String));
                fgndBackgndTable.Columns.Add(EventTsCol, typeof(String));
                fgndBackgndTable.Columns.Add(EventDurationCol, typeof(int));

                fgndBackgndTable.Columns.Add(FrgndAppNameCol, typeof(String));
                fgndBackgndTable.Columns[FrgndAppNameCol].AllowDBNull = true;
                fgndBackgndTable.Columns[FrgndAppNameCol].DefaultValue = null;

                fgndBackgndTable.Columns.Add(FrgndAppTsCol, typeof(String));
                fgndBackgndTable.Columns[FrgndAppTsCol].AllowDBNull = true;
                fgndBackgndTable.Columns[FrgndAppTsCol].DefaultValue = null;

                fgndBackgndTable.Columns.Add(FrgndAppDurationCol, typeof(int));
                fgndBackgndTable.Columns[FrgndAppDurationCol].AllowDBNull = true;
                fgndBackgndTable.Columns[FrgndAppDurationCol].DefaultValue = null;

                fgndBackgndTable.Columns.Add(NumProcSamplesCol, typeof(int));
                fgndBackgndTable.Columns[NumProcSamplesCol].AllowDBNull = true;
                fgndBackgndTable.Columns[NumProcSamplesCol].DefaultValue = null;

                fgndBackgndTable.Columns.Add(ProcNameCol, typeof(String));
                fgndBackgndTable.Columns[ProcNameCol].AllowDBNull = true;
                fgndBackgndTable.Columns[ProcNameCol].DefaultValue = null;

                fgndBackgndTable.Columns.Add(ProcCpuUtilizationCol, typeof(Double));
                fgndBackgndTable.Columns[ProcCpuUtilizationCol].AllowDBNull = true;
                fgndBackgndTable.Columns[ProcCpuUtilizationCol].DefaultValue = null;

                return fgndBackgndTable;
            }
            catch (Exception e)
            {
                // Wraps the failure; Execute calls this inside its try, so the run is logged and
                // abandoned.
                throw new Exception("Failed to build fgndBackgndTable: " + e.ToString());
            }
        }

        /// <summary>
        /// Adds an end_ts column to the caller's table, so each table can pass through here only
        /// once. Rows are kept when they meet the foreground threshold, are not filtered by name
        /// prefix, and overlap the event; the first and last matches are then clipped to the event
        /// bounds.
        /// </summary>
        public DataRow[] FilterForgroundEvents(DataTable fgData, EventFgndConfig config, DateTime eventIntervalStart, DateTime eventIntervalEnd)
        {
            DataRow[] filteredRows = null;
            var endTsCol = "end_ts";
            //Update event interval based on duration
            fgData.Columns.Add(endTsCol, typeof(DateTime));
            foreach (DataRow row in fgData.Rows)
            {
                // end_ts is measurement_time parsed from text plus duration_millisecs.
                var endTs = Convert.ToDateTime(row.Field<string>("measurement_time")).AddMilliseconds(row.Field<Int64>("duration_millisecs"));
                row.SetField(endTsCol, endTs);
            }

            // time interval rule for foreground app duration
            string durationRule = string.Empty;
            // With a null config only the overlap rule applies: no duration threshold and no name
            // filter.
            if (config != null)
            {
                // For example, this yields "duration_millisecs >= 60000". The test uses the
                // unclipped duration, so a row mostly outside the event can still pass.
                var minDurationRule = $"duration_millisecs >= {config.MinFgndDurationThresholdMs}";
                durationRule = minDurationRule;

                // filter foreground app processes rule
                if (config.FilterProcesses != null && config.FilterProcesses.Count() > 0)
                {
                    // Blank filter names are skipped so they cannot become a pattern that matches
                    // every app.
                    var filterProcessNames = config.FilterProcesses.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
                    if (filterProcessNames.Count() > 0)
                    {
                        // A filter of LOCKAPP becomes "ForegroundAppName NOT LIKE 'LOCKAPP*'";
                        // single quotes are doubled so a name cannot end the expression literal
                        // early.
                        var filterProcessStr = string.Join(" AND ", filterProcessNames.Select(p => string.Format("ForegroundAppName NOT LIKE '{0}*'", p.Replace("'", "''"))));
                        durationRule = string.Join(" AND ", new string[] { minDurationRule, filterProcessStr });
                    }
                }
            }

            // time interval rule for foreground app measurement time
            var tsRule = string.Format("((measurement_time >= '{0}' AND measurement_time <= '{1}') OR ({2} >= '{0}' AND {2} <= '{1}') OR (measurement_time <= '{1}' AND {2} >= '{0}'))",
                    eventIntervalStart.ToString(AnalyzerHelper.DateTimeFormatAtlMs), eventIntervalEnd.ToString(AnalyzerHelper.DateTimeFormatAtlMs), endTsCol);

            // The overlap rule keeps rows that start inside the event, end inside it, or span it;
            // measurement_time is a text column, so its comparisons are against the formatted
            // bound strings. Example: for a 10:00–10:30 event, intervals 09:55–10:05 and
            // 09:50–10:40 both match.
            if (string.IsNullOrWhiteSpace(durationRule))
            {
                durationRule = tsRule;
            }
            else
            {
                durationRule = string.Join(" AND ", new string[] { durationRule, tsRule });
            }

            // apply rules
            filteredRows = fgData.Select(durationRule);

            // Only the first and last selected rows are treated as boundary rows. Clipping happens
            // after the threshold filter, so a clipped duration can fall below the threshold.
            if (filteredRows.Count() > 0)
            {
                var firstRowTs = Convert.ToDateTime(filteredRows[0]["measurement_time"]);
                // Example: with an event start of 10:00:00 and a row from 09:58:00 to 10:03:00,
                // the start becomes 10:00:00 and the duration 180000.
                if (firstRowTs < eventIntervalStart)
                {
                    var firstRowEndTs = Convert.ToDateTime(filteredRows[0][endTsCol]);
                    filteredRows[0]["measurement_time"] = eventIntervalStart.ToString(AnalyzerHelper.DateTimeFormatAtlMs);
                    filteredRows[0]["duration_millisecs"] = (firstRowEndTs - eventIntervalStart).TotalMilliseconds;
                }

                var lastRowIndex = filteredRows.Count() - 1;
                var lastRowEndTs = Convert.ToDateTime(filteredRows[lastRowIndex][endTsCol]);
                // Example: with an event end of 10:30:00 and a row from 10:28:00 to 10:35:00,
                // end_ts becomes 10:30:00 and the duration 120000; measurement_time is unchanged.
                if (lastRowEndTs > eventIntervalEnd)
                {
                    var lastRowTs = Convert.ToDateTime(filteredRows[lastRowIndex]["measurement_time"]);
                    filteredRows[lastRowIndex][endTsCol] = eventIntervalEnd;
                    filteredRows[lastRowIndex]["duration_millisecs"] = (eventIntervalEnd - lastRowTs).TotalMilliseconds;
                }
            }

            return filteredRows;
        }

        /// <summary>
        /// Argument errors are thrown before the try block, so they reach Execute's handler. A
        /// missing file, missing data or a filter failure returns null, and a single failing
        /// interval is only skipped.
        /// </summary>
        private IList<ForegroundAppInterval> GetTopProcessesByForegroundAppDurations(string dbFilePath, EventFgndConfig config, DateTime eventIntervalStart,
            DateTime eventIntervalEnd, SvcLogger logger, int numOfProcesses = DefaultNumTopProcesses)
        {
            if (string.IsNullOrWhiteSpace(dbFilePath))
                throw new ArgumentException("dbFilePath is null or empty");
            if (numOfProcesses < 0)
                throw new ArgumentException($"invalid topNumber provided. topNumber: '{numOfProcesses}' must be >= 0");
            if (!File.Exists(dbFilePath))
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "AnalyzerHelper GetTopCpuTimeProcesses failed: {0} does not exist" + dbFilePath);
                return null;
            }

            var analyzer = AnalyzerHelper.Instance;
            // A fresh table is fetched on every call, which matters because FilterForgroundEvents
            // adds a column to the table it receives.
            var fgData = analyzer.GetActiveForegroundProcess(DateTime.MinValue, dbFilePath, logger);
            if (fgData == null)
            {
                return null;
            }

            try
            {
                var filteredRows = FilterForgroundEvents(fgData, config, eventIntervalStart, eventIntervalEnd);
                
                IList<ForegroundAppInterval> intervals = new List<ForegroundAppInterval>();
                foreach (var row in filteredRows)
                {
                    try
                    {
                        // Reads the clipped start and duration, so the process window matches the
                        // part of the interval inside the event.
                        var fgStartTime = DateTime.Parse(row.Field<string>("measurement_time"));
                        var fgEndTime = fgStartTime.AddMilliseconds(row.Field<Int64>("duration_millisecs"));
                        var periodConfig = new TopProcessConfiguration(fgStartTime, fgEndTime);

                        var fgAppName = row.Field<string>("ForegroundAppName");
                        string fgProcessName = fgAppName;
                        // Only the part before the first colon is used as the process name; for
                        // example, "app.exe:Window" becomes "app.exe".
                        if (fgAppName.Contains(':'))
                        {
                            fgProcessName = fgAppName.Split(':')[0];
                        }

                        var optIncProcessNames = new string[] { fgProcessName };
                        // The foreground process name is passed as an optional include, so the
                        // result can hold more than numOfProcesses entries.
                        var topProcesses = analyzer.GetTopCpuAggregateProcesses(dbFilePath, numOfProcesses, optIncProcessNames, logger, periodConfig);
                        // When the result is too long, the top N are kept with the foreground
                        // process guaranteed among them. Example: with N=10 and 11 results where
                        // the foreground process is 11th, the first 9 plus that process are kept.
                        // Without a match, the list is left as returned and Execute caps it.
                        if (topProcesses.Count() > numOfProcesses)
                        {
                            var topProcessesMinFg = topProcesses.Take(numOfProcesses);
                            // SingleOrDefault throws when two entries share the name; the catch
                            // below then skips this interval.
                            var matchingFgProcess = topProcesses.SingleOrDefault(p => p.Name.Equals(fgProcessName));
                            if (matchingFgProcess != null)
                            {
                                if (!topProcessesMinFg.Contains(matchingFgProcess))
                                {
                                    topProcessesMinFg = topProcessesMinFg.Take(numOfProcesses - 1).Append(matchingFgProcess);
                                }

                                topProcesses = topProcessesMinFg;
                            }
                        }
                        
                        var intervalInfo = new ForegroundAppInterval(fgAppName, fgStartTime, row.Field<Int64>("duration_millisecs"), topProcesses);
                        intervals.Add(intervalInfo);
                    }
                    catch (Exception e)
                    {
                        // Errors are per interval: the row is logged and skipped, and the
                        // remaining intervals are still returned.
                        logger.Log(SvcLogger.LogLevel.WARN, "GetTopProcessesByForegroundAppDurations: skip foreground interval due to error- " + e.ToString());
                    }
                }
                return intervals;
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "GetTopProcessesByForegroundAppDurations failed: " + e.ToString());
                return null;
            }
        }

    }

    
    /// <summary>
    /// Holds one clipped foreground interval with its process list; values are set only by the
    /// constructor.
    /// </summary>
    public class ForegroundAppInterval
    {
        public ForegroundAppInterval(string fgName, DateTime measurementTime, long duration, IEnumerable<AggregateTopProcess> topProcesses)
        {
            ForegroundAppName = fgName;
            MeasurementTime = measurementTime;
            // Duration in milliseconds after clipping to the event.
            DurationMs = duration;
            TopProcesses = topProcesses;
        }

        public string ForegroundAppName{ get; private set; }
        public DateTime MeasurementTime { get; private set; }
        public long DurationMs { get; private set; }
        /// <summary>
        /// May be a deferred LINQ sequence built with Take and Append, which is evaluated each time
        /// it is enumerated.
        /// </summary>
        public IEnumerable<AggregateTopProcess> TopProcesses { get; private set; }
    }



}
