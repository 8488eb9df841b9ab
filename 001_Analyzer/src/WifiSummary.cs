/*
 * Turns per-sample WiFi counters from trace files into a per-interface WiFi summary file plus an
 * access point file, then gathers several other trace file families into upload-ready files.
 * WifiSummary.ComputeSummaries must run first. It rebuilds the shared ApHash and ApRegistry and
 * replays each sample's WiFi entries into a running WifiSampleState. It sends scan entries to the
 * registry and state snapshots to one WifiInterface per interface key. SaveSummaries then uses one
 * StreamWriter to write a fixed sequence of sections for each interface with a known card, through
 * the SummarySaveDescriptor writers. Finally it moves the outputs to the upload folder and deletes
 * consumed source files by pattern.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Intel.SUR.Common;
using DtShim;

namespace Analyzer
{
    /// <summary>
    /// Writes one row per access point found in a given interface's connected table, folding that
    /// AP's dated RSS histograms into a single sparse histogram.
    /// </summary>
    public class WifiApConnRss : SummarySaveDescriptor
    {
        /// <summary>
        /// Stores the shared writer and the section tag; the brief flag and the date format strings
        /// come from SummarySaveDescriptor.
        /// </summary>
        public WifiApConnRss(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiApConnRss]";
        }
        /// <summary>
        /// With brief set only the tag is returned; otherwise the column list is appended with no
        /// separator, giving "[WifiApConnRss]AccessPointId, BeginDate,..." on one line.
        /// </summary>
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "AccessPointId, BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[00,90],Count]ByDECILE");
        }

        /// <summary>
        /// In full mode a blank line separates this section from the previous one; brief output
        /// stays contiguous.
        /// </summary>
        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        /// <summary>
        /// Registry entries whose key is absent from connectedDict produce nothing, so each
        /// interface's section lists only the APs it was connected to.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable)
        {
            // Only the keys of connectedDict are consulted here; its inner dictionaries are not
            // read.
            SortedDictionary<string, SortedDictionary<double, int>> connected = wifiConnectedTable.connectedDict;
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict)
            {
                if (connected.ContainsKey(ap.Key.ToString()))
                {
                    // The histogram, date range and totals are reset for each AP, so every row
                    // stands on its own.
                    SortedDictionary<int, int> rssiHisto = new SortedDictionary<int, int>();
                    DateTime begin = DateTime.MaxValue;
                    DateTime end = DateTime.MinValue;
                    int cSamples = 0;
                    double cAverage = 0;
                    // bCareProduct switches the row's first column from the registry key to the
                    // AP's stored BSSID.
                    if (globalData.bCareProduct)
                        sw.Write("{0},", ap.Value.apBSSID);
                    else
                        sw.Write("{0},", ap.Key.ToString());
                    // rssDict holds one histogram per DateTime key; each is merged in turn and its
                    // sample count and average are added to the running totals.
                    foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> rssi in ap.Value.rssDict)
                    {
                        // begin keeps the smallest key seen and end the largest; starting from
                        // MaxValue and MinValue, the first key sets both, and an empty rssDict
                        // leaves them at those extremes in the printed row.
                        if (!(begin.CompareTo(rssi.Key) < 0))
                            begin = rssi.Key;
                        if (!(end.CompareTo(rssi.Key) > 0))
                            end = rssi.Key;
                        int samples;
                        double average;
                        // The helper inherited from SummarySaveDescriptor takes the accumulated
                        // histogram and this entry's histogram and returns the histogram to carry
                        // forward, so its return value must replace rssiHisto each time.
                        rssiHisto = ReduceHistogramWithFloorKey(ap.Key, out samples, out average, rssiHisto, rssi.Value);
                        cSamples += samples;
                        cAverage += average;
                    }
                    // Only the date part of begin and end is printed, using the inherited
                    // dateFormat; the fourth column is the summed averages divided by the total
                    // sample count, shown to two decimals.
                    sw.Write("{0},{1},{2},{3:F2}",
                        begin.Date.ToString(dateFormat),
                        end.Date.ToString(dateFormat),
                        cSamples,
                        cAverage / cSamples);
                    // Brief rows emit bare ",bin,count" pairs while full rows bracket each pair;
                    // the sorted dictionary puts bins out in ascending key order.
                    string elemFormater = brief ? ",{0},{1}" : ",  [{0},{1}]";
                    foreach (KeyValuePair<int, int> rssi in rssiHisto)
                        sw.Write(elemFormater, rssi.Key, rssi.Value);
                    sw.WriteLine();
                }
            }
        }
   }


    /// <summary>
    /// Same layout as WifiApConnRss but pooled: every AP in the registry feeds one histogram and a
    /// single output row with no AP column.
    /// </summary>
    public class WifiRssSave : SummarySaveDescriptor
    {
        public WifiRssSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiRss]";
        }
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[00,90],Count]ByDECILE");
        }

        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        /// <summary>
        /// The accumulators are declared outside the AP loop, so the one row spans all APs; an
        /// empty registry still writes a row, with the extreme MaxValue and MinValue dates.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry)
        {
            SortedDictionary<int, int> rssiHisto = new SortedDictionary<int, int>();
            DateTime begin = DateTime.MaxValue;
            DateTime end = DateTime.MinValue;
            int cSamples = 0;
            double cAverage = 0;
            // There is no connectedDict filter here, so APs that were only ever scanned also
            // contribute.
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict)
            {
                foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> rssi in ap.Value.rssDict)
                {
                    if (!(begin.CompareTo(rssi.Key) < 0))
                        begin = rssi.Key;
                    if (!(end.CompareTo(rssi.Key) > 0))
                        end = rssi.Key;
                    int samples;
                    double average;
                    // The AP key is still passed to the helper for each entry, even though every
                    // AP merges into the same histogram.
                    rssiHisto = ReduceHistogramWithFloorKey(ap.Key, out samples, out average, rssiHisto, rssi.Value);
                    cSamples += samples;
                    cAverage += average;
                }
            }
            // The dates on this row are the earliest and latest keys found across every AP's
            // rssDict.
            sw.Write("{0},{1},{2},{3:F2}",
                begin.Date.ToString(dateFormat),
                end.Date.ToString(dateFormat),
                cSamples,
                cAverage / cSamples);
            string elemFormater = brief ? ",{0},{1}" : ",  [{0},{1}]";
            foreach (KeyValuePair<int, int> rssi in rssiHisto)
                sw.Write(elemFormater, rssi.Key, rssi.Value);
            sw.WriteLine();
        }
    }

    /// <summary>
    /// Per-AP channel section that mirrors WifiApConnRss, but reads chanDict and merges through
    /// ReduceHistogramWithArtificialKey instead of the floor-key helper.
    /// </summary>
    public class WifiApChannelSave   : SummarySaveDescriptor
    {
        public WifiApChannelSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiApChannel]";
        }
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "AccessPointId, BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[1,14],Count]");
        }

        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        /// <summary>
        /// As in WifiApConnRss, only APs present in this interface's connectedDict get a row.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable)
        {
            SortedDictionary<string, SortedDictionary<double, int>> connected = wifiConnectedTable.connectedDict;
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict)
            {
                if (connected.ContainsKey(ap.Key.ToString()))
                {
                    SortedDictionary<int, int> chanHisto = new SortedDictionary<int, int>();
                    DateTime begin = DateTime.MaxValue;
                    DateTime end = DateTime.MinValue;
                    int cSamples = 0;
                    double cAverage = 0;
                    if (globalData.bCareProduct)
                        sw.Write("{0},", ap.Value.apBSSID);
                    else
                        sw.Write("{0},", ap.Key.ToString());
                    // Each dated channel histogram updates the date range and totals exactly as
                    // the RSS entries do above.
                    foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> chan in ap.Value.chanDict)
                    {
                        if (!(begin.CompareTo(chan.Key) < 0))
                            begin = chan.Key;
                        if (!(end.CompareTo(chan.Key) > 0))
                            end = chan.Key;
                        int samples;
                        double average;
                        // chanHisto is replaced by the helper's return value on each pass, the
                        // same accumulation contract as the RSS sections.
                        chanHisto = ReduceHistogramWithArtificialKey(ap.Key, out samples, out average, chanHisto, chan.Value);
                        cSamples += samples;
                        cAverage += average;
                    }
                    sw.Write("{0},{1},{2},{3:F2}",
                            begin.Date.ToString(dateFormat),
                            end.Date.ToString(dateFormat),
                            cSamples,
                            cAverage / cSamples);
                    string elemFormater = brief ? ",{0},{1}" : ",  [{0},{1}]";
                    foreach (KeyValuePair<int, int> chan in chanHisto)
                        sw.Write(elemFormater, chan.Key, chan.Value);
                    sw.WriteLine();
                }
            }
        }
    }

    /// <summary>
    /// Pooled channel section over every AP in the registry, producing one row the way WifiRssSave
    /// does for RSS.
    /// </summary>
    public class WifiChannelSave : SummarySaveDescriptor
    {
        public WifiChannelSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiChannel]";
        }
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[1,14],Count]");
        }

        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry)
        {
            // The single histogram and totals live outside the AP loop, so the row covers the
            // whole registry.
            SortedDictionary<int, int> chanHisto = new SortedDictionary<int, int>();
            DateTime begin = DateTime.MaxValue;
            DateTime end = DateTime.MinValue;
            int cSamples = 0;
            double cAverage = 0;
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict)
            {
                foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> chan in ap.Value.chanDict)
                {
                    if (!(begin.CompareTo(chan.Key) < 0))
                        begin = chan.Key;
                    if (!(end.CompareTo(chan.Key) > 0))
                        end = chan.Key;
                    int samples;
                    double average;
                    chanHisto = ReduceHistogramWithArtificialKey(ap.Key, out samples, out average, chanHisto, chan.Value);
                    cSamples += samples;
                    cAverage += average;
                }
            }
            sw.Write("{0},{1},{2},{3:F2}",
                begin.Date.ToString(dateFormat),
                end.Date.ToString(dateFormat),
                cSamples,
                cAverage / cSamples);
            string elemFormater = brief ? ",{0},{1}" : ",  [{0},{1}]";
            foreach (KeyValuePair<int, int> chan in chanHisto)
                sw.Write(elemFormater, chan.Key, chan.Value);
            sw.WriteLine();
        }
    }


    /// <summary>
    /// Writes one row per WiFi locale: its name, first and last contact times, its time histogram,
    /// and the ids of all APs chained into it.
    /// </summary>
    public class WifiApLocaleSave : SummarySaveDescriptor
    {
        public WifiApLocaleSave(StreamWriter __sw)
        {
            sw = __sw;
            header = "[WifiLocales]";
        }
        public string GetHeaderStr()
        {
            return header + (brief ? "" : "LocaleName,FirstContact,LastContact,SPARSE HISTOGRAM[Time,Count],ApIds");
        }

        public void WriteHeaderStream()
        {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }


        // Map the apRegistry into a flat file output. Having mapped the
        // ApLocales as a linked list, we now traverse the linked list to get
        // all the ApDatas of a locale and output them together.
        //
        public void WriteItems(ApRegistry apRegistry)
        {
            WifiApLocale locale;

            // First mark all the "Locales" as being "touched" and not yet saved.
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict) 
            {
                // APs without a locale are left alone here and skipped in the second pass.
                // Resetting each reachable locale to "touch" clears any "saved" mark left by an
                // earlier call. SaveSummaries calls this once per interface on the same registry,
                // and without the reset later interfaces would get an empty locale section.
                if (ap.Value.locale != null)
                    ap.Value.locale.visit = "touch";
            }

            // Now, go around again and if we encounter a "Locale" not yet "saved", 
            // start the linked list traversal to save the ApIds for all the chained together
            // ApDatas.
            //
            foreach (KeyValuePair<string, ApData> ap in apRegistry.apDict) 
            {
                // A locale marked "saved" was already written when an earlier AP referring to that
                // same locale object was reached.
                if (ap.Value.locale == null || ap.Value.locale.visit == "saved")
                    continue;

                // The row is emitted for the first AP of a locale met in the registry's sorted key
                // order, so rows follow that order.
                locale = ap.Value.locale;

                // Times use the inherited dateTimeFormat, so unlike the RSS and channel sections
                // these keep the time of day.
                sw.Write("{0},{1},{2}",
                          locale.name,
                          locale.intervalStart.ToString(dateTimeFormat),
                          locale.intervalEnd.ToString(dateTimeFormat)
                          );

                // localeTimeDict keys are doubles written with default formatting, in ascending
                // order.
                string elemFormater = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach(KeyValuePair<double, int> localeTimeVal in locale.localeTimeDict)
                    sw.Write(elemFormater, localeTimeVal.Key, localeTimeVal.Value);

                // Walk the AP LInked List
                for (ApData currAp = ap.Value.anotherApInLocale;
                     currAp != ap.Value;
                     currAp = currAp.anotherApInLocale)
                {
                    // Starting from the AP after the current one, the loop follows
                    // anotherApInLocale until it returns to the starting AP, so it depends on the
                    // links forming a ring through ap.Value. Each other member's id is written
                    // here.
                    sw.Write(",{0}",
                        currAp.apId);
                }

                // The starting AP's own id goes last, because the ring walk stops before
                // revisiting it.
                if (ap.Value != null)
                    sw.Write(",{0}", 
                        ap.Value.apId);

                sw.WriteLine();
                // Marking the shared locale object saved is what stops the other APs in the ring
                // from writing the same row again.
                ap.Value.locale.visit = "saved";
            }
        }
    }

    /// <summary>
    /// Holds the latest value of each WiFi field seen in a trace file. ComputeSummaries overwrites
    /// fields one at a time as entries arrive, so a field keeps its last value until a newer entry
    /// replaces it.
    /// </summary>
    public class WifiSampleState 
    {
        public WifiSampleState() {}
        /// <summary>
        /// Copies every field from s and returns this, so a copy can be made and used in a single
        /// expression.
        /// </summary>
        public WifiSampleState CopyFrom(WifiSampleState s)
        {
            this.State          = s.State;
            this.Error          = s.Error;

            this.ConnBssid      = s.ConnBssid;
            this.ConnLinkSpeed  = s.ConnLinkSpeed;
            this.ConnLevel      = s.ConnLevel;
            this.InterfaceGuid  = s.InterfaceGuid;
            this.InterfaceCard  = s.InterfaceCard;
            this.Security       = s.Security;
            this.Cypher         = s.Cypher;
            this.Authentication = s.Authentication;
            this.Profile        = s.Profile;

            this.ScanBssid      = s.ScanBssid;
            this.ScanLevel      = s.ScanLevel;
            this.ScanChannel    = s.ScanChannel;

            return this;
        }

        /// <summary>
        /// The defaults act as "not seen yet" markers: strings beginning with Unknown, int.MinValue
        /// for level, speed and channel, and -1 for the security codes. SaveSummaries tests an
        /// interface's currState.InterfaceCard against the same "UnknownCard" string to skip
        /// interfaces whose card never appeared.
        /// </summary>
        public WifiState State          = new WifiState("unknown");
        public string Error             = "NoError";

        public string ConnBssid         = "UnknownBSSID";
        public int ConnLinkSpeed        = int.MinValue;
        public int ConnLevel            = int.MinValue;
        public string InterfaceGuid     = "UnknownInterface";
        public string InterfaceCard     = "UnknownCard";
        public int Security             = -1;
        public int Cypher               = -1;
        public int Authentication       = -1;
        public string Profile           = "UnknownProfile";

        public string ScanBssid         = "UnknownBSSID";
        public int ScanLevel            = int.MinValue;
        public int ScanChannel          = int.MinValue;
    };

    public class WifiSummary
    {
        /// <summary>
        /// Keyed by "InterfaceGuid!InterfaceCard". ComputeSummaries adds entries but never clears
        /// them, so they persist across calls on the same instance.
        /// </summary>
        public SortedDictionary<string, WifiInterface> Interface_Dict = new SortedDictionary<string, WifiInterface>();

        /// <summary>
        /// Chosen from the first file's name on every ComputeSummaries call and handed to the
        /// registry and to each new WifiInterface.
        /// </summary>
        private Platformisms fromPlatform;
        /// <summary>
        /// Rebuilt on each ComputeSummaries call and read by SaveSummaries, which therefore relies
        /// on ComputeSummaries having run on this instance first.
        /// </summary>
        private ApHash apHash;
        private ApRegistry apRegistry;
        private WifiApLocaleTable wifiApLocaleTable;

        /// <summary>
        /// Files are processed in list order; each file restarts the sample state and clock, while
        /// the hash, registry and interface map accumulate. After each file every interface,
        /// including ones absent from it, gets CloseStates with the gap to the next file's start,
        /// or TimeSpan.MaxValue after the last. Returns the clamped time of the last sample
        /// processed, a sampleless file's start time, or MinValue for an empty list.
        /// </summary>
        public DateTime ComputeSummaries(List<Interval.filesamples_t> filesamples, Interval.dtConfigInfo DtConfigInfo)
        {
            int fc;
            DateTime lastDt = DateTime.MinValue;

            fc = filesamples.Count;
            // Returning here keeps filesamples[0] from being read when the list is empty.
            if (filesamples.Count < 1)
                return lastDt;

            // **************************************************
            // Wifi uses Hash codes to compress its ApNames, so as to 
            // minimize the amount of memory it expends. To ensure a new
            // unique ApName does not generate an incorrect hash, or have its
            // hash collide with an existing ApName, we must scan all ApNames
            // to date while we collect all new Ap!!!

            // make sure platformism object is correct, must also happen on each WiFi::Summary call
            string[] strg = filesamples[0].path.Split('\\', '/');
            // The path is split on both separator styles, and the first character of the file name
            // selects the helpers. A name starting with "a" gets AndroidPlatformisms, "s" or "w"
            // gets WindowsPlatformisms, and anything else gets the base Platformisms.
            string platform = strg[strg.Length - 1].Substring(0, 1);
            if (platform == "a")
                fromPlatform = new AndroidPlatformisms();
            else if (platform == "s" || platform == "w")
                fromPlatform = new WindowsPlatformisms();
            else
                fromPlatform = new Platformisms();

            // Recreate all data fresh here
            apHash = new ApHash();

            // Create the AccessPoint Registry; used to store information about AccessPoints (ApDatas)
            apRegistry = new ApRegistry(fromPlatform, apHash, filesamples[0].path + ".csv");

            // Create the WiFi Locales Manager; used to store information about WiFi locales
            wifiApLocaleTable = new WifiApLocaleTable();

            // ReadFile runs against the freshly created hash and registry before any sample is
            // read, so whatever it loads is in place when scan samples arrive.
            ApFileRestore apFileRestore = new ApFileRestore(apHash, apRegistry);
            apFileRestore.ReadFile(DtConfigInfo);

            try
            {
                // go through all trace files in the order as saved; they should already be sorted in time sequence
                for (int fileIx = 0; fileIx < fc; fileIx++)
                {
                    // Summary files skip the whole body, so they get no CloseStates call. When the
                    // final list entry is a summary file, the locale close-out for the last file
                    // does not run either.
                    if (filesamples[fileIx].file_is_summary)
                    {
                        continue;
                    }
                    string lastssid = WifiConnectedTable.unkAp;
                    // keep track of the last time as computed for each file
                    // needed so that we know if we have an error reading the time to keep the time ordered.
                    lastDt = filesamples[fileIx].starttime;
                    DateTime currDt;
                    string wifiInterface = "unknown";

                    /*
                    * Last sample state handler to determine NDIS State Updates
                    * The "last_xx" variables is used to keep state from the start of a trace file.
                    * As we cycle through the data samples, the variables are updated and used to save the state.
                    */
                    WifiSampleState state_lastSample = new WifiSampleState();

                    // Need to walk sample a first time for the wifi state, then choose what else to output.
                    for (int sx = 0; sx < filesamples[fileIx].samples.Count; sx++)
                    {
                        // Each sample's time is the file's start time plus its timestamp in
                        // seconds.
                        Interval.Sample s = filesamples[fileIx].samples[sx];
                        // find the time of this sample
                        currDt = filesamples[fileIx].starttime;
                        // offset time by the time of this sample
                        currDt = currDt.AddSeconds(s.timestamp);

                        // Clean bad timestamps, ensure they are monotonically-increasing
                        if (currDt < lastDt)
                        {
                            // Out-of-order times are logged and pinned to the previous time. For a
                            // file starting at T with timestamps 10 and then 7, the second
                            // sample's T+7s is raised to T+10s, so the rest of the loop sees
                            // non-decreasing times within a file.
                            globalData.addmsg("Sample time is less than last sample time" + currDt.ToString() + ", " + lastDt.ToString());
                            currDt = lastDt;
                        }

                        // Compute Interval.Sample Date:
                        DateTime sampleDate = currDt.Date;

                        // Stays -1 unless an entry hands the remaining list to the scan store.
                        int currInfoEntry = -1;

                        // Handle a sample when it has a wifi object
                        if (s.wifi_ctrvals != null)
                        {
                            // Ordinary entries update state_lastSample. A scan-related entry
                            // instead passes a start index and the whole list to StoreScanSample,
                            // then sets the index to Count so the loop ends after that case.
                            for (int waccessplus = 0; waccessplus < s.wifi_ctrvals.Count; waccessplus++)
                            {
                                Interval.wifi_ctrSample wifi_sample = s.wifi_ctrvals[waccessplus];
                                switch (wifi_sample.wifiType)
                                {
                                    case Interval.wifiSampleTypes.wifiState:
                                        WifiState cascadingState = new WifiState(wifi_sample.wifiString);
                                        // A scanning state is not recorded as the current state;
                                        // the store starts at the next index. A scanning state at
                                        // index 3 passes 4, and entries 4 onward are never seen by
                                        // this switch.
                                        if (cascadingState.state == WifiState.Types.scanning)
                                        {
                                            currInfoEntry = waccessplus + 1;
                                            waccessplus = s.wifi_ctrvals.Count;     // bust out of loop
                                            apRegistry.StoreScanSample(currInfoEntry, s.wifi_ctrvals, currDt);
                                        }
                                        else
                                            state_lastSample.State = cascadingState;
                                        break;
                                    case Interval.wifiSampleTypes.wifiError:
                                        state_lastSample.Error = wifi_sample.wifiString;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnBssid:
                                        state_lastSample.ConnBssid = wifi_sample.wifiString;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnLinkSpeed:
                                        state_lastSample.ConnLinkSpeed = wifi_sample.val;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnLevel:
                                        state_lastSample.ConnLevel = wifi_sample.val;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnInterfaceGuid:
                                        state_lastSample.InterfaceGuid = wifi_sample.wifiString;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnInterfaceCard:
                                        state_lastSample.InterfaceCard = wifi_sample.wifiString;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnSecurity:
                                        state_lastSample.Security = wifi_sample.val;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnCypher:
                                        state_lastSample.Cypher = wifi_sample.val;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnAuthentication:
                                        state_lastSample.Authentication = wifi_sample.val;
                                        break;
                                    case Interval.wifiSampleTypes.wifiConnProfile:
                                        state_lastSample.Profile = wifi_sample.wifiString;
                                        break;
                                    case Interval.wifiSampleTypes.wifiApBssid:
                                        // For an AP BSSID entry the store starts at this same
                                        // index; the frequency and level cases below start two and
                                        // one entries later.
                                        currInfoEntry = waccessplus;
                                        waccessplus = s.wifi_ctrvals.Count;     // bust out of loop
                                        apRegistry.StoreScanSample(currInfoEntry, s.wifi_ctrvals, currDt);
                                        break;
                                    case Interval.wifiSampleTypes.wifiApFrequency:
                                        currInfoEntry = waccessplus + 2;
                                        waccessplus = s.wifi_ctrvals.Count;     // bust out of loop
                                        apRegistry.StoreScanSample(currInfoEntry, s.wifi_ctrvals, currDt);
                                        break;
                                    case Interval.wifiSampleTypes.wifiApLevel:   
                                        currInfoEntry = waccessplus + 1;
                                        waccessplus = s.wifi_ctrvals.Count;     // bust out of loop
                                        apRegistry.StoreScanSample(currInfoEntry, s.wifi_ctrvals, currDt);
                                        break;
                                    // Unknown entry types only log a warning, and the loop moves
                                    // on to the next entry.
                                    default: 
                                        // unknown data; may be extended data in the future
                                        globalData.addmsg("Warning: Invalid Wifi Sample. May be extra info.");
                                        break;
                                }
                            }
                            
                            // Only analyze disconnected samples when we know our current card 
                            // Ignore initial ndis state of disconnected
                            if (s.wifi_ctrvals != null)
                            {
                                // The key joins the last-seen GUID and card, so until both are
                                // reported samples are filed under "UnknownInterface!UnknownCard".
                                wifiInterface = state_lastSample.InterfaceGuid + "!" + state_lastSample.InterfaceCard;
                                if (!Interface_Dict.ContainsKey(wifiInterface))
                                    Interface_Dict.Add(wifiInterface, new WifiInterface(apHash, fromPlatform));

                                // A sample whose first entry is a wifiState with val 1 is not
                                // stored. Every other sample passes state_lastSample, the same
                                // object that later samples keep updating.
                                if( s.wifi_ctrvals[0].wifiType != Interval.wifiSampleTypes.wifiState || s.wifi_ctrvals[0].val != 1 )
                                    Interface_Dict[wifiInterface].StoreSample(state_lastSample, apRegistry, currDt);
                            }

                        }
                        // lastDt advances on every sample, with or without WiFi entries, so the
                        // clamping above applies to all of them.
                        lastDt = currDt;
                    }

                    // Ensure 'None' ApData for each interface; make sure _all_ interfaces are told when a new file starts.
                    // Diff this time with start of next file (DateTime.max if no files); do everything we want to when a new file restarts.
                    foreach (var element in Interface_Dict)
                        if (fileIx + 1 < fc)
                            element.Value.CloseStates(filesamples[fileIx + 1].starttime - filesamples[fileIx].endtime, state_lastSample, lastDt);
                        else
                            element.Value.CloseStates(TimeSpan.MaxValue, state_lastSample, lastDt);

                    // If this is the last file, then close out the locale intervals
                    if (fileIx + 1 == fc)
                        WifiApLocale.currLocale.StoreFinalInterval();
                }
            }
            catch (System.Exception e)
            {
                // An exception ends processing of all remaining samples and files; it is logged
                // and lastDt from the point reached is returned.
                globalData.addmsg("Exception thrown in WifiSummary ComputingSummaries" + e.Message);
            }
			return lastDt;
        }


        /// <summary>
        /// Writes the WiFi summary only when at least one interface was collected. It then always
        /// moves outputs, deletes consumed files and merges the other trace families, whether or
        /// not the WiFi part succeeded.
        /// </summary>
        public void SaveSummaries( Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd)
        {
            // Both paths are resolved up front so the catch block can delete partial outputs by
            // name.
            string wifiFilename = DtConfig.FullPathname(DtConfig.WifiFileName);
            string apFilename = DtConfig.FullPathname(DtConfig.ApFileName);
            StreamWriter sw = null;
            StreamWriter sapw = null;
            try
            {
                if (Interface_Dict.Count > 0)
                {
                    // FileMode.Create truncates any existing summary; a parameterless UTF8Encoding
                    // writes no byte order mark.
                    sw = new StreamWriter(new FileStream(wifiFilename, FileMode.Create, FileAccess.ReadWrite), new System.Text.UTF8Encoding());
                    sw.AutoFlush = true;
                    foreach (var element in Interface_Dict)
                    {
                        // Interfaces whose card was never reported keep the "UnknownCard" default
                        // and get no block; each written interface starts with its own VersionDate
                        // and header.
                        if (element.Value.currState.InterfaceCard != "UnknownCard")
                        {
                            sw.WriteLine("[VersionDate]");
                            // Escaping the slashes and colons makes them literal, so the output
                            // does not depend on the culture's date and time separators.
                            sw.WriteLine("{0}", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                            HeaderSave hsave = new HeaderSave(sw);
                            hsave.WriteHeaderStream(DtConfig, MySysInfo, element.Value.currState.InterfaceCard, RequestedIntervalStart, RequestedIntervalEnd);
                            // The order of the calls below is the file's section layout; the state
                            // section is written without a separate WriteHeaderStream call.
                            WifiStateSave ws = new WifiStateSave(sw);
                            ws.WriteItems(element.Value.wifiStateTable.stateTable);
                            WifiStateTransitSave wst = new WifiStateTransitSave(sw);
                            wst.WriteHeaderStream();
                            wst.WriteItems(element.Value.wifiStateTable.stateTransitTable);
                            WifiConnectedSave wc = new WifiConnectedSave(sw);
                            wc.WriteHeaderStream();
                            wc.WriteItems(element.Value.wifiConnectedTable);
                            WifiErrorSave we = new WifiErrorSave(sw);
                            we.WriteHeaderStream();
                            we.WriteItems(element.Value.wifiErrorTable);
                            WifiApSave wap = new WifiApSave(sw);
                            wap.WriteHeaderStream();
                            wap.WriteItems(apRegistry);
                            // Below version 6.1 the pooled RSS and channel sections are also
                            // written, each ahead of its per-AP counterpart.
                            if ( globalData.Version < 6.1 ) {
                                WifiRssSave wrs = new WifiRssSave(sw);
                                wrs.WriteHeaderStream();
                                wrs.WriteItems(apRegistry);
                            }
                            WifiApConnRss  wcr = new WifiApConnRss(sw);
                            wcr.WriteHeaderStream();
                            wcr.WriteItems(apRegistry, element.Value.wifiConnectedTable);
                            if ( globalData.Version < 6.1 ) {
                                WifiChannelSave  wch = new WifiChannelSave(sw);
                                wch.WriteHeaderStream();
                                wch.WriteItems(apRegistry);
                            }
                            WifiApChannelSave wac = new WifiApChannelSave(sw);
                            wac.WriteHeaderStream();
                            wac.WriteItems(apRegistry, element.Value.wifiConnectedTable);
                            // The locale writer resets its visit marks on each call, so every
                            // interface's block lists all locales.
                            WifiApLocaleSave wal = new WifiApLocaleSave(sw);
                            wal.WriteHeaderStream();
                            wal.WriteItems(apRegistry);
                            // Create AP file where it is saved to disk
                            if (File.Exists(apFilename))
                                CommonHelper.SafeDeleteFile(apFilename, null);
                
                            // The AP file is rewritten for every written interface from the same
                            // shared hash and registry; each pass closes its writer before the
                            // next one replaces sapw.
                            sapw = new StreamWriter(apFilename);
                            sapw.AutoFlush = true;
                            ApFileSave apSave = new ApFileSave(sapw);
                            apSave.WriteHeaderStream();
                            apSave.WriteItems(apHash);
                            ApFileLocaleSave apFLSSave = new ApFileLocaleSave(sapw);
                            apFLSSave.WriteHeaderStream("");
                            apFLSSave.WriteItems(apRegistry);
                            sapw.Close();
                        }
                    }
                    // Closing here flushes the summary before it is moved; the finally block below
                    // covers paths where an exception skipped these Close calls.
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                // A failure anywhere in writing removes both output files, and MoveToUpload then
                // finds no summary to move.
                globalData.addmsg("Warning: Exception writing wifi Summary to file: <" + wifiFilename + ">. Exception: <" + e.Message + ">.");

                if (File.Exists(wifiFilename))
                    CommonHelper.SafeDeleteFile(wifiFilename, null);
                if (File.Exists(apFilename))
                    CommonHelper.SafeDeleteFile(apFilename, null);
           }
            finally
            {
                try
                {
                    if (sw != null)
                        sw.Close();
                    if (sapw != null)
                        sapw.Close();
                }
                catch (Exception e)
                {
                    globalData.addmsg("Warning: Exception in closing wifi Summary Summary file: <" + wifiFilename + ">. Exception: <" + e.Message + ">.");
                }
            }

            // do the wifi Summary list
            MoveToUpload(wifiFilename, DtConfig.WifiFileName, DtConfig);

            // Clear out pre-Wifi SCP limbo: so-called Wifi and Rss Tdts that also matched misnamed .process files.
            if (globalData.Version <= 5.0f)
            {
                // Versions 5.0 and below also clear WiFi-pattern files out of the source folder.
                DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_WIFI_FILES);
            }

            // Cleanup everything left since all .process and .state files now consumed and all 
            // other files unused files must be deleted in source dir to prevent reruns.
            DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_MERGE_FILES);
            DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_COUNTER_FILES);
            DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_SAMPLE_FILES);
            DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_STRING_FILES);
            // With bWillCallSummary set, process files, state files and the AP file are kept.
            // Otherwise they are deleted, and above version 5.0 the WiFi-pattern files go along
            // with the V6 process files.
            if (!globalData.bWillCallSummary)
            {
                if (globalData.Version <= 5.0f)
                {
                    DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_PROCESS_V4_FILES);
                }
                else
                {
                    DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_PROCESS_V6_FILES);
                    DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_WIFI_FILES);
                }
                DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_SSTATE_FILES);

                // The AP file therefore survives this method only when bWillCallSummary is set.
                if (File.Exists(apFilename))
                    CommonHelper.SafeDeleteFile(apFilename, null);
            }
            
            // do the Battery list
            string battFilename = DtConfig.FullPathname(DtConfig.BattFileName);
            // Battery and thermal files are merged with their sources deleted; when no source
            // matches, nothing is created and the move does nothing.
            ConcatTdtsAndDeleteFiles("Battery", battFilename, DtConfig.DirName, DtConfig.FindBattFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
            MoveToUpload(battFilename, DtConfig.BattFileName, DtConfig);
            // do the Thermal list
            string thermFilename = DtConfig.FullPathname(DtConfig.ThermFileName);
            ConcatTdtsAndDeleteFiles("Thermal", thermFilename, DtConfig.DirName, DtConfig.FindThermFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
            MoveToUpload(thermFilename, DtConfig.ThermFileName, DtConfig);
            // do the Foreground list
            string fgndFilename = DtConfig.FullPathname(DtConfig.FgndFileName);
            // Foreground sources come from the user-logs subfolder. They are deleted for 5.0 and
            // below, or for 6.0 and above when bWillCallSummary is clear. In every other case,
            // including versions between 5.0 and 6.0, they are merged but kept.
            if (globalData.Version <= 5.0f || (globalData.Version >= 6.0f && !globalData.bWillCallSummary))
            {
                ConcatTdtsAndDeleteFiles("Foreground", fgndFilename, DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR, DtConfig.FindFgndFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
            }
            else
            {
                ConcatTdtsAndOptionalDeleteFiles("Foreground", fgndFilename, DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR, DtConfig.FindFgndFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd,false);
            }
            MoveToUpload(fgndFilename, DtConfig.FgndFileName, DtConfig);

            // Disk trace, device use, QnR and ProcHotPLog files are handled only from version 6.0
            // on, each merged, sources deleted and moved in turn.
            if (globalData.Version >= 6.0f)
            {
                // do the disktrace list
                string diskTraceFilename = DtConfig.FullPathname(DtConfig.DiskTraceFileName);
                ConcatTdtsAndDeleteFiles("Disktrace", diskTraceFilename, DtConfig.DirName, DtConfig.FindDiskTraceFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
                MoveToUpload(diskTraceFilename, DtConfig.DiskTraceFileName, DtConfig);
                // do the deviceuse list
                string deviceUseFilename = DtConfig.FullPathname(DtConfig.DeviceUseFileName);
                ConcatTdtsAndDeleteFiles("DeviceUse", deviceUseFilename, DtConfig.DirName, DtConfig.FindDeviceUseFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
                MoveToUpload(deviceUseFilename, DtConfig.DeviceUseFileName, DtConfig);
                // do the qnr list
                string qnrFilename = DtConfig.FullPathname(DtConfig.QnRFileName);
                ConcatTdtsAndDeleteFiles("Qnr", qnrFilename, DtConfig.DirName, DtConfig.FindQnRFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
                MoveToUpload(qnrFilename, DtConfig.QnRFileName, DtConfig);
                // do the proc hot p log list
                string procHotPLogFilename = DtConfig.FullPathname(DtConfig.ProcHotPLogFileName);
                ConcatTdtsAndDeleteFiles("ProcHotPLog", procHotPLogFilename, DtConfig.DirName, DtConfig.FindProcHotPLogFiles, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd);
                MoveToUpload(procHotPLogFilename, DtConfig.ProcHotPLogFileName, DtConfig);

                // The Downstream analysis apps overwrite HOTPROCESS and DPTF files so they are updated includ the new date range.
                //   But the clients also try to upload any raw (non-DPP) driver files ...
                if (globalData.bGenerateDPTFAndHOTPROCESS)
                {
                    try
                    {
                        // Both moves share one try, so if the first throws the second is not
                        // attempted; File.Move also throws when the destination already exists.
                        File.Move(DtConfig.DirName + "\\" + DtConfig.DPTFFileName, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.DPTFFileName));
                        File.Move(DtConfig.DirName + "\\" + DtConfig.HOTPROCESSFileName, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.HOTPROCESSFileName));
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Warning: Exception moving DPTF or HOTPROCESS files :");
                        // The full exception text, stack trace included, is logged on a second
                        // message line.
                        globalData.addmsg("   " + e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every file in the folder that matches the search pattern; errors are only
        /// logged.
        /// </summary>
        private void DeleteFiles(string deleteFromFolder, string deleteFilenames)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(deleteFromFolder);
                // GetFiles throws when the folder does not exist; that lands in the outer catch
                // and is logged.
                FileInfo[] fileArray = di.GetFiles(deleteFilenames);
                if (fileArray.GetLength(0) < 1)
                    return;

                foreach (FileInfo fileToDelete in fileArray)
                {
                    try
                    {
                        fileToDelete.Delete();
                    }
                    catch (Exception e)
                    {
                        // A failed delete is logged only when it wraps a non-IO inner exception;
                        // any other failure passes silently and the loop continues with the next
                        // file.
                        if (e.InnerException != null && e.InnerException.GetType() != typeof(IOException)) 
                            globalData.addmsg("Warning: Exception while deleting extra tdt files:" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception while finding files to delete: " + e.Message);
            }
        }

        /// <summary>
        /// Merge with source deletion switched on.
        /// </summary>
        private void ConcatTdtsAndDeleteFiles(string devCollected, string concatTo, string concatFromFolder, string fromFilenames, Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd)
        {
            ConcatTdtsAndOptionalDeleteFiles(devCollected, concatTo, concatFromFolder, fromFilenames, DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd, true);
        }

        /// <summary>
        /// Builds concatTo from a VersionDate line, a HeaderSave block labelled with devCollected,
        /// and the lines of every matching file in array order. Sources are deleted only after the
        /// output is closed, and only when delete is true.
        /// </summary>
        private void ConcatTdtsAndOptionalDeleteFiles(string devCollected, string concatTo, string concatFromFolder, string fromFilenames, Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd, bool delete)
        {
            string fileName = "Unknown";

            try
            {
                DirectoryInfo di = new DirectoryInfo(concatFromFolder);
                FileInfo[] fileArray = di.GetFiles(fromFilenames);
                // With no matches the method returns before creating concatTo, so no empty output
                // file appears.
                if (fileArray.GetLength(0) < 1)
                    return;

                // FileMode.Create overwrites an earlier merged file of the same name.
                StreamWriter sw = new StreamWriter(new FileStream(concatTo, FileMode.Create, FileAccess.ReadWrite), new System.Text.UTF8Encoding());
                sw.AutoFlush = true;
                sw.WriteLine("[VersionDate]");
                sw.WriteLine("{0}", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                HeaderSave hsave = new HeaderSave(sw);
                hsave.WriteHeaderStream(DtConfig, MySysInfo, devCollected, RequestedIntervalStart, RequestedIntervalEnd);

                foreach (FileInfo fileToConcat in fileArray)
                {
                    fileName = fileToConcat.Name;
                    StreamReader sr = fileToConcat.OpenText();
                    if (sr != null)
                    {
                        // Lines are copied one at a time with WriteLine, so each source's last
                        // line ends with a line terminator even if it had none.
                        while (!sr.EndOfStream)
                            sw.WriteLine(sr.ReadLine());
                        sr.Close();
                    }
                }
                sw.Close();
                // An exception while deleting stops the remaining deletes and reaches the catch,
                // which logs only a generic warning.
                if (delete)
                {
                    foreach (FileInfo fileToConcat in fileArray)
                    {
                        fileToConcat.Delete();
                    }
                }
            }
            catch
            {
                globalData.addmsg("Warning: Exception while concatenating tdt files.");
            }
        }

        /// <summary>
        /// Moves a finished file into the upload subfolder under its configured name, creating the
        /// folder if needed; a missing source file is a silent no-op.
        /// </summary>
        private void MoveToUpload(string tdtFile, string tdtFileName, Interval.dtConfigInfo DtConfig)
        {
            try
            {
                if (!File.Exists(tdtFile))
                    return;
                DirectoryInfo di = new DirectoryInfo(Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR));
                if (!di.Exists)
                    di.Create();
                // File.Move throws if a file of that name already sits in the upload folder; the
                // exception is logged and the source stays where it was.
                File.Move(tdtFile, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, tdtFileName));
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception moving tdt Summary file: <" + tdtFile + "> to file: <" + Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, tdtFileName) + ">. Exception: <" + e.Message + ">.");
            }
        }
    }
}
