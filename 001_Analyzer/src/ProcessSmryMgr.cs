/*
 * Aggregates per-process figures from parsed sample files into per-day summaries and writes them
 * as one .plist text file. incorporateASampleFile takes files in the order given: it opens a new
 * day when a file starts after 23:59:59 of the current day, rebuilds the module-to-version map for
 * that file and merges each process into the day's dictionary keyed by ProcessNameNVer.
 * saveProcessSummary closes the open day, writes a header, one <pList:...> block per day with one
 * CSV line per process, and may move the file for upload. The highest sample version seen decides
 * both the header's column list and each line's extra fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using static Analyzer.FgndTimeTdtReader;
using static Analyzer.Interval;


namespace Analyzer
{
    /// <summary>
    /// Computes a process summary file for each collection 
    /// Essentially a summary of the cronInterval_Sec summaries but some refinements so that
    /// 1) a separate file is maintained for each day
    /// 2) the data is aggregated so that most of the times differing only in secs do not
    ///     get repeated
    /// It also contains extra information for each process like foreground time and
    ///     foreground window sizes
    /// </summary>
    class ProcessSmryMgr
    {
        //class variables/fields
        public int process_data_version = 0; //dp stores data version in plist file for specifying  info  like etw availability, flags...starting dp6
        /// <summary>
        /// Used as a process's version when no module in the file has its main module's name, so
        /// the process still gets a key.
        /// </summary>
        private const string DEFAULT_MODULE_VERSION = "0.0.0.0";      // productMS: 0.0 productLS 0.0
        private const string PROCESS_DATA_DELIM = ",";         //can't be a \t
        public const string PLIST_FILE_POSTFIX = ".plist";
        /// <summary>
        /// Before version 6, processes whose lowercased name starts with this get a separate key
        /// per start time instead of being merged.
        /// </summary>
        public const string WWAHOST_EXE = "wwahost.exe";
        private const string PROC_SMRY_COLUMNS = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,processDesc,processCompany";
        private const string PROC_SMRY_COLUMNS_V6 = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,processDesc,processCompany";
        private const string PROC_SMRY_COLUMNS_V6X = "processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,avgMemory,peakMemory,processDesc,processCompany";
        /// <summary>
        /// Finished days in the order they were closed; each becomes one &lt;pList:...&gt; block in
        /// the output.
        /// </summary>
        private List<DailyProcessList> listOf_DailyProcList = new List<DailyProcessList>(10);
        /// <summary>
        /// Set by createWriterInDir and then used by the upload move and the error messages, so it
        /// names the file of the latest save.
        /// </summary>
        private string pListFileName = "";
        /// <summary>
        /// Starts true and is cleared once any version 6+ sample file reports no ETW data; nothing
        /// here sets it back, so every day's ETW columns then print -1.
        /// </summary>
        public bool bETWEnabled = true;

        //temp data until we are done with a day and then we will write those to listOf_DailyProcList
        private static readonly DateTime DEFAULT_START_TIME = DateTime.MaxValue;
        /// <summary>
        /// MaxValue marks that no sample file has been taken in yet; incorporateASampleFile tests
        /// for it to open the first day.
        /// </summary>
        private DateTime _startTimeCurrDay = DEFAULT_START_TIME;
        /// <summary>
        /// 23:59:59 of the day being built; a file starting later than this opens a new day.
        /// </summary>
        private DateTime _endTimeCurrDay = DateTime.MinValue;
        /// <summary>
        /// Sum of end minus start over the files merged into the current day.
        /// </summary>
        private TimeSpan _totalTimeInFilesToday = TimeSpan.FromSeconds(0);
        /// <summary>
        /// Null until the first file is taken in; it stays the open day until a new day or
        /// saveProcessSummary appends it to listOf_DailyProcList.
        /// </summary>
        private DailyProcessList _procListCurrDay = null;
        /// <summary>
        /// Lowercased module name to version string for the file being merged; rebuilt for each
        /// file.
        /// </summary>
        private Dictionary<string, string> _mdlNmeToVrsn = new Dictionary<string, string>();

        public void saveProcessSummary(string directory, dtSysInfo MySysInfo, FgndReports fgndReports, dtConfigInfo DTConfig)
        {
            // Appends the open day first so the last, partial day is written too.
            if (_procListCurrDay != null)
            {
                addADaysDataToMasterList();
            }

            TextWriter pListWriter = null;
            try
            {
                // A missing directory or a failed open gives TextWriter.Null; returning here also
                // skips the move to the upload directory.
                pListWriter = createWriterInDir(directory, PLIST_FILE_POSTFIX);
                if (pListWriter == TextWriter.Null) return;
            
                //write a header
                pListWriter.Write(createFileHeader(MySysInfo));

                foreach (DailyProcessList dList in listOf_DailyProcList)
                {
                    //one foreach day

                    //generate & add a daily header to output
                    //format: <pList: 06/19/2012 15:24:30,06/19/2012 23:59:59,86675>
                    StringBuilder daySmry = new StringBuilder(
                        "<pList:" + inProperCSV(dList.startTimeInFile.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss")) + "," +
                        inProperCSV(dList.endTimeInFile.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss")) + "," + 
                        inProperCSV(dList.totalTimeInFilesToday.ToString()) + ">\n");
                        
                    //one foreach process in that day
                    foreach (ProcessNameNVer processAndVerKey in dList.processList.Keys)
                    {
                        // Name and version start each line; procSmryInOutputFormat supplies the
                        // remaining columns.
                        daySmry.Append(inProperCSV(processAndVerKey.ProcName) + "," +
                            inProperCSV(processAndVerKey.Version) + ",");

                        // Foreground data is looked up by the date part of the day's start time.
                        string fgndToProcType = fgndToString(processAndVerKey.ProcName, dList.startTimeInFile.Date, fgndReports);

                        //create a complete process entry at the end of daySmry
                        daySmry.Append(dList.processList[processAndVerKey].procSmryInOutputFormat(processAndVerKey, fgndToProcType, process_data_version, bETWEnabled));

                        //create a new Process entry for the next process AND if it is the last entry end the dayEntry by '\n'
                        daySmry.Append("\n");
                    }

                    daySmry.Append("</pList>\n");
                    pListWriter.Write(daySmry.ToString()); //add this day's summary to smryStrm 
                }
                pListWriter.Close();
            }
            catch (Exception e)
            {
                // A failure while writing is only logged; the partial file is still closed and the
                // move below still runs.
                globalData.addmsg("Warning: Exception writing pList file: <" + pListFileName + "> to file: "
                + "<" + Path.Combine(DTConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, pListFileName) + ">. Exception: <" + e.Message + ">.");
            }
            finally
            {
                // Close runs again here so the file is released even when writing threw before the
                // Close in the try.
                try { if (pListWriter != null) pListWriter.Close(); }
                catch (Exception e)
                {
                    globalData.addmsg("Warning: Exception closing pList file: <" + pListFileName + "> to file: "
                    + "<" + Path.Combine(DTConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, pListFileName) + ">. Exception: <" + e.Message + ">.");
                }
            }

            movePlistFileToUploadDir(directory, DTConfig);
        }

        /// <summary>
        /// Builds Fgnd:&lt;total seconds&gt;:&lt;sample&gt; &lt;sample&gt; ... for one process on
        /// one date, e.g. Fgnd:12.50:800.00 1024.00. The #.00 format drops a leading zero, so 0.5
        /// prints as .50. It returns an empty string when the process has no foreground time that
        /// date or when window-size data is absent altogether.
        /// </summary>
        string fgndToString(string processName, DateTime atDate, FgndReports fgndReports)
        {
            //Fgnd:2s 5s 10s 12s: where each sample means the size of the foregound window at that sample instant

            string timesStr = "";
            if (fgndReports.times == null || fgndReports.times.date_exe_timeDict == null) return "";

            //add the total time spent as a foreground application
            if (fgndReports.times.date_exe_timeDict.ContainsKey(atDate))
            if (fgndReports.times.date_exe_timeDict[atDate].ContainsKey(processName.ToLowerInvariant()))
                timesStr +=       fgndReports.times.date_exe_timeDict[atDate][processName]._TotSec.ToString("#.00") + ":";
            // Without a foreground total for this process, its window sizes are not reported
            // either.
            if (timesStr == "")
                return "";

            //add foreground window sizes
            if (fgndReports.windows == null || fgndReports.windows.date_exe_sizeDict == null) return "";


            if (fgndReports.windows.date_exe_sizeDict.ContainsKey(atDate))
            {
                if (fgndReports.windows.date_exe_sizeDict[atDate].ContainsKey(processName))
                {
                    int nsz = fgndReports.windows.date_exe_sizeDict[atDate][processName]._Samples.Length;
                    // Samples are joined by single spaces with none after the last; with no
                    // samples the result ends at the colon after the total.
                    for (int i = 0; i < nsz; i++)
                        timesStr += fgndReports.windows.date_exe_sizeDict[atDate][processName]._Samples[i].ToString("#.00") + (i < nsz - 1 ? " " : "");
                }
            }

            return "Fgnd:" + timesStr;
        }

        /// <summary>
        /// Runs only when the config asks to save for upload; it moves, not copies, the file from
        /// sourceDir into the upload folder under DTConfig.DirName, creating that folder if needed.
        /// </summary>
        void movePlistFileToUploadDir(string sourceDir, dtConfigInfo DTConfig)
        {
            //Move under upload directory
            if (DTConfig.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
            {
                // A failed move is only logged and leaves the file in sourceDir.
                try
                {
                    //Create uplaod directory if does not exist
                    DirectoryInfo di = new DirectoryInfo(Path.Combine(DTConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR));
                    if (!di.Exists)
                        di.Create();

                    //now move the file in the upload dir for upload purpose
                    File.Move(sourceDir + Path.DirectorySeparatorChar + pListFileName, Path.Combine(DTConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, pListFileName));
                }
                catch (Exception e1)
                {
                    globalData.addmsg("Warning: Exception copying pList file: <" + pListFileName + "> to file: "
                        + "<" + Path.Combine(DTConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, pListFileName) + ">. Exception: <" + e1.Message + ">.");
                }
            }
        }

        /// <summary>
        /// Running totals for one process name and version within one day; addProcessDataToSmry
        /// adds each sample file's figures and procSmryInOutputFormat writes them as the columns
        /// after name and version.
        /// </summary>
        internal class ProcSmryData
        {
            /// <summary>
            /// Description and company strings read from the executable are cut to this many
            /// characters.
            /// </summary>
            public static int MAX_STR_LEN = 254;
            /// <summary>
            /// A procType of this length or longer is written as u; shorter values, such as
            /// S-1-5-18, are written as they are.
            /// </summary>
            public static int NON_USER_SID_LEN_MAX = 12;

            /// <summary>
            /// MaxValue until a real start time is seen, so the first one always replaces it.
            /// </summary>
            internal DateTime firstStartTime = DateTime.MaxValue;
            internal TimeSpan totalTimeRun = TimeSpan.FromSeconds(0);
            internal ulong numRuns = 0;
            internal string procType = "Unknown";
            internal double cpuKernel_Sec = 0;
            internal double cpuUser_Sec = 0;
            internal ulong ioBytesRead = 0;
            internal ulong ioBytesWrite = 0;
            internal ulong ioBytesOther = 0;
            internal ulong pagefaults = 0;
            /// <summary>
            /// Index layout follows procStats; 0 to 12 are summed (6 to 12 only when ETW data is
            /// present), 13 holds a running average and 14 a peak.
            /// </summary>
            internal ulong[] stats = new ulong[15]; //listed in utils.cs - stats[] comment
            /// <summary>
            /// Path of the main module, read at output time for description and company.
            /// </summary>
            internal string processFileName = "";
            internal string procDesc = "";
            internal string procCompany = "";
            /// <summary>
            /// Builds the columns from processType onward, comma separated with no trailing comma,
            /// so the caller adds only the line break.
            /// </summary>
            public string procSmryInOutputFormat(ProcessNameNVer _processNameVer, string fgndToProcType, int process_data_version, bool bETWEnabled)
            {
                StringBuilder output = new StringBuilder(1024);

                //procType generates something similar to the information that Task Manager provides
                output.Append(
                    (!(!String.IsNullOrEmpty(procType) && procType.Length >= NON_USER_SID_LEN_MAX) ? inProperCSV(procType) : "u")
                    + " " +
                    inProperCSV(fgndToProcType) + ",");

                //"firstStartTime,totalTimeRun,numRuns,cpuRunTime_Sec,IObytes(read),IObytes(write),IObytes(other),pagefaults\n";
                output.Append(inProperCSV(firstStartTime.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss")) + ",");
                // TimeSpan.ToString gives [d.]hh:mm:ss, e.g. 1.02:03:04 for one day, 2 h, 3 min
                // and 4 s.
                output.Append(inProperCSV(totalTimeRun.ToString()) + ",");
                // A process only ever seen already running when each file began has numRuns 0; it
                // is still written as one run.
                output.Append((numRuns > 0 ? inProperCSV(numRuns.ToString()) : "1") + ",");
                // Double.ToString uses the current culture, so the decimal separator may be a
                // comma, which inProperCSV then quotes.
                output.Append(inProperCSV(cpuKernel_Sec.ToString()) + ",");
                output.Append(inProperCSV(cpuUser_Sec.ToString()) + ",");
                output.Append(inProperCSV(ioBytesRead.ToString()) + ",");
                output.Append(inProperCSV(ioBytesWrite.ToString()) + ",");
                output.Append(inProperCSV(ioBytesOther.ToString()) + ",");
                output.Append(inProperCSV(pagefaults.ToString()) + ",");
                
                // Version 6 adds seven columns, hardpagefaults through UdpIpReceivebytes, taken
                // from stats[6] to stats[12].
                if (process_data_version >= 6)
                {
                    // The ETW flag is shared by the whole manager, so it applies to every process
                    // in every day.
                    if (bETWEnabled == true)
                    { //We use array indexes of 6-12
                        for (int i = 6; i < 13; i++)
                            output.Append(inProperCSV(stats[i].ToString()) + ",");
                    }
                    else
                    {
                        // For all the values that ETW stats is missing, append -1
                        int _NO_ETW_STATS_ = (int)-1 ;

                        // Each of the seven columns holds -1 so the column count still matches the
                        // header.
                        for (int i = 6; i < 13; i++)
                            output.Append(inProperCSV(_NO_ETW_STATS_.ToString()) + ",");
                    }
                }

                // Version 7 adds avgMemory and peakMemory from stats[13] and stats[14].
                if (process_data_version >= 7)
                { //We use array indexes 
                    for (int i = 13; i < 15; i++) //44 and 45
                        output.Append(inProperCSV(stats[i].ToString()) + ",");
                }
                // Description and company are read from the executable on disk each time a line is
                // written, not when samples are merged.
                _setProcessDetails();
                output.Append(inProperCSV(procDesc) + ",");
                output.Append(inProperCSV(procCompany));

                return output.ToString();
            }

            [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
            private void _setProcessDetails()
            {
                // A blank path leaves procDesc and procCompany as they were, empty unless an
                // earlier call set them.
                if (processFileName != null && processFileName.Trim().Length > 0)
                {
                    try
                    {
                        // Any failure to read version info, such as a missing file, blanks both
                        // fields instead of stopping the output.
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(processFileName);
                        procDesc = fileVersionInfo.FileDescription == null ? ""
                            : fileVersionInfo.FileDescription.Substring(0, Math.Min(fileVersionInfo.FileDescription.Length, MAX_STR_LEN));
                        procCompany = fileVersionInfo.CompanyName == null ? ""
                            : fileVersionInfo.CompanyName.Substring(0, Math.Min(fileVersionInfo.CompanyName.Length, MAX_STR_LEN));
                    }
                    catch
                    {
                        procDesc = "";
                        procCompany = "";
                    }
                }
            }
        }

        /// <summary>
        /// Escapes one CSV field: double quotes are always doubled, and the field is wrapped in
        /// quotes only when it holds a comma, CR or LF. So a"b becomes a""b and a,b becomes "a,b".
        /// </summary>
        public static string inProperCSV(string s)
        {
            // Null and empty pass through unchanged; a null field adds nothing when concatenated
            // into the line.
            if (String.IsNullOrEmpty(s)) return s;

            StringBuilder news = new StringBuilder(s.Length + 10);

            bool bQuoteNeeded = false;
            if (s.Contains(",") ||
                s.Contains("\r") || s.Contains("\n"))
            {
                bQuoteNeeded = true;
            }

            news.Append(s);
            news.Replace("\"", "\"\"");

            return (bQuoteNeeded ? "\"" + news.ToString() + "\"" : news.ToString());
        }

        /// <summary>
        /// Command-line driver: summarizes the sample files in args[0], or a default folder, then
        /// runs Interval over the same folder with options taken from the remaining arguments.
        /// </summary>
        public static void Main(string[] args)
        {
            ProcessSmryMgr psMgr = new ProcessSmryMgr();

            smgr aSmplFlMgr = new smgr();
            // these files were created with versions of smgr that contain proc array sort routines.
            // the files contain (mostly) sorted proc arrays, some with discontinuities in the
            // sort order. tihs will stress the block locator logic. 
            string directory = args.Length > 0 ? args[0] : @"C:\COLLSVCDATA";
            // Files are merged in the order samplefiles returns them, and day grouping depends on
            // that order.
            smgr.summary_t[] filelist = aSmplFlMgr.samplefiles(directory);
            Console.WriteLine("# of files read: " + filelist.Length);
            for (int ii = 0; ii < filelist.Length; ++ii)
            {
                // Files flagged as summary files are skipped; only raw sample files are merged.
                if (!filelist[ii].is_summary_file)
                {
                    smgr curSampleFileMgr = new smgr();
                    Console.WriteLine("Reading file: " + filelist[ii].path);
                    try
                    {
                        curSampleFileMgr.readfile(filelist[ii].path);
                        psMgr.incorporateASampleFile(curSampleFileMgr);
                    }
                    catch (Exception e)
                    {
                        // One unreadable file ends the whole run, so no plist is written.
                        globalData.addmsg("Warning: Exception reading " + filelist[ii].path + ":");
                        globalData.addmsg("   " + e.ToString());
                        return;
                    }
                }
            }

            FgndReports fgndReports = new FgndReports();
            // Saves with a default system info and a config that does not save for upload, so the
            // plist stays in directory.
            psMgr.saveProcessSummary(directory, default(dtSysInfo), fgndReports, new dtConfigInfo(dtConfigInfo.SaveDtreeFlag.No, dtConfigInfo.SaveForUploadFlag.No, dtConfigInfo.SaveAsPreviousFlag.No, ""));

            // the analyzer engine over the folder's sample files, with the system and config info of the options
            dtSysInfo sysInfo = default(dtSysInfo);
            dtConfigInfo configInfo = new dtConfigInfo(dtConfigInfo.SaveDtreeFlag.No, dtConfigInfo.SaveForUploadFlag.No, dtConfigInfo.SaveAsPreviousFlag.No, "");
            // sysInfo.SetFromOptions parses the arguments after the first, and its result feeds
            // configInfo.SetFromOptions.
            configInfo.SetFromOptions(sysInfo.SetFromOptions(args.Skip(1).ToList()));
            new Interval(directory, DateTime.MinValue, DateTime.MaxValue, configInfo, sysInfo);

            // Waits for a key only in an interactive console, so redirected runs exit at once.
            if (!Console.IsInputRedirected) Console.ReadKey();
        }

        /// <summary>
        /// Creates the output file named from the current local time as
        /// year_month_day_hour_minute_second plus filePostfix. It returns TextWriter.Null, not
        /// null, on any failure, so callers test against that.
        /// </summary>
        private TextWriter createWriterInDir(string directory, string filePostfix)
        {
            if (directory == null) return TextWriter.Null;

            DateTime now = DateTime.Now;
            DirectoryInfo di = new DirectoryInfo(directory);
            if (!di.Exists) return TextWriter.Null;

            // Also sets pListFileName, which the later save steps use.
            pListFileName = now.ToString("yyyy_MM_dd_hh_mm_ss") + (filePostfix != null ? filePostfix : "");
            try
            {
                // A UTF8Encoding built this way writes no byte-order mark.
                TextWriter tw = new StreamWriter(new FileStream(Path.Combine(directory, pListFileName),
                    FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
                return tw;
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception creating " + pListFileName + ":");
                globalData.addmsg("   " + e.ToString());
                return TextWriter.Null;
            }
        }

        /// <summary>
        /// Builds the &lt;header&gt; block: tool versions, device identity, BasicSystemInfo's
        /// lines, the daily header format and the column list matching process_data_version.
        /// </summary>
        protected string createFileHeader(dtSysInfo mySysInfo)
        {
            //create Dt summary (header
            StringBuilder allTxt = new StringBuilder("<header>\n");
            allTxt.Append("DCA_version=" + globalData.Version.ToString((IFormatProvider)CultureInfo.InvariantCulture) + "\n");
            allTxt.Append("VC_version=" + globalData.VC_version.ToString((IFormatProvider)CultureInfo.InvariantCulture) + "\n");

            // BuildDate must match MM/dd/yyyy HH:mm:ss; otherwise ParseExact throws,
            // saveProcessSummary logs it and no day data is written.
            if (globalData.Version > 6.0)
            {
                DateTime BuildDate = DateTime.ParseExact(globalData.BuildDate, "MM\\/dd\\/yyyy HH\\:mm\\:ss", (IFormatProvider)CultureInfo.InvariantCulture);
                // Written in the current culture's default DateTime format.
                allTxt.Append("VersionDate=" + BuildDate.ToString() + "\n");
            }

            allTxt.Append("serialNum=" + mySysInfo.SerialNum + "\n");
            if (globalData.Version > 6.0)
            {
                allTxt.Append("surserialNum=" + mySysInfo.SurSerialNum + "\n");
            }

            allTxt.Append("firstBootDate=" + mySysInfo.systemFirstBootDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss") + "\n");
                // this key is conditionalized because it uses the WMI interface added in DCA 6x
            if (this.process_data_version >= 6)
            {
                allTxt.Append("modelVendor=" + mySysInfo.ModelVendor + "\n");
                allTxt.Append("modelName=" + mySysInfo.ModelName + "\n");
                allTxt.Append("modelVersion=" + mySysInfo.ModelVersion + "\n");

                allTxt.Append("cpuName=" + mySysInfo.Cpu + "\n");
                allTxt.Append("cpuMaxClockSpeed=" + mySysInfo.MaxClockSpeed + "\n");
            }

            // A fresh BasicSystemInfo queries WMI and the registry on each header build; its
            // ToString supplies one key=value line per field.
            BasicSystemInfo bsysInfo = new BasicSystemInfo();
            allTxt.Append(bsysInfo.ToString());

            //create dailySmry (header3
            allTxt.Append("dailyHeader=startTime,endTime,totalTimeInFilesToday(sec)\n");

            //individual process smry data to come next...
            //create entries for processes 
            if (this.process_data_version >= 6)
            {
                // These lists must match procSmryInOutputFormat: version 7 adds avgMemory and
                // peakMemory, version 6 the seven hard-fault, disk and network columns.
                if (this.process_data_version >= 7)
                    allTxt.Append("columns=processName,processVer,processType,firstStartTime,totalTimeRun,numRuns," +
                        "cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,"
                        + "diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,avgMemory,peakMemory,processDesc,processCompany\n");
                else
                    allTxt.Append("columns=processName,processVer,processType,firstStartTime,totalTimeRun,numRuns," +
                        "cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,hardpagefaults,"
                        + "diskIObytes(read),diskIObytes(write),TcpIpSendbytes,TcpIpReceivebytes,UdpIpSendbytes,UdpIpReceivebytes,processDesc,processCompany\n");
            }
            else
                allTxt.Append("columns=processName,processVer,processType,firstStartTime,totalTimeRun,numRuns,cpu(kernel)_sec,cpu(user)_sec,IObytes(read),IObytes(write),IObytes(other),pagefaults,processDesc,processCompany\n");

            allTxt.Append("</header>\n");

            return allTxt.ToString();
        }

        /// <summary>
        /// Merges one parsed sample file into the current day, ignoring null input, files with no
        /// process array and files whose header start time is 0. A day opened at 08:10 takes every
        /// file starting up to 23:59:59, and a file starting at 00:05 next morning opens the next
        /// day.
        /// </summary>
        public void incorporateASampleFile(smgr aSmplFlMgr)
        {
            if (aSmplFlMgr == null || aSmplFlMgr.Procs == null || aSmplFlMgr.hdr.starttime == 0) return;

            //start or new day?
            if (_startTimeCurrDay.Equals(DEFAULT_START_TIME) || //first iteration
                (DateTime.FromFileTime(aSmplFlMgr.hdr.starttime)).CompareTo(_endTimeCurrDay) > 0)
            {
                // Before the new day starts, the previous one is stamped and appended to the
                // master list.
                if (_procListCurrDay != null) //end the last day if it was there
                {
                    addADaysDataToMasterList();
                }

                //iterate current day counters
                initDailyTempVars(aSmplFlMgr);           
            }

            // process_data_version only grows, so it ends as the highest version among all merged
            // files.
            if (aSmplFlMgr.hdr.version > process_data_version) 
                process_data_version = aSmplFlMgr.hdr.version;

            // added for DCA6
            if (aSmplFlMgr.hdr.version >= 6.0)
            {
                // One version 6+ file without ETW clears bETWEnabled for the whole output.
                if (0 == aSmplFlMgr.hdr.flagETW)
                    this.bETWEnabled = false;
            }

            //do the rest of the operations for adding a new smry file
            createMdlNmeToVrsn(aSmplFlMgr);
            // FromFileTime converts to local time; the file's duration adds to the day's covered
            // time, e.g. a 10:00 to 10:15 file adds 00:15:00.
            _totalTimeInFilesToday += DateTime.FromFileTime(aSmplFlMgr.hdr.endtime) - DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
            // Runs after createMdlNmeToVrsn because process versions are looked up in the map it
            // builds.
            addProcessDataToSmry(aSmplFlMgr);
        }

        /// <summary>
        /// Opens a new day from the file's start time; the day ends at 23:59:59 of that date.
        /// </summary>
        private void initDailyTempVars(smgr aSmplFlMgr)
        {
            _startTimeCurrDay = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);
            _endTimeCurrDay = new DateTime(_startTimeCurrDay.Year, _startTimeCurrDay.Month, _startTimeCurrDay.Day, 23, 59, 59);
            _totalTimeInFilesToday = TimeSpan.FromSeconds(0);
            _procListCurrDay = new DailyProcessList();
        }

        /// <summary>
        /// Copies the day's start, end and covered time into the open DailyProcessList and appends
        /// it; _procListCurrDay itself is not cleared.
        /// </summary>
        private void addADaysDataToMasterList()
        {
            _procListCurrDay.startTimeInFile = _startTimeCurrDay;
            _procListCurrDay.endTimeInFile = _endTimeCurrDay;
            _procListCurrDay.totalTimeInFilesToday = _totalTimeInFilesToday;
            listOf_DailyProcList.Add(_procListCurrDay);
        }

        /// <summary>
        /// Adds each real process in the file to the current day's entry for its name and version.
        /// </summary>
        private void addProcessDataToSmry(smgr aSmplFlMgr)
        {
            //Put data from each proc array in a format you want to report
            if (aSmplFlMgr.Procs != null && aSmplFlMgr.Procs.Length > 0)
            {
                DateTime sampleStartTime = DateTime.FromFileTime(aSmplFlMgr.hdr.starttime);

                for (int i = 0; i < aSmplFlMgr.Procs.Length; i++)
                {
                    //Modules is a array of dlls that have been loaded
                    procinfo_t oneProc = aSmplFlMgr.Procs[i];
                    // Dummy entries carry no process data and are skipped.
                    if ((oneProc.flags & procBits.bitDummyProc) != 0) continue;

                    // The main module index must point into Modules; entries that do not are
                    // logged and skipped.
                    if (oneProc.main_module < 0 || oneProc.main_module >= aSmplFlMgr.Modules.Length)
                    {
                        globalData.addmsg("Bad main_module: " + oneProc.main_module.ToString());
                        continue;
                    }

                    // Names are lowercased so keys and version lookups ignore case.
                    string processName = aSmplFlMgr.Modules[oneProc.main_module].modname.ToLowerInvariant();
                    DateTime startTime = DateTime.FromFileTime(oneProc.starttime); //may throw exception if starttime is 0

                    string fileName = aSmplFlMgr.Modules[oneProc.main_module].filename;
                    string version = _mdlNmeToVrsn.ContainsKey(processName) ? _mdlNmeToVrsn[processName] : DEFAULT_MODULE_VERSION;

                    ProcessNameNVer processKey;
                    // From version 6 a process is keyed by name and version. Earlier, each
                    // wwahost.exe instance keeps its own entry by appending its start time of day
                    // in whole seconds, e.g. a 09:30:15 start gives wwahost.exe 34215.
                    if (this.process_data_version >= 6)
                    {
                        processKey = new ProcessNameNVer(processName, version);
                    }
                    else
                    {
                        processKey = new ProcessNameNVer(processName.StartsWith(WWAHOST_EXE)
                            ? processName + " " + ((long)startTime.TimeOfDay.TotalSeconds).ToString() : processName, version);
                    }

                    // An existing entry is updated in place; otherwise a fresh ProcSmryData starts
                    // from zero.
                    ProcSmryData procSmryData = _procListCurrDay.processList.ContainsKey(processKey)
                        ? _procListCurrDay.processList[processKey] : new ProcSmryData();

                    // The latest file's sid replaces any earlier procType.
                    procSmryData.procType = oneProc.sid;
                    // Scaling by 1E-07 gives seconds, e.g. 25,000,000 becomes 2.5.
                    procSmryData.cpuKernel_Sec += oneProc.stats[(int)procStats.statProcKernel] * 1E-07;
                    procSmryData.cpuUser_Sec += oneProc.stats[(int)procStats.statProcUser] * 1E-07;
                    procSmryData.ioBytesRead += oneProc.stats[(int)procStats.statIORead];
                    procSmryData.ioBytesWrite += oneProc.stats[(int)procStats.statIOWrite];
                    procSmryData.ioBytesOther += oneProc.stats[(int)procStats.statIOOther];
                    procSmryData.pagefaults += oneProc.stats[(int)procStats.statProcPF];

                    procSmryData.processFileName = fileName == null ? "" : fileName; //fileName from aSmplFlMgr.Modules[oneProc.main_module].filename

                    //The "stats" array is the version-independent way to add and sort this information.
                    if (this.process_data_version >= 6)
                    {
                        // With ETW data all of stats[0] to stats[12] are summed; without it only
                        // stats[0] to stats[5], leaving the ETW slots unchanged.
                        if (aSmplFlMgr.hdr.flagETW != 0)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                procSmryData.stats[k] += oneProc.stats[k];
                            }
                        }
                        else
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                procSmryData.stats[k] += oneProc.stats[k];
                            }
                        }

                        if (this.process_data_version >= 7)
                        {
                            //Take the average of existing and new memory
                            int j = 13;
                            // Each new value is averaged with the stored one, so later files weigh
                            // more: 100, 200 then 300 give 150 then 225.
                            procSmryData.stats[j] = _procListCurrDay.processList.ContainsKey(processKey) ? (ulong)(procSmryData.stats[j] / 2.0 + oneProc.stats[j] / 2.0) : oneProc.stats[j];

                            //Take the max of the peaks
                            j = 14;
                            // stats[14] keeps the highest peak seen.
                            if (procSmryData.stats[j] < oneProc.stats[j])
                                procSmryData.stats[j] = oneProc.stats[j];
                        }
                    }

                    //Happens only for the first instace of the process
                    if (!startTime.Equals(DateTime.MinValue) && startTime.CompareTo(procSmryData.firstStartTime) < 0)
                    {
                        procSmryData.firstStartTime = startTime;
                    }

                    // Run time counts only inside this file: the start is clipped to the file's
                    // start, and a process still running (endtime 0) ends at the file's end, e.g.
                    // one begun at 09:50 and running through a 10:00 to 10:15 file adds 15
                    // minutes.
                    procSmryData.totalTimeRun +=
                       DateTime.FromFileTime(oneProc.endtime == 0 ? aSmplFlMgr.hdr.endtime : oneProc.endtime) - (startTime.CompareTo(sampleStartTime) < 0 ? sampleStartTime : startTime);

                    // A run is counted only when the process started within this file, so one
                    // process spanning several files counts once.
                    if (!(startTime.CompareTo(sampleStartTime) < 0)) 
                    {
                        ++procSmryData.numRuns;
                    }
                    // Stores new entries; for existing ones it writes back the same object.
                    _procListCurrDay.processList[processKey] = procSmryData;
                    //end looping through process array in current file
                }
            }
        }

        /// <summary>
        /// Maps lowercased module name to product version for this file; the first module with a
        /// given name sets the version.
        /// </summary>
        private void createMdlNmeToVrsn(smgr aSmplFlMgr)
        {
            _mdlNmeToVrsn.Clear();
            // With no modules the map stays empty and every process gets DEFAULT_MODULE_VERSION.
            if (aSmplFlMgr.Modules == null || aSmplFlMgr.Modules.Length == 0) return;

            for (int i = 0; i < aSmplFlMgr.Modules.Length; i++)
            {
                if (aSmplFlMgr.Modules[i].modname != null
                    && !_mdlNmeToVrsn.ContainsKey(aSmplFlMgr.Modules[i].modname.ToLowerInvariant()))
                {
                    _mdlNmeToVrsn[aSmplFlMgr.Modules[i].modname.ToLowerInvariant()] =
                        utils.cvtversion(aSmplFlMgr.Modules[i].version.dwProductVersionMS,
                        aSmplFlMgr.Modules[i].version.dwProductVersionLS);
                }
            }
        }
    }

    /// <summary>
    /// Dictionary key pairing a process name with a version; equality and hash use both strings.
    /// </summary>
    class ProcessNameNVer
    {
        private string procName;
        private string version;
        private int hash = 17;

        public ProcessNameNVer(string procName, string version)
        {
            this.procName = procName;
            this.version = version;
            updateHash();
        }

        /// <summary>
        /// Setting either property recomputes the hash, so changing a key already stored in a
        /// dictionary leaves its entry unreachable.
        /// </summary>
        public string ProcName { get { return procName; } set { procName = value; updateHash(); } }
        public string Version { get { return version; } set { version = value; updateHash(); } }

        private void updateHash()
        {
            hash = 17;
            // The hash is (17*23 + name hash)*23 + version hash; a null string sets the running
            // value to 0 at its step.
            hash = procName == null ? 0 : hash * 23 + procName.GetHashCode();
            hash = version == null ? 0 : hash * 23 + version.GetHashCode();
        }

        public override bool Equals(Object other)
        {
            if (other == null) return false;
            ProcessNameNVer otherProc = (ProcessNameNVer)other;

            // String == compares by value, ordinal and case-sensitive, in line with the hash.
            return (this.procName == otherProc.procName &&
                this.version == otherProc.version);
        }

        public override int GetHashCode()
        {
            return this.hash;
        }
    }
}
