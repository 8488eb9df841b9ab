/*
 * Turns a time-ordered series of audio device session-state, battery AC/DC and session-end events
 * from a database into total seconds spent with each number of simultaneously active audio
 * streams, split between AC and DC power. Analyze runs one query that merges all three kinds of
 * event, then walks them in time order. As it walks, it keeps each device's last state in
 * _deviceList and one time accumulator per parallel-stream count in _streamList. Each event first
 * charges the time since the previous event to the current count under the current battery mode,
 * and only then changes the mode or the count. Counts whose rounded time is nonzero are written
 * out through DBQueryEngine, and failures or empty results are logged through the task instead.
 */
namespace AudioAnalyzer
{
    using AnalyzerTask;
    using Intel.SUR.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class AudioStream
    {
        /// <summary>
        /// Used as the file name prefix when the result table is logged.
        /// </summary>
        public const string AudioStreamFilePrefix = "V8_1_AUDIO_STREAM";

        /// <summary>
        /// Tag the query puts in the DEV_GUID column for battery rows, so the loop can tell them
        /// from device rows.
        /// </summary>
        public const string KeyBatteryState         = "AC_DC";
        /// <summary>
        /// Tag the query puts in DEV_GUID for session-down and close-time rows; these rows always
        /// carry state 0.
        /// </summary>
        public const string KeyStateEnd             = "STATE_END";
        public const string KeyMeasurementTime      = "MEASUREMENT_TIME";
        /// <summary>
        /// Column names here must match the aliases in the query, because the loop reads each row
        /// by these keys.
        /// </summary>
        public const string KeyDeviceGuid           = "DEV_GUID";
        public const string KeySessionState         = "DEV_SESSION_STATE";


        /// <summary>
        /// Last known state of one audio device, so repeated reports of the same state can be
        /// skipped.
        /// </summary>
        public class AudioDevicesRow 
        { 
            public string DeviceGuid;
            /// <summary>
            /// Starts at 0 for a new device, which is not a StateActive value, so a device's first
            /// report always counts as a change.
            /// </summary>
            public int SessionState;
        }

        /// <summary>
        /// Accumulator for one number of parallel streams; Ts marks where the interval now being
        /// measured began.
        /// </summary>
        public class AudioStreamsRow
        {
            public DateTime Ts;
            public int NumParallelStreams;
            public double DurationAC;
            public double DurationDC;
            /// <summary>
            /// Adds the seconds from Ts to ts to the DC or AC total and then moves Ts to ts. Under
            /// BatteryUnknown the time is dropped, but Ts still moves. Example: Ts 10:00:00, ts
            /// 10:00:30 in DC mode adds 30 to DurationDC. The return value is always 0.
            /// </summary>
            public int UpdateDuration(TypeBatteryMode batteryMode, DateTime ts)
            { 
                TimeSpan ts1 = ts.Subtract(Ts);
                if (batteryMode == TypeBatteryMode.BatteryDC)
                {
                    DurationDC += ts1.TotalSeconds;
                }
                else if (batteryMode == TypeBatteryMode.BatteryAC)
                {
                    DurationAC += ts1.TotalSeconds;
                }
                // Moving Ts in every mode keeps time that has already been charged, or
                // deliberately dropped, from being counted again at the next event.
                Ts = ts;
                return 0;
            }
        }

        /// <summary>
        /// Analyze adds to both lists and never clears them, and looks up entries by device GUID
        /// and by stream count.
        /// </summary>
        private List<AudioDevicesRow> _deviceList = new List<AudioDevicesRow>();
        private List<AudioStreamsRow> _streamList = new List<AudioStreamsRow>();

        public void Analyze(AnalyzerTaskExecutionOptions options, AudioAnalyzerTask task)
        {
            // Device rows pair a GUID value with a state value that share a session and timestamp.
            // Because of UNION, identical rows appear once, and all rows are sorted by time, which
            // the running totals below depend on.
            string sqlQuery =
            @"
                SELECT MEASUREMENT_TIME,DEV_GUID, DEV_SESSION_STATE
                FROM
                (
                SELECT
                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_GUID::' THEN A.VALUE END) AS DEV_GUID,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_SESSION_STATE::' THEN B.VALUE END) AS DEV_SESSION_STATE
                FROM
                    (
                        SELECT
                            I.SESSION_ID,
                            I.INPUT_DESCRIPTION,
                            S.MEASUREMENT_TIME,
                            S.VALUE
                        FROM INPUTS I
                        INNER JOIN COUNTERS_STRING_TIME_DATA  S
                        ON I.ID_INPUT = S.ID_INPUT AND I.SESSION_ID=S.SESSION_ID
                        WHERE (
                            I.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_GUID::'
                         )
                    )
                A INNER JOIN
                    (
                        SELECT
                            D.SESSION_ID,
                            D.INPUT_DESCRIPTION,
                            U.MEASUREMENT_TIME,
                            U.VALUE
                        FROM INPUTS D
                        INNER JOIN COUNTERS_ULL_TIME_DATA U
                        ON D.ID_INPUT = U.ID_INPUT AND D.SESSION_ID=U.SESSION_ID
                        WHERE (
                            D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_SESSION_STATE::'        
                        )
                    ) B

                ON A.MEASUREMENT_TIME=B.MEASUREMENT_TIME AND A.SESSION_ID=B.SESSION_ID
                GROUP BY A.MEASUREMENT_TIME, A.SESSION_ID
                )
                WHERE MEASUREMENT_TIME is not null
                AND DEV_GUID is not null 
                AND DEV_SESSION_STATE is not null 

                UNION

                SELECT CT.MEASUREMENT_TIME as MEASUREMENT_TIME, 
                    'AC_DC' AS DEV_GUID,
				    CT.VALUE AS DEV_SESSION_STATE
                FROM INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA CT
                ON II.ID_INPUT = CT.ID_INPUT and II.session_id = CT.session_id
                WHERE II.INPUT_DESCRIPTION='ACPI-BATTERY:::AC_DC::'

                UNION
                SELECT

			        UU.MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
                    0 AS DEV_SESSION_STATE

		        FROM
                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
		        ON II.ID_INPUT = UU.ID_INPUT 
				and II.session_id = UU.session_id
		        WHERE INPUT_DESCRIPTION='OS:::SSTATE_DOWN::' 

                UNION 
				select 
				    VALUE as MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
				    0 AS DEV_SESSION_STATE
				    from DB_META_DATA
				WHERE KEY = 'CLOSE_TIME_LOCAL' AND SESSION_ID < 1000

				ORDER BY MEASUREMENT_TIME ASC	

            ";

            DBQueryEngine dbQueryEngine = new DBQueryEngine();
            try
            {
                // Everything from the connection onward is inside the try, so an exception
                // anywhere is logged as a runtime failure and the connection is still closed in
                // finally.
                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                DataTable results = dbQueryEngine.RetrieveTableData(sqlQuery);
                if (results == null || !results.IsInitialized)
                {
                    // Failed to retrieve data
                    task.LogAtlMessage(
                        SvcLogger.LogLevel.Error,
                        SvcLogger.AtlErrorCodes.TaskFailedToRetrieveData,
                        "AudioStream: Failed to retrieve data",
                        "AudioStreamAnalyzerTask");
                    return;
                }
                if (results.Rows.Count <= 0)
                {
                    // No output
                    task.LogAtlMessage(
                        SvcLogger.LogLevel.Warning,
                        SvcLogger.AtlErrorCodes.TaskHasNoOutput,
                        "AudioStream: No output data",
                        "AudioStreamAnalyzerTask");
                    return;
                }

                // The initial value never survives: an out argument must be assigned by the callee
                // before GetV8RowHeader returns.
                string aux_prefix = AudioStreamFilePrefix;
                
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out aux_prefix, (char)1);
             
                // init
                DataTable resultStreams = new DataTable();
                // The output table has three columns in this order; the rows below fill them by
                // position.
                resultStreams.Columns.Add("NumParallelStreams",typeof(System.Int32));
                resultStreams.Columns.Add("DurationAC",typeof(System.Int32));
                resultStreams.Columns.Add("DurationDC",typeof(System.Int32));

                // Time is only counted once a battery row has set AC or DC; until then,
                // UpdateDuration drops the elapsed seconds.
                TypeBatteryMode currentBatteryMode	= TypeBatteryMode.BatteryUnknown;

                int currentNumOfStreams             = 0;
                // Index into _streamList of the count currently accruing time; -1 means no stream
                // is active and no interval is open.
                int streamRowIndex                  = -1;
                int deviceRowIndex;
                DateTime deviceTs;
                int deviceProgState;

                
                // Each row is one of three kinds: end of session, battery change, or device state
                // change. Every kind closes the open interval before changing anything.
                foreach (System.Data.DataRow currentRow in results.Rows)
                {
                    deviceRowIndex  = -1;

                    // The cast throws if the column is not a DateTime, and that ends the whole
                    // analysis in the catch block.
                    deviceTs = (DateTime)currentRow[KeyMeasurementTime];
                    
                    string thisDeviceGuid       = currentRow[KeyDeviceGuid].ToString();
                    deviceProgState             = System.Convert.ToInt32(currentRow[KeySessionState]);
                    
                    // A session end closes the open interval, then resets the mode so the time
                    // until the next battery row is not charged.
                    if (currentRow[KeyDeviceGuid].ToString().Equals(KeyStateEnd.ToString())) // this is "end trace" row
                    {
            			// revision of batter_mode: DC or AC
			            // End of battery state should be AC or DC record
                        if (streamRowIndex > -1) // this is not the first row in the trace
                        {
                            // update timediff acording to prev device event
                            _streamList[streamRowIndex].UpdateDuration(currentBatteryMode, deviceTs);
                        }
                        currentBatteryMode = TypeBatteryMode.BatteryUnknown;

                    }
			        
                    else if (currentRow[KeyDeviceGuid].ToString().Equals(KeyBatteryState.ToString())) // this is "battery state" row
                    {
                        // The elapsed time is charged under the old mode before the new mode is
                        // taken.
                        if (streamRowIndex > -1) // this is not the first row in the trace
                        {
                            // update timediff acording to prev device event
                            _streamList[streamRowIndex].UpdateDuration(currentBatteryMode, deviceTs);
                        }

                        // Battery values other than 0 or 1 leave the previous mode in force.
                        if(deviceProgState == (int)TypeBatteryMode.BatteryDC)
                        {
                            currentBatteryMode = TypeBatteryMode.BatteryDC;
                        }
                        else if(deviceProgState == (int)TypeBatteryMode.BatteryAC)
                        {
                            currentBatteryMode = TypeBatteryMode.BatteryAC;
                        }
                    }

                    else // this is regular audio device row
                    {
                        // set the requested device
                        deviceRowIndex = _deviceList.FindIndex(o => o.DeviceGuid == thisDeviceGuid);
                        // An unknown GUID gets a new entry; IndexOf on the just-added object
                        // returns its position, the last one in the list.
                        if (deviceRowIndex == -1)
                        {
                            AudioDevicesRow dr = new AudioDevicesRow();
                            dr.DeviceGuid = thisDeviceGuid;
                            dr.SessionState = 0;
                            _deviceList.Add(dr);
                            deviceRowIndex = _deviceList.IndexOf(dr);
                        }

                        // A repeated report of an unchanged state neither closes the interval nor
                        // changes the count.
                        if (_deviceList[deviceRowIndex].SessionState == deviceProgState)
                            // we already have this state. continue to next row.
                            continue;

                        _deviceList[deviceRowIndex].SessionState = deviceProgState;

                        // Becoming StateActive adds a stream; a change to any other state removes
                        // one, and the count never goes below zero.
                        if (deviceProgState == (int)TypeDeviceStates.StateActive) // device is now playing
                        {
                            currentNumOfStreams++;
                        }
                        else
                        {
                            if(currentNumOfStreams>0)
                                currentNumOfStreams--;
                        }

                        // if not the first row in trace.
                        if (streamRowIndex > -1)
                        {
                            // The time up to this event belongs to the count that was in effect
                            // before it.
                            _streamList[streamRowIndex].UpdateDuration(currentBatteryMode, deviceTs);
                        }

                        // no active devices, stream index doesn't play any role
                        if(currentNumOfStreams == 0)
                        {
                            // With no stream active there is no open interval, so the next event
                            // charges nothing.
                            streamRowIndex = -1;
                            continue;
                        }

                        // The new count reuses its accumulator if one exists, and a new interval
                        // starts at this event. Example: A on at 0 s, B on at 10 s, A off at 25 s,
                        // B off at 40 s, all in AC. The one-stream count gets 10 + 15 = 25 s and
                        // the two-stream count gets 15 s.
                        streamRowIndex = _streamList.FindIndex(o => o.NumParallelStreams == currentNumOfStreams);
                        if (streamRowIndex == -1)
                        {
                            AudioStreamsRow sr = new AudioStreamsRow();
                            sr.NumParallelStreams   = currentNumOfStreams;
                            sr.DurationAC           = 0;
                            sr.DurationDC           = 0;
                            sr.Ts                   = deviceTs;
                            _streamList.Add(sr);
                            streamRowIndex = _streamList.IndexOf(sr);
                        }
                        else
                        {
                            // Resetting Ts means the gap since this count last ran is not charged
                            // to it.
                            _streamList[streamRowIndex].Ts = deviceTs;
                        }

                    }
                }

                // Nothing was added if no device ever became active.
                if (_streamList.Count == 0)
                {
                    // No Device got audio out
                    task.LogAtlMessage(
                        SvcLogger.LogLevel.Warning,
                        SvcLogger.AtlErrorCodes.TaskHasNoOutput,
                        "AudioStream: No audio output data",
                        "AudioStreamAnalyzerTask");
                    return;
                }

                // move data to final consolidated table
                double durationAC;
                double durationDC;
                DataRow newRow;

                foreach (AudioStreamsRow i in _streamList)
                {
                    // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    durationAC = Math.Round(i.DurationAC);
                    durationDC = Math.Round(i.DurationDC);

                    // A count whose time all fell under an unknown battery mode rounds to zero on
                    // both sides and is left out.
                    if (durationAC == 0 && durationDC == 0) // only streams which played something
                        continue;
                    
                    newRow = resultStreams.NewRow();

                    newRow[0] = i.NumParallelStreams;
                    newRow[1] = durationAC;
                    newRow[2] = durationDC;
                    resultStreams.Rows.Add(newRow);
                }


                // Every count was dropped, which happens when its time all fell outside known AC
                // or DC periods.
                if (resultStreams.Rows.Count == 0)
                {
                    // Battery AC/DC mode unknown
                    task.LogAtlMessage(
                        SvcLogger.LogLevel.Warning,
                        SvcLogger.AtlErrorCodes.TaskHasNoOutput,
                        "AudioStream: Battery AC/DC mode unknown",
                        "AudioStreamAnalyzerTask");
                    return;
                }

                // Log to file as flat file data
                LogQueryResultsConfig logQueryResultsConfig = new LogQueryResultsConfig();
                // The header from GetV8RowHeader becomes the row prefix, and the constant becomes
                // the file name prefix.
                logQueryResultsConfig.Prefix = aux_prefix;
                logQueryResultsConfig.DirectoryPath = options.CollectorDataLocation;
                logQueryResultsConfig.FilenamePrefix = AudioStreamFilePrefix;
                dbQueryEngine.logDataTableResults(logQueryResultsConfig, resultStreams);
            }
            catch(Exception e)
            {
                task.LogAtlMessage(
                    SvcLogger.LogLevel.Error,
                    SvcLogger.AtlErrorCodes.TaskRuntimeFailure,
                    "Exception while running AudioStream analyzer task: " + e.Message,
                    "AudioStreamAnalyzerTask");    
            }
            finally
            {
                // Runs whether the analysis returned early, finished, or failed.
                if (dbQueryEngine != null)
                {
                    dbQueryEngine.CloseDBConnection();
                }            
            }
        }
    } // <-- end of AudioStreams

    /// <summary>
    /// The numbers must match the values the AC_DC counter records, since they are compared
    /// directly with the state column.
    /// </summary>
    public enum TypeBatteryMode
    {
        BatteryDC           = 0,
        BatteryAC           = 1,
        /// <summary>
        /// Not a counter value; it marks periods whose time is not counted.
        /// </summary>
        BatteryUnknown      = 2
    }

    public enum TypeDeviceStates
    {
        /// <summary>
        /// The only state the analysis checks; every other value counts as a stream stopping.
        /// </summary>
        StateActive     = 1,
        StateDisabled   = 2,
        StateNotPreset  = 3,
        StateUnplugged  = 4
    };
}
