/*
 * Reads trace events from a fixed provider out of DTTSession*.etl files in the collector data
 * folder and turns them into several delimited output files. Only events between the database's
 * open and close times are read. Execute creates a fresh DTTEvents and calls Analyze, which opens
 * the database, builds the row header, loads size and count caps through GetConfigValues, and
 * feeds each record to ProcessDTTEvent. ProcessDTTEvent sorts records into instance lists for
 * versions, policies, data samples and event/error records, and pairs each EVENT with the
 * EVENTDATA that must follow it. Analyze then derives a loss bitmask, counts ERROR records per
 * group, keeps only data samples near each EVENT, and writes event info, version, policy, error,
 * events and data files in that order.
 */
using AnalyzerTask;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using Intel.SUR.Common;

namespace DttEtlAnalyzer
{
    /// <summary>
    /// Holds one event id 1 record: the Scope and Version payload fields and the event's creation
    /// time as read from the trace.
    /// </summary>
    public class DttVersion
    {
        public DateTime Ts;
        public string Scope;
        public string Version;

        public DttVersion(string scope, string version, DateTime ts )
        {
            Ts = ts;
			Scope = scope;
            Version = version;
        }
    }

    /// <summary>
    /// Holds one event id 2 record with its creation time; it is written at whole-second precision.
    /// </summary>
    public class DttPolicy
    {
        public DateTime Ts;
        public string PolicyName;
        public DttPolicy(string policyName, DateTime ts)
        {
            Ts = ts;
            PolicyName = policyName;
        }
    }

    /// <summary>
    /// Holds one event id 4 sample; Analyze copies only samples within three minutes of an EVENT
    /// record into the data output.
    /// </summary>
    public class DttData
    {
        public DateTime Ts;
        public string ParticipantName;
        public string Name;
        public string Value;
        public string ValueType;

        public DttData( string participantName, string name, string value, string valueType, DateTime ts)
        {
            Ts = ts;            
            ParticipantName = participantName;
            Name = name;
            Value = value;
            ValueType = valueType;
        }
    }

    /// <summary>
    /// Holds one event id 5 record; Type is the first payload field, and Analyze handles the values
    /// "EVENT", "EVENTDATA" and "ERROR" differently.
    /// </summary>
    public class DttEventError
    {
        public DateTime Ts;
        public string Type;
        public string ParticipantName;
        public string Name;
        public string Value;
        public string ValueType;

        public DttEventError(
                             string type,
                             string participantName,
                             string name,
                             string value,
                             string valueType,
                             DateTime ts
                             )
        {
            Ts = ts;
            Type = type;
            ParticipantName = participantName;
            Name = name;
            Value = value;
            ValueType = valueType;
        }
    }

    /// <summary>
    /// Count of ERROR records sharing the same participant name, name and value type, built only by
    /// the grouping in Analyze.
    /// </summary>
    public class DttError
    {
       public string ParticipantName;
       public string Name;
       public string ValueType;
       public int Count;

       public DttError(string participantName, string name, string valuetype, int count)
       {
           ParticipantName = participantName;
           Name = name;
           ValueType = valuetype;
           Count = count;
       }
    }

    /// <summary>
    /// Analyzer task entry point whose Execute hands all work to a new DTTEvents instance.
    /// </summary>
    public class DttEtlAnalyzerTask : AnalyzerTaskBase
    {
		/// <summary>
		/// Passed to the base constructor as the task identifier and used as the source tag when
		/// Execute logs a failure.
		/// </summary>
		public const string ID="DttEtlAnalyzerTask";

        /// <summary>
        /// Microsecond-precision format used for version, events and data timestamps after
        /// conversion to UTC.
        /// </summary>
        public const string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss.ffffff";
		/// <summary>
		/// Whole-second format, used only for policy timestamps.
		/// </summary>
		public const string DATETIME_FORMAT_ATL_SECONDS = "yyyy-MM-dd HH:mm:ss";        
        
        public DttEtlAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Catches exceptions thrown before Analyze's own try block, such as from constructing
        /// DBQueryEngine or ETWHelper, and only logs the message so the failure does not leave the
        /// task.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                // A new instance per run means every record list starts empty.
                DTTEvents dttevents = new DTTEvents();

                dttevents.Analyze(options, this);
            }
            catch (Exception ex)
            {
                this.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.EXECUTION, "Exception while running DttEtlAnalyzerTask: " + ex.Message, ID);
            }
        }
    }

    /// <summary>
    /// Bounds for policy-supplied values in GetConfigValues. File size is accepted from 4 MB
    /// through 40 MB inclusive, and an event cap must be above 0 and at most 60000.
    /// </summary>
    public enum Constants : int 
    {
        MinEtlFileSize = 0x0400000, //4194304 in 4 MB
        MaxEtlFileSize = 0x2800000, //41943040 in 40 MB
        MinEventsCount = 0,
        MaxEventsCount = 60000,
    }

    /// <summary>
    /// The four provider event ids that the query selects and ProcessDTTEvent stores; no other id
    /// is queried or handled.
    /// </summary>
    public enum Events : int
    {
       EventId_1 = 1,
       EventId_2 = 2,
       EventId_4 = 4,
       EventId_5 = 5
    }

    /// <summary>
    /// Per-run state and logic for reading, pairing, filtering and writing the provider's events;
    /// Analyze fixes the order in which the steps run.
    /// </summary>
    public class DTTEvents
    {      
        /// <summary>
        /// DTT guid
        /// </summary>
        public const string DttGuid = "7B226F2A-5012-4D8B-9139-A98307943BA5";
        
        /// <summary>
        /// Each prefix becomes the FilenamePrefix of one output file; the version prefix is also
        /// rowHeader's initial value before GetV8RowHeader replaces it.
        /// </summary>
        public const string DttEventsFilePrefix_Version = "V8_1_DTT_VERSION";
        public const string DttEventsFilePrefix_Policy = "V8_1_DTT_POLICY";
        public const string DttEventsFilePrefix_Error = "V8_1_DTT_ERROR";
        public const string DttEventsFilePrefix_Events = "V8_1_DTT_EVENTS";
        public const string DttEventsFilePrefix_Data = "V8_1_DTT_DATA";
        public const string DttEventsFilePrefix_EventInfo = "V8_1_DTT_EVENTINFO";
        
        private List<DttVersion> _dttVersion = new List<DttVersion>();
        private List<DttPolicy> _dttPolicy = new List<DttPolicy>();
        /// <summary>
        /// Holds EVENT, EVENTDATA and ERROR records in read order; that order matters because
        /// ProcessDTTEvent and Analyze remove entries from its end.
        /// </summary>
        private List<DttEventError> _dttEventError = new List<DttEventError>();
        /// <summary>
        /// Filled from the grouping of ERROR records after all files are read.
        /// </summary>
        private List<DttError> _dttError = new List<DttError>();        
        private List<DttData> _dttData = new List<DttData>();
        /// <summary>
        /// Copies of _dttData entries that fall inside an EVENT's time window; only these reach the
        /// data output.
        /// </summary>
        private List<DttData> _dttaggregatedData = new List<DttData>();

        /// <summary>
        /// Set to 1 right after an EVENT record is stored, so the next valid record is checked for
        /// being its EVENTDATA partner.
        /// </summary>
        private short check_eventdata = 0;
        /// <summary>
        /// Filled with defaults or policy values by GetConfigValues, which Analyze calls before
        /// reading the caps.
        /// </summary>
        internal DttConfig dttConfig = new DttConfig();

        /// <summary>
        /// Returned by ProcessDTTEvent for a null payload or one with a null or empty field;
        /// Analyze uses it to set the bad-event loss bit.
        /// </summary>
        private const short _retValInvalidEvent = -1;
        public const string KeyOpenTime = "OPEN_TIME_UTC";
        public const string KeyCloseTime = "CLOSE_TIME_UTC";

        
        /// <summary>
        /// Default size threshold, 20 MB. It applies when the policy gives no value or a value
        /// outside the Constants range. Reaching it only flags loss, and files are still read.
        /// </summary>
        private int DefaultMaxDttEtlFileSize = 0x1400000; //20MB
        /// <summary>
        /// Default per-id caps: 40000 for id 4 and 2000 for id 5; ids 1 and 2 have no cap. Each
        /// entry needs the keys "EventId" and "MaxEventCount", because GetConfigValues and Analyze
        /// index by those keys. A policy list that replaces this one must have the same shape.
        /// </summary>
        private static readonly List<Dictionary<string, int>> DefaultMaxEventsCap = new List<Dictionary<string, int>>
                                                  {
                                                        new Dictionary<string, int>
                                                        {
                                                            { "EventId", (int)Events.EventId_4 },
                                                            { "MaxEventCount", 40000 }
                                                        },
                                                        new Dictionary<string, int>
                                                        {
                                                            { "EventId", (int)Events.EventId_5 },
                                                            { "MaxEventCount", 2000 }
                                                        }
                                                    };

        /// <summary>
        /// Validates one record's payload, settles any pending EVENT/EVENTDATA pairing, then
        /// appends a typed record to the list for its id. Returns _retValInvalidEvent and
        /// increments badEvents when the payload is rejected. Otherwise it returns 0, even when an
        /// exception is caught and logged, such as a payload with fewer fields than the id needs.
        /// </summary>
        public short ProcessDTTEvent(AnalyzerTaskExecutionOptions options, string[] eventpayload, DateTime Ts, int event_id, ref int badEvents)
        {
            short retVal = 0;

            try
            {
                // Rejected payloads return before the pairing check runs, so a pending EVENT is
                // checked against the next valid record instead.
                if (eventpayload == null) // bad event
                {
                    badEvents++;
                    return _retValInvalidEvent;
                }

                foreach (string s in eventpayload)
                {
                    if (string.IsNullOrEmpty(s)) // bad event
                    {
                        badEvents++;
                        return _retValInvalidEvent;
                    }
                }              
                            
                // Pairing rule: the valid record right after an EVENT must be id 5 with first
                // field "EVENTDATA"; otherwise the EVENT is dropped and counted as bad. For
                // example, an EVENT followed by another EVENT drops the first one and leaves the
                // second pending.
                if (check_eventdata == 1)
                {
                    if (event_id != (int)Events.EventId_5 || eventpayload[0] != "EVENTDATA")
                    {                       
                        // The last entry is the pending EVENT, because only id 5 records append to
                        // this list and none has been added since.
                        _dttEventError.RemoveAt(_dttEventError.Count - 1);
                        badEvents++;
                    }
                    // Cleared whether or not the pair matched, so only the immediately following
                    // valid record is checked.
                    check_eventdata = 0;
                }

                if (event_id == (int)Events.EventId_1)
                {
                    // Field order matches the Scope, Version selectors that Analyze builds for id
                    // 1.
                    DttVersion dttVersion = new DttVersion(eventpayload[0], eventpayload[1], Ts);

                    this._dttVersion.Add(dttVersion);
                }

                if (event_id == (int)Events.EventId_2)
                {
                    DttPolicy dttPolicy = new DttPolicy(eventpayload[0], Ts);
                    this._dttPolicy.Add(dttPolicy);
                }

                if (event_id == (int)Events.EventId_4)
                {
                    // Field order matches the ParticipantName, Name, Value, ValueType selectors
                    // that Analyze builds for id 4.
                    DttData dttData = new DttData(eventpayload[0], eventpayload[1], eventpayload[2], eventpayload[3], Ts);
                     this._dttData.Add(dttData);                   
                }

                if (event_id == (int)Events.EventId_5)
                {
                    // Only EVENT starts a pending check; EVENTDATA and ERROR records are stored
                    // without one. The flag is set before the EVENT is appended, and the next call
                    // sees both.
                    if (eventpayload[0] == "EVENT")
                    {
                        check_eventdata = 1;                        
                    }

                    DttEventError dttEventError = new DttEventError(eventpayload[0], eventpayload[1], eventpayload[2], eventpayload[3], eventpayload[4], Ts);
                    this._dttEventError.Add(dttEventError);
                }
            }
            catch (Exception e)
            {
                options.Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in ProcessDTTEvent function " + e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Resets dttConfig to the defaults, then overrides from the policy when PolicyManager
        /// supplies a DTT config. File size and event caps are validated separately, so one can
        /// come from the policy while the other stays at its default.
        /// </summary>
        public void GetConfigValues(AnalyzerTaskExecutionOptions options)
        {
            this.dttConfig.MaxETLFileSize = DefaultMaxDttEtlFileSize;
            // Assigns the shared static default list itself, not a copy.
            this.dttConfig.DTTEventsCap = DefaultMaxEventsCap;            

            if (PolicyManager.Instance == null || PolicyManager.Instance.Policy == null || PolicyManager.Instance.Policy.DttConfig == null)
            {
                options.Logger.Log(SvcLogger.LogLevel.INFORM, "DTT Config not found in policy. Use default values for Max ETL file size and Max Events cap");
            }
            else
            {
               int maxETLFileSize = PolicyManager.Instance.Policy.DttConfig.MaxETLFileSize;

               // Inclusive range check: for example, 8388608 (8 MB) is used, while 52428800 (50
               // MB) leaves the 20 MB default in place.
               if (maxETLFileSize >= (int)Constants.MinEtlFileSize && maxETLFileSize <= (int)Constants.MaxEtlFileSize)
               {
                    this.dttConfig.MaxETLFileSize = maxETLFileSize;
                    options.Logger.Log(SvcLogger.LogLevel.INFORM, string.Format("DTT policy max etl file size configuration set to: {0} bytes", this.dttConfig.MaxETLFileSize));
               }

               // The caps are all-or-nothing: a single out-of-range entry keeps the whole default
               // list.
               bool b_InvalidMaxEventCountFound = false;
               var dttMaxEventsCap = PolicyManager.Instance.Policy.DttConfig.DTTEventsCap;
               if (dttMaxEventsCap != null)
               {
                    foreach (Dictionary<string, int> maxeventcap in dttMaxEventsCap)
                    {
                        // An entry without the "MaxEventCount" key makes the dictionary indexer
                        // throw KeyNotFoundException, which leaves this method and reaches the
                        // catch in Analyze.
                        int maxeventcount = maxeventcap["MaxEventCount"];

                        // The lower bound 0 is exclusive and the upper bound 60000 inclusive: 0
                        // and 60001 are rejected, 1 and 60000 accepted.
                        if (maxeventcount <= (int)Constants.MinEventsCount || maxeventcount > (int)Constants.MaxEventsCount)
                        {
                            b_InvalidMaxEventCountFound = true;
                            options.Logger.Log(SvcLogger.LogLevel.INFORM, "DTT config Max Event invlid policy input. Default event count will be used");
                        }
                    }
                    if (!b_InvalidMaxEventCountFound)
                    {
                        this.dttConfig.DTTEventsCap = dttMaxEventsCap;
                        options.Logger.Log(SvcLogger.LogLevel.INFORM, "Getting DTT policy max event cap from Policy json");
                    }
               }               
            }           
        }

        /// <summary>
        /// Runs the whole pipeline. It opens the database, builds the row header, gets the UTC
        /// open/close window, loads the caps, builds one event query and reads every matching trace
        /// file through ProcessDTTEvent. It then derives the loss flag, groups errors, trims
        /// unpaired trailing records, windows the data samples and writes the output files. Every
        /// early return and any exception still reaches the finally that closes the database.
        /// </summary>
        public void Analyze(AnalyzerTaskExecutionOptions options, DttEtlAnalyzerTask task)
        {
           DBQueryEngine dbQueryEngine = new DBQueryEngine();

           ETWHelper etwHelper = new ETWHelper(options.Logger);
          
           try
            {
               // Placeholder value; GetV8RowHeader assigns this through its out parameter.
               String rowHeader = DttEtlAnalyzer.DTTEvents.DttEventsFilePrefix_Version;

                if(dbQueryEngine == null)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DTT: Invalid DB Query Engine object", "");
                    return;
                }

                // Stops before any file is read or written if the IDC database file cannot be
                // opened.
                var ret = dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                if (ret == false)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DTT: Failed to init db", "");
                    return;
                }

                //Generate file header
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out rowHeader, '\u0001');
                // A null header is treated as an empty database and ends the run.
                if (rowHeader == null)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DttEtlAnalyzer: Empty db", "DttEtlAnalyzerTask");
                    return;
                }
    
                DateTime OpenTime;
                DateTime CloseTime;
                // The database's UTC open and close times bound the events the query selects.
                bool dbCloseTimeFound = dbQueryEngine.GetdbOpenCloseTimeUTC(out OpenTime, out CloseTime);

                if (dbCloseTimeFound == false)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DTT: Failed to retrieve db open/close time", "DttEtlAnalyzerTask");
                    return;
                }

                // Converted to local time here and back to UTC in round-trip "o" format when the
                // query text is built.
                DateTime startTime = OpenTime.ToLocalTime();
                DateTime stopTime = CloseTime.ToLocalTime();
                 
                // Has to run before the cap lookups below, which read dttConfig.
                GetConfigValues(options);

                int MaxEventsCountcap_id5 = 0;
                int MaxEventsCountcap_id4 = 0;
                // FirstOrDefault yields 0 when the active list has no entry for id 5, so the first
                // id 5 record already exceeds the cap and stops reading; the same holds for id 4
                // below.
                MaxEventsCountcap_id5 = this.dttConfig
                                                  .DTTEventsCap
                                                  .Where(d => d["EventId"] == (int)Events.EventId_5)
                                                  .Select(d => d["MaxEventCount"])
                                                  .FirstOrDefault();

                MaxEventsCountcap_id4 = this.dttConfig
                                                  .DTTEventsCap
                                                  .Where(d => d["EventId"] == (int)Events.EventId_4)
                                                  .Select(d => d["MaxEventCount"])
                                                  .FirstOrDefault();
               
                // Used both in the query and in the per-record provider check while reading.
                Guid guid = new Guid(DttGuid);
                int[] eventIds = { (int)Events.EventId_1, (int)Events.EventId_2, (int)Events.EventId_4, (int)Events.EventId_5 };
                string queryPayload=null;
                
                // Builds one query restricted to the provider, the four ids and the database
                // window; the same query text is applied to every file.
                ret = etwHelper.CreateEventQuery(guid, eventIds, stopTime.ToUniversalTime().ToString("o"), startTime.ToUniversalTime().ToString("o"), out queryPayload);

                if (ret == false)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DTT: Failed to create xml event query", "DttEtlAnalyzerTask");
                    return;
                }

                // These counters and flags span all files, so the caps limit the total across
                // files, not each file separately.
                int countId5 = 0;
                int countId4 = 0;
                int totalBadEvents = 0;
                int file_size_exceed = 0;
                bool invalidEventFound = false;
                bool MaxEventCountId5_Exceed = false;
                bool MaxEventCountId4_Exceed = false;
                // Bitmask written to the event info file: 1 for an oversized file, 2 for bad or
                // invalid events, 4 for a reached cap. For example, an oversized file plus a
                // reached cap gives 5.
                short EventsLossFlag = 0;
                DateTime previous_eventTs1 = stopTime;
                 
                string strFileName = "";

                DirectoryInfo DttDir = new DirectoryInfo(options.CollectorDataLocation);
                
                // Files are taken in the order GetFiles returns them, and only names matching
                // DTTSession*.etl are considered.
                foreach (FileInfo fi in DttDir.GetFiles("DTTSession*.etl"))
                {
                    strFileName = fi.FullName;

                    if (!File.Exists(strFileName))
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DttEtlAnalyzer: etl file not found", "DttEtlAnalyzerTask");
                        continue;
                    }
                    // A file still in use is skipped with a warning, and none of its events are
                    // counted.
                    if ( CommonHelper.IsFileInUse(strFileName) == true)
                    { 
                        task.LogAtlMessage(SvcLogger.LogLevel.WARNING, SvcLogger.AtlErrorCodes.INPUT_OUTPUT, "DttEtlAnalyzer: etl file currently in use.", strFileName.ToString()); 
                        continue; 
                    }

                    long fileSize = new System.IO.FileInfo(strFileName).Length;

                    // An oversized file only sets the loss bit; it is still read in full, subject
                    // to the event caps.
                    if ( fileSize >= this.dttConfig.MaxETLFileSize )
                    {
                        file_size_exceed = 1;
                    }

                    EventLogQuery query = new EventLogQuery(strFileName, PathType.FilePath, queryPayload);
                    // One reader per file, disposed when the file is finished or when a cap ends
                    // the loop.
                    using (EventLogReader reader = new EventLogReader(query))
                    {
                        short retVal = 0;

                        EventRecord record = reader.ReadEvent();

                        if (record != null)
                        {
                            while (record != null)
                            {
                                IList<object> o;
                                string[] myArray = null;
                                string[] payload = new string[] { };
                                
                                // Each selector list names the fields in the order ProcessDTTEvent
                                // passes them to the record constructor for that id.
                                if (record.Id == (int)Events.EventId_1)
                                {
                                    myArray = new string[2];

                                    myArray[0] = "Event/EventData/Data[@Name='Scope']";
                                    myArray[1] = "Event/EventData/Data[@Name='Version']";
                                   
                                }
                                else if (record.Id == (int)Events.EventId_2)
                                {
                                    myArray = new string[1];

                                    myArray[0] = "Event/EventData/Data[@Name='PolicyName']";
                                   
                                }
                                else if (record.Id == (int)Events.EventId_4)
                                {
                                    myArray = new string[4];

                                    myArray[0] = "Event/EventData/Data[@Name='ParticipantName']";
                                    myArray[1] = "Event/EventData/Data[@Name='Name']";
                                    myArray[2] = "Event/EventData/Data[@Name='Value']";
                                    myArray[3] = "Event/EventData/Data[@Name='ValueType']";
                                    
                                    // Counted before the cap check, so the record that crosses the
                                    // cap is counted but not stored.
                                    countId4++;
                                }
                                else if (record.Id == (int)Events.EventId_5)
                                {
                                    myArray = new string[5];

                                    myArray[0] = "Event/EventData/Data[@Name='Type']";
                                    myArray[1] = "Event/EventData/Data[@Name='ParticipantName']";
                                    myArray[2] = "Event/EventData/Data[@Name='Name']";
                                    myArray[3] = "Event/EventData/Data[@Name='Value']";
                                    myArray[4] = "Event/EventData/Data[@Name='ValueType']";                                    
                                   

                                    countId5++;
                                }
                                // Tested on every record, not only id 5 ones. With the default cap
                                // of 2000, the 2001st id 5 record breaks out before it is
                                // processed, so exactly 2000 are kept. The outer loop then stops
                                // reading further files.
                                if (countId5 > MaxEventsCountcap_id5)
                                {
                                    MaxEventCountId5_Exceed = true;
                                    options.Logger.Log(SvcLogger.LogLevel.INFORM, string.Format("DTT Event Id {0} threshold reached...", (int)Events.EventId_5));
                                    break;
                                }
                                if (countId4 > MaxEventsCountcap_id4)
                                {
                                    MaxEventCountId4_Exceed = true;
                                    options.Logger.Log(SvcLogger.LogLevel.INFORM, string.Format("DTT Event Id {0} threshold reached...", (int)Events.EventId_4));
                                    break;
                                }

                                EventLogPropertySelector context = new EventLogPropertySelector(myArray);

                                // Records from another provider or with another id are read past
                                // without anything being stored.
                                if ((record.ProviderId == guid) &&
                                        ((record.Id == (int)Events.EventId_1) ||
                                            (record.Id == (int)Events.EventId_2) ||
                                            (record.Id == (int)Events.EventId_4) ||
                                            (record.Id == (int)Events.EventId_5))
                                   )
                                {                                    
                                    // Values come back in selector order and are cast to string;
                                    // null or empty ones are rejected by ProcessDTTEvent as bad
                                    // events.
                                    o = ((EventLogRecord)record).GetPropertyValues(context);
                                    int len1 = o.Count;
                                    List<string> myList = new List<string>();

                                    for (int i = 0; i < len1; i++)
                                    {
                                        myList.Add((string)o[i]);
                                    }

                                    payload = myList.ToArray();

                                    // A record without a creation time is skipped and not counted
                                    // as bad.
                                    if (record.TimeCreated != null)
                                    {
                                        DateTime eventTs = (DateTime) record.TimeCreated;
                                        retVal = ProcessDTTEvent(options, payload, eventTs, record.Id, ref totalBadEvents);

                                        if (retVal == _retValInvalidEvent)
                                        {
                                            invalidEventFound = true;
                                        }
                                    }
                                }

								record = reader.ReadEvent();
                            }                            
                        }                        
                    }
                    
                    // Once either cap is hit, the remaining files are not opened.
                    if (MaxEventCountId5_Exceed || MaxEventCountId4_Exceed)
                    {
                        break;
                    }
                    
                }

                if ( file_size_exceed > 0 )
                {
                    EventsLossFlag = 1;
                }
                // Both the invalid-return flag and the running bad count set bit 2; the count also
                // covers EVENT records dropped for lacking their EVENTDATA.
                if (invalidEventFound || totalBadEvents > 0)
                {
                    EventsLossFlag |= 2;
                }
                if (MaxEventCountId5_Exceed || MaxEventCountId4_Exceed)
                {
                    EventsLossFlag |= 4;
                }                

                var aggregatedDttError = new List<DttEventError>();
                aggregatedDttError  = _dttEventError.Where(s => s.Type == "ERROR").ToList();
                // Only ERROR records are grouped, and their Value and timestamp are dropped. For
                // example, three ERROR records with the same participant, name and value type but
                // different values become one DttError with Count 3.
                var grouped = aggregatedDttError.GroupBy(x => new { x.ParticipantName, x.Name, x.ValueType })
                                        .Select(group => new
                                        {
                                            ParticipantName = group.Key.ParticipantName,
                                            Name = group.Key.Name,
                                            ValueType = group.Key.ValueType,
                                            Count = group.Count()
                                        }).ToList();

                foreach (var temp in grouped)
                    {
                        DttError dttError = new DttError(temp.ParticipantName, temp.Name, temp.ValueType, temp.Count);
                        this._dttError.Add(dttError);
                    };
 
                // Handles unpaired records at the end of the list, where ProcessDTTEvent's pairing
                // check never ran because no later record arrived.
                if (this._dttEventError.Count > 0)
                {
                    // Captured before any removal, so both tests below look at the record that was
                    // last before trimming began.
                    DttEventError lastEvent = this._dttEventError.Last();
                    if (lastEvent.Type == "EVENT")
                    {
                       this._dttEventError.RemoveAt(this._dttEventError.Count - 1);                       
                    }

                    // A trailing EVENTDATA whose preceding EVENT is named
                    // "DomainTemperatureThresholdCrossed" is removed together with that EVENT;
                    // other trailing pairs are kept.
                    if (lastEvent.Type == "EVENTDATA")
                    {
                        if (this._dttEventError.Count >= 2)
                        {
                            DttEventError prevEvent = this._dttEventError[this._dttEventError.Count - 2];
                            if (prevEvent.Type == "EVENT")
                            {

                                if (prevEvent.Name == "DomainTemperatureThresholdCrossed")
                                {
					                this._dttEventError.RemoveAt(this._dttEventError.Count - 1);
                                    this._dttEventError.RemoveAt(this._dttEventError.Count - 1);
                                }
                            }
                        }
                    }
                }

                var aggregatedEventsandData = new List<DttEventError>();
                // The events output takes EVENT and EVENTDATA records after this trimming; ERROR
                // records appear only as grouped counts.
                aggregatedEventsandData = _dttEventError.Where(s => s.Type == "EVENT" || s.Type == "EVENTDATA").ToList();
                
                var justevents= new List<DttEventError>();
                justevents = aggregatedEventsandData.Where(s => s.Type == "EVENT").ToList();

                // Starts at DateTime's default value, so the first window keeps its full lower
                // bound.
                DateTime timeCapFlag = new DateTime();
                // Each EVENT defines a window (Ts minus 3 min, Ts plus 3 min]. Its lower bound is
                // raised to the previous window's upper bound, so overlapping windows do not copy
                // a sample twice. For example, events at 10:00 and 10:04 give (9:57, 10:03] and
                // (10:03, 10:07], so a sample at 10:02 is copied once. Windows are processed in
                // read order.
                foreach (DttEventError temp in justevents)
                {
                   
                    DateTime centerTs = temp.Ts;
                    DateTime minuseventTs = centerTs.AddMinutes(-3);                    
                    DateTime pluseventTs = centerTs.AddMinutes(3);
                  
                    if(timeCapFlag > minuseventTs)
                    {
                         minuseventTs = timeCapFlag;
                    }

                    // Deferred query: the lambda captures minuseventTs and pluseventTs, so
                    // updating timeCapFlag before the loop enumerates it does not change this
                    // window.
                    var res = _dttData.Where(r => r.Ts > minuseventTs && r.Ts <= pluseventTs);
                    timeCapFlag = pluseventTs;
                    foreach(DttData temp1 in res)
                    {
						DttData dttData = new DttData(temp1.ParticipantName, temp1.Name, temp1.Value, temp1.ValueType, temp1.Ts);
						this._dttaggregatedData.Add(dttData);
                    }
                }
                DataTable dataTable_EventsLoss = new DataTable();
                // The event info file is written only if a version, event/error or policy record
                // was stored; data samples alone do not trigger it. The file holds a single row
                // with the loss flag.
                if (this._dttVersion.Count > 0 || this._dttEventError.Count > 0 || this._dttPolicy.Count > 0 )
                {
                    dataTable_EventsLoss.Columns.Add("EventLoss", typeof(Int16));
                    System.Data.DataRow rowdttVersion = dataTable_EventsLoss.NewRow();
                    rowdttVersion[0] = EventsLossFlag;
                    dataTable_EventsLoss.Rows.Add(rowdttVersion);

                    LogQueryResultsConfig logquery_version = new LogQueryResultsConfig();
                    logquery_version.Prefix = rowHeader;
                    logquery_version.DirectoryPath = options.CollectorDataLocation;
                    logquery_version.FilenamePrefix = DttEventsFilePrefix_EventInfo;

                    dbQueryEngine.logDataTableResults(logquery_version, dataTable_EventsLoss);
                }

                // The version file is written even when no version record was stored.
                DataTable dataTable_Version = new DataTable();
                dataTable_Version.Columns.Add("Ts", typeof(string));
                dataTable_Version.Columns.Add("Scope ", typeof(string));
                dataTable_Version.Columns.Add("Version", typeof(string));
                foreach (DttVersion temp in this._dttVersion)
                {
                    System.Data.DataRow row = dataTable_Version.NewRow();
                    // Timestamps are converted to UTC before formatting.
                    row[0] = temp.Ts.ToUniversalTime().ToString(DttEtlAnalyzerTask.DATETIME_FORMAT_ATL);
                    row[1] = temp.Scope;
                    row[2] = temp.Version;
                    dataTable_Version.Rows.Add(row);
                }

                LogQueryResultsConfig logquery1 = new LogQueryResultsConfig();
                logquery1.Prefix = rowHeader;
                logquery1.DirectoryPath = options.CollectorDataLocation;
                logquery1.FilenamePrefix = DttEventsFilePrefix_Version;

                dbQueryEngine.logDataTableResults(logquery1, dataTable_Version);


                // Same layout as the version file, but timestamps are at whole seconds.
                DataTable dataTable_Policy = new DataTable();
                dataTable_Policy.Columns.Add("Ts", typeof(string));
                dataTable_Policy.Columns.Add("PolicyName ", typeof(string));
                foreach (DttPolicy temp in this._dttPolicy)
                {
                    System.Data.DataRow row = dataTable_Policy.NewRow();
                    row[0] = temp.Ts.ToUniversalTime().ToString(DttEtlAnalyzerTask.DATETIME_FORMAT_ATL_SECONDS);
                    row[1] = temp.PolicyName;
                    dataTable_Policy.Rows.Add(row);
                }

                LogQueryResultsConfig logquery_Policy = new LogQueryResultsConfig();
                logquery_Policy.Prefix = rowHeader;
                logquery_Policy.DirectoryPath = options.CollectorDataLocation;
                logquery_Policy.FilenamePrefix = DttEventsFilePrefix_Policy;

                dbQueryEngine.logDataTableResults(logquery_Policy, dataTable_Policy);

                // One row per group from _dttError, with no timestamp; the integer count is stored
                // in a string column.
                DataTable dataTable_Errors = new DataTable();
                dataTable_Errors.Columns.Add("ParticipantName ", typeof(string));
                dataTable_Errors.Columns.Add("Name", typeof(string));
                dataTable_Errors.Columns.Add("ValueType", typeof(string));
                dataTable_Errors.Columns.Add("Count", typeof(string));
                foreach (DttError temp in this._dttError)
                {
                    System.Data.DataRow row = dataTable_Errors.NewRow();
                    row[0] = temp.ParticipantName;
                    row[1] = temp.Name;
                    row[2] = temp.ValueType;
                    row[3] = temp.Count;
                    dataTable_Errors.Rows.Add(row);
                }

                LogQueryResultsConfig logquery_Errors = new LogQueryResultsConfig();
                logquery_Errors.Prefix = rowHeader;
                logquery_Errors.DirectoryPath = options.CollectorDataLocation;
                logquery_Errors.FilenamePrefix = DttEventsFilePrefix_Error;

                dbQueryEngine.logDataTableResults(logquery_Errors, dataTable_Errors);


                // Rows come from the trimmed EVENT and EVENTDATA list.
                DataTable dataTable_Events = new DataTable();
                dataTable_Events.Columns.Add("Ts", typeof(string));
                dataTable_Events.Columns.Add("Type", typeof(string));
                dataTable_Events.Columns.Add("ParticipantName ", typeof(string));
                dataTable_Events.Columns.Add("Name", typeof(string));
                dataTable_Events.Columns.Add("Value", typeof(string));
                dataTable_Events.Columns.Add("ValueType", typeof(string));
                foreach (DttEventError temp in aggregatedEventsandData)
                {
                    System.Data.DataRow row = dataTable_Events.NewRow();
                    row[0] = temp.Ts.ToUniversalTime().ToString(DttEtlAnalyzerTask.DATETIME_FORMAT_ATL);
                    row[1] = temp.Type;
                    row[2] = temp.ParticipantName;
                    row[3] = temp.Name;
					row[4] = temp.Value;
                    row[5] = temp.ValueType;
                    dataTable_Events.Rows.Add(row);
                }

                LogQueryResultsConfig logquery_Event = new LogQueryResultsConfig();
                logquery_Event.Prefix = rowHeader;
                logquery_Event.DirectoryPath = options.CollectorDataLocation;
                logquery_Event.FilenamePrefix = DttEventsFilePrefix_Events;

                dbQueryEngine.logDataTableResults(logquery_Event, dataTable_Events);


                // Rows come from the windowed copies, not from every id 4 sample.
                DataTable dataTable_Data = new DataTable();
                dataTable_Data.Columns.Add("Ts", typeof(string));
                dataTable_Data.Columns.Add("ParticipantName ", typeof(string));
                dataTable_Data.Columns.Add("Name", typeof(string));
                dataTable_Data.Columns.Add("Value", typeof(string));
                dataTable_Data.Columns.Add("ValueType", typeof(string));
                foreach (DttData temp in this._dttaggregatedData)
                {
                    System.Data.DataRow row = dataTable_Data.NewRow();
                    row[0] = temp.Ts.ToUniversalTime().ToString(DttEtlAnalyzerTask.DATETIME_FORMAT_ATL);
                    row[1] = temp.ParticipantName;
                    row[2] = temp.Name;
					row[3] = temp.Value;
                    row[4] = temp.ValueType;

                    dataTable_Data.Rows.Add(row);
                }

				// If no sample fell near any EVENT, the run ends here after logging; the files
				// above are already written and the finally still closes the database.
				if (dataTable_Data.Rows.Count == 0)
				{
					task.LogAtlMessage(SvcLogger.LogLevel.INFORM, SvcLogger.AtlErrorCodes.NONE, "DTT: No events happened during this analysis period", "DttEtlAnalyzerTask");
					return;
				}

                LogQueryResultsConfig logquery_aggregatedData = new LogQueryResultsConfig();
                logquery_aggregatedData.Prefix = rowHeader;
                logquery_aggregatedData.DirectoryPath = options.CollectorDataLocation;
                logquery_aggregatedData.FilenamePrefix = DttEventsFilePrefix_Data;

                dbQueryEngine.logDataTableResults(logquery_aggregatedData, dataTable_Data);
            
            }
            catch (Exception e)
            {
                // Any exception in the pipeline is logged with its message and ends the run; files
                // written before it stay in place.
                task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.EXECUTION, "Exception while running DttEtlAnalyzerTask: " + e.Message, "DttEtlAnalyzerTask");
            }
            finally
            {
                // Runs on every exit, including the early returns, so CloseDBConnection is called
                // even when InitDBConnection failed.
                if (dbQueryEngine != null)
                {
                    dbQueryEngine.CloseDBConnection();
                }
            }
        }

      
    }
}
