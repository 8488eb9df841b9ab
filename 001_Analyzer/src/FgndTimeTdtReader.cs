/*
 * Reads foreground-application usage reports from every file in the user-logs folder that matches
 * DtConfig.FindFgndFiles. Each file must hold a "[FgndExeWinSize]" section followed by a
 * "[FgndExeTime]" section. Rows are merged by date and lowercased exe name into section objects
 * the reader creates once, so data from all files and repeated ReadFile calls accumulates
 * together. ReadFile returns an FgndReports that references those same objects. A parse error is
 * logged and reading moves to the next file; a failure outside parsing is logged and rethrown.
 */
using System;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Globalization;

namespace Analyzer {
    public class FgndTimeTdtReader {

        #region work flow
        // constructor, then
        // ReadFile
        public string Filename;
        /// <summary>
        /// Set true once any file has been opened and processed, even if its parse failed partway;
        /// nothing resets it.
        /// </summary>
        public bool ValidTD5File;  // loaded successfully
        #endregion work flow

        #region report sections
        /// <summary>
        /// Static and assigned by each constructor; the nested row classes use it to parse dates.
        /// </summary>
        static System.Globalization.CultureInfo enCultureInfo;
        public System.Guid BattReptID;
        public FgndWindow fgndWindow;
        public FgndTime fgndTime;
        public FgndProcessAttach fgndProcessAttach;
        public FgndExeTimeToD fgndExeTimeToD;
        #endregion report sections

        #region constructors
        public FgndTimeTdtReader() {

            // inits
            ValidTD5File = false;

            // constructors
            fgndWindow = new FgndWindow();
            fgndTime = new FgndTime();
            fgndProcessAttach = new FgndProcessAttach();
            fgndExeTimeToD = new FgndExeTimeToD();

            enCultureInfo = new CultureInfo("en-US");
        }
        #endregion constructors

        public class FgndWindowReptRow {

            #region definitions
            /// <summary>
            /// Index of the first histogram column: fields 0 to 3 are the date, exe name, sample
            /// count and average desktop fraction.
            /// </summary>
            internal const int _nrHistoField = 4;
            #endregion definitions

            // parsed fields
            internal System.DateTime _Date;
            internal string _ExeNamelc;
            internal double _nrSamples;
            internal double _AveFracDesktop;
            internal double[] _Samples;

            /// <summary>
            /// Five limits for nrHistEntries (4) bins; the histogram columns hold one value per
            /// bin.
            /// </summary>
            internal double[] _BinLim = { 0.0, 25.0, 50.0, 75.0, 100.0 };
            internal int nrHistEntries = 4;


            // other meaningful fields

            public void ReptParse(string[] fields) {

                _Date = System.DateTime.ParseExact(fields[0], "MM/dd/yyyy", enCultureInfo);
                _ExeNamelc = fields[1].ToLowerInvariant();
                _nrSamples = Double.Parse(fields[2]);
                _AveFracDesktop = Double.Parse(fields[3]);

                HistoParse(fields, _nrHistoField, nrHistEntries, out _Samples);
            }
            /// <summary>
            /// Copies n numbers starting at fields[nrBase]; too few fields throws from the index.
            /// </summary>
            public virtual void HistoParse(
                string[] fields,
                int nrBase,  // first histo field in list
                int n,
                out double[] amt) {

                // considering: copy only, no error checks
                // self locating, not given test that item(n-1), the last one, exists in list

                // result
                amt = new double[n];

                // copy 
                for (int i = 0; i < n; i++) {
                    amt[i] = Double.Parse(fields[nrBase + i]);
                }
            }

        }

        // TdtFormat V2, V3 report accessors

        public class FgndWindow {
            /// <summary>
            /// Stores the row under its date and exe name, or merges it into the stored row with
            /// the same keys. Merging weights the averages by sample count: 10 samples at 0.5 plus
            /// 30 at 0.9 give (5 + 27) / 40 = 0.8 over 40 samples. Histogram bins add element by
            /// element. Two rows that each have zero samples give NaN.
            /// </summary>
            public void ReportParser(string[] splitter) {

                FgndWindowReptRow _rept = new FgndWindowReptRow();
                _rept.ReptParse(splitter);

                // add date if need be
                if (!date_exe_sizeDict.ContainsKey(_rept._Date))
                    date_exe_sizeDict.Add(_rept._Date,
                        new SortedDictionary<string, FgndWindowReptRow>());

                // add or sum the exe
                if (!date_exe_sizeDict[_rept._Date].ContainsKey(_rept._ExeNamelc))
                    date_exe_sizeDict[_rept._Date].Add(_rept._ExeNamelc, _rept);
                else {

                    // sum numerics
                    FgndWindowReptRow rowInDict = date_exe_sizeDict[_rept._Date][_rept._ExeNamelc];

                    rowInDict._AveFracDesktop = (rowInDict._nrSamples * rowInDict._AveFracDesktop
                        + _rept._nrSamples * _rept._AveFracDesktop)
                        / (rowInDict._nrSamples + _rept._nrSamples);
                    rowInDict._nrSamples += _rept._nrSamples;

                    for (int i = 0; i < _rept._Samples.Length; i++)
                        rowInDict._Samples[i] += _rept._Samples[i];
                }
            }

            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>
                date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();

            public string name = "[FgndExeWinSize]";
        }
        public class FgndTimeReptRow {
            public DateTime _Date;
            public string _ExeNamelc;
            public double _TotSec;

            /// <summary>
            /// Returns false without throwing when field 0 isn't an MM/dd/yyyy date, which ReadFile
            /// uses to detect the end of the section, for example at the next header line. A valid
            /// date with a bad seconds field still throws.
            /// </summary>
            public bool ReptParse(string[] fields) {

                bool reptIsValid = false;

                if (DateTime.TryParseExact(fields[0], "MM/dd/yyyy", enCultureInfo, DateTimeStyles.None, out _Date)) {
                    _ExeNamelc = fields[1].ToLowerInvariant();
                    _TotSec = Double.Parse(fields[2]);
                    reptIsValid = true;
                }

                return reptIsValid;
            }
        }
        public class FgndTime {
            /// <summary>
            /// Sums seconds for rows with the same date and exe. From version 6.0 it also files the
            /// first row seen under the name's prefix before the first ':' in exe_Dict, so
            /// "name:extra" is filed under "name"; later rows with the same prefix do not replace
            /// that entry.
            /// </summary>
            public bool ReportParser(string[] splitter) {

                bool reptIsValid = false;

                FgndTimeReptRow _rept = new FgndTimeReptRow();
                reptIsValid = _rept.ReptParse(splitter);

                if (reptIsValid) {
                    // add date if need be
                    if (!date_exe_timeDict.ContainsKey(_rept._Date))
                        date_exe_timeDict.Add(_rept._Date,
                            new SortedDictionary<string, FgndTimeReptRow>());

                    // add or sum exe time
                    if (!date_exe_timeDict[_rept._Date].ContainsKey(_rept._ExeNamelc))
                        date_exe_timeDict[_rept._Date].Add(_rept._ExeNamelc, _rept);
                    else {
                        // sum numerics
                        FgndTimeReptRow rowInDict = date_exe_timeDict[_rept._Date][_rept._ExeNamelc];
                        rowInDict._TotSec += _rept._TotSec;
                    }

                    if (globalData.Version >= 6.0) {  // V1 version splits name, v2 leaves it alone
                        string s = _rept._ExeNamelc.ToLowerInvariant().Split(':')[0];
                        if (!exe_Dict.ContainsKey(s))
                            exe_Dict.Add(s, _rept);
                    }
                }
                return reptIsValid;
            }

            // sorted dict date/ exe key is already lower case
            public SortedDictionary<DateTime, SortedDictionary<string, FgndTimeReptRow>>
                date_exe_timeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndTimeReptRow>>();

            // other versions do not save this information
            public SortedDictionary<string, FgndTimeReptRow> 
                exe_Dict = new SortedDictionary<string, FgndTimeReptRow>();

            public string name = "[FgndExeTime]";
        }
        public class FgndProcessAttach {
            public void ReportParser(string[] splitter) { }

            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>
                date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();

            public string name = "[FgndProcessAttach]";
        }
        public class FgndExeTimeToD {
            public void ReportParser(string[] splitter) { }

            public SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>
            date_exe_sizeDict = new SortedDictionary<DateTime, SortedDictionary<string, FgndWindowReptRow>>();

            public string name = "[FgndExeTimeToD]";
        }

        /// <summary>
        /// Holds references to the reader's section objects, not copies, so later ReadFile calls
        /// also change reports returned earlier.
        /// </summary>
        public class FgndReports {
            public FgndTime times;
            public FgndWindow windows;
            public FgndProcessAttach processattach;
            public FgndExeTimeToD timeToD;
        }



        #region main program functions
        /// <summary>
        /// Returns an FgndReports with null members if the folder is missing or no file matches;
        /// otherwise its members point at the shared section objects.
        /// </summary>
        public FgndReports ReadFile(Interval.dtConfigInfo DtConfig) {
            FgndReports fgndReports = new FgndReports();    // empty return

            string file = "Unknown";
            // The two strings are joined by plain concatenation, so any path separator has to come
            // from one of them.
            DirectoryInfo myInfo = new DirectoryInfo(DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR);

            if (!myInfo.Exists)
                return fgndReports;  // empty

            FileInfo[] fi = myInfo.GetFiles(DtConfig.FindFgndFiles);
            foreach (FileInfo f in fi) {
                file = f.FullName;
                try {
                    if (file == "Unknown") {
                        globalData.addmsg("FgndReadFile Failed, fgnd file not found: <" + file + ">");
                        return fgndReports;   // empty
                    }
                    else {
                        StreamReader sr = new System.IO.StreamReader(file);

                        string linestr = null;
                        string pattern = ",";
                        char[] delimiter = pattern.ToCharArray();
                        string[] splitter = null;

                        try {

                            // window
                            do {
                                linestr = sr.ReadLine();
                            } while (!linestr.StartsWith(fgndWindow.name));

                            if (!linestr.StartsWith(fgndWindow.name)) {
                                sr.Close();
                                throw new ReptReadException(
                                     "FgndReadFile Failed: <" + file + ">. Corrupted File at " + fgndWindow.name + ". Linestr:<" + linestr + ">");
                            }

                            linestr = sr.ReadLine();
                            // Window rows run until a blank line, the end of the file, or the
                            // "[FgndExeTime]" header.
                            while (linestr != null && linestr != "" && !linestr.StartsWith(fgndTime.name)) {
                                try {
                                    splitter = linestr.Split(delimiter);

                                    fgndWindow.ReportParser(splitter);
                                }
                                catch (Exception e) {
                                    sr.Close();
                                    throw new ReptReadException(
                                         "FgndReadFile Failed: <" + file + ">. Corrupted File at " + fgndWindow.name +
                                         ". Linestr:<" + linestr + ">. Message: <" + e.Message + ">.");
                                }

                                // next row
                                linestr = sr.ReadLine();
                            }

                            // process message
                            if (linestr != null && !linestr.StartsWith(fgndTime.name)) {
                                sr.Close();
                                throw new ReptReadException(
                                     "BattFgndReadFile Failed: <" + file + ">. Corrupted File at " + fgndTime.name + ". Linestr:<" + linestr + ">");
                            }

                            linestr = sr.ReadLine();
                            while (linestr != null && linestr != "") {
                                try {
                                    splitter = linestr.Split(delimiter);

                                    // A row whose first field isn't a date ends the section
                                    // without raising an error.
                                    if (!fgndTime.ReportParser(splitter)) {  // stop at next report

                                        // read process report start and quit
                                        break;
                                    }
                                }
                                catch (Exception e) {
                                    sr.Close();
                                    throw new ReptReadException(
                                         "FgndReadFile Failed: <" + file + ">. Corrupted File at " + fgndTime.name +
                                         ". Linestr:<" + linestr + ">. Message: <" + e.Message + ">.");
                                }
                                // next row
                                linestr = sr.ReadLine();
                            }
                        }
                        catch (Exception e) {
                            sr.Close();
                            // report general failure then go another file
                            globalData.addmsg("FgndReadFile Failed: <" + file + ">. Message: " + e.Message);
                        }

                        // okay
                        fgndReports.windows = fgndWindow;
                        fgndReports.times = fgndTime;
                        fgndReports.processattach = fgndProcessAttach;
                        fgndReports.timeToD = fgndExeTimeToD;

                        // file valid?????????????
                        ValidTD5File = true;
                        sr.Close();
                    }
                }
                catch (Exception e) {
                    globalData.addmsg("FgndReadFile Failed: <" + file + ">. Message: " + e.Message);
                    throw new ReptReadException(
                         "FgndReadFile Failed: <" + file + ">. Message: " + e.Message);
                }
            }

            return fgndReports;
        }
        #endregion main program functions
    }
}
