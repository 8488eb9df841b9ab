/*
 * Reads binary display-control API events from ETL trace files in the collector data folder,
 * unpacks each fixed-layout payload into per-parameter rows, and turns them into per-API call
 * counts over fixed time windows that are written out as an analyzer result table.
 * CapiEtlAnalyzerTask.Execute creates a CAPIEvents and calls Analyze. Analyze opens the database,
 * reads the window bounds and the policy setting, and feeds each event payload to ParseCAPIEvent.
 * ParseCAPIEvent appends rows to the instance's _capiPropsList and tags the rows from one event
 * with a shared value of a static instance counter. Once all files are read, Analyze keeps one row
 * per instance, counts rows by API name in each window, adds event-loss flags and hands the table
 * to the database engine for output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using Intel.SUR.Common;
using AnalyzerTask;
using static Intel.SUR.Common.SvcLogger;

namespace CapiEtlAnalyzer
{
    /// <summary>
    /// One decoded parameter of one API call event, or a single parameter-less row when the call
    /// has no parameters; the instance id links rows that came from the same event.
    /// </summary>
    public class CapiPropsRow
    {
        public System.DateTime Ts;
        public int ApiInstanceId;
        public String ApiName;
        public Int64 ReturnValue;
        public String ParamName;
        public CapiETLParamTypes ParamType;
        public String ParamValue;

        /// <summary>
        /// The value arrives already formatted as text, so only the type code is narrowed here: all
        /// four integer widths share ETLInt64, ValueString becomes ETLString, and any other code,
        /// including InvalidVal for parameter-less calls, becomes InvalidVal.
        /// </summary>
        public CapiPropsRow(int instance, string apiName, string paramName, CapiParamTypes paramType, string value, long returnValue, DateTime ts)
        {
            Ts = ts;
            ApiInstanceId = instance;
            ApiName = apiName;
            ReturnValue = returnValue;
            ParamName = paramName;
            ParamValue = value;
            switch (paramType)
            {
                case CapiParamTypes.CapiParamInt32:
                case CapiParamTypes.CapiParamInt64:
                case CapiParamTypes.CapiParamUint32:
                case CapiParamTypes.CapiParamUint64:
                    ParamType = CapiETLParamTypes.ETLInt64;
                    break;
                case CapiParamTypes.CapiParamDouble:
                    ParamType = CapiETLParamTypes.ETLDouble;
                    break;
                case CapiParamTypes.CapiParamValueString:
                    ParamType = CapiETLParamTypes.ETLString;
                    break;
                default:
                    ParamType = CapiETLParamTypes.InvalidVal;
                    break;

            }
        }
    }

    /// <summary>
    /// Number of calls to one API name inside the aggregation window that starts at Ts.
    /// </summary>
    public class CapiAggrApiRow
    {
        public System.DateTime Ts;
        public String ApiName;
        public int ApiFrequency;

        public CapiAggrApiRow(string apiName, int apifrequency, DateTime ts)
        {
            Ts = ts;
            ApiName = apiName;
            ApiFrequency = apifrequency;
        }
    }

    /// <summary>
    /// Storage categories that the per-parameter type codes collapse into.
    /// </summary>
    public enum CapiETLParamTypes : short
    {
        ETLInt64 = (short)0,
        ETLDouble = (short)1,
        ETLString = (short)2,
        InvalidVal = (short)-1
    }

    /// <summary>
    /// Type codes as read from the type byte of a parameter slot; a NameString slot is followed by
    /// a slot whose name bytes hold the string value.
    /// </summary>
    public enum CapiParamTypes : short
    {
        InvalidVal = (short)-1,
        CapiParamInt32 = (short)0,
        CapiParamInt64 = (short)1,
        CapiParamUint32 = (short)2,
        CapiParamUint64 = (short)3,
        CapiParamDouble = (short)4,
        CapiParamNameString = (short)5,
        CapiParamValueString = (short)6
    }

    /// <summary>
    /// Payload layout: byte 0 is the version, bytes 1–58 the API name, byte 59 the parameter count,
    /// bytes 60–63 the return value, and parameter slots of 64 bytes each start at byte 64. Within
    /// a slot, bytes 0–54 hold the name, byte 55 the type and bytes 56–63 the value, so MaxBlobSize
    /// 576 is 64 + 8 × 64.
    /// </summary>
    public enum Constants
    {
        MaxParams = 8,
        MaxBlobSize = 576,
        EventVersion1 = 16,
        FixedEventPayloadSize = 64,
        VarEventPayloadSize = 64,
        ApiNameSize = 58,
        ParamNameSize = 55,
        ParamValueSize = 8,
        ApiNameOffset = 1,
        ParamCountOffset = 59,
        RetvalOffset = 60,
        ParamTypeOffset = 55,
        ParamValueOffset = 56,
        MaxRows = 36000,
        MaxEtlFileSize = 4198400,
        MaxAnalyzePeriodMins = 1440
    }

    /// <summary>
    /// Analyzer task entry point registered under ID; all of the work is delegated to CAPIEvents.
    /// </summary>
    public class CapiEtlAnalyzerTask : AnalyzerTaskBase
    {
        // The unique task ID
        public const string ID = "CapiEtlAnalyzerTask";
        /// <summary>
        /// Format for the UTC timestamp column of the output table.
        /// </summary>
        public const string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";

        public CapiEtlAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {

        }

        /// <summary>
        /// Any exception that escapes analysis is logged here, so Execute itself returns normally.
        /// </summary>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            try
            {

                // A fresh CAPIEvents per run, so its row lists start empty.
                CAPIEvents CAPIAnalyzer = new CAPIEvents();
                CAPIAnalyzer.Analyze(options, this);
            }
            catch (Exception e)
            {
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ATL_EINTERNAL, "Exception while running CapiEtlAnalyzerTask: " + e.Message, ID);
            }

        }
    }
    /// <summary>
    /// Holds the working lists for one analysis run, filled in order: parsed parameter rows, then
    /// one row per call, then counts per window.
    /// </summary>
    public class CAPIEvents
    {

        /// <summary>
        /// Used as the output file name prefix and as the placeholder row header until the database
        /// supplies one.
        /// </summary>
        public const String CapiEventsFilePrefix = "V8_1_DISPLAY_CTRL_API";
        // Stores all the retrieved property events.
        private List<CapiPropsRow> _capiPropsList = new List<CapiPropsRow>();
        /// <summary>
        /// Deduplicated copy of _capiPropsList with one row per API instance, built after all files
        /// are parsed.
        /// </summary>
        private List<CapiPropsRow> _capiApiList = new List<CapiPropsRow>();
        /// <summary>
        /// Per-window, per-API counts that become the rows of the output table.
        /// </summary>
        private List<CapiAggrApiRow> _capiAggrApiList = new List<CapiAggrApiRow>();
        /// <summary>
        /// Receives the aggregation length chosen by GetConfigValues; Analyze reads it afterwards.
        /// </summary>
        internal CapiConfig capiConfig = new CapiConfig();

        // Defaults
        private int DefaultApiAggrDurationMins = 60;

        public CAPIEvents()
        {
        }

        /// <summary>
        /// Incremented once for each event that passes the header checks, so all rows from one
        /// event share a value; starting at -1 makes the first event instance 0. Being static, it
        /// is shared by every CAPIEvents object.
        /// </summary>
        private static int _currentApiInstance = -1;
        /// <summary>
        /// Return codes that Analyze counts separately to set distinct event-loss bits; 0 means
        /// every slot parsed.
        /// </summary>
        private const Int16 _retValIncorrectVersion = -1;
        private const Int16 _retValInvalidEvent = -2;

        /// <summary>
        /// Header checks return at once, but a bad parameter slot only sets retval to -2 and moves
        /// on, so the valid slots of the same event still produce rows. Example: slot 0 valid and
        /// slot 1 with an empty name gives one row and a return of -2.
        /// </summary>
        public Int16 ParseCAPIEvent(byte[] bytearray, DateTime Ts)
        {
            byte[] apiName = new byte[(int)Constants.ApiNameSize];
            byte[] paramName = new byte[(int)Constants.ParamNameSize];
            String parseapiName = "";
            String parseparamName = "";
            string paramValueString = "";
            byte eventVersion = 0;
            byte paramCount = 0;
            Int16 paramType = 0;
            long returnValue = 0;
            Int16 retval = 0;
            bool isParamValueString = false;

            try
            {
                // A payload shorter than the 64-byte fixed header is rejected before the instance
                // counter moves; for example, 40 bytes returns -2.
                if ((bytearray == null) || (bytearray.Length < (int)Constants.FixedEventPayloadSize))
                {
                    return CAPIEvents._retValInvalidEvent;
                }

                //Data length shoud never exceed the payload size
                if (bytearray.Length > (int)Constants.MaxBlobSize)
                {
                    // 576 bytes is the largest layout the header allows: the fixed part plus
                    // MaxParams slots.
                    return CAPIEvents._retValInvalidEvent;
                }

                //Parse the event Version.
                eventVersion = bytearray[0];
                // The version is checked before any other field is decoded; a mismatch returns -1,
                // which Analyze counts apart from -2.
                if (eventVersion != (int)Constants.EventVersion1)
                {
                    return CAPIEvents._retValIncorrectVersion;
                }

                // Parse the api name value
                Array.Copy(bytearray, (int)Constants.ApiNameOffset, apiName, 0, (int)Constants.ApiNameSize);
                parseapiName = System.Text.Encoding.UTF8.GetString(apiName);
                if (String.IsNullOrWhiteSpace(parseapiName))
                {
                    return CAPIEvents._retValInvalidEvent;
                }
                // The 58-byte field is NUL padded, so trimming makes names from different events
                // group together in Analyze.
                parseapiName = parseapiName.TrimEnd('\0');

                //Parse the Param Cont value
                paramCount = bytearray[(int)Constants.ParamCountOffset];

                // Parse the ret val value
                returnValue = BitConverter.ToInt32(bytearray, (int)Constants.RetvalOffset);

                //Increment the currently processed Api instance counter.
                _currentApiInstance++;     // Note! global _currentApiInstance!  assumes only ONE Parse will be done at a time.
                // The count is one byte, so 0 is the only value that takes this branch; the single
                // row with null name and value still lets the call be counted by frequency.
                if (paramCount <= 0)
                {
                    //If there are no parameter for this layer, still log the api name for call frequency.
                    CapiPropsRow capiparams = new CapiPropsRow(_currentApiInstance, parseapiName, null, CapiParamTypes.InvalidVal, null, returnValue, Ts);
                    _capiPropsList.Add(capiparams);
                }
                else
                {
                    // Counts of 9–255 are rejected with no rows added, although the instance
                    // counter has already moved.
                    if ((paramCount) > (int)Constants.MaxParams)
                    {
                        return CAPIEvents._retValInvalidEvent;
                    }

                    //Parse the parameter details of the layer.
                    for (int i = 0; i < (paramCount); i++)
                    {
                        // Slot i starts at 64 + 64·i; for i = 2 that is byte 192, with the type
                        // byte at 247 and the value bytes at 248–255.
                        int var_payloadindex = ((int)Constants.FixedEventPayloadSize + (i * (int)Constants.VarEventPayloadSize));
                        //Parse the parameter name.
                        Array.Copy(bytearray, var_payloadindex, paramName, 0, (int)Constants.ParamNameSize);

                        // If this is the value of a ValueString parameter, convert the event data to a string, but do not write an operational row with it.
                        if (isParamValueString)
                        {
                            // This slot follows a NameString slot, so its 55 name bytes are the
                            // text value; parseparamName still holds the name from the previous
                            // slot. Example: slot 0 named "Mode" with type 5, then slot 1 holding
                            // text, yields one row "Mode" with that text and type ValueString.
                            paramValueString = System.Text.Encoding.UTF8.GetString(paramName);
                            paramValueString = paramValueString.TrimEnd('\0');
                            paramType = (short)CapiParamTypes.CapiParamValueString;
                            isParamValueString = false;
                        }
                        else
                        {
                            // This is the name of a paramater, or the name of a ValueString parameter.

                            // Parse the parameter name.
                            parseparamName = System.Text.Encoding.UTF8.GetString(paramName);
                            // A blank name skips only this slot; later slots are still parsed.
                            if (String.IsNullOrWhiteSpace(parseparamName))
                            {
                                retval = CAPIEvents._retValInvalidEvent;
                                continue;
                            }
                            parseparamName = parseparamName.TrimEnd('\0');

                            // Parse the Parameter Type.
                            paramType = bytearray[((int)Constants.ParamTypeOffset + var_payloadindex)];
                            // With the current enum values this accepts codes 0 through 6; code 6
                            // passes here but falls to the default branch below, so a ValueString
                            // type in a name slot is counted as invalid.
                            if (paramType <= Enum.GetValues(typeof(CapiParamTypes)).Cast<Int16>().Min() ||
                                paramType > Enum.GetValues(typeof(CapiParamTypes)).Cast<Int16>().Max())
                            {
                                retval = CAPIEvents._retValInvalidEvent;
                                continue;
                            }

                            //Parse the param Value.
                            byte[] paramvaluearray = new byte[(int)Constants.ParamValueSize];
                            Array.Copy(bytearray, ((int)Constants.ParamValueOffset + var_payloadindex), paramvaluearray, 0, (int)Constants.ParamValueSize);
                            switch (paramType)
                            {
                                // Leaving the flag set suppresses the row below, and the next slot
                                // is read as this parameter's text value.
                                case (short)CapiParamTypes.CapiParamNameString:
                                    // No value yet. Set flag so that next param event is parsed as the string value for this parameter.
                                    isParamValueString = true;
                                    break;
                                case (short)CapiParamTypes.CapiParamDouble:
                                    // Double
                                    paramValueString = BitConverter.ToDouble(paramvaluearray, 0).ToString();
                                    break;
                                case (short)CapiParamTypes.CapiParamInt32:
                                    // Int 32 bits
                                    paramValueString = BitConverter.ToInt32(paramvaluearray, 0).ToString();
                                    break;
                                case (short)CapiParamTypes.CapiParamUint32:
                                    // UInt 32 bits
                                    paramValueString = BitConverter.ToUInt32(paramvaluearray, 0).ToString();
                                    break;
                                case (short)CapiParamTypes.CapiParamInt64:
                                    // Int 64 bits
                                    paramValueString = BitConverter.ToInt64(paramvaluearray, 0).ToString();
                                    break;
                                case (short)CapiParamTypes.CapiParamUint64:
                                    // UInt 64 bits
                                    paramValueString = BitConverter.ToUInt64(paramvaluearray, 0).ToString();
                                    break;
                                default:
                                    retval = CAPIEvents._retValInvalidEvent;
                                    // Inside the loop, continue moves to the next slot, so no row
                                    // is written for an unknown type.
                                    continue;
                            }
                        }

                        // populate _capiPropsList only for non-string parameters.
                        if (!isParamValueString)
                        {
                            // After a NameString slot the flag is still true and nothing is added;
                            // the row for that parameter is added one slot later, once the text
                            // value has been read.
                            CapiPropsRow capiparams = new CapiPropsRow(_currentApiInstance, parseapiName, parseparamName, (CapiParamTypes)paramType, paramValueString, returnValue, Ts);
                            _capiPropsList.Add(capiparams);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as Array.Copy reading past a payload whose count claims more
                // slots than it holds, returns -2; rows already added for the event remain in the
                // list. Example: a 100-byte payload with count 2 fails while copying slot 0's name
                // from bytes 64–118.
                retval = CAPIEvents._retValInvalidEvent;
            }
            return retval;
        }


        // Reads config values for CAPI Analyzer
        public void GetConfigValues(AnalyzerTaskExecutionOptions options)
        {
            // Set default values
            capiConfig.ApiAggrDurationMins = DefaultApiAggrDurationMins;

            // Override defaults from Policy
            if ((PolicyManager.Instance != null) && (PolicyManager.Instance.Policy != null) &&
                (PolicyManager.Instance.Policy.CapiConfig != null))
            {
                // Read value
                int configVal = PolicyManager.Instance.Policy.CapiConfig.ApiAggrDurationMins;

                // Set value
                if ((configVal > DefaultApiAggrDurationMins) && (configVal <= (int)Constants.MaxAnalyzePeriodMins))
                {
                    // Only values above the 60-minute default and at most 1440 are used: 120 is
                    // taken, while 30 or 2000 silently leave 60 in place.
                    capiConfig.ApiAggrDurationMins = configVal;
                    options.Logger.Log(SvcLogger.LogLevel.INFO,
                        String.Format("CAPI policy api_aggregation_duration_min config set: {0}", capiConfig.ApiAggrDurationMins));
                }
            }
            else
            {
                // Logged only when the policy or its CAPI section is missing, not when a present
                // value is out of range.
                options.Logger.Log(SvcLogger.LogLevel.INFO,
                String.Format("CAPI Config not found in policy. Use default values: {0}", DefaultApiAggrDurationMins));
            }
        }

        /// <summary>
        /// Every failure path logs and returns early, and the finally block closes the database
        /// connection whether the run ends normally, early or by exception.
        /// </summary>
        public void Analyze(AnalyzerTaskExecutionOptions options, CapiEtlAnalyzerTask task)
        {
            // Created before the try so that finally can close it.
            DBQueryEngine _dbEngine = new DBQueryEngine();
            ETWHelper _etwHelper = new ETWHelper(options.Logger);
            try
            {
                // Overwritten by the out parameter of GetV8RowHeader below.
                string rowHeader = CapiEventsFilePrefix;

                //Get the DB details.
                _dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Retrieve the csv file prefix from the DB header row.
                _dbEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                // A null header means no header row was found, and the run stops before any file
                // is read.
                if (rowHeader == null)
                {
                    task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.ATL_EINVALIDPARAM, "CapiEtlAnalyzer: Empty db", "CapiEtlAnalyzerTask");
                    return;
                }

                // Get DB open/close times.
                DateTime dbOpenTs;
                DateTime dbCloseTs;
                // The bounds come back in UTC and are converted to local time for the window
                // arithmetic; output timestamps are converted back to UTC.
                Boolean validTs = _dbEngine.GetdbOpenCloseTimeUTC(out dbOpenTs, out dbCloseTs);
                if (!validTs)
                {
                    task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.ATL_EINVALIDPARAM, "CAPI: Failed to retrieve db open/close time", "CapiEtlAnalyzerTask");
                    return;
                }
                DateTime dbOpenTsLocal = dbOpenTs.ToLocalTime();
                DateTime dbCloseTsLocal = dbCloseTs.ToLocalTime();

                // Read values from Policy.config
                GetConfigValues(options);

                /* TASK 3: Analysis */
                /******** READ CAPI ETW LOGS.  Save timestamps and properties in _capiPropsList as list of CapiPropsRow ********/
                /******** Then, Aggregrate timestamps with the same api name into _capiApiList ********/
                /******** Then, Count and group by api runtime as _capiAggrApiList  *********/
                Int32[] eventIdByLogLevel = new Int32[1] { 1 };

                // ProviderName: Intel-SUR-CAPI-Session
                Guid capiEventProviderId = new Guid("FD841C8C-1FCA-4E79-AB50-2E06220F11D2");
                string strQuery;

                // Construct xml query
                bool done = _etwHelper.CreateEventQuery(capiEventProviderId, eventIdByLogLevel, null, null, out strQuery);
                if (!done)
                {
                    task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.ATL_EINVALIDPARAM, "CAPI: Failed to create xml event query", "CapiEtlAnalyzerTask");
                    return;
                }

                // These three counters accumulate over all files and become the single event-loss
                // value stamped on every output row.
                int etlMaxFileSizeExceeded = 0;
                int invalidEventCount = 0;
                int invalidVersionCount = 0;

                // Set aggregated analysis variables
                double aggregationTimeMins = capiConfig.ApiAggrDurationMins;

                // Windows begin at the database close time and advance by the aggregation length.
                DateTime startTs = dbCloseTsLocal;
                DateTime endTs = startTs.AddMinutes(aggregationTimeMins);

                String fileName = "";
                DirectoryInfo capisession_dataDir = new DirectoryInfo(options.CollectorDataLocation);
                // GetFiles returns matching files in no guaranteed order; all of them feed the
                // same lists.
                foreach (FileInfo file in capisession_dataDir.GetFiles("CAPISession*.etl"))
                {
                    fileName = file.FullName;
                    if (!File.Exists(fileName))
                    {
                        task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.ATL_EINVALIDPARAM, "CapiEtlAnalyzer: etl file not found", "CapiEtlAnalyzerTask");
                        continue;
                    }

                    //Make sure the ETL file is not being logged to... CAPI ETL is not persisted as they are running...
                    if (CommonHelper.IsFileInUse(fileName))
                    {
                        // Files still open for writing are skipped with a warning and contribute
                        // no events to this run.
                        task.LogAtlMessage(LogLevel.WARN, AtlErrorCodes.ATL_EINVALIDPARAM, "CapiEtlAnalyzer: etl file currently in use.", fileName.ToString());
                        continue;
                    }

                    // A file at or above MaxEtlFileSize may have dropped events, so it sets the
                    // size bit for the whole run.
                    long filesize = new System.IO.FileInfo(fileName).Length;


                    //Flag possible event loss if the file-size reaches the maximum etl file size.
                    if (filesize >= (int)Constants.MaxEtlFileSize)
                    {
                        etlMaxFileSizeExceeded = 1;
                    }

                    EventLogQuery etlFileQuery = new EventLogQuery(fileName, PathType.FilePath, strQuery);
                    using (EventLogReader etlofile = new EventLogReader(etlFileQuery))
                    {
                        // If the properties aren't exported by the collector.
                        bool isPropLegacy = false;
                        // Holds the result of the last parse, which the loop below sorts into one
                        // of the two counters.
                        Int16 retVal = 0;

                        string[] XPath = new string[1];
                        // The first record decides which property path is used for every record in
                        // this file.
                        EventLogRecord currentEvent = (EventLogRecord)etlofile.ReadEvent();

                        // If atleast a single event is present, then parse it.
                        if (currentEvent != null)
                        {
                            // If the record exposes an EventPayload element, its path is used;
                            // otherwise the named binary data field is read.
                            XPath[0] = _etwHelper.GetXMLElementFullPath(currentEvent, "EventPayload");

                            IEnumerable<string> Paths;
                            if (XPath[0] != null)
                            {
                                Paths = XPath;
                            }
                            else
                            {
                                isPropLegacy = true;
                                String[] BinaryProp = new String[1] { "Event/EventData/Data[@Name='Prop_CAPI_Binary']" };
                                Paths = BinaryProp;
                            }
                            // The selector is built once per file and reused for each record.
                            EventLogPropertySelector selectorForBinaryProp = new EventLogPropertySelector(Paths);

                            // Parse the event data values
                            while (currentEvent != null)
                            {
                                // Records from other providers or with other IDs are read past
                                // without being parsed.
                                if ((currentEvent.ProviderId == capiEventProviderId) && (currentEvent.Id == eventIdByLogLevel[0]))
                                {
                                    IList<object> valuesFrombinaryProp;
                                    valuesFrombinaryProp = currentEvent.GetPropertyValues(selectorForBinaryProp);
                                    // The first selected property is expected to be the raw byte
                                    // array.
                                    Byte[] tempPayLoad = (Byte[])(valuesFrombinaryProp[0]);
                                    Byte[] PayLoad;
                                    if (isPropLegacy == false)
                                    {
                                        // The EventPayload form carries two extra leading bytes,
                                        // dropped so byte 0 is the version; a 66-byte element
                                        // becomes a 64-byte payload. The legacy field is used as
                                        // it is.
                                        PayLoad = tempPayLoad.Skip(2).ToArray();
                                    }
                                    else
                                    {
                                        PayLoad = tempPayLoad.ToArray();
                                    }

                                    // Try to parse the CAPI blob.
                                    DateTime? createdTime = currentEvent.TimeCreated;
                                    // Records without a creation time are skipped and are not
                                    // counted as invalid.
                                    if (createdTime.HasValue)
                                    {
                                        retVal = ParseCAPIEvent(PayLoad, (DateTime)createdTime);
                                        // A return of 0 changes neither counter.
                                        if (retVal == _retValInvalidEvent)
                                        {
                                            invalidEventCount++;
                                        }
                                        else if (retVal == _retValIncorrectVersion)
                                        {
                                            invalidVersionCount++;
                                        }
                                    }
                                }
                                // The loop ends when ReadEvent returns null at the end of the
                                // file.
                                currentEvent = (EventLogRecord)etlofile.ReadEvent();
                            }    // While (atleast single event is present)
                        }
                    }    // Using
                }   // foreach

                //Set the event loss flags; the value gets set for all the rows.
                short eventLoss = 0;
                // Bits: 1 for a size-limited file, 2 for invalid events, 4 for a wrong version;
                // for example, a large file plus invalid events gives 3.
                if (etlMaxFileSizeExceeded > 0) { eventLoss = 1; }
                if (invalidEventCount > 0) { eventLoss |= 2; }
                if (invalidVersionCount > 0) { eventLoss |= 4; }

                // Set CapiPropsRow rows to Count=1, for unique ApiInstanceId
                _capiApiList = _capiPropsList.GroupBy(s => s.ApiInstanceId).Select(group => group.First()).ToList();

                // Windows are half-open, [startTs, endTs), and the last one is cut at
                // dbOpenTsLocal. With 60 minutes, starting at 10:00 and ending at 12:30, the
                // windows are 10–11, 11–12 and 12–12:30. A window with no calls adds no rows.
                while (startTs < dbOpenTsLocal)
                {
                    // Count (group and aggregate) rows by api name
                    var _apiNames = _capiApiList.Where(r => (r.Ts >= startTs) && (r.Ts < endTs))
                                           .GroupBy(r => r.ApiName)
                                           .Select(grouped => new { apiname = grouped.Key, count = grouped.Count() })
                                           .ToList();

                    // Store aggregated rows
                    foreach (var result in _apiNames)
                    {
                        CapiAggrApiRow capiAggrApiParams = new CapiAggrApiRow(result.apiname, result.count, startTs);
                        _capiAggrApiList.Add(capiAggrApiParams);
                    }

                    //Update StartTs and EndTs
                    startTs = endTs;
                    endTs = startTs.AddMinutes(aggregationTimeMins);
                    if (endTs > dbOpenTsLocal) { endTs = dbOpenTsLocal; }
                }


                // Column positions matter because rows are filled by index below.
                DataTable dataTable = new DataTable();

                // Define output columns
                dataTable.Columns.Add("Ts", typeof(String));
                dataTable.Columns.Add("SampleDuration ", typeof(int));
                dataTable.Columns.Add("ApiName", typeof(String));
                dataTable.Columns.Add("ApiFrequency ", typeof(int));
                dataTable.Columns.Add("EventLoss ", typeof(Int16));

                foreach (var curEntry in _capiAggrApiList)
                {
                    DataRow dr = dataTable.NewRow();
                    // Window starts are kept in local time and converted to UTC only here.
                    dr[0] = curEntry.Ts.ToUniversalTime().ToString(CapiEtlAnalyzerTask.DATETIME_FORMAT_ATL);
                    // The configured length is written even for a final window that was cut short.
                    dr[1] = aggregationTimeMins;
                    dr[2] = curEntry.ApiName;
                    dr[3] = curEntry.ApiFrequency;
                    dr[4] = eventLoss;

                    dataTable.Rows.Add(dr);

                    // Output stops at MaxRows; any remaining aggregated rows are dropped.
                    if (dataTable.Rows.Count >= (int)Constants.MaxRows)
                    {
                        break;
                    }
                }

                // Rows Found?
                if (dataTable.Rows.Count == 0)
                {
                    // With no rows nothing is written, and the run ends as no data rather than as
                    // an error.
                    task.LogAtlMessage(LogLevel.INFO, AtlErrorCodes.ATL_ENODATA, "CAPI: No events", "CapiEtlAnalyzerTask");
                    return;
                }

                /* TASK 5: Write analyzer output CSV */
                LogQueryResultsConfig queryConfig = new LogQueryResultsConfig();
                // The database header becomes the line prefix, while the file name prefix is the
                // constant.
                queryConfig.Prefix = rowHeader;
                queryConfig.DirectoryPath = options.CollectorDataLocation;
                queryConfig.FilenamePrefix = CapiEventsFilePrefix;

                // Output goes to the collector data folder, the same folder the ETL files were
                // read from.
                _dbEngine.logDataTableResults(queryConfig, dataTable);

            }
            catch (Exception e)
            {
                // Errors from the database, file access or parsing setup end up here; the finally
                // block still closes the connection.
                task.LogAtlMessage(LogLevel.ERROR, AtlErrorCodes.ATL_EINTERNAL, "Exception while running CapiEtlAnalyzerTask: " + e.Message, "CapiEtlAnalyzerTask");
            }
            finally
            {
                //Close the database connection
                if (_dbEngine != null)
                    _dbEngine.CloseDBConnection();
            }
        }

    }
}
