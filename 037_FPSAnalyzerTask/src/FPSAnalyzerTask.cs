/*
 * Finds periods of frame-rate activity for foreground applications and writes a per-session FPS
 * summary table to an ATL file. Execute loads policy overrides and keeps foreground intervals
 * longer than the minimum whose process id also appears in the FPS trace. It pulls two time series
 * from the database: summed FPS per timestamp and a separate signal series. For each kept
 * interval, detect_game_sessions walks the signal samples as a two-state machine and hands each
 * long-enough segment to BuildFpsSessions, which counts the FPS samples in that span into
 * fixed-width bins and appends one row. NumBins must be set before BuildFpsTable and
 * BuildFpsSessions run, because both size their bin columns and arrays from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnalyzerTask;
using Intel.SUR.Common;
using System.Data;


namespace FPSAnalyzerTask
{
    public class FPSAnalyzerTask : AnalyzerTaskBase
    {

        /// <summary>
        /// The numeric values 1 and 2 are what is stored in the "mode" result column.
        /// </summary>
        enum Mode { NON_GAMEPHASE = 1, GAMEPHASE = 2 };
        private const string ID = "FPSAnalyzerTask";
        private string fps_metric_name = "OS:GFX:TRACE:GFX_PERF:FPS:PID";
        private string signal_metric_name = "OS:GFX:MATH:GFX_PERF:FPS:";
        /// <summary>
        /// Foreground intervals must last strictly longer than this many milliseconds (30 s by
        /// default) to be analyzed; policy replaces it only with a positive value.
        /// </summary>
        private long min_time_ms_fgnd_app = 30000;
        /// <summary>
        /// A detected segment is emitted only when its span exceeds this many seconds.
        /// </summary>
        private int min_game_session_duration_secs = 10; 
        /// <summary>
        /// Sessions with fewer FPS samples than this inside their time span produce no result row.
        /// </summary>
        private int min_samples_to_log_session = 3;
        private string FpsAtlFilePrefix = "V8_1_FPS";
        /// <summary>
        /// Bins between lb_fps and ub_fps are BinSize fps wide; values below lb_fps and at or above
        /// ub_fps go to dedicated edge bins.
        /// </summary>
        private int BinSize = 5;
        private readonly int lb_fps = 10;
        private readonly int ub_fps = 200;
        /// <summary>
        /// Stays 0 until Execute computes it; the table's bin columns and the per-session bin array
        /// are sized from it.
        /// </summary>
        private int NumBins = 0;

        /// <summary>
        /// Signal level that separates the two phases; it is also the level checked on the
        /// lookahead sample.
        /// </summary>
        private double non_game_phase_signal_threshold = 12.0;
        /// <summary>
        /// A signal at or below this value is one of the conditions for starting a game phase.
        /// </summary>
        private double game_phase_signal_detection = 2.0;
        /// <summary>
        /// Number of samples ahead that the state machine inspects before switching; policy may set
        /// any value of 0 or more.
        /// </summary>
        private int signal_lookahead_num_samples = 6;
        /// <summary>
        /// Zero or a negative value turns off the FPS condition for entering a game phase.
        /// </summary>
        private double game_phase_fps_threshold = 0.0;

        public FPSAnalyzerTask(List<string> dependencies, string paramString = null)
        : base(ID, dependencies, paramString)
        {}

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
                // Must run before the log line and the analysis so that policy overrides are in
                // effect for both.
                IntializeFpsConfig();
                options.Logger.Log(SvcLogger.LogLevel.Info, "non_game_phase_signal_threshold:" + non_game_phase_signal_threshold + " game_phase_fps_threshold:" + game_phase_fps_threshold + " signal_lookahead_num_samples:" + signal_lookahead_num_samples + " game_phase_signal_detection:" + game_phase_signal_detection + " min_time_ms_fgnd_app:" + min_time_ms_fgnd_app);
                // With the defaults, (200 - 10) / 5 = 38 in-range bins, plus one bin for 0 < fps <
                // 10, plus three overflow bins (200–300, above 300 to 400, above 400), gives 42.
                NumBins = (ub_fps - lb_fps) / BinSize + 1 + 3;
                DBQueryEngine dbQueryEngine = new DBQueryEngine();
                
                // These variables used to log results to ATL file
                string SystemGuidPrefix;
                LogQueryResultsConfig logResultsConfig;
                    
                try
                {
                    AnalyzerHelper ah = AnalyzerHelper.Instance;
                    DataTable Fgnd_App_Data = ah.GetActiveForegroundProcess(DateTime.MinValue, options.IdcDatabaseFilename, options.Logger);

                    // Null and empty results are reported with different ATL codes, then the task
                    // stops; the finally block still runs.
                    if (Fgnd_App_Data == null)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.FEATURE_FAILED, "Foreground data extraction failed", FpsAtlFilePrefix);
                        return;
                    }
                    if (Fgnd_App_Data.Rows.Count == 0)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NO_DATA, "Foreground data is missing", FpsAtlFilePrefix);
                        return;
                    }

                    dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                    // Lists each process id that has at least one sample of the FPS metric, cast
                    // to text so it can be matched against the foreground table's private_data
                    // column.
                    string QueryFPSPid = string.Format("select distinct cast(d.private_data as text) pid from inputs i inner join counters_double_time_data d on i.id_input=d.id_input and i.session_id=d.session_id where i.input_description = '{0}' ", fps_metric_name);
                  
                    DataTable Pids_with_FPS = dbQueryEngine.RetrieveTableData(QueryFPSPid);
                    if (Pids_with_FPS == null)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.FEATURE_FAILED, "FPS data extraction failed", FpsAtlFilePrefix);
                        return;
                    }
                    if (Pids_with_FPS.Rows.Count == 0)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NO_DATA, "FPS data missing", FpsAtlFilePrefix);
                        return;
                    }

                    // The inner join keeps a foreground row only if its private_data equals one of
                    // the FPS pids; the pid list is distinct, so each foreground row appears at
                    // most once. The duration filter is strict, so an interval of exactly
                    // min_time_ms_fgnd_app is dropped.
                    DataRow[] Fgnd_Pids_with_FPS = (from Fgnd_row in Fgnd_App_Data.AsEnumerable()
                                                   join Fps_pid in Pids_with_FPS.AsEnumerable()
                                                   on Fgnd_row.Field<string>("private_data") equals Fps_pid.Field<string>("pid")
                                                   select new { Fgnd_row, Fps_pid }
                                                   into q
                                                   where q.Fgnd_row.Field<long>("duration_millisecs") > min_time_ms_fgnd_app
                                                   select q.Fgnd_row).ToArray();

                    if (Fgnd_Pids_with_FPS.Count() == 0)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NO_DATA, "No Foregound data is available for corresponding applications that fps data is generated with minimum duration", FpsAtlFilePrefix);
                        return;
                    }

                    // Collapses all FPS rows that share a timestamp into one row with their summed
                    // value, keeping only timestamps whose sum is positive and whose largest
                    // private_data is above zero. The column is returned as FPS but read later as
                    // "fps", which DataTable resolves by case-insensitive name lookup.
                    string QueryFPS_Ts_Desc = string.Format(@"select measurement_time,
                                                                max(d.private_data) as Pid,
                                                                sum(case when i.input_description='{0}' then value else 0 end) FPS
	                                                            from inputs i inner join counters_double_time_data d on i.id_input=d.id_input and i.session_id=d.session_id 
	                                    where (i.input_description='{0}') and d.measurement_time is not null
                                        group by d.measurement_time
                                        having sum(case when i.input_description='{0}' then value else 0 end) > 0 
	                                    and max(d.private_data) > 0
                                        order by d.measurement_time asc", fps_metric_name);

                    DataTable FPS_Ts_Desc = dbQueryEngine.RetrieveTableData(QueryFPS_Ts_Desc);
                    
                    // Groups the signal metric the same way but does not filter out zero values,
                    // so every timestamp that has a signal sample is kept.
                    string QueryFPS_Signal_Ts_Desc = string.Format(@"select measurement_time,
                                                                    sum(case when i.input_description='{0}' then value else 0 end) as signal
	                                                                from inputs i inner join counters_double_time_data d
                                                                    on i.id_input=d.id_input and i.session_id=d.session_id
	                                                                where (i.input_description='{0}') and d.measurement_time is not null
	                                                                group by d.measurement_time
	                                                                order by d.measurement_time asc", signal_metric_name);

                    DataTable FPS_Signal_Ts_Desc = dbQueryEngine.RetrieveTableData(QueryFPS_Signal_Ts_Desc);
                    // Missing signal data is only reported; analysis continues, and each interval
                    // is then treated as one whole session.
                    if (FPS_Signal_Ts_Desc == null || FPS_Signal_Ts_Desc.Rows.Count == 0)
                    {
                         LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.NO_DATA, "No FPS Signal data is available for fps data", FpsAtlFilePrefix);
                    }

                    DataTable fps_sessions_resuts = BuildFpsTable(NumBins);
                    foreach (DataRow Fgnd_row in Fgnd_Pids_with_FPS)
                    {
                        // The interval covers start to start plus duration, and the Select filter
                        // below includes both bounds.
                        DateTime time_of_oc = Convert.ToDateTime(Fgnd_row["measurement_time"]);
                        uint duration_in_millisecs = Convert.ToUInt32(Fgnd_row["duration_millisecs"]);
                        DateTime measurement_end_time = time_of_oc.AddMilliseconds(duration_in_millisecs);
                        string where = string.Format("measurement_time >= '{0}' and measurement_time <= '{1}'", time_of_oc, measurement_end_time);
                        string sort = "measurement_time asc";
                        // Rows from each series are selected and sorted independently;
                        // detect_game_sessions later pairs them by array position, not by matching
                        // timestamps.
                        DataRow[] Fgnd_Fps_Data = FPS_Ts_Desc.Select(where, sort);
                        DataRow[] Fgnd_Fps_Signal_Data = null;
                        if (FPS_Signal_Ts_Desc != null)
                        {
                            Fgnd_Fps_Signal_Data = FPS_Signal_Ts_Desc.Select(where, sort);
                        }
                        detect_game_sessions(ref fps_sessions_resuts, Fgnd_row, Fgnd_Fps_Data, Fgnd_Fps_Signal_Data);
                    }
                    
                    //Logging results to ATL file
                    SystemGuidPrefix = null;
                    // The header prefix for each logged row is derived from the system GUID and
                    // set on the config before the table is written.
                    dbQueryEngine.GetV8RowHeader(options.SystemGuid, out SystemGuidPrefix);
                    logResultsConfig = new LogQueryResultsConfig();
                    logResultsConfig.Prefix = SystemGuidPrefix;
                    logResultsConfig.DirectoryPath = options.CollectorDataLocation;
                    logResultsConfig.FilenamePrefix = FpsAtlFilePrefix;
                    dbQueryEngine.logDataTableResults(logResultsConfig, fps_sessions_resuts);
                }
                catch (Exception ex)
                {
                    // Any exception from the steps above lands here, so no results file is written
                    // if it occurs before the final log call; this ATL entry uses the task ID as
                    // its prefix instead of the FPS file prefix.
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.FEATURE_FAILED, "Exception while running FPS analyzer task: " + ex.ToString(), ID);
                    options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running FPS Analyzer Task " + ex.ToString());
                }
                finally
                {
                    // Runs on every exit path, including the early returns that happen before the
                    // connection is opened.
                    dbQueryEngine.CloseDBConnection();
                }
        }

        /// <summary>
        /// Splits one foreground interval into alternating non-game and game segments using the
        /// signal series. j marks the last sample of the segment being built,
        /// start_of_active_session_idx marks its first, and timestamp_strt holds its start time.
        /// Each loop step advances j by at most one, so j never passes i and every j + 1 read stays
        /// within the array. With fewer than four signal samples the loop does not run, j stays 0,
        /// and nothing is emitted.
        /// </summary>
        private void detect_game_sessions(ref DataTable fps_reports, DataRow fgnd_data, DataRow[] fgnd_fps_data, DataRow[] fgnd_fps_signal_data)
        {
            Mode mode = Mode.NON_GAMEPHASE;            
            uint j = 0;           
            uint start_of_active_session_idx = 0;
            bool bStartSessionEval = false;

            // Without signal samples the whole interval becomes a single NON_GAMEPHASE session,
            // with its duration truncated to whole seconds; for example, 45,678 ms gives 45.
            if (fgnd_fps_signal_data == null || fgnd_fps_signal_data.Count() == 0)
            {
                BuildFpsSessions(ref fps_reports, mode, fgnd_data, Convert.ToDateTime(fgnd_data["measurement_time"]), Convert.ToInt32(fgnd_data["duration_millisecs"]) / 1000, fgnd_fps_data);
                return;
            }

            DateTime timestamp_strt = Convert.ToDateTime(fgnd_fps_signal_data[start_of_active_session_idx]["measurement_time"]);
            DateTime timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j]["measurement_time"]);
            int end_idx = fgnd_fps_signal_data.Length - 1;
            int end_idx_fps_data = fgnd_fps_data.Length - 1;
            double signal = 0.0;
            double fps_sample = 0.0;
            bStartSessionEval = true;

            // i runs from 1 to end_idx - 2; index 0 serves only as the initial segment start.
            for (int i = 1; i < (end_idx - 1); i++)
            {
                signal = Convert.ToDouble(fgnd_fps_signal_data[i]["signal"]);

                // FPS samples are paired with signal samples by index. Past the end of the FPS
                // rows the sample counts as 0, which always satisfies the FPS condition below.
                if (i < end_idx_fps_data)
                    fps_sample = Convert.ToDouble(fgnd_fps_data[i]["fps"]);
                else
                    fps_sample = 0.0;

                // In non-game mode, a game phase begins when three conditions hold: the signal
                // drops to game_phase_signal_detection or below; the sample
                // signal_lookahead_num_samples ahead is at or below
                // non_game_phase_signal_threshold, or the lookahead would reach the end; and the
                // FPS sample passes the optional threshold. With the defaults, a signal of 1.5
                // with 8.0 six samples later switches to game phase, while 1.5 followed by 15.0
                // only extends j.
                if (mode == Mode.NON_GAMEPHASE)
                {
                    if ((signal > non_game_phase_signal_threshold) && (!bStartSessionEval))
                    {
                        mode = Mode.NON_GAMEPHASE;
                        j++;
                        bStartSessionEval = true;
                    }
                    else if ((signal <= game_phase_signal_detection) && (bStartSessionEval) &&
                        (((end_idx <= (i + signal_lookahead_num_samples)) || (Convert.ToDouble(fgnd_fps_signal_data[i + signal_lookahead_num_samples]["signal"]) <= non_game_phase_signal_threshold)) &&
                        ((fps_sample <= 0) || (game_phase_fps_threshold <= 0) || (fps_sample <= game_phase_fps_threshold))))
                    {
                        // The non-game segment ending at j is emitted only if j is more than two
                        // samples past its start and the segment lasts more than
                        // min_game_session_duration_secs.
                        if ((start_of_active_session_idx + 2) < j)
                        {
                            timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j]["measurement_time"]);

                            if (timestamp_rt.Subtract(timestamp_strt).TotalSeconds > min_game_session_duration_secs)
                              BuildFpsSessions(ref fps_reports, mode, fgnd_data, timestamp_strt, (int)timestamp_rt.Subtract(timestamp_strt).TotalSeconds, fgnd_fps_data);
                        }

                        // The next segment starts at sample j + 1; j itself is not advanced here,
                        // so the following loop steps keep counting from it.
                        timestamp_strt = Convert.ToDateTime(fgnd_fps_signal_data[j + 1]["measurement_time"]);
                        timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j + 1]["measurement_time"]);
                        start_of_active_session_idx = j;
                        mode = Mode.GAMEPHASE;
                    }                
                    else 
                    {   // update end time
                        j++;
                    }                    
                }
                else if (mode == Mode.GAMEPHASE)
                {
                    // In game mode the phase continues while both the current signal and the
                    // lookahead sample stay at or below non_game_phase_signal_threshold; near the
                    // end, only the current signal is checked.
                    if ((signal <= non_game_phase_signal_threshold) && ((end_idx <= (i + signal_lookahead_num_samples)) ||
                        (Convert.ToDouble(fgnd_fps_signal_data[i + signal_lookahead_num_samples]["signal"]) <= non_game_phase_signal_threshold)))
                    {
                        j++;
                    }
                    else
                    {
                        // A signal above the threshold, now or at the lookahead sample, closes the
                        // game segment at j and emits it if it lasts more than the minimum; unlike
                        // the non-game close, no sample-count check applies here.
                        timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j]["measurement_time"]);

                        if (timestamp_rt.Subtract(timestamp_strt).TotalSeconds > min_game_session_duration_secs)
                            BuildFpsSessions(ref fps_reports, mode, fgnd_data, timestamp_strt, (int)timestamp_rt.Subtract(timestamp_strt).TotalSeconds, fgnd_fps_data);

                        mode = Mode.NON_GAMEPHASE;
                        timestamp_strt = Convert.ToDateTime(fgnd_fps_signal_data[j + 1]["measurement_time"]);
                        timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j + 1]["measurement_time"]);
                        j++;
                        // The new non-game segment's first index is the advanced j, which matches
                        // timestamp_strt read from the old j + 1.
                        start_of_active_session_idx = j;
                    }                    
                }
            }

            // Flushes whatever segment is still open when the loop ends, in its current mode,
            // under the same two-sample and minimum-duration checks.
            timestamp_rt = Convert.ToDateTime(fgnd_fps_signal_data[j]["measurement_time"]);

            if ((j >= (start_of_active_session_idx + 2)) && (timestamp_rt.Subtract(timestamp_strt).TotalSeconds > min_game_session_duration_secs))
                BuildFpsSessions(ref fps_reports, mode, fgnd_data, timestamp_strt, (int)timestamp_rt.Subtract(timestamp_strt).TotalSeconds, fgnd_fps_data);
        }
        
        
        /// <summary>
        /// Builds one result row for a segment. It copies process and display fields from the
        /// foreground row and gathers the FPS samples timestamped from start to start plus
        /// Totalseconds. If there are at least min_samples_to_log_session of them, it fills in the
        /// count, average, maximum and histogram and then adds the row.
        /// </summary>
        private void BuildFpsSessions(ref DataTable fps_reports, Mode FpsMode, DataRow fgnd_dat, DateTime start_session_ts, int Totalseconds, DataRow[] fgnd_fps_data)
        {
            DataRow fps_resultRows = fps_reports.NewRow();
            fps_resultRows["ts"] = start_session_ts.ToString("yyyy-MM-dd HH:mm:ss");
            fps_resultRows["duration"] = Totalseconds;
            fps_resultRows["pid"] = fgnd_dat["private_data"];
            fps_resultRows["proc_name"] = fgnd_dat["ForegroundAppName"];
            fps_resultRows["display"] = fgnd_dat["DisplayPixelSize"];
            fps_resultRows["window_width"] = fgnd_dat["Window_width"];
            fps_resultRows["window_height"] = fgnd_dat["Window_height"];
            fps_resultRows["desktopsize"] = fgnd_dat["DesktopSurfacePixel"];
            fps_resultRows["mode"] = FpsMode;
            fps_resultRows["nrs"] = 0;

            int[] bin_fps_count = new int[NumBins];
            int nr_samples = 0;
            double max_fps = 0.0;
            double sum = 0.0;
            // With the defaults, idx_incr is 10 / 5 - 1 = 1, which maps 10 fps to bin 1;
            // idx_bin_end is 190 / 5 + 1 = 39, the first bin past the in-range ones.
            int idx_incr = (lb_fps / BinSize) - 1;
            int idx_bin_end = (ub_fps - lb_fps) / BinSize + 1;

            DateTime end_session_ts = start_session_ts.AddSeconds((double)Totalseconds);
            // Uses the same inclusive bounds as the caller, but the end is start plus whole
            // seconds, so samples in the fractional second cut off the duration are left out.
            DataRow[] fps_fgnd_active_session = fgnd_fps_data.AsEnumerable().Where(r => (r.Field<DateTime>("measurement_time") >= start_session_ts && (r.Field<DateTime>("measurement_time") <= end_session_ts))).ToArray();

            nr_samples = fps_fgnd_active_session.Count();

            // With too few samples the row built above is discarded, not added.
            if (nr_samples < min_samples_to_log_session)
                return;

            for (int i = 0; i < nr_samples; i++)
            {
                double fps_cur = Convert.ToDouble(fps_fgnd_active_session[i]["fps"]);

                sum += fps_cur;

                if (max_fps < fps_cur)
                    max_fps = fps_cur;
                
                // Bin 0 holds 0 < fps < 10. In range, the index is the truncated fps / 5 - 1, so
                // 57.3 gives 11.46 - 1, which lands in bin 10 (55 to under 60), and 199.9 lands in
                // bin 38. Bins 39, 40 and 41 take 200–300, above 300 to 400, and above 400.
                // Samples at or below zero count toward the sum and average but go into no bin.
                if ((fps_cur > 0) && (fps_cur < lb_fps))
                    bin_fps_count[0]++;
                else if ((fps_cur >= lb_fps) && (fps_cur < ub_fps))
                    bin_fps_count[(int)((fps_cur / BinSize) - idx_incr)]++;
                else if ((fps_cur >= ub_fps) && (fps_cur <= 300))
                    bin_fps_count[idx_bin_end]++;
                else if ((fps_cur > 300) && (fps_cur <= 400))
                    bin_fps_count[idx_bin_end + 1]++;
                else if (fps_cur > 400)
                    bin_fps_count[idx_bin_end + 2]++;
            }

            // nr_samples is at least min_samples_to_log_session (3) here, so the division is never
            // by zero.
            float AvgFps = (float)sum / nr_samples;

            fps_resultRows["nrs"] = nr_samples;
            fps_resultRows["avg_fps"] = AvgFps;
            // Column names Bin_0 through Bin_{NumBins - 1} match those created by BuildFpsTable.
            for (int id = 0; id < NumBins; id++)
            {
                string colname = "Bin_" + id.ToString();
                fps_resultRows[colname] = bin_fps_count[id];
            }
            // max_fps starts at 0, so a session whose samples are all non-positive reports 0.
            fps_resultRows["max_val"] = max_fps;

            fps_reports.Rows.Add(fps_resultRows);
        }

        /// <summary>
        /// Defines the result schema; the bin columns sit between avg_fps and max_val in index
        /// order, and the written file follows this column order.
        /// </summary>
        private DataTable BuildFpsTable(int numBins)
        {
            DataTable fps_results = new DataTable();

            fps_results.Columns.Add("ts", typeof(string));
            fps_results.Columns.Add("duration", typeof(int));
            fps_results.Columns.Add("pid", typeof(int));
            fps_results.Columns.Add("proc_name", typeof(string));
            fps_results.Columns.Add("display", typeof(string));
            fps_results.Columns.Add("window_width", typeof(short));
            fps_results.Columns.Add("window_height", typeof(short));
            fps_results.Columns.Add("desktopsize", typeof(int));
            fps_results.Columns.Add("mode", typeof(short));
            fps_results.Columns.Add("nrs", typeof(short));
            fps_results.Columns.Add("avg_fps", typeof(float));

            for (int id = 0; id < numBins; id++)
            {
                string colname = "Bin_" + id.ToString();
                fps_results.Columns.Add(colname, typeof(short));
            }

            fps_results.Columns.Add("max_val", typeof(short));
                      
            return fps_results;
        }

        /// <summary>
        /// Copies thresholds from the policy only when both the policy and its FpsConfig exist.
        /// Three values are taken as given, while signal_lookahead_num_samples is accepted only
        /// when 0 or more and min_time_ms_fgnd_app only when positive; otherwise those fields keep
        /// their defaults.
        /// </summary>
        private void IntializeFpsConfig()
        {
            if ((PolicyManager.Instance.Policy != null) && (PolicyManager.Instance.Policy.FpsConfig != null))
            {
                non_game_phase_signal_threshold = PolicyManager.Instance.Policy.FpsConfig.non_game_phase_signal_threshold;
                game_phase_fps_threshold = PolicyManager.Instance.Policy.FpsConfig.game_phase_fps_threshold;

                if (PolicyManager.Instance.Policy.FpsConfig.signal_lookahead_num_samples >= 0)
                    signal_lookahead_num_samples = PolicyManager.Instance.Policy.FpsConfig.signal_lookahead_num_samples;

                game_phase_signal_detection = PolicyManager.Instance.Policy.FpsConfig.game_phase_signal_detection;

                if (PolicyManager.Instance.Policy.FpsConfig.min_time_ms_fgnd_app > 0)
                {
                    min_time_ms_fgnd_app = PolicyManager.Instance.Policy.FpsConfig.min_time_ms_fgnd_app;
                }
            }
        }
            
        
    }
}
