/*
 * Writes the analyzer's summary file as text sections, each a bracketed header line optionally
 * followed by column titles, then comma-separated rows. SummarySaveDescriptor holds the shared
 * StreamWriter, the header, the date formats and the static brief flag, plus helpers that total
 * histogram samples and bin-centre sums. Each subclass writes one section from one table or
 * registry. With brief set, column titles and the blank lines before most headers are dropped, and
 * histogram pairs are written bare instead of bracketed. The "[AccessPoints]" and "[Locales]"
 * sections use the layout that ApFileRestore reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Analyzer {
    public class SummarySaveDescriptor {

        #region fields
        public StreamWriter sw;
        public string header;
        #endregion fields

        #region common functions
        /// <summary>
        /// Static, so the setting applies to every writer at once.
        /// </summary>
        public static bool brief;
        /// <summary>
        /// The backslashes make '/' and ':' literal, so the output uses slash and colon whatever
        /// separators the current culture defines.
        /// </summary>
        public string dateFormat = "MM\\/dd\\/yyyy";
        public string dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";

        /// <summary>
        /// For each date, writes the date, apId, total sample count and mean RSS, then every
        /// (floor, count) pair. The mean treats each bin as its floor plus 5: bins {-70:2, -60:1}
        /// give 3 samples and a sum of -65*2 + -55 = -185, so the mean is about -61.67. An empty
        /// inner dictionary divides by zero samples and writes NaN.
        /// </summary>
        public void WriteHistogram(string apId, SortedDictionary<DateTime, SortedDictionary<
            int,  // rss floor
            int  // samples 
            >> histograms) {

            foreach (KeyValuePair<DateTime, SortedDictionary<int, int>> kvp in
                histograms) {


                // sparse histo
                int sparseSamples = 0;
                double sparseSum = 0.0;

                foreach (KeyValuePair<int, int> kvp2 in kvp.Value) {
                    sparseSamples += kvp2.Value;
                    sparseSum += (kvp2.Key + 5) * kvp2.Value;  // center of bin
                }

                sw.Write(
                    "{0},{1},{2},{3}",
                    kvp.Key.ToString(dateFormat), apId, sparseSamples, sparseSum / sparseSamples);

                string brief0 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                foreach (KeyValuePair<int, int> kvp2 in kvp.Value)
                    sw.Write(brief0, kvp2.Key, kvp2.Value);
                sw.WriteLine();
            }
        }
        /// <summary>
        /// Adds the histogram's counts into sumHist, creating missing keys, and returns that same
        /// sumHist so callers can keep accumulating across calls. samples and sum cover only this
        /// histogram, with bin centres at key+5 as in WriteHistogram.
        /// </summary>
        public SortedDictionary<int, int> ReduceHistogramWithFloorKey(
           string apId,
           out int samples,
           out double sum,
           SortedDictionary<int, int> sumHist,
           SortedDictionary<int, int> histogram) {

            samples = 0;
            sum = 0.0;

            foreach (KeyValuePair<int, int> kvp in histogram) {
                samples += kvp.Value;

                if (!sumHist.ContainsKey(kvp.Key))
                    sumHist.Add(kvp.Key, 0);

                sum += (kvp.Key + 5) * kvp.Value;  // center of bin

                // sum histo
                sumHist[kvp.Key] += kvp.Value;
            }

            return sumHist;
        }
        /// <summary>
        /// Same accumulation as ReduceHistogramWithFloorKey, but sum adds only the counts, so it
        /// always equals samples.
        /// </summary>
        public SortedDictionary<int, int> ReduceHistogramWithArtificialKey(
            string apId,
            out int samples,
            out double sum,
            SortedDictionary<int, int> sumHist,
            SortedDictionary<int, int> histogram) {

            samples = 0;
            sum = 0.0;

            foreach (KeyValuePair<int, int> kvp in histogram) {
                samples += kvp.Value;

                if (!sumHist.ContainsKey(kvp.Key))
                    sumHist.Add(kvp.Key, 0);

                sum += kvp.Value;

                // sum histo
                sumHist[kvp.Key] += kvp.Value;
            }

            return sumHist;
        }


        #endregion common functions
    }

    public class HeaderSave : SummarySaveDescriptor {

        #region utilities
        public HeaderSave(StreamWriter __sw) {
            sw = __sw;
            header = "[HeaderV5]";
        }
        public string GetHeaderStr() {
            // When brief is set, the header line is just the bracketed name.
            return header + (brief ? "" : "SerialNum,Model,Component,IntervalStart,IntervalEnd");
        }
        /// <summary>
        /// Writes the header line and then one data line: serial number, model, component, and the
        /// requested interval in dateTimeFormat.
        /// </summary>
        public void WriteHeaderStream(
            Interval.dtConfigInfo DtConfig,
            Interval.dtSysInfo MySysInfo,
            string Component,
            DateTime RequestedIntervalStart,
            DateTime RequestedIntervalEnd) {

            sw.WriteLine(GetHeaderStr());

            sw.WriteLine("{0},{1},{2},{3},{4}",
                MySysInfo.SerialNum, MySysInfo.Model,
                Component,
                RequestedIntervalStart.ToString(dateTimeFormat),
                RequestedIntervalEnd.ToString(dateTimeFormat));
        }
        #endregion utilities
    }
    public class ApFileSave : SummarySaveDescriptor {

        #region utilities
        public ApFileSave(StreamWriter __sw) {
            sw = __sw;
            header = "[AccessPoints]";
        }
        public string GetHeaderStr() {
            // The column text sits directly after the name on the header line; ApFileRestore only
            // checks that the line starts with "[AccessPoints]", so the line still matches.
            return header + "AccessPoint,ApId,...";
        }
        public void WriteHeaderStream() {
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// Writes one "key,value" line per apHash entry; ApFileRestore reads column 0 back as the
        /// bssid and column 1 as the apId. The reader skips the trailing blank line.
        /// </summary>
        public void WriteItems(ApHash apHash) {

            foreach (KeyValuePair<string, string> kvp in apHash.apHashDict) {
                sw.WriteLine("{0},{1}", kvp.Key, kvp.Value);
            }
            sw.WriteLine();

        }
        #endregion utilities
    }
    public class ApFileLocaleSave : SummarySaveDescriptor {

        #region utilities
        public ApFileLocaleSave(StreamWriter __sw) {
            sw = __sw;
            header = "[Locales]";
        }
        public string GetHeaderStr() {
            return header + "LocaleName,ApId,ApId,...";
        }
        /// <summary>
        /// stampHeader is written on the same line, ahead of the section header.
        /// </summary>
        public void WriteHeaderStream(string stampHeader) {

            if (!brief)
                sw.WriteLine();
            sw.WriteLine(stampHeader + GetHeaderStr());
        }
        /// <summary>
        /// Writes one line per locale: its name, the apId of the first access point met in it, then
        /// the others gathered by walking anotherApInLocale. The first pass resets every locale
        /// mark to "touch", so marks left as "filed" by an earlier call don't suppress locales now.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry) {

            // mark touches
            foreach (KeyValuePair<string, ApData> kvp1 in apRegistry.apDict) {
                if (kvp1.Value.locale != null)
                    kvp1.Value.locale.visit = "touch";
            }

            foreach (KeyValuePair<string, ApData> kvp1 in apRegistry.apDict) {

                // not in any
                if (kvp1.Value.locale == null)
                    continue;

                // done
                if (kvp1.Value.locale.visit == "filed")
                    continue;

                sw.Write("{0},{1}", kvp1.Value.locale.name, kvp1.Value.apId);

                // list the other apIds
                for (ApData ap1 = kvp1.Value.anotherApInLocale; ap1 != kvp1.Value; ap1 = ap1.anotherApInLocale) {
                    sw.Write(",{0}", ap1.apId);
                    ap1.locale.visit = "filed";
                }
                sw.WriteLine();
            }
        }
        #endregion utilities
    }
    public class WifiConnectedSave : SummarySaveDescriptor {

        #region utilities
        public WifiConnectedSave(StreamWriter __sw) {
            sw = __sw;
            header = "[WifiConnected]";
        }
        public string GetHeaderStr() {
            return header + (brief ? "" :
                 "AccessPoint,'TimeConnected:',Samples,Average,Time Connected SPARSE HISTOGRAM[Time,Count]EXPONENTIAL, 'LastRSS:',Samples,Average,LastRSS SPARSE HISTOGRAM[Time,Count]EXPONENTIAL");
        }
        public void WriteHeaderStream() {

            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// For each access point key, writes the sample count and mean of the time-connected
        /// histogram and its pairs, then the same for lastRssDict under the same key. That key must
        /// exist in lastRssDict or the lookup throws; an empty histogram writes NaN.
        /// </summary>
        public void WriteItems(WifiConnectedTable wifiConnectedTable) {

            foreach (KeyValuePair<string, SortedDictionary<double, int>> kvp1 in
                wifiConnectedTable.connectedDict) {

                int sparseSamples = 0;
                double sparseSum = 0.0;


                foreach (KeyValuePair<double, int> kvp2 in kvp1.Value) {
                    sparseSamples += kvp2.Value;
                    // Bins are exponential, key k covering k to 2k, so each bin counts at its
                    // midpoint 1.5k: key 10 with count 4 adds 60.
                    sparseSum += (kvp2.Key + (2 * kvp2.Key)) / 2 * kvp2.Value;  // consistent with report driver
                }

                sw.Write(
                    "{0},{1},{2},{3}",
                    kvp1.Key, "Time Connected:", sparseSamples, sparseSum / sparseSamples);

                string brief0 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                foreach (KeyValuePair<double, int> kvp2 in kvp1.Value)
                    sw.Write(brief0, kvp2.Key, kvp2.Value);

                // do the second set
                sparseSamples = 0;
                sparseSum = 0.0;


                foreach (KeyValuePair<int, int> kvp2 in wifiConnectedTable.lastRssDict[kvp1.Key]) {
                    sparseSamples += kvp2.Value;
                    // 2.0 forces double arithmetic for the int keys, so odd keys keep their half:
                    // key 3 with count 1 adds 4.5.
                    sparseSum += (kvp2.Key + (2.0 * kvp2.Key)) / 2 * kvp2.Value;
                }

                sw.Write(",{0},{1},{2}", "LastRSS:", sparseSamples, sparseSum / sparseSamples);

                brief0 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                foreach (KeyValuePair<int, int> kvp2 in wifiConnectedTable.lastRssDict[kvp1.Key])
                    sw.Write(brief0, kvp2.Key, kvp2.Value);

                // terminate
                sw.WriteLine();
            }
        }
        #endregion utilities
    }
    public class WifiErrorSave : SummarySaveDescriptor {

        #region utilities
        public WifiErrorSave(StreamWriter __sw) {
            sw = __sw;
            header = "[WifiErrors]";
        }
        public string GetHeaderStr() {
            return header + (brief ? "" : "Date,Error, SPARSE HISTOGRAM[AccessPoint,Count]");
        }
        public void WriteHeaderStream() {
            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// Writes one line per (date, error) pair: the date part of the key, the error string, then
        /// every (access point, count) pair.
        /// </summary>
        public void WriteItems(WifiErrorTable wifiErrorTable) {

            SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>> _sumOverBssidErrorDict =
                new SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>>();

            foreach (KeyValuePair<DateTime, SortedDictionary<string, SortedDictionary<string, int>>> kvp1 in
                 wifiErrorTable.errorDict) {

                foreach (KeyValuePair<string, SortedDictionary<string, int>> kvp2 in kvp1.Value) {

                    sw.Write("{0},{1}", kvp1.Key.Date.ToString(dateFormat), kvp2.Key);
                    string brief0 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                    foreach (KeyValuePair<string, int> kvp3 in kvp2.Value)
                        sw.Write(brief0, kvp3.Key, kvp3.Value);
                    sw.WriteLine();
                }
            }
        }
        #endregion utilities
    }
    public class WifiStateSave : SummarySaveDescriptor {

        #region utilities
        public WifiStateSave(StreamWriter __sw) {
            sw = __sw;
            header = "[WifiStates]";
        }
        public string GetHeaderStr() {
            return header + (brief ? "" :
                   "Date,Samples,Average,SPARSE HISTOGRAM[StateStr,SecsInState]BySTRING");
        }
        /// <summary>
        /// Unlike the other writers, this one writes its own header before the rows.
        /// </summary>
        public void WriteItems(StateTable stateTable) {

            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());

            // For each date, samples totals the occurrences over all states, and the average is
            // total seconds in state divided by those occurrences. Example: 3 and 1 occurrences
            // with 30 s and 10 s give 4 and 10.00. Zero occurrences give NaN.
            foreach (KeyValuePair<DateTime, State_Data> kvp1 in stateTable.dict) {

                int samples = 0;
                double _averageTime = 0.0;

                foreach (KeyValuePair<WifiState.Types, StateData> kvp2 in kvp1.Value.dict) {
                    samples += kvp2.Value.occurred;
                    _averageTime += kvp2.Value.timeInState.TotalSeconds;
                }
                sw.Write("{0},{1},{2:F2}", kvp1.Key.ToString(dateFormat), samples, _averageTime / samples);

                string brief0 = (brief ? ",{0},{1:F2}" : ",  [{0},{1:F2}]");
                foreach (KeyValuePair<WifiState.Types, StateData> kvp2 in kvp1.Value.dict)
                    sw.Write(brief0, kvp2.Value.name, kvp2.Value.timeInState.TotalSeconds);
                sw.WriteLine();
            }
        }
        #endregion utilities
    }
    public class WifiStateTransitSave : SummarySaveDescriptor {

        #region utilities
        public WifiStateTransitSave(StreamWriter __sw) {
            sw = __sw;
            header = "[WifiStateTransit]";
        }
        public string GetHeaderStr() {
            return header + (brief ? "" :
                   "Date,Samples,Average,SPARSE HISTOGRAM[StateTransitStr,Count]BySTRING");
        }
        public void WriteHeaderStream() {

            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// For each date, writes the total occurrence count, then the sum of every transit's
        /// enteredTime.Second as it stands without dividing, then every (transit string, count)
        /// pair.
        /// </summary>
        public void WriteItems(WifiTransitTable transitTable) {

            foreach (KeyValuePair<DateTime, SortedDictionary<string, StateTransitData>> kvp1 in transitTable.dict) {


                int occurred = 0;
                double _averageEntry = 0.0;

                foreach (KeyValuePair<string, StateTransitData> kvp2 in kvp1.Value) {
                    occurred += kvp2.Value.occurred;
                    _averageEntry += kvp2.Value.enteredTime.Second;
                }

                sw.Write("{0},{1},{2}", kvp1.Key.ToString(dateFormat), occurred, _averageEntry);

                string brief0 = (brief ? ",{0},{1}" : ",  [{0},{1}]");
                foreach (KeyValuePair<string, StateTransitData> kvp2 in kvp1.Value)
                    sw.Write(brief0, kvp2.Key, kvp2.Value.occurred);
                sw.WriteLine();
            }
        }
        #endregion utilities
    }
    public class WifiApSave : SummarySaveDescriptor {

        #region utilities
        public WifiApSave(StreamWriter __sw) {
            sw = __sw;
            header = "[WifiAccessPoints]";
        }
        public string GetHeaderStr() {
            return header + (brief ? "" : "Date,AccessPointId,SecurityEnabled,Authentication,Cipher");
        }
        public void WriteHeaderStream() {

            if (!brief)
                sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }
        /// <summary>
        /// Writes one line per registered access point whose authAlgo is nonzero; authAlgo and
        /// cipherAlgo are used as indexes into ApData's string tables.
        /// </summary>
        public void WriteItems(ApRegistry apRegistry) {

            foreach (KeyValuePair<string, ApData> apData in apRegistry.apDict) {

                // saving time: quit if we didnt connect & we looked up mac
                if (apData.Value.authAlgo == 0)
                    continue;

                sw.WriteLine("{0},{1},{2},{3},{4}", apData.Value.connectEnd.ToString(dateFormat), apData.Value.apId,
                               apData.Value.securityEnabled, ApData.AuthAlgoStrings[apData.Value.authAlgo],
                               ApData.CipherAlgoStrings[apData.Value.cipherAlgo]);
            }
        }
        #endregion utilities
    }
}
