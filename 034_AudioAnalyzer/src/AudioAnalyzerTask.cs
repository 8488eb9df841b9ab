/*
 * Computes how many seconds each audio device, and each audio format of each device, spent active
 * while the system ran on AC or on DC power, and writes the totals as V8.1 tables.
 * AudioAnalyzerTask.Execute runs the AudioDevices, AudioFormat and AudioStream analyzers in that
 * order, all with the same options. AudioDevices and AudioFormat each open the database and run
 * one query that merges device events, AC/DC readings and end markers into a single stream ordered
 * by time. Each then replays that stream: at every event it first credits the time since the
 * previous event to active entries under the current battery mode, then applies the event. Entries
 * that gathered time become output rows, which are logged through DBQueryEngine with a row header
 * fetched for the system GUID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;
using static Intel.SUR.Common.SvcLogger;

namespace AudioAnalyzer
{
    //audio device task
    public class AudioAnalyzerTask : AnalyzerTaskBase
   {
        /// <summary>
        /// Task identifier passed to the base class, and used as the source tag when Execute logs
        /// an exception.
        /// </summary>
        public const string ID = "AudioAnalyzerTask";
        /// <summary>
        /// Timestamp format for output rows: four-digit year, 24-hour clock, whole seconds, no time
        /// zone.
        /// </summary>
        public const string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The id is always ID; dependencies and the optional parameter string go to the base class
        /// unchanged.
        /// </summary>
        public AudioAnalyzerTask (List<string> dependencies, string paramString = null) : base( id: ID, dependencies: dependencies, paramString: paramString)
        {
        }

        /// <summary>
        /// Each analyzer is a new object, so its device list starts empty on every run.
        /// AudioDevices.Analyze and AudioFormat.Analyze catch and log their own exceptions, so a
        /// failure in one does not stop the next. The catch here only sees exceptions that escape
        /// those handlers, and it ends the run without the remaining analyzers.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                AudioDevices audioDevices = new AudioDevices ();
                audioDevices.Analyze (options, this);

                AudioFormat audioFormat = new AudioFormat ();
                audioFormat.Analyze (options, this);

                AudioStream audioStream = new AudioStream ();
                audioStream.Analyze(options, this);
            }
            catch (Exception e)
            {
                LogAtlMessage(LogLevel.LOG_LEVEL_ERROR, AtlErrorCodes.ATL_ERR_UNCATEGORIZED_ERROR, "Exception while running AudioAnalyzerTask: " + e.Message, ID);
            }
        }
    }

    /// <summary>
    /// Tracks active time per device GUID, split by battery mode. Analyze never clears the list, so
    /// a second Analyze on the same instance would continue from the earlier entries and totals.
    /// </summary>
    public class AudioDevices
    {
       /// <summary>
       /// One tracked device. FirstTs is when the device was first seen and is what the output
       /// reports. Ts is the timestamp of the last processed event, which is the start of the
       /// interval not yet credited. Only DeviceState 1 accrues time.
       /// </summary>
       public class AudioDevicesRow
        {
            public DateTime FirstTs;
            public DateTime Ts;
            public string DeviceGuid;
            public string DeviceName;
            public string DeviceJackSubtype;
            public int DeviceState;
            public double DurationAC;
            public double DurationDC;
        };
        /// <summary>
        /// Entries are kept in first-seen order, with at most one per GUID, because
        /// UpdateDeviceEntry adds a row only when no entry has that GUID.
        /// </summary>
        private List<AudioDevicesRow> _deviceList = new List<AudioDevicesRow>();
        /// <summary>
        /// Used as the output file name prefix; the row header prefix comes from GetV8RowHeader
        /// instead.
        /// </summary>
        public const string AudioDevicesFilePrefix = "V8_1_AUDIO_DEVICES";

        // V8.1 ULL table
        public const string KeyBatteryState = "AC_DC";
        /// <summary>
        /// Sentinel DEV_GUID values that the query puts on rows that are not device rows.
        /// KeyBatteryState marks an AC/DC reading whose value is in DEV_STATE. KeyStateEnd marks a
        /// sleep-down event or a session close time. A real device GUID equal to either would be
        /// handled as that marker.
        /// </summary>
        public const string KeyStateEnd = "STATE_END";

        // V8.1 STRING table
        public const string KeyMeasurementTime = "MEASUREMENT_TIME";
        /// <summary>
        /// Column names of the query result; they must match the aliases in the SQL SELECT.
        /// </summary>
        public const string KeyDeviceGuid = "DEV_GUID";
        public const string KeyFriendlyName = "DEV_NAME";
        public const string KeyJackSubtype = "DEV_JACK_SUBTYPE";
        public const string KeyDeviceState = "DEV_STATE";

        /// <summary>
        /// Substring patterns that reduce a friendly name to a vendor label. The first entry in
        /// list order that occurs in the name wins. Matching ignores case and looks for substrings,
        /// so a short entry can match inside a longer word; the trailing space in the last entry
        /// requires that space to follow it in the name.
        /// </summary>
        private string[] _vendorList = { "Dell", "BenQ", "Asus", "Acer", "HP", "Lenovo", "LG", "Sony", "Samsung", "Philips", "Viewsonic", "AOC", "zebronics", "MSI", "VIZIO", "TCL", "Sansui", "Kodak",
            "Oneplus", "Hisense", "Supersonic", "Redmi", "MI "};

        // Updates the time duration for all active devices with the specified ts
        public void UpdateDurationForAllActiveDevices(TypeBatteryMode batteryMode, DateTime ts)
        {
            // Credits the interval from each device's Ts to ts, but only for active devices, and
            // under the battery mode in effect during that interval. Example: with Ts at 10:00:00,
            // ts at 10:05:00, state 1 and mode AC, 300 is added to DurationAC. With BatteryUnknown
            // nothing is added, so time before the first AC/DC reading, or after an end marker, is
            // dropped.
            foreach (AudioDevicesRow device in _deviceList)
            {
                if (device.DeviceState == 1)
                {
                    if (batteryMode == TypeBatteryMode.BatteryDC)
                    {
                        device.DurationDC += (ts - device.Ts).TotalSeconds;
                    }
                    else if (batteryMode == TypeBatteryMode.BatteryAC)
                    {
                        device.DurationAC += (ts - device.Ts).TotalSeconds;
                    }
                }

                // Every device's Ts advances, inactive ones included, so a device that turns
                // active later counts from that event and not from an older one. This is why
                // callers must run this step before changing any state.
                device.Ts = ts;
            }
        }

        // Find the device guid in the device list and update its state, or add it when not found
        public void UpdateDeviceEntry(string guid, string name, string jack, int state, DateTime ts)
        {
            // Find the matching entry and if found, update it
            int index = _deviceList.FindIndex(o => o.DeviceGuid==guid);
            // GUIDs are compared with ordinal, case-sensitive equality, so GUID strings that
            // differ only in letter case become separate entries.
            if (index == -1)
            {
                // A new entry starts with zero durations. Its Ts is ts, matching the Ts that the
                // preceding UpdateDurationForAllActiveDevices call gave the existing entries.
                AudioDevicesRow row = new AudioDevicesRow();
                row.FirstTs = ts;
                row.Ts = ts;
                row.DeviceGuid = guid;
                row.DeviceName = name;
                row.DeviceJackSubtype = jack;
                row.DeviceState = state;
                row.DurationAC = 0;
                row.DurationDC = 0;
                _deviceList.Add(row);
            }
            else
            {
                // For a known device only the state changes; name and jack subtype keep their
                // first-seen values. Ts needs no update because the caller has just advanced it.
                _deviceList[index].DeviceState = state;
            }
        }

        // Main analyzer method
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, AudioAnalyzerTask task)
        {
            // Returns one row per event, ascending by time. The first branch pivots the string
            // inputs (GUID, name and jack subtype, with braces stripped) and the numeric device
            // state into one row per measurement time and session, using MAX(CASE ...) over the
            // grouped join. Rows lacking a GUID, jack subtype or state are dropped, but a null
            // name is kept. The other branches add AC/DC readings tagged 'AC_DC', plus sleep-down
            // events and close times of sessions below 1000, both tagged 'STATE_END'. UNION
            // removes exact duplicates. The ascending order is required because durations are
            // differences between consecutive events.
            const string query = @"
                SELECT MEASUREMENT_TIME,DEV_GUID,DEV_NAME,DEV_JACK_SUBTYPE,DEV_STATE
                FROM
                (
                SELECT
                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_GUID::' THEN REPLACE(REPLACE(A.VALUE,'{',''),'}','') END) AS DEV_GUID,
	                MAX(CASE WHEN A.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FRIENDLY_NAME::' THEN REPLACE(REPLACE(A.VALUE,'{',''),'}','') END) AS DEV_NAME,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_JACK_SUBTYPE::' THEN REPLACE(REPLACE(A.VALUE,'{',''),'}','') END) AS DEV_JACK_SUBTYPE,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_STATE::' THEN B.VALUE END) AS DEV_STATE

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
                            OR I.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FRIENDLY_NAME::'
                            OR I.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_JACK_SUBTYPE::'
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
                            D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_STATE::'
                        )
                    ) B

                ON A.MEASUREMENT_TIME=B.MEASUREMENT_TIME AND A.SESSION_ID=B.SESSION_ID
                GROUP BY A.MEASUREMENT_TIME, A.SESSION_ID
                )
                WHERE DEV_GUID is not NULL 
                AND DEV_JACK_SUBTYPE is not NULL
                AND DEV_STATE is not NULL

                UNION

                SELECT CT.MEASUREMENT_TIME as MEASUREMENT_TIME, 
                    'AC_DC' AS DEV_GUID,
				    'NA' AS DEV_NAME,
				    'NA' AS Dev_JACK_SUBTYPE,
				    CT.VALUE AS DEV_STATE
                FROM INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA CT
                ON II.ID_INPUT = CT.ID_INPUT and II.SESSION_ID = CT.SESSION_ID
                WHERE II.INPUT_DESCRIPTION='ACPI-BATTERY:::AC_DC::'

                UNION

                SELECT

			        UU.MEASUREMENT_TIME as MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
			        II.INPUT_DESCRIPTION AS DEV_NAME,
			        'NA' AS DEV_JACK_SUBTYPE,
			        0 AS DEV_STATE
		
		        FROM

                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
		        ON II.ID_INPUT = UU.ID_INPUT 
				and II.session_id = UU.session_id
		        WHERE INPUT_DESCRIPTION='OS:::SSTATE_DOWN::' 
				

	            UNION 
				select 
				     VALUE as MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
				    'NA' AS DEV_NAME,
				    'NA' AS DEV_JACK_SUBTYPE,
				    0 AS DEV_STATE
				    from DB_META_DATA
				WHERE KEY = 'CLOSE_TIME_LOCAL' AND SESSION_ID < 1000

				ORDER BY MEASUREMENT_TIME ASC	
            
            ";

            DBQueryEngine dbEngine = new DBQueryEngine();
            try
            {
                // Open the database connection
                dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Retrieve all rows for AC DC and device change
                DataTable resultDataTable = dbEngine.RetrieveTableData(query);
                // A null or uninitialized table is logged as a retrieval error; an empty result
                // below is only a warning.
                if (resultDataTable == null || !resultDataTable.IsInitialized)
                {
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_ERROR, AtlErrorCodes.ATL_ERR_DATA_RETRIEVAL_FAILED, "AudioDevices: Failed to retrieve data", "AudioDevicesAnalyzerTask");
                    return;
                }

                if (resultDataTable.Rows.Count <= 0)
                {
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioDevices: No output data", "AudioDevicesAnalyzerTask");
                    return;
                }

                // Get the V8.1 Row Header
                string prefix = AudioDevicesFilePrefix;
                // The row header for the system GUID comes back through the out argument and
                // becomes the Prefix of the logged output.
                dbEngine.GetV8RowHeader(options.SystemGuid, out prefix, '\u0001');

                // V 8.1 table header
                DataTable resultDataTableV81 = new DataTable();
                // Values are later stored into rows by position, so this column order must stay in
                // step with those index-based assignments. Durations are stored as ints, rounded
                // from the accumulated double seconds.
                resultDataTableV81.Columns.Add("Ts", typeof(string));
                resultDataTableV81.Columns.Add("DeviceGuid", typeof(string));
                resultDataTableV81.Columns.Add("VendorName", typeof(string));
                resultDataTableV81.Columns.Add("ConnectionTypeGuid", typeof(string));
                resultDataTableV81.Columns.Add("DurationAC", typeof(int));
                resultDataTableV81.Columns.Add("DurationDC", typeof(int));

                // Seed the duration tracking with the first ts
                TypeBatteryMode batteryMode = TypeBatteryMode.BatteryUnknown;
                // Go through the records
                foreach (DataRow row in resultDataTable.Rows)
                {
                    // Get the row data
                    DateTime ts = (DateTime) row[KeyMeasurementTime];
                    // The cast on the line above needs MEASUREMENT_TIME to arrive as a DateTime;
                    // any other type throws, and the outer catch then ends the analysis.
                    string deviceGuid = row[KeyDeviceGuid].ToString();
                    string jackSubtype = row[KeyJackSubtype].ToString();
                    int state = Convert.ToInt32(row[KeyDeviceState]);
                    // DBNull.ToString returns an empty string, so a null DEV_NAME becomes empty
                    // and is labelled Unknown below.
                    string name = row[KeyFriendlyName]?.ToString() ?? string.Empty;

                    // End time
                    if (row[KeyDeviceGuid].ToString().Equals(KeyStateEnd.ToString()))
                    {
                        // End marker: close out the current interval, then forget the battery
                        // mode. Time after a sleep or a session end is not counted until a new
                        // AC/DC reading arrives.
                        UpdateDurationForAllActiveDevices(batteryMode, ts);
                        batteryMode = TypeBatteryMode.BatteryUnknown;
                    }
                    // Battery state change
                    else if (row[KeyDeviceGuid].ToString().Equals(KeyBatteryState.ToString()))
                    {
                        // The interval is credited under the old mode before switching. A value
                        // that matches neither BatteryDC nor BatteryAC leaves the mode unchanged.
                        UpdateDurationForAllActiveDevices(batteryMode, ts);
                        if (state == (int)TypeBatteryMode.BatteryDC)
                        {
                            batteryMode = TypeBatteryMode.BatteryDC;
                        }
                        else if (state == (int)TypeBatteryMode.BatteryAC)
                        {
                            batteryMode = TypeBatteryMode.BatteryAC;
                        }
                    }
                    else 
                    {
                        // Device event. The friendly name becomes a vendor label: Unknown when
                        // empty, Other when no pattern matches. Because UpdateDeviceEntry keeps
                        // the first name, only the label from a device's first event is stored.
                        // Durations are credited before the entry is updated, so the interval up
                        // to this event counts under the device's previous state.
                        if (string.IsNullOrEmpty(name))
                        {
                            name = "Unknown";
                        }else
                        {
                            bool found = false;
                            foreach (string vendorName in _vendorList)
                            {
                                // CurrentCultureIgnoreCase makes the result depend on the casing
                                // rules of the current culture.
                                int index = name.IndexOf(vendorName, StringComparison.CurrentCultureIgnoreCase);
                                if (index >= 0)
                                {
                                    name = vendorName;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                name = "Other";
                            }
                        }


                        // Update the duration on all active devices
                        UpdateDurationForAllActiveDevices(batteryMode, ts);
                        // Update or add the device to the list
                        UpdateDeviceEntry(deviceGuid, name, jackSubtype, state, ts);

                    }
                }

                // All done on the list
                if (_deviceList.Count == 0)
                {
                    // Reached when the result held only battery and end-marker rows.
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioDevices: No audio output data", "AudioDevicesAnalyzerTask");
                    return;
                }

                // Go through each device
                foreach (var device in _deviceList)
                {
                    // Get the seconds in AC and DC mode as int
                    int durationAC = (int)Math.Round(device.DurationAC);
                    // Math.Round uses banker's rounding, so 2.5 seconds becomes 2 and 3.5 becomes
                    // 4. A device whose two totals both round to zero gets no row; one example is
                    // a device that was active only while the mode was unknown.
                    int durationDC = (int)Math.Round(device.DurationDC);
                    if (durationAC == 0 && durationDC == 0)
                    {
                        continue;
                    }

                    // Add a row for the V8.1 table
                    DataRow dataRowV81 = resultDataTableV81.NewRow();
                    // The output reports the time the device was first seen, not its last event.
                    dataRowV81[0] = device.FirstTs.ToString(AudioAnalyzerTask.DATETIME_FORMAT_ATL);
                    dataRowV81[1] = device.DeviceGuid;
                    dataRowV81[2] = device.DeviceName;
                    dataRowV81[3] = device.DeviceJackSubtype;
                    dataRowV81[4] = durationAC;
                    dataRowV81[5] = durationDC;
                    resultDataTableV81.Rows.Add(dataRowV81);
                }

                // Devices existed but none gathered AC or DC time, for example when no AC/DC
                // reading came before their active periods.
                if (resultDataTableV81.Rows.Count == 0)
                {
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioDevices: Battery AC/DC mode unknown", "AudioDevicesAnalyzerTask");
                    return;
                }

                // Log the results        
                LogQueryResultsConfig logResultsConfigV81 = new LogQueryResultsConfig ();
                // Prefix is the header from GetV8RowHeader; FilenamePrefix is the fixed constant.
                logResultsConfigV81.Prefix = prefix;
                logResultsConfigV81.DirectoryPath = options.CollectorDataLocation;
                logResultsConfigV81.FilenamePrefix = AudioDevicesFilePrefix;

                dbEngine.logDataTableResults(logResultsConfigV81, resultDataTableV81);
            }
            catch (Exception e)
            {
                // An exception thrown before the final log call means no table is written for this
                // analyzer.
                task.LogAtlMessage(LogLevel.LOG_LEVEL_ERROR, AtlErrorCodes.ATL_ERR_UNCATEGORIZED_ERROR, "Exception while running AudioDevices analyzer task: " + e.Message , "AudioDevicesAnalyzerTask");
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so the
                // connection opened there is always closed.
                dbEngine?.CloseDBConnection();
            }
        }
   }


    /// <summary>
    /// Tracks active time per distinct combination of GUID, channels, sampling rate and bits per
    /// sample, split by battery mode. At most one entry per GUID is marked current at a time, and
    /// only current entries accrue time. As in AudioDevices, the list is never cleared between
    /// Analyze calls.
    /// </summary>
    public class AudioFormat
    {
        /// <summary>
        /// One format of one device. IsCurrentDeviceFormat marks the format the device last
        /// reported while active. Ts is the start of the uncredited interval, and it is only kept
        /// up to date while the entry is current.
        /// </summary>
        public class AudioFormatRow
        {
            public DateTime FirstTs;
            public DateTime Ts;
            public string DeviceGuid;
            public int DeviceChannel;
            public int DeviceSamplingRate;
            public int DeviceBitsPerSample;
            public int DeviceState;
            public double DurationAC;
            public double DurationDC;
            public bool IsCurrentDeviceFormat;

            // Updates the duration AC or DC if the device is Active
            public int UpdateDuration(TypeBatteryMode batteryMode, DateTime ts)
            {
                // Same crediting rule as AudioDevices: only state 1 accrues time, BatteryUnknown
                // adds nothing, and Ts always advances. The return value is always 0, and callers
                // ignore it.
                if (DeviceState == 1)
                {
                    TimeSpan tsDuration = ts.Subtract(Ts);
                    if (batteryMode == TypeBatteryMode.BatteryDC)
                    {
                        DurationDC += tsDuration.TotalSeconds;
                    }
                    else if (batteryMode == TypeBatteryMode.BatteryAC)
                    {
                        DurationAC += tsDuration.TotalSeconds;
                    }
                }

                // Update the time for next iteration
                Ts = ts;
                return 0;
            }

        };
        /// <summary>
        /// Entries are kept in creation order; a GUID may own several, one per format seen.
        /// </summary>
        private List<AudioFormatRow> _deviceList = new List<AudioFormatRow>();
        public const string AudioFormatFilePrefix = "V8_1_AUDIO_FORMAT";

        // V8.1 Table names
        public const string KeyBatteryState = "AC_DC";
        /// <summary>
        /// Same sentinel GUIDs as AudioDevices, but here an AC/DC reading carries its value in the
        /// DEV_CHAN column.
        /// </summary>
        public const string KeyStateEnd = "STATE_END";

        // V8.1 Column names
        public const string KeyMeasurementTime = "MEASUREMENT_TIME";
        /// <summary>
        /// Result column aliases from the SQL below; KeyChannel, KeySamplingRate and
        /// KeyBitsPerSample hold the format fields.
        /// </summary>
        public const string KeyDeviceGuid = "DEV_GUID";
        public const string KeyChannel = "DEV_CHAN";
        public const string KeySamplingRate = "DEV_SR";
        public const string KeyBitsPerSample = "DEV_BPS";
        public const string KeyDeviceState = "DEV_STATE";

        // Updates the time duration for all current device formats with the specified ts
        public void UpdateDurationForAllDevices(TypeBatteryMode batteryMode, DateTime ts)
        {
            // Walks only the entries flagged current, starting each search just past the previous
            // hit. FindIndex accepts a start index equal to Count and then returns -1, which ends
            // the loop. Entries that are not current keep a stale Ts, which
            // UpdateCurrentDeviceInfo resets when they become current again.
            int firstIndex = 0;
            // Find all current device formats
            while (true)
            {
                int index = _deviceList.FindIndex(firstIndex, o => o.IsCurrentDeviceFormat);
                if (index == -1)
                {
                    return;
                }

                _deviceList[index].UpdateDuration(batteryMode, ts);
                firstIndex = index+1;
            }
        }

        // Find the device guid in the device list and update it to be the current format
        public void UpdateCurrentDeviceInfo(string guid, int channel, int sr, int bps, int state, DateTime ts)
        {
            // Clear the current format marker for this device guid
            bool found = false;
            // Every entry for this GUID loses its current flag and takes the new state, so an
            // earlier format stops accruing. The entry whose format matches becomes current only
            // when state is 1, and its Ts restarts at ts so the time it spent non-current is not
            // credited. Example: an active device moves from 2 channels to 6; the 2-channel entry
            // is cleared, and a new 6-channel entry is created as current.
            foreach (var device in _deviceList)
            {
                if (device.DeviceGuid.Equals(guid))
                {
                    device.IsCurrentDeviceFormat = false;
                    device.DeviceState = state;
                    if (device.DeviceChannel==channel && device.DeviceSamplingRate==sr && device.DeviceBitsPerSample==bps)
                    {
                        if (state == 1)
                        {
                            device.IsCurrentDeviceFormat = true;
                            device.Ts = ts;
                        }
                        // found is set for a matching format whatever the state, so an inactive
                        // report of a known format adds no duplicate entry.
                        found = true;
                    }
                }
            }

            // Add a new entry for this device
            if (!found)
            {
                // New format entry; it is current only when reported active.
                AudioFormatRow row = new AudioFormatRow();
                row.FirstTs = ts;
                row.Ts = ts;
                row.DeviceGuid = guid;
                row.DeviceChannel = channel;
                row.DeviceSamplingRate = sr;
                row.DeviceBitsPerSample = bps;
                row.DeviceState = state;
                row.DurationAC = 0;
                row.DurationDC = 0;
                if (state == 1)
                {
                    row.IsCurrentDeviceFormat = true;
                }else
                {
                    row.IsCurrentDeviceFormat = false;
                }
                _deviceList.Add(row);
            }
        }

        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, AudioAnalyzerTask task)
        {
            // Same shape as the AudioDevices query. It pivots the GUID string with channels, bits
            // per sample, sampling rate and state, and keeps only rows where all of them are
            // present. AC/DC rows put the reading in DEV_CHAN with zeros elsewhere, and STATE_END
            // rows are all zeros. Rows are ordered by time so that consecutive differences give
            // durations.
            const string query = @"
                SELECT MEASUREMENT_TIME,DEV_GUID, DEV_CHAN, DEV_BPS, DEV_SR, DEV_STATE
                FROM
                (
                SELECT
                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_GUID::' THEN REPLACE(REPLACE(A.VALUE,'{',''),'}','') END) AS DEV_GUID,
	                MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_CHANNELS::' THEN B.VALUE END) AS DEV_CHAN,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_BITSPERSAMPLE::' THEN B.VALUE END) AS DEV_BPS,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_SAMPLINGRATE::' THEN B.VALUE END) AS DEV_SR,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_STATE::' THEN B.VALUE END) AS DEV_STATE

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
                            D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_CHANNELS::'
                            OR D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_SAMPLINGRATE::'
                            OR D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_FORMAT_BITSPERSAMPLE::'
                            OR D.INPUT_DESCRIPTION='AUDIODEVICE:::DEVICE_STATE::'
                            )
                    ) B

                ON A.MEASUREMENT_TIME=B.MEASUREMENT_TIME AND A.SESSION_ID=B.SESSION_ID
                GROUP BY A.MEASUREMENT_TIME, A.SESSION_ID
                )
                WHERE MEASUREMENT_TIME is not null
                AND DEV_GUID is not null 
                AND DEV_CHAN is not null 
                AND DEV_BPS is not null 
                AND DEV_SR is not null 
                AND DEV_STATE is not null 

                UNION

                SELECT CT.MEASUREMENT_TIME as MEASUREMENT_TIME, 
                    'AC_DC' AS DEV_GUID,
				    CT.VALUE AS DEV_CHAN,
				    0 AS DEV_BPS,
                    0 AS DEV_SR,
                    0 AS DEV_STATE
                FROM INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA CT
                ON II.ID_INPUT = CT.ID_INPUT and II.session_id = CT.session_id
                WHERE II.INPUT_DESCRIPTION='ACPI-BATTERY:::AC_DC::'

                UNION
                SELECT

			        UU.MEASUREMENT_TIME as MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
                    0 AS DEV_CHAN,
				    0 AS DEV_BPS,
                    0 AS DEV_SR,
                    0 AS DEV_STATE

		        FROM

                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
		        ON II.ID_INPUT = UU.ID_INPUT 
				and II.session_id = UU.session_id
		        WHERE INPUT_DESCRIPTION='OS:::SSTATE_DOWN::' 

	            UNION 
				select 
				    VALUE as MEASUREMENT_TIME,
                    'STATE_END' AS DEV_GUID,
                    0 AS DEV_CHAN,
				    0 AS DEV_BPS,
                    0 AS DEV_SR,
                    0 AS DEV_STATE
				    from DB_META_DATA
				WHERE KEY = 'CLOSE_TIME_LOCAL' AND SESSION_ID < 1000

				ORDER BY MEASUREMENT_TIME ASC	

            ";

            DBQueryEngine dbEngine = new DBQueryEngine();
            try
            {
                // Open the database connection
                dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Retrieve all rows for AC DC and device change
                DataTable resultDataTable = dbEngine.RetrieveTableData(query);
                if (resultDataTable == null || !resultDataTable.IsInitialized)
                {
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_ERROR, AtlErrorCodes.ATL_ERR_DATA_RETRIEVAL_FAILED, "AudioFormat: Failed to retrieve data", "AudioFormatAnalyzerTask");
                    return;
                }

                if (resultDataTable.Rows.Count <= 0)
                {
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioFormat: No output data", "AudioFormatAnalyzerTask");
                    return;
                }

                // Get the V8.1 Row Header
                string prefix = AudioFormatFilePrefix;
                dbEngine.GetV8RowHeader(options.SystemGuid, out prefix, '\u0001');

                // V8.1 table header
                DataTable resultDataTableV81 = new DataTable();
                // Columns are filled by index later, so this order must stay in step with those
                // assignments.
                resultDataTableV81.Columns.Add("Ts", typeof(string));
                resultDataTableV81.Columns.Add("DeviceGuid", typeof(string));
                resultDataTableV81.Columns.Add("DeviceChannel", typeof(int));
                resultDataTableV81.Columns.Add("DeviceSamplingRate", typeof(int));
                resultDataTableV81.Columns.Add("DeviceBitsPerSample", typeof(int));
                resultDataTableV81.Columns.Add("DurationAC", typeof(int));
                resultDataTableV81.Columns.Add("DurationDC", typeof(int));

                // Seed the duration tracking with the first ts
                TypeBatteryMode batteryMode = TypeBatteryMode.BatteryUnknown;
                // Go through the records
                foreach (DataRow row in resultDataTable.Rows)
                {
                    // Get the row data
                    DateTime ts = (DateTime) row[KeyMeasurementTime];
                    // On AC/DC rows the reading arrives in DEV_CHAN, so devChannel doubles as the
                    // battery value there.
                    string guid = row[KeyDeviceGuid].ToString();
                    int devChannel = Convert.ToInt32(row[KeyChannel]);
                    int devSr = Convert.ToInt32(row[KeySamplingRate]);
                    int devBps = Convert.ToInt32(row[KeyBitsPerSample]);
                    // The format fields are converted on every row, including marker rows, where
                    // the query supplies zeros.
                    int devState = Convert.ToInt32(row[KeyDeviceState]);

                    // End time
                    if (row[KeyDeviceGuid].ToString().Equals(KeyStateEnd.ToString()))
                    {
                        // End marker: credit the open interval for current formats, then drop the
                        // battery mode until the next AC/DC reading.
                        UpdateDurationForAllDevices(batteryMode, ts);
                        batteryMode = TypeBatteryMode.BatteryUnknown;
                    }
                    // Battery state change
                    else if (row[KeyDeviceGuid].ToString().Equals(KeyBatteryState.ToString()))
                    {
                        // Time is credited under the old mode first. Values other than BatteryDC
                        // and BatteryAC keep the current mode.
                        UpdateDurationForAllDevices(batteryMode, ts);
                        if (devChannel == (int)TypeBatteryMode.BatteryDC)
                        {
                            batteryMode = TypeBatteryMode.BatteryDC;
                        }
                        else if (devChannel == (int)TypeBatteryMode.BatteryAC)
                        {
                            batteryMode = TypeBatteryMode.BatteryAC;
                        }
                    }
                    else // Device format change
                    {
                        // Update the duration on all active devices
                        UpdateDurationForAllDevices(batteryMode, ts);
                        // Update or add the device to the list
                        UpdateCurrentDeviceInfo(guid, devChannel, devSr, devBps, devState, ts);
                    }
                }

                // All done on the list
                if (_deviceList.Count == 0)
                {
                    // Reached when the result held only marker rows.
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioFormat: No audio output data", "AudioFormatAnalyzerTask");
                    return;
                }

                // Go through each device format
                foreach (var deviceItem in _deviceList)
                {
                    // Get the seconds in AC and DC mode as int
                    int durationAC = (int)Math.Round(deviceItem.DurationAC);
                    // Banker's rounding, as in AudioDevices; the sum decides whether the entry has
                    // any credited time.
                    int durationDC = (int)Math.Round(deviceItem.DurationDC);
                    int duration = durationAC + durationDC;

                    // Do not add a record for an empty format or one without any active duration
                    if (!(deviceItem.DeviceChannel != 0 && deviceItem.DeviceSamplingRate != 0 && deviceItem.DeviceBitsPerSample != 0) || duration == 0)
                    {
                        // An entry with a zero channel count, sampling rate or bits per sample is
                        // dropped even if it gathered time, as is one whose rounded totals sum to
                        // 0.
                        continue;
                    }

                    // Add a row for the V8.1 table
                    DataRow dataRowV81 = resultDataTableV81.NewRow();
                    // FirstTs is when this format was first seen for the device.
                    dataRowV81[0] = deviceItem.FirstTs.ToString(AudioAnalyzerTask.DATETIME_FORMAT_ATL);
                    dataRowV81[1] = deviceItem.DeviceGuid;
                    dataRowV81[2] = deviceItem.DeviceChannel;
                    dataRowV81[3] = deviceItem.DeviceSamplingRate;
                    dataRowV81[4] = deviceItem.DeviceBitsPerSample;
                    dataRowV81[5] = durationAC;
                    dataRowV81[6] = durationDC;
                    resultDataTableV81.Rows.Add(dataRowV81);
                }

                // No data was collected
                if (resultDataTableV81.Rows.Count == 0)
                {
                    // Formats existed, but none of them produced an output row.
                    task.LogAtlMessage(LogLevel.LOG_LEVEL_WARN, AtlErrorCodes.ATL_ERR_DATA_INCOMPLETE, "AudioFormat: Battery AC/DC mode unknown", "AudioFormatAnalyzerTask");
                    return;
                }

                // Log the results        
                LogQueryResultsConfig logResultsConfigV81 = new LogQueryResultsConfig ();
                // Prefix is the header from GetV8RowHeader; FilenamePrefix is the fixed constant.
                logResultsConfigV81.Prefix = prefix;
                logResultsConfigV81.DirectoryPath = options.CollectorDataLocation;
                logResultsConfigV81.FilenamePrefix = AudioFormatFilePrefix;

                dbEngine.logDataTableResults(logResultsConfigV81, resultDataTableV81);
            }
            catch (Exception e)
            {
                // An exception thrown before the final log call leaves this table unwritten.
                task.LogAtlMessage(LogLevel.LOG_LEVEL_ERROR, AtlErrorCodes.ATL_ERR_UNCATEGORIZED_ERROR, "Exception while running AudioFormat analyzer Task: " + e.Message , "AudioFormatAnalyzerTask");
            }
            finally
            {
                // Closes the connection on every path, including the early returns.
                dbEngine?.CloseDBConnection();
            }
        }
   }

}
