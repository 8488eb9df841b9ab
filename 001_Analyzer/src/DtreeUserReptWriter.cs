using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

using static Analyzer.Interval;

namespace Analyzer
{
    /// <summary>
    /// Writes one user report as XML. The constructor opens the output file and WriteDtreeUserRept
    /// closes the writer when it finishes, so each instance can produce only one report.
    /// </summary>
    public class DtreeUserReptWriter
    {
        /// <summary>
        /// The writer stays open across all rule methods and is closed only at the end of
        /// WriteDtreeUserRept.
        /// </summary>
        public XmlWriter ReptXmlWriter;
        /// <summary>
        /// "g3" keeps three significant digits: 123.45 prints as "123" and 1234 as "1.23e+03".
        /// ToString uses the current culture, so the decimal separator can be a comma.
        /// </summary>
        internal String WriteNumFormat = "g3";
        // "g3" is .1 resolution for everything
        //                  intensities are .1% resolution as 54.5
        //                  BalanceScore and BottleneckScore are .1 as 5.3 and 7.87

        // Constructor, create an XML writer for this object
        public DtreeUserReptWriter(dtConfigInfo DtConfig)
        {
            String OutputFile;
            XmlWriterSettings settings;

            // XmlWriter.Create on this path creates or truncates the file as soon as the object is
            // built.
            OutputFile = DtConfig.DirName + Path.DirectorySeparatorChar + DtConfig.UserReptFileName;

            // Open an XMLWriter object for writing this user report
            settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            // Indented output with four spaces per level.
            ReptXmlWriter = XmlWriter.Create(OutputFile, settings);
        }

        //
        // Entry Function to write the new User Report
        //
        public int WriteDtreeUserRept(dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime TimestampBeforeBuildDtree, DateTime TimestampAfterBuildDtree)
        {
            ntUserRept UserRept;
            ntScores Scores;

            List<dtDtree> CurrDtrees;

            dtDtree CurrSystemDtree;
            List<dtDtree> ReverseTimeSystemDtrees;
            List<List<dtDtree>> ReverseTimeProcDtrees;

            List<dtDtree> CurrProcDtrees;
            List<dtDtree> PeerDtrees;

            // Initialize new User Report
            UserRept = new ntUserRept();
            UserRept.DtFiles = new ntDtFiles();
            UserRept.NaNs = new ntNaNs();

            // Implementation
            //     Step 1 of 3: Read all the data files in DtreeDirName    

            // Read in the current Dtree file for System and Process Dtrees
            String DtreeDirName = DtConfig.DirName;
            // Must match the path built in the constructor, because the copy at the end reads this
            // file.
            String OutputFile = DtConfig.DirName + Path.DirectorySeparatorChar + DtConfig.UserReptFileName;

            // Read and return the most recent member of type DT for Dtrees System and Proc
            bool NeedDtreeTime = true;
            CurrDtrees = new List<dtDtree>();
            // With NeedDtreeTime true, a file wins if its write time falls inside the build
            // window. The last such file in enumeration order is chosen. If none falls inside, the
            // first matching file stays selected.
            ReadRecentDtReport(DtreeDirName, "DT", CurrDtrees, NeedDtreeTime, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
            UserRept.DtFiles.Curr = CurrDtrees.Count;

            // Ask for the upload permission again if there was no data
            if (DtConfig.SaveDatForUpload == dtConfigInfo.SaveDatForUploadFlag.Grant)
            {
                // A grant is turned back into a request when this run found no current data. The
                // change is made on the caller's DtConfig.
                if (CurrDtrees.Count == 0) DtConfig.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
            }


            // Read in the past System Dtree files
            //       This also has the side effect of culling old DT* files down to a number by intervals
            CurrSystemDtree = null;
            CurrProcDtrees = new List<dtDtree>();
            ReverseTimeSystemDtrees = new List<dtDtree>();
            ReverseTimeProcDtrees = new List<List<dtDtree>>();
            // Besides reading, this deletes the previous-report files that it does not keep.
            UserRept.DtFiles.PrevRept = GatherPreviousDtReports(DtreeDirName + Path.DirectorySeparatorChar + "PrevReports", ReverseTimeSystemDtrees, ReverseTimeProcDtrees);

            // Read and return the most recent member of type PR for Dtrees System and Proc
            NeedDtreeTime = false;
            PeerDtrees = new List<dtDtree>();
            // Peer reports are picked by latest write time only, with no build window.
            ReadRecentDtReport(DtreeDirName + Path.DirectorySeparatorChar + "PeerReports", "PR", PeerDtrees, NeedDtreeTime, TimestampBeforeBuildDtree, TimestampAfterBuildDtree);
            UserRept.DtFiles.PeerRept = PeerDtrees.Count;

            // Ask for the peer report permission again if there was no peer report
            if (DtConfig.RequestPeerRept == dtConfigInfo.RequestPeerReptFlag.Grant)
            {
                if (PeerDtrees.Count == 0) DtConfig.RequestPeerRept = dtConfigInfo.RequestPeerReptFlag.Request;
            }


            // Find the process "system" and separate it from its siblings "applications"
            //    Skip the empty entries with zero Dtree elements
            if (UserRept.DtFiles.Curr > 0)
            {
                int dtIndex = 0;
                for(; dtIndex < CurrDtrees.Count; dtIndex++)
                {
                    // Only the system Dtree has DtProcIdx -1. Empty ones, or ones with zero
                    // bounds, are skipped so that an empty system entry cannot become the analysed
                    // system.
                    if (CurrDtrees[dtIndex].DtProcIdx != -1) continue;
                    if (CurrDtrees[dtIndex].DtreeRoot.NumberOfElements == 0) continue;
                    if ((CurrDtrees[dtIndex].DtreeRoot.UpperBound == 0.0) && (CurrDtrees[dtIndex].DtreeRoot.LowerBound == 0.0)) continue;
                    break;   // We found it
                }

                if(dtIndex < CurrDtrees.Count)
                {
                    CurrSystemDtree = CurrDtrees[dtIndex];
                    // CurrProcDtrees is the same list object as CurrDtrees, so RemoveAt also
                    // shrinks CurrDtrees. DtFiles.Curr keeps the count from before the removal.
                    CurrProcDtrees = CurrDtrees;
                    CurrProcDtrees.RemoveAt(dtIndex);
                    UserRept.DtFiles.CurrSyst = CurrSystemDtree.DtreeRoot.NumberOfElements;
                    UserRept.DtFiles.CurrProc = CurrProcDtrees.Count;
                }
                else
                {
                    UserRept.DtFiles.CurrSyst = 0;
                    // With no usable system Dtree, every entry, including empty system entries,
                    // counts as a process.
                    CurrProcDtrees = CurrDtrees;
                    UserRept.DtFiles.CurrProc = CurrProcDtrees.Count;
                }
            }
            else
            {
                UserRept.DtFiles.CurrSyst = 0;
                UserRept.DtFiles.CurrProc = 0;
            }

            //
            // Implementation Step 2 of 3: Write the xml report header
            //
            ReptXmlWriter.WriteStartElement("userreport", "dt");
            ReptXmlWriter.WriteStartElement("reportInfo");
            // The backslashes make "/" and ":" literal. Without them, the current culture's date
            // and time separators would replace them.
            ReptXmlWriter.WriteAttributeString("reptDate", System.DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            ReptXmlWriter.WriteAttributeString("serialNum", MySysInfo.SerialNum);
            ReptXmlWriter.WriteAttributeString("stag", MySysInfo.Stag);
            // CurrSyst is above zero only when CurrSystemDtree was assigned, so it is non-null
            // here and in the rule branch below.
            if (UserRept.DtFiles.CurrSyst > 0)
            {
                // If the current run's Dtree exists, record its interval
                ReptXmlWriter.WriteAttributeString("intervalStart", CurrSystemDtree.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                ReptXmlWriter.WriteAttributeString("intervalEnd", CurrSystemDtree.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            }
            else
            {
                // If no current run's Dtree exists, record default time stamps
                ReptXmlWriter.WriteAttributeString("intervalStart", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                ReptXmlWriter.WriteAttributeString("intervalEnd", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            }
            ReptXmlWriter.WriteAttributeString("dirname", DtreeDirName);
            ReptXmlWriter.WriteAttributeString("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
            ReptXmlWriter.WriteEndElement();     // reportInfo

            //
            // Implementation Step 3 of 3: Write a report in XML
            //     
            Scores = new ntScores();   // Initialize last rule scores for Total Score

            // Only write the rule if we have the Dtree to analyze
            if (UserRept.DtFiles.Curr > 0 && UserRept.DtFiles.CurrSyst > 0 && UserRept.DtFiles.CurrProc > 0)
            {
                // Find Max bound for the System Dtree
                dtHistoCube.dtvox MaxBound = new dtHistoCube.dtvox(CurrSystemDtree.DtreeRoot.NumberOfElements);
                // Starts a voxel sized to the element count and widens it over all the system
                // histograms, so every rule cube uses the same bins.
                MaxBound.MaxBound(CurrSystemDtree.DtreeRoot.Histograms);

                // Construct the Histogram cube for the system histogram
                dtHistoCube CurrSystemDtreeCube = new dtHistoCube(CurrSystemDtree, MaxBound);

                // Write Balance Rule
                UserRept.NaNs.Bal = BalanceRule(CurrSystemDtreeCube, out Scores.Bal);

                // Write Bottleneck Rule
                UserRept.NaNs.Bneck = BottleneckRule(CurrSystemDtreeCube, out Scores.Bneck);

                // Write Usage Trend Rule
                UserRept.NaNs.UsageTrend = UsageTrendRule(CurrSystemDtree, ReverseTimeSystemDtrees, out Scores.UsageTrend);

                // Software Rule
                if (UserRept.DtFiles.PeerRept > 0)
                {
                    // Without a peer report the default writer runs, so the SystemSoftwareLoad
                    // element is always present.
                    UserRept.NaNs.SystemSoftwareLoad = SystemSoftwareLoad(CurrProcDtrees, ReverseTimeProcDtrees, PeerDtrees, out Scores.SystemSoftwareLoad);
                }
                else
                {
                    UserRept.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault(out Scores.SystemSoftwareLoad);
                }

                // Application Rule
                if (UserRept.DtFiles.PeerRept > 0)
                {
                    UserRept.NaNs.TopApp = TopAppRule(CurrSystemDtreeCube, CurrProcDtrees, PeerDtrees, out Scores.TopApp);
                }
                else
                {
                    UserRept.NaNs.TopApp = TopAppRuleDefault(out Scores.TopApp);
                }

            }
            else
            {   // Fill in all the scores but don't write the report data
                // if there was no Dtree to analyze
                UserRept.NaNs.Bal = BalanceRuleDefault(out Scores.Bal);

                UserRept.NaNs.Bneck = BottleneckRuleDefault(out Scores.Bneck);

                UserRept.NaNs.UsageTrend = UsageTrendDefault(out Scores.UsageTrend);

                UserRept.NaNs.SystemSoftwareLoad = SystemSoftwareLoadDefault(out Scores.SystemSoftwareLoad);

                UserRept.NaNs.TopApp = TopAppRuleDefault(out Scores.TopApp);

            }


            // Averages only the scores that are not NaN, and uses 5.0 when all are NaN. The next
            // line clamps the result to 0-10 without scaling it: 10.4 becomes 10, while NaN stays
            // NaN.
            Scores.Total = Scores.ComputeTotal();

            // Bound the total score to the range 0-10
            Scores.Total = ScaleAndBound(0.0, 1.0, Scores.Total, 10.0);


            // Sums the per-rule NaN counts. The total icon adds one more if the total score is
            // NaN.
            UserRept.NaNs.Total = UserRept.NaNs.Bal
                                + UserRept.NaNs.Bneck
                                + UserRept.NaNs.UsageTrend
                                + UserRept.NaNs.SystemSoftwareLoad
                                + UserRept.NaNs.TopApp;

            // Write the FootnotesSection before the footnote message
            ReptXmlWriter.WriteStartElement("footnotes");
            ReptXmlWriter.WriteStartElement("IconSection");
            UserRept.NaNs.Total += WriteIconMessage("System", 0.0, 10.0, Scores.Total);
            ReptXmlWriter.WriteEndElement();      // /IconSection



            // Write the counts of the analyzed reports and of the unexpected NaN results
            WriteValueVar("AnalyzedProcesses", UserRept.DtFiles.CurrProc.ToString());
            WriteValueVar("AnalyzedSystem", UserRept.DtFiles.CurrSyst.ToString());
            WriteValueVar("AnalyzedPreviousReports", UserRept.DtFiles.PrevRept.ToString());
            WriteValueVar("AnalyzedPeers", UserRept.DtFiles.PeerRept.ToString());
            WriteValueVar("UnexpectedBal", UserRept.NaNs.Bal.ToString());
            WriteValueVar("UnexpectedBneck", UserRept.NaNs.Bneck.ToString());
            WriteValueVar("UnexpectedUsageTrend", UserRept.NaNs.UsageTrend.ToString());
            WriteValueVar("UnexpectedSystemSoftwareLoad", UserRept.NaNs.SystemSoftwareLoad.ToString());
            WriteValueVar("UnexpectedTopApp", UserRept.NaNs.TopApp.ToString());
            WriteValueVar("UnexpectedTotal", UserRept.NaNs.Total.ToString());

            ReptXmlWriter.WriteEndElement();      // /footnotes
            ReptXmlWriter.WriteEndElement();      // /userreport
            // The writer must be flushed and closed before the copy so that the copied file is
            // complete and not held open.
            ReptXmlWriter.Flush();
            ReptXmlWriter.Close();


            // Copies into the upload folder, overwriting any earlier copy of the same name.
            if (DtConfig.SaveUrForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
                File.Copy(OutputFile, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.UserReptFileName), true);

            return UserRept.NaNs.Total;
        }


        // BEGIN Helper functions for WriteDtreeUserRept

        //
        // ReadRecentDtReport() - entry function for reading latest Dt or Peer report into Dtree structure
        //    There are Processes and Systems
        //
        // Returns number of Dtrees read
        internal int ReadRecentDtReport(String DtDirName, String ReptType, List<dtDtree> Dtrees, bool NeedDtreeTime, DateTime TimestampBeforeBuildDtree, DateTime TimestampAfterBuildDtree)
        {
            // Construct a dt file system info strructure
            DirectoryInfo DirInfo = new DirectoryInfo(DtDirName);

            // Get all the file system entries
            FileInfo[] files = DirInfo.GetFiles();
            // DirectoryInfo.GetFiles throws if the directory does not exist, so each report folder
            // must exist before this runs.
            int NumberFiles = -1;
            int RecentFileIdx = -1;

            // Filter out all the possible DT files for dtreeXML
            foreach (FileInfo file in files)
            {
                NumberFiles++;

                // Both tests are case-sensitive substring matches anywhere in the name:
                // "xDT_1.xml" matches, "dt.XML" does not.
                if (file.Name.IndexOf(ReptType) == -1) continue;   // Filter for either DT or PR
                if (file.Name.IndexOf("xml") == -1) continue;     // Filter for compatible file types

                // NumberFiles starts at -1 and is incremented first, so it always equals the index
                // of the current file in files.
                if (RecentFileIdx == -1)   // First date gets to become default
                    RecentFileIdx = NumberFiles;
                else
                    // File is older if lower number: Find the most recent
                    if ( (NeedDtreeTime == false && file.LastWriteTime > files[RecentFileIdx].LastWriteTime) ||
                         // File is newer if higher number:  Is write time in the run construction window?
                         (NeedDtreeTime == true && (TimestampBeforeBuildDtree <= file.LastWriteTime) && (file.LastWriteTime <= TimestampAfterBuildDtree) ) )
                        RecentFileIdx = NumberFiles;
            }

            // If the most recent DT file was not found, exit the function
            if (NumberFiles < 0 || RecentFileIdx < 0) return 0;

            // Open a read on an Xml Dtree file
            DtreeRead ReadDtree = new DtreeRead(DtDirName + Path.DirectorySeparatorChar + files[RecentFileIdx].Name);

            // One Dtree has a System and mulitple processes
            dtSysInfo SysInfo = new dtSysInfo();
            dtDtreeStatistics DtreeStats = new dtDtreeStatistics();
            DateTime LastDtTimestamp = DateTime.Now;

            // Read the Dtree from the Dtree file and return the Dtree{s}
            ReadDtree.ReadDtree(Dtrees, out SysInfo, out LastDtTimestamp, NeedDtreeTime, DtreeStats);

            // Returns the total size of the caller's list, which includes any entries it already
            // held.
            return Dtrees.Count;
        }

        // GatherPreviousDtReports() - entry function for reading all previous Dt reports.
        //                  Orders the reports from newest to oldest, keeps at most ten of them
        //                  spread evenly over their time span and deletes the other files
        //
        // Also separates the system Dtree of each report from its process Dtrees
        //
        // Returns number of reports kept
        internal int GatherPreviousDtReports(String PrevDtDirName, List<dtDtree> SystemDtrees, List<List<dtDtree>> ProcDtrees)
        {
            List<List<dtDtree>> Splay = new List<List<dtDtree>>();
            List<FileInfo> FilePack = new List<FileInfo>();   // Keep a list of the files we've loaded
            // When we are through, we to delete the files greater than some number

            // Construct a dt file system info strructure
            DirectoryInfo DirInfo = new DirectoryInfo(PrevDtDirName);

            // Get all the file system entries
            FileInfo[] files = DirInfo.GetFiles();
            int NumberFiles = 0;
            int ReptCount = 0;

            // Filter out all the possible DT files for dtreeXML
            foreach (FileInfo file in files)
            {
                // Filter all files into OrderedFiles
                if (file.Name.IndexOf("DT") == -1) continue;   // Filter
                if (file.Name.IndexOf("xml") == -1) continue;  // Filter

                // Open a read on an Xml Dtree file
                DtreeRead ReadDtree = new DtreeRead(PrevDtDirName + Path.DirectorySeparatorChar + file.Name);

                // One Dtree has a System and mulitple processes
                List<dtDtree> Dtree = new List<dtDtree>();
                dtSysInfo SysInfo = new dtSysInfo();
                dtDtreeStatistics DtreeStats = new dtDtreeStatistics();
                DateTime LastDtTimestamp = DateTime.Now;
                bool NeedDtreeTime = true;

                // Read the Dtree from the Dtree file
                ReadDtree.ReadDtree(Dtree, out SysInfo, out LastDtTimestamp, NeedDtreeTime, DtreeStats);

                if (Dtree.Count > 0)
                {
                    // Put this Dtree in the file sort area if the file is readable
                    // Start at the top of the array and insert before any higher file (order from top newest to oldest)

                    // If there are no files loaded yet there is nothing to compare
                    int i = 0;

                    foreach (List<dtDtree> List in Splay)
                    {
                        // Sorts newest first by the start of each report's first Dtree. A report
                        // with an equal start goes after the existing ones.
                        if (Dtree[0].DtIntervalStart > List[0].DtIntervalStart) // later files go first (otherwise loop)
                            break;
                        i++;
                    }

                    // bump the stack of dtTrees up a position and insert dtTree at top starting
                    // at the top newest to bottom oldest
                    Splay.Insert(i, Dtree);
                    // FilePack is kept index-aligned with Splay so that the deletion pass can map
                    // a report back to its file.
                    FilePack.Insert(i, file);

                    // Keep a count of the files loaded
                    NumberFiles++;
                }
            }

            // Keep at most ten reports spread evenly over the time span and delete the other files
            // Skip all if the list is empty
            if (Splay.Count > 0)
            {

                // NumberOfSplays is the number of reports to keep
                int NumberOfSplays = 10;

                // The span between these two times must hold all Dtrees in the list
                int Spot = 0;
                DateTime ShortInterval = Splay[Spot][0].DtIntervalStart;
                Spot = Splay.Count - 1;
                DateTime LongInterval = Splay[Spot][0].DtIntervalStart;

                // Temp variable for processing the list of files and deleting the unused excess files
                List<bool> Dpass = new List<bool>();

                foreach (List<dtDtree> List in Splay) Dpass.Add(false);

                // Find NumberOfSplays number of dtrees equally spaced over the interval
                // Work from the newest back toward the oldest
                Spot = 0;
                // Newest minus oldest, so this is never negative. The local variable is named
                // TimeSpan, but TimeSpan.FromMinutes, TimeSpan.MaxValue and TimeSpan.Zero still
                // bind to the type's static members.
                TimeSpan TimeSpan = ShortInterval - LongInterval;
                // Nine gaps give ten flag times from newest to oldest. Example: a 90-day span
                // gives flags every 10 days.
                double ReptGap = TimeSpan.TotalMinutes / (NumberOfSplays - 1);
                TimeSpan = TimeSpan.FromMinutes(ReptGap);

                // Each flag marks the report whose start is nearest to it. Several flags can pick
                // the same report, so fewer than ten may be kept.
                for (DateTime FlagTime = ShortInterval; FlagTime >= LongInterval; FlagTime -= TimeSpan)
                {
                    // Stop when NumberOfSplays reports are marked
                    if (Spot >= NumberOfSplays) break;

                    // Find the point in the list of lists whose list member is closest to the 'now' of the list
                    TimeSpan TimeGap = TimeSpan.MaxValue;
                    TimeSpan ThisGap;
                    int Closest = 0;
                    int ListIdx = -1;
                    // The strict < in the comparison below gives ties to the earlier entry in the
                    // list, which is the newer report.
                    foreach (List<dtDtree> List in Splay)
                    {
                        ListIdx++;

                        // ThisGap is negative if list is older
                        ThisGap = FlagTime - List[0].DtIntervalStart;

                        // If this list is closer for a time than the previous list 
                        // remember both TimeGap and which List it is
                        if (Math.Abs(ThisGap.TotalMinutes) < Math.Abs(TimeGap.TotalMinutes))
                        {
                            TimeGap = ThisGap;
                            Closest = ListIdx;
                        }
                    }

                    // mark this list for reinsertion
                    if (Dpass[Closest] == false)
                    {
                        Spot++;
                        Dpass[Closest] = true;
                    }

                    // All reports share one start time, so one pass marks the only spot
                    if (TimeSpan == TimeSpan.Zero) break;
                }

                // Clean up the list array
                List<List<dtDtree>> KeptReports = new List<List<dtDtree>>();
                int ReportIdx = 0;

                // Only pass the files through that are still marked as passed
                foreach (List<dtDtree> Dlist in Splay)
                {
                    // Unmarked reports have their files deleted from disk here. Files that read no
                    // Dtree never entered FilePack, so they are never deleted.
                    if (Dpass[ReportIdx])
                        KeptReports.Add(Dlist);
                    else
                        FilePack[ReportIdx].Delete();

                    ReportIdx++;
                }

                // Assign the cleanup array to the splay array
                Splay = KeptReports;
            }

            // Get the number of lists generated in the new split list of lists
            ReptCount = Splay.Count;

            int SplaySystem = 0;

            // Separate the system Dtree from the process Dtrees of each report
            foreach (List<dtDtree> Dlist in Splay)
            {
                int dlistJ = 0;
                // The system Dtree is the first one with DtProcIdx -1 and at least one element.
                // Unlike the current-report search, it does not check the bounds.
                while (dlistJ < Dlist.Count && (Dlist[dlistJ].DtProcIdx != -1 || Dlist[dlistJ].DtreeRoot.NumberOfElements == 0))
                    dlistJ++;

                if (dlistJ < Dlist.Count)
                {
                    // Use the first system dtree found
                    SystemDtrees.Add(Dlist[dlistJ]);
                    // Removing the system Dtree leaves only process Dtrees in that report's list.
                    // A report without a system Dtree adds nothing to SystemDtrees, so
                    // SystemDtrees can be shorter than the report list and its indices need not
                    // match report indices.
                    Splay[SplaySystem].RemoveAt(dlistJ);
                }
                SplaySystem++;

            }

            // Assign the remaining process lists
            ProcDtrees = Splay;



            // Counts the kept reports, including any that had no system Dtree.
            return ReptCount;
        }
        // END Helper functions for WriteDtreeUserRept

        // BEGIN Helper functions or sub-functions for writing a user report rule


        //
        // Write an XML message to mimic the old file format to support the install folders previously written
        //
        internal void WriteFormatValue(string id, string format, string value)
        {
            ReptXmlWriter.WriteStartElement("format");
            ReptXmlWriter.WriteAttributeString("id", id);
            // The value is padded with one space on each side.
            ReptXmlWriter.WriteValue(" " + format + " ");
            ReptXmlWriter.WriteEndElement();        // /format
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();        // /value
        }
        internal void WriteFormatVarValue(string id, string format, string var, string value)
        {
            ReptXmlWriter.WriteStartElement("format");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteValue(" " + format + " ");
            ReptXmlWriter.WriteEndElement();        // /format
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("id", id);
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();        // /value
        }
        internal void WriteValueVarElement(string var, string value)
        {
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteValue(" " + value + " ");
            ReptXmlWriter.WriteEndElement();        // /value
        }
        internal void WriteValueVar(string var, string value)
        {
            // Unlike WriteValueVarElement, this puts the value in an attribute, not in the element
            // text.
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);
            ReptXmlWriter.WriteAttributeString("value", value);
            ReptXmlWriter.WriteEndElement();        // /value
        }

        // This is used for performance regressions, which can create NaN
        internal int WriteValueVar(string var, double value, double defaultvalue)
        {
            ReptXmlWriter.WriteStartElement("value");
            ReptXmlWriter.WriteAttributeString("variable", var);
            // Only NaN is replaced and counted. Infinity is written as formatted and returns 0.
            if (Double.IsNaN(value))
            {
                ReptXmlWriter.WriteAttributeString("value", defaultvalue.ToString(WriteNumFormat));
                ReptXmlWriter.WriteEndElement();        // /value
                return 1;   // NaN equivalent error occurred
            }
            else
            {
                ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
                ReptXmlWriter.WriteEndElement();        // /value
                return 0;
            }
        }

        // Conditional  Data messages have a range to compare the value and so are more useful for messages
        // displayed in thirds or fifths.
        internal void WriteCondDataMessage(string messageid, string text, double min, double max, double value)
        {
            // Only write the message if the value falls in the precise range
            if (!(min <= value && value < max)) return;

            // Reached only for min <= value < max. NaN never passes the test, and a value equal to
            // max is skipped. Example: 1.0 against [0.5, 1.0) writes nothing.
            ReptXmlWriter.WriteStartElement("message");
            ReptXmlWriter.WriteAttributeString("messageid", messageid);
            ReptXmlWriter.WriteAttributeString("text", text);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));

            ReptXmlWriter.WriteEndElement();        // /message
        }

        // Data message just has values the client can look up in a table
        internal void WriteDataMessage(string message, double min, double max, string value)
        {
            ReptXmlWriter.WriteStartElement("message");
            ReptXmlWriter.WriteAttributeString("messageid", message);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("value", value);

            ReptXmlWriter.WriteEndElement();        // /message
        }

        internal int WriteIconMessage(string icon, double min, double max, double value)
        {
            ReptXmlWriter.WriteStartElement("icon");
            ReptXmlWriter.WriteAttributeString("iconid", icon);
            ReptXmlWriter.WriteAttributeString("min", min.ToString(WriteNumFormat));
            ReptXmlWriter.WriteAttributeString("max", max.ToString(WriteNumFormat));
            if (Double.IsNaN(value))
            {
                // NaN shows the middle of the range and is flagged as a default. Example: 3-7
                // shows 5; the reversed range 10-0 also shows 5.
                ReptXmlWriter.WriteAttributeString("value", ((min + max)/2.0).ToString(WriteNumFormat));
                ReptXmlWriter.WriteAttributeString("isDefault", "true");

                ReptXmlWriter.WriteEndElement();        // /icon
                return 1;   // NaN equivalent error occurred
            }
            else
            {
                ReptXmlWriter.WriteAttributeString("value", value.ToString(WriteNumFormat));
                ReptXmlWriter.WriteAttributeString("isDefault", "false");
                ReptXmlWriter.WriteEndElement();        // /icon
                return 0;
            }


        }

        internal void WriteFormatScore(string GrnRange, string RedRange)
        {
            ReptXmlWriter.WriteStartElement("scorerange");
            ReptXmlWriter.WriteValue(" " + GrnRange + " " + RedRange + " ");
            ReptXmlWriter.WriteEndElement();        // /format
        }

        /// <summary>
        /// The id goes into "priority" and the rule name into "actionid".
        /// </summary>
        internal void WriteFormatNextRule(string id, string rule)
        {
            ReptXmlWriter.WriteStartElement("action");
            ReptXmlWriter.WriteAttributeString("actionid", rule);
            ReptXmlWriter.WriteAttributeString("priority", id);

            ReptXmlWriter.WriteEndElement();        // /format
        }

        internal void WriteComment(string Comment)
        {
            ReptXmlWriter.WriteComment(Comment);
        }
        // End Helper functions


        // BGN Ranking functions
        internal double Score(double Ratio, double LowerEnd, double HigherEnd)
        {
            // Clamps the ratio to 0-1 and maps it linearly. A HigherEnd below LowerEnd reverses
            // the scale: Score(0.25, 7, 3) = 7 - 0.25 * 4 = 6. A NaN ratio passes both clamps and
            // returns NaN.
            double Intensity = Ratio;
            if (Intensity <= 0.0) Intensity = 0.0;
            if (Intensity >= 1.0) Intensity = 1.0;

            // Scale the intensity 0-1 onto the range from LowerEnd to HigherEnd
            double Height = Intensity * (HigherEnd - LowerEnd);

            return LowerEnd + Height;
        }
        // Score as a range between LowerEnd and HigherEnd after scaling and bounding the ratio
        internal double ScaleAndScore(double Scale, double Ratio, double LowerEnd, double HigherEnd)
        {
            // Equals clamp(Scale * Ratio, 0, 1) mapped onto the range. Example: Scale 2 and ratio
            // 0.3 give 0.6.
            double ScaledRatio = ScaleAndBound(0.0, Scale, Ratio, 1.0);
            return Score(ScaledRatio, LowerEnd, HigherEnd);
        }


        // Score for Balance
        internal int BalanceRuleDefault(out double BalanceScore)
        {
            int BalNaN = 0;
            const double LowRangeBal = 3.0;
            const double DefaultBal = 5.7;
            const double HighRangeBal = 7.0;

            ReptXmlWriter.WriteStartElement("Balance");   // Rule Name


            ReptXmlWriter.WriteStartElement("ImplicationSection");
            // Default Implications is empty

            ReptXmlWriter.WriteEndElement();     // ImplicationSection

            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            BalNaN += WriteIconMessage("System", LowRangeBal, HighRangeBal, double.NaN);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /Balance rule


            ReptXmlWriter.Flush();

            // Emperically we know to return 5.7 so assign it for inline testing
            BalanceScore = DefaultBal;
            // The icons written with NaN are counted in BalNaN, but the default always returns 0.
            // The same holds for the other default rules.
            return 0;
        }

        internal int BalanceRule(dtHistoCube SC, out double BalanceScore)
        {
            // Compute balance of consumption between the processor, the disk and the network    
            dtHistoVect ProjectSideIJ = SC.ProjectAttenIJK(1.0);
            double NumeratorProcessIO = ProjectSideIJ.Sum(0.0);

            dtHistoVect ProjectTopIJ = SC.ProjectAttenIJK(0.0);
            double DenominatorProcessIO = ProjectTopIJ.Sum(0.0);
            // A zero denominator makes this NaN or Infinity. Score clamps Infinity but passes NaN
            // on to the icon, where it is counted. The score uses a reversed range: ratio 0 gives
            // 7, 1 gives 3, and 0.6 gives 4.6.
            double RatioProcessIO = NumeratorProcessIO / DenominatorProcessIO;


            // Range of this score
            const double LowRangeBal = 3.0;
            const double DefaultBal = 5.7;
            const double HighRangeBal = 7.0;
            // 5.7 / (7 - 3) = 1.425. This is the value written for a disk or network balance that
            // comes out NaN.
            const double Lambda = DefaultBal / (HighRangeBal - LowRangeBal);

            // Store the score
            BalanceScore = Score(RatioProcessIO, HighRangeBal, LowRangeBal);

            // Count actual cases of division by zero
            int BalNaN = 0;

            // Compute Balance heat maps for processor disk and network bottlenecks
            // disk
            dtHistoSquare ProjectFrontIJ = SC.ProjectIJ(1.0);
            dtHistoVect DiskBusyness = ProjectFrontIJ.ProjectIJ(1.0);
            double DiskBusy = DiskBusyness.Sum(0.0);
            dtHistoVect TotalDiskBusy = ProjectFrontIJ.ProjectIJ(0.0);
            double TotalDiskBusyScore = TotalDiskBusy.Sum(0.0);

            double UsableDiskBalanceRatio = DiskBusy / TotalDiskBusyScore;
            // Math.Round rounds halves to even, so 54.5 becomes 54 and 55.5 becomes 56.
            double DiskBalance = Math.Round(100.0 * UsableDiskBalanceRatio);   // heat map overall intensity


            // network
            dtHistoSquare ProjectBackIK = SC.ProjectIK(1.0);
            dtHistoVect NetworkBusyness = ProjectBackIK.ProjectIJ(1.0);
            double NetworkBusy = NetworkBusyness.Sum(0.0);

            dtHistoVect TotalNetworkBusy = ProjectBackIK.ProjectIJ(0.0);
            double TotalNetworkBusyScore = TotalNetworkBusy.Sum(0.0);
            double UsableNetworkBalanceRatio = NetworkBusy / TotalNetworkBusyScore;
            double NetworkBalance = Math.Round(100.0 * UsableNetworkBalanceRatio);


            // Write a Balance message about this analysis
            ReptXmlWriter.WriteStartElement("Balance");

            // Store Data about this rule evaluation in the implication section
            ReptXmlWriter.WriteStartElement("ImplicationSection");

            // Balance analysis includes a conditional message for the following intervals
            WriteCondDataMessage("SystemBalance", "SystemBalanceGood", 0.5, 1.0, RatioProcessIO);
            // A ratio of exactly 1.0 or more writes no SystemBalance message.
            WriteCondDataMessage("SystemBalance", "SystemBalanceSoSo", 0.0, 0.5, RatioProcessIO);

            // Two variables are used to show the breakdown of all scores
            BalNaN += WriteValueVar("BalanceProcDisk", DiskBalance, Lambda);
            BalNaN += WriteValueVar("BalanceProcNet", NetworkBalance, Lambda);

            ReptXmlWriter.WriteEndElement();     // ImplicationSection

            // Save possible icon options grouped by rule even if they are hidden
            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            BalNaN += WriteIconMessage("System", LowRangeBal, HighRangeBal, BalanceScore);
            ReptXmlWriter.WriteEndElement();       // /IconSection



            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /Balance rule

            ReptXmlWriter.Flush();


            // Return count of NaN error divisions by zero in the Balance rule
            return BalNaN;
        }

        // Score for Bottleneck
        internal int BottleneckRuleDefault(out double BottleneckScore)
        {
            int BneckNaN = 0;
            const double LowRangeBneck = 6.0;
            const double HighRangeBneck = 10.0;

            ReptXmlWriter.WriteStartElement("Bottlenecks");   // Rule Name


            ReptXmlWriter.WriteStartElement("ImplicationSection");
            // Default Implications is empty

            ReptXmlWriter.WriteEndElement();     // ImplicationSection


            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            BneckNaN += WriteIconMessage("Processor", LowRangeBneck, HighRangeBneck, double.NaN);
            BneckNaN += WriteIconMessage("Disk", LowRangeBneck, HighRangeBneck, double.NaN);
            BneckNaN += WriteIconMessage("Network", LowRangeBneck, HighRangeBneck, double.NaN);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "Balance");
            WriteFormatNextRule("3", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /Bottleneck rule

            ReptXmlWriter.Flush();

            // Emperically we know to return 7.7 so assign it for inline testing
            BottleneckScore = ntScores.DefaultBneck;
            // The returned default comes from ntScores, which must stay in step with the local
            // range constants used above.
            return 0;
        }

        internal int BottleneckRule(dtHistoCube SC, out double BottleneckScore)
        {
            // Compute the levels of bottleneck for each of processor/disk/network
            // bottleneck = i proc
            dtHistoVect ProcessorUsage = SC.ProjectI(0.0);
            double NumeratorProcBneck = ProcessorUsage.Sum(1.0);
            double DenominatorProcBneck = ProcessorUsage.Sum(0.0);
            // The denominator is the full sum, so each ratio is 0-1 when it is defined, and NaN
            // when the projection is empty.
            double RatioProcBneck = NumeratorProcBneck / DenominatorProcBneck;
            double ProcBneck = Math.Round(100.0 * RatioProcBneck);

            // bottleneck = j disk
            dtHistoVect DiskUsage = SC.ProjectJ(0.0);
            double NumeratorDiskBneck = DiskUsage.Sum(1.0);
            double DenominatorDiskBneck = DiskUsage.Sum(0.0);
            double RatioDiskBneck = NumeratorDiskBneck / DenominatorDiskBneck;
            double DiskBneck = Math.Round(100.0 * RatioDiskBneck);

            // bottleneck = k net
            dtHistoVect NetUsage = SC.ProjectK(0.0);
            double NumeratorNetBneck = NetUsage.Sum(1.0);
            double DenominatorNetBneck = NetUsage.Sum(0.0);
            double RatioNetBneck = NumeratorNetBneck / DenominatorNetBneck;
            double NetBneck = Math.Round(100.0 * RatioNetBneck);

            // Which of proc, disk or net is dominant?
            double BottleneckType = 0.0;
            double BneckMax = 0.0;

            // Ties go to proc, then disk. If any ratio is NaN, Math.Max returns NaN, nothing
            // matches, and the type stays 0, the disk value.
            BneckMax = MaxOf3(RatioProcBneck, RatioDiskBneck, RatioNetBneck);

            // Ties go to the first in order proc, disk, net
            if (BneckMax == RatioProcBneck) BottleneckType = -1;
            else if (BneckMax == RatioDiskBneck) BottleneckType = 0;
            else if (BneckMax == RatioNetBneck) BottleneckType = 1;

            // How soon should alerts be made to the user?
            double BottleneckTypeAmnt = Select1Of3Outcomes(0.6, BneckMax, 0.8);

            // Count actual cases of division by zero
            int BneckNaN = 0;

            // compute the score
            const double LowRangeBneck = 6.0;
            const double DefaultBneck = 7.7;
            const double HighRangeBneck = 10.0;
            double BneckProcScore = Score(RatioProcBneck, LowRangeBneck, HighRangeBneck);
            double BneckDiskScore = Score(RatioDiskBneck, LowRangeBneck, HighRangeBneck);
            double BneckNetScore = Score(RatioNetBneck, LowRangeBneck, HighRangeBneck);

            // The score follows the largest of the three ratios on 6-10. Example: 0.7 gives 6 +
            // 0.7 * 4 = 8.8.
            double BneckTypeAmntScore = Score(BneckMax, LowRangeBneck, HighRangeBneck);

            // 7.7 / 4 = 1.925, written in place of a NaN bottleneck percentage.
            const double Lambda = DefaultBneck / (HighRangeBneck - LowRangeBneck);
            ReptXmlWriter.WriteStartElement("Bottlenecks");

            // Build the implication XML first 
            ReptXmlWriter.WriteStartElement("ImplicationSection");
            BneckNaN += WriteValueVar("BneckProc", ProcBneck, Lambda);
            BneckNaN += WriteValueVar("BneckDisk", DiskBneck, Lambda);
            BneckNaN += WriteValueVar("BneckNet", NetBneck, Lambda);

            // Bottleneck analysis includes a conditional message for the following intervals
            WriteCondDataMessage("BottleneckType", "ProcIsBneck", -10.0, -0.5, BottleneckType);
            WriteCondDataMessage("BottleneckType", "DiskIsBneck", -0.5, 0.5, BottleneckType);
            WriteCondDataMessage("BottleneckType", "NetIsBneck", 0.5, 10.0, BottleneckType);

            // BottleneckTypeAmnt is -1 below 0.6, 0 from 0.6 up to 0.8, and 1 at 0.8 or more,
            // which selects one of these three messages.
            WriteCondDataMessage("BottleneckAmnt", "NotMajorBneck", -10.0, -0.5, BottleneckTypeAmnt);
            WriteCondDataMessage("BottleneckAmnt", "SomewhatBneck", -0.5, 0.5, BottleneckTypeAmnt);
            WriteCondDataMessage("BottleneckAmnt", "MajorBneck", 0.5, 10.0, BottleneckTypeAmnt);
            ReptXmlWriter.WriteEndElement();      // ImplicationSection

            // Build the message for display
            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            BneckNaN += WriteIconMessage("Processor", LowRangeBneck, HighRangeBneck, BneckProcScore);
            BneckNaN += WriteIconMessage("Disk", LowRangeBneck, HighRangeBneck, BneckDiskScore);
            BneckNaN += WriteIconMessage("Network", LowRangeBneck, HighRangeBneck, BneckNetScore);
            ReptXmlWriter.WriteEndElement();       // /IconSection


            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "Balance");
            WriteFormatNextRule("3", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /Bottleneck rule

            ReptXmlWriter.Flush();


            // Store the computed score
            BottleneckScore = BneckTypeAmntScore;

            // Return count of NaN error divisions by zero in the Bottlenecks rule
            return BneckNaN;
        }

        // Score for UsageTrend
        internal int UsageTrendDefault(out double UsageTrendScore)
        {
            int UsageNaN = 0;
            double LowRangeUsageTrend = 10.0;
            double HighRangeUsageTrend = 0.0;



            ReptXmlWriter.WriteStartElement("UsageTrend");   // Rule Name

            //
            // No data source should lead to no user rule for this
            //
            ReptXmlWriter.WriteStartElement("FactSection");
            int Cnt = 0;
            WriteValueVar("NumberOfReports", Cnt.ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement();     // FactSection


            ReptXmlWriter.WriteStartElement("ImplicationSection");
            // Default Implications is empty

            ReptXmlWriter.WriteEndElement();     // ImplicationSection


            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            UsageNaN += WriteIconMessage("Processor", LowRangeUsageTrend, HighRangeUsageTrend, double.NaN);
            UsageNaN += WriteIconMessage("Disk", LowRangeUsageTrend, HighRangeUsageTrend, double.NaN);
            UsageNaN += WriteIconMessage("Network", LowRangeUsageTrend, HighRangeUsageTrend, double.NaN);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /UsageTrend rule

            ReptXmlWriter.Flush();

            // Emperically we know to return 5.7 so assign it for inline testing
            UsageTrendScore = ntScores.DefaultUsageTrend;
            // The NumberOfReports fact is written as "0" so the element is present even without
            // data.
            return 0;
        }

        internal int UsageTrendRule(dtDtree CurrSystemDtree, List<dtDtree> ReverseTimeSystemDtrees, out double UsageTrendScore)
        {
            List<dtDtree> DtreeCloud = new List<dtDtree>();   // Construct the cloud of time-contiguous system Dtrees
            // Index 0 of DtreeCloud, CloudTimeline and DtreeVoxelRange is always the current Dtree
            // with a zero span. The other lists below keep the same indexing.
            DtreeCloud.Add(CurrSystemDtree);

            List<DateTime> CloudTimeline = new List<DateTime>();
            CloudTimeline.Add(DtreeCloud[0].DtIntervalStart);   // information about this aggregated Dtree

            List<TimeSpan> DtreeVoxelRange = new List<TimeSpan>();
            DtreeVoxelRange.Add(TimeSpan.Zero);

            // Rescale all of the dtree histograms to be comparable
            dtHistoCube.dtvox BoundingVoxel = new dtHistoCube.dtvox(DtreeCloud[0].DtreeRoot.NumberOfElements, DtreeCloud[0].DtreeRoot.Histograms);
            double[,] BoundingVoxel32 = BoundingVoxel.View32();
            int DtreeCloudNumberOfElements = 5;    // Number of Dtrees gathered in adding up the Dtree reports
            int DtreeCloudCnt = 0;
            List<bool> DtreeCloudCheckbox = new List<bool>();

            int ReverseNow = 0;   // index last checked system dtree
            DateTime ShortInterval = DtreeCloud[ReverseNow].DtIntervalStart;
            // Both interval ends start at the current Dtree, so an empty history gives a zero
            // span.
            int ReverseTimeSystemDtreesCnt = ReverseNow;  // stays on the current Dtree in case list is empty
            DateTime LongInterval = DtreeCloud[ReverseTimeSystemDtreesCnt].DtIntervalStart;


            // Find the oldest previous Dtree for the integration interval
            if (ReverseTimeSystemDtrees.Count >= 1)
            {
                foreach (dtDtree Dtree in ReverseTimeSystemDtrees) DtreeCloudCheckbox.Add(false);

                ReverseTimeSystemDtreesCnt = ReverseTimeSystemDtrees.Count - 1;
                LongInterval = ReverseTimeSystemDtrees[ReverseTimeSystemDtreesCnt].DtIntervalStart;

            }

            // Get a constant number of integration steps
            TimeSpan Tg = ShortInterval - LongInterval;
            // Splits the span between the current Dtree and the oldest previous one into four
            // equal steps. Example: 40 days gives 10-day steps.
            double TgMin = Tg.TotalMinutes / (DtreeCloudNumberOfElements - 1);
            Tg = TimeSpan.FromMinutes(TgMin);


            // The strict > stops before the oldest start, so flags fall at 0, -10, -20 and -30
            // days for a 40-day span: at most four flags. With no previous Dtrees the span is zero
            // and the loop does not run, which is what keeps DtreeCloudCheckbox from being indexed
            // when it is empty.
            for (DateTime FlagTime = ShortInterval; FlagTime > LongInterval; FlagTime -= Tg)
            {
                if (DtreeCloudCnt >= DtreeCloudNumberOfElements) break;

                // Find the Dtree whose start is closest to the flag time
                TimeSpan TimeGap = TimeSpan.MaxValue;
                TimeSpan ThisGap;
                int Closest = 0;
                int ListIdx = -1;
                foreach (dtDtree Dtree in ReverseTimeSystemDtrees)
                {
                    ListIdx++;

                    // ThisGap is negative if Dtree time is older
                    ThisGap = FlagTime - Dtree.DtIntervalStart;

                    // If this Dtree is closer for a time than the previous Dtree 
                    // remember both TimeGap and which Dtree it is
                    if (Math.Abs(ThisGap.TotalMinutes) < Math.Abs(TimeGap.TotalMinutes))
                    {
                        TimeGap = ThisGap;
                        Closest = ListIdx;
                    }
                }

                // Several flags can land on the same Dtree. Only the first one counts it, so fewer
                // Dtrees than flags may be marked.
                if (DtreeCloudCheckbox[Closest] == false)
                {
                    DtreeCloudCnt++;
                    DtreeCloudCheckbox[Closest] = true;
                }

            }

            //
            // Add the marked Dtrees that lie at least two weeks before the last one added
            //
            double DtreeCloudOld = 14; // two weeks in days
            // Second pass, newest first. A marked Dtree joins the cloud only if it starts at least
            // 14 days before the last member added, so members are always 14 or more days apart.
            // Example: current at day 0, marks at -10, -20, -30 and -35 add -20 and -35 only.
            int Ut = -1;
            DtreeCloudCnt = 0;
            foreach (dtDtree Dtree in ReverseTimeSystemDtrees)
            {
                if (DtreeCloudCnt >= DtreeCloudNumberOfElements) break;
                Ut++;
                if (!DtreeCloudCheckbox[Ut])
                {
                    continue;
                }
                else
                {
                    // The gap is measured from the previous cloud member, not from the current
                    // Dtree, so DtreeVoxelRange holds the spacing between neighbours.
                    TimeSpan DtreeCloudTimeSpan = CloudTimeline[CloudTimeline.Count - 1] - Dtree.DtIntervalStart;

                    if (DtreeCloudTimeSpan < TimeSpan.FromDays(DtreeCloudOld))
                    {
                        continue;
                    }

                    DtreeCloudCnt++;

                    DtreeCloud.Add(Dtree);

                    CloudTimeline.Add(Dtree.DtIntervalStart);
                    DtreeVoxelRange.Add(DtreeCloudTimeSpan);   // information about this aggregated Dtree

                    // rescale the bounding voxel to cover this histogram
                    tuple tempTuple = new tuple();
                    // The tuple fields are passed by value, so they go in as zeros and nothing
                    // comes back through them. The voxel grows so that every cloud member fits the
                    // same bins.
                    BoundingVoxel.Rescale(Dtree.DtreeRoot.Histograms, tempTuple.Proc, tempTuple.Disk, tempTuple.Net);

                    // Get the scaled version in column 2D
                    double[,] BoundingVoxel32_temp = BoundingVoxel.View32();
                }

            }


            // Construct the histogram cube for the bounding box histogram
            dtHistoCube BoundingCube = new dtHistoCube(DtreeCloud[0], BoundingVoxel);

            // Averages of the current Dtree, binned on the voxel that covers all cloud members.
            tuple Averages = GetAverages(BoundingCube);


            // Obtain a tuple of weighted average values of all three dimensions
            List<tuple> UsagesTot = new List<tuple>();
            UsagesTot.Add(new tuple(Averages.Proc, Averages.Disk, Averages.Net, 0.0));

            List<tuple> UsagesMax = new List<tuple>();
            // The Top of each dimension of the shared voxel is the reference for headroom.
            UsagesMax.Add(new tuple(BoundingCube.Top[BoundingCube.ProcDim], BoundingCube.Top[BoundingCube.DiskDim], BoundingCube.Top[BoundingCube.NetDim], 0.0));

            List<tuple> UsagesDelta = new List<tuple>();
            UsagesDelta.Add(new tuple(1.0, 1.0, 1.0, 1.0));

            // All the rates per reports are stored in a list of points-in-time
            List<tuple> Usages = new List<tuple>();
            // Placeholder at index 0 so that Usages lines up with DtreeCloud. The max and list
            // loops skip it.
            Usages.Add(new tuple(0.0, 0.0, 0.0, 0.0));

            // Usage trend rule: Look for growth to indicate an increased usage of this equipment

            // The first element of the list is the most recent and is always present, so skip it
            int Lt;
            for (Lt = 1; Lt < DtreeCloud.Count; Lt++)
            {
                dtDtree NewDtree = DtreeCloud[Lt];

                // Obtain the average of all the usages in this voxel time report
                dtHistoCube tempCube = new dtHistoCube(NewDtree, BoundingVoxel);
                tuple Target = GetAverages(tempCube);
                Target.Syst = 0.0;

                // Relative change between two neighbouring cloud members, taken against the older
                // one (Target). Example: older average 40, newer average 50 gives (40 - 50) / 40 =
                // -0.25. An older average of zero makes this ±Infinity or NaN.
                tuple Extent = new tuple((Target.Proc - UsagesTot[UsagesTot.Count - 1].Proc) / Target.Proc, (Target.Disk - UsagesTot[UsagesTot.Count - 1].Disk) / Target.Disk, (Target.Net - UsagesTot[UsagesTot.Count - 1].Net) / Target.Net, 0.0);

                Extent.Syst = MaxOf3(Extent.Proc, Extent.Disk, Extent.Net);

                UsagesDelta.Add(new tuple(Extent.Proc, Extent.Disk, Extent.Net, Extent.Syst));

                // Add the next report to the list of usages
                UsagesTot.Add(Target);

                // Compute the usage rate
                double TimeGap = DtreeVoxelRange[Lt].TotalDays;
                // Rate per day over the spacing to the previous member. The spacing is at least 14
                // days, so this divisor is never zero. Example: -0.25 over 20 days gives -0.0125
                // per day.
                Usages.Add(new tuple(Extent.Proc / TimeGap, Extent.Disk / TimeGap, Extent.Net / TimeGap, Extent.Syst / TimeGap));
            }

            // Compute the max of the rates
            tuple UsageMax = new tuple(0.001, 0.001, 0.001, 0.001);   // percent change in usage levels per report
            Lt = -1;
            foreach (tuple Target in Usages)
            {
                Lt++;
                if (Lt == 0) continue;
                UsageMax.Proc = Math.Max(UsageMax.Proc, Target.Proc);
                UsageMax.Disk = Math.Max(UsageMax.Disk, Target.Disk);
                UsageMax.Net = Math.Max(UsageMax.Net, Target.Net);
                UsageMax.Syst = Math.Max(UsageMax.Syst, Target.Syst);
            }

            // The first usage is the overall maximum and we need that for reference
            // The current averages are the computed from the effective maximum image
            tuple Headrooms = new tuple((UsagesMax[0].Proc - Averages.Proc) / UsagesMax[0].Proc, (UsagesMax[0].Disk - Averages.Disk) / UsagesMax[0].Disk, (UsagesMax[0].Net - Averages.Net) / UsagesMax[0].Net, 0.0);

            // Compute the max headroom as the min of three headrooms
            double Headroom = MinOf3(Headrooms.Proc, Headrooms.Disk, Headrooms.Net);
            // The tightest dimension sets the system headroom. Example: tops of 80 with an average
            // of 20 give 0.75.
            Headrooms.Syst = Headroom;
            // Rounded half to even, as a whole percentage.
            double HeadroomPercentage = Math.Round(100.0 * Headroom);
            // Time to reach 90% of the top, in days, because the rates are per day. Example:
            // headroom 0.75 and rate 0.01 per day gives 0.9 * 0.75 / 0.01 = 67.5.
            tuple TimeToFull = new tuple(0.9 * Headrooms.Proc / UsageMax.Proc, 0.9 * Headrooms.Disk / UsageMax.Disk, 0.9 * Headrooms.Net / UsageMax.Net, 0.0);

            double TimeToFullMax = MinOf3(TimeToFull.Proc, TimeToFull.Disk, TimeToFull.Net);
            TimeToFull.Syst = TimeToFullMax;

            // Score the time until full on the gauge range
            int UsageNaN = 0;
            double LowRangeUsageTrend = 10.0;
            double HighRangeUsageTrend = 0.0;
            double ScaleUsageTrend = 2.0;
            // Each value becomes clamp(t / 100) and is then scaled by 2 onto the reversed 10-to-0
            // range, which works out to 10 - 10 * min(1, t / 50). Example: 25 days scores 5, and
            // 50 days or more scores 0.
            tuple UsageTrendScores = new tuple(ScaleAndScore(ScaleUsageTrend, ScaleAndBound(0.0, 0.01, TimeToFull.Proc, 1.0), LowRangeUsageTrend, HighRangeUsageTrend),
                                               ScaleAndScore(ScaleUsageTrend, ScaleAndBound(0.0, 0.01, TimeToFull.Disk, 1.0), LowRangeUsageTrend, HighRangeUsageTrend),
                                               ScaleAndScore(ScaleUsageTrend, ScaleAndBound(0.0, 0.01, TimeToFull.Net, 1.0), LowRangeUsageTrend, HighRangeUsageTrend),
                                               ScaleAndScore(ScaleUsageTrend, ScaleAndBound(0.0, 0.01, TimeToFullMax, 1.0), LowRangeUsageTrend, HighRangeUsageTrend));

            // Classify the maximum growth rate
            double UsageGrowth = Select1Of3Outcomes(0.001, UsageMax.Syst, 0.01);

            // Write a UsageTrend message about this analysis
            ReptXmlWriter.WriteStartElement("UsageTrend");
            //
            // Store Data about this rule evaluation in the implication section
            //
            // Start with the information in the FactSection of the report
            ReptXmlWriter.WriteStartElement("FactSection");
            // Counts the older cloud members. The placeholder at index 0 is excluded.
            WriteValueVar("NumberOfReports", (Usages.Count - 1).ToString(WriteNumFormat));
            ReptXmlWriter.WriteEndElement();     // FactSection

            // Fewer than two entries means no previous Dtree joined the cloud. The scores then
            // come from headroom alone as 1 - 10 * (1 - h), clamped to 0-1. Example: h 0.95 gives
            // 0.5 and a score of 5; h of 0.9 or less gives 10. No ImplicationSection is written in
            // this case.
            if (Usages.Count < 2)
            {
                // If there was only one report then score the headroom alone
                UsageTrendScores.Proc = Score(ScaleAndBound(0, -10.0, Headrooms.Proc, 1.0), LowRangeUsageTrend, HighRangeUsageTrend);
                UsageTrendScores.Disk = Score(ScaleAndBound(0, -10.0, Headrooms.Disk, 1.0), LowRangeUsageTrend, HighRangeUsageTrend);
                UsageTrendScores.Net = Score(ScaleAndBound(0, -10.0, Headrooms.Net, 1.0), LowRangeUsageTrend, HighRangeUsageTrend);
                UsageTrendScores.Syst = Score(ScaleAndBound(0, -10.0, Headrooms.Syst, 1.0), LowRangeUsageTrend, HighRangeUsageTrend);
            }
            else
            {
                ReptXmlWriter.WriteStartElement("ImplicationSection");

                //  Headroom proc disk net syst
                double HeadroomScore = 30.0;
                UsageNaN += WriteValueVar("HeadroomProc", Headrooms.Proc, HeadroomScore);
                UsageNaN += WriteValueVar("HeadroomDisk", Headrooms.Disk, HeadroomScore);
                UsageNaN += WriteValueVar("HeadroomNet", Headrooms.Net, HeadroomScore);
                UsageNaN += WriteValueVar("HeadroomSyst", Headrooms.Syst, HeadroomScore);


                // TimeToFull proc disk net syst

                double TimeToFullScore = 352.0;
                UsageNaN += WriteValueVar("TimeToFullProc", TimeToFull.Proc, TimeToFullScore);
                UsageNaN += WriteValueVar("TimeToFullDisk", TimeToFull.Disk, TimeToFullScore);
                UsageNaN += WriteValueVar("TimeToFullNet", TimeToFull.Net, TimeToFullScore);
                UsageNaN += WriteValueVar("TimeToFullSyst", TimeToFull.Syst, TimeToFullScore);


                // MaxRate proc disk net syst
                double MaxRateScore = 0.05;   // do something nonzero because odd things happen at 0
                UsageNaN += WriteValueVar("MaxRateProc", UsageMax.Proc, MaxRateScore);
                UsageNaN += WriteValueVar("MaxRateDisk", UsageMax.Disk, MaxRateScore);
                UsageNaN += WriteValueVar("MaxRateNet", UsageMax.Net, MaxRateScore);
                UsageNaN += WriteValueVar("MaxRateSyst", UsageMax.Syst, MaxRateScore);


                // Growth of the usage
                WriteCondDataMessage("UsageGrowth", "UsageGrowthSlow", -10.0d, -0.5d, UsageGrowth);
                WriteCondDataMessage("UsageGrowth", "UsageGrowthMedium", -0.5d, 0.5d, UsageGrowth);
                WriteCondDataMessage("UsageGrowth", "UsageGrowthFast", 0.5d, 10.0d, UsageGrowth);

                UsageNaN += WriteValueVar("SystemHeadroom", HeadroomPercentage, HeadroomScore);


                // Store some historical information about previous systems in a list
                WriteValueVar("NumberOfReports", (Usages.Count - 1).ToString(WriteNumFormat));
                ReptXmlWriter.WriteStartElement("list");
                ReptXmlWriter.WriteAttributeString("listid", "Reports");
                for (Lt = 1; Lt < Usages.Count; Lt++)   // skip the first as it has usage of zero
                {
                    // Rates below -0.9 count as down, below 0.1 as same, and 0.1 or more as up.
                    double UsagePeerScore = Select1Of3Outcomes(-0.9, Usages[Lt].Syst, 0.1);

                    // Show the nominal bottom of the reporting range, upper rate level, beyond and no change at zero.
                    WriteCondDataMessage("UsageReptToRept", "UsageDown", -10.0d, -0.5d, UsagePeerScore);
                    WriteCondDataMessage("UsageReptToRept", "UsageSame", -0.5d, 0.5d, UsagePeerScore);
                    WriteCondDataMessage("UsageReptToRept", "UsageUp", 0.5d, 10.0d, UsagePeerScore);
                }
                ReptXmlWriter.WriteEndElement();     // /list

                ReptXmlWriter.WriteEndElement();      // ImplicationSection
            }

            // Save possible icon options grouped by rule even if they are hidden
            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            UsageNaN += WriteIconMessage("Processor", LowRangeUsageTrend, HighRangeUsageTrend, UsageTrendScores.Proc);
            UsageNaN += WriteIconMessage("Disk", LowRangeUsageTrend, HighRangeUsageTrend, UsageTrendScores.Disk);
            UsageNaN += WriteIconMessage("Network", LowRangeUsageTrend, HighRangeUsageTrend, UsageTrendScores.Net);
            ReptXmlWriter.WriteEndElement();       // /IconSection



            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "SystemSoftwareLoad");
            WriteFormatNextRule("1", "ApplicationUsage");
            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /UsageTrend rule

            ReptXmlWriter.Flush();

            // The overall score is the one for the smallest time to full, or for the smallest
            // headroom when no trend was computed. Only Proc, Disk and Net get icons.
            UsageTrendScore = UsageTrendScores.Syst;

            // Return count of NaN error divisions by zero in the UsageTrend rule
            return UsageNaN;
        }
        private tuple GetAverages(dtHistoCube HCube)
        {
            double ProcessorUsage = HCube.ProjectI(0.0).Average(0.0);
            double DiskUsage = HCube.ProjectJ(0.0).Average(0.0);
            double NetUsage = HCube.ProjectK(0.0).Average(0.0);

            // Target is a useful structure to pass back the processor disk net average usages
            return new tuple(ProcessorUsage, DiskUsage, NetUsage, 0.0);
        }
        private double MaxOf3(double Proc, double Disk, double Net)
        {
            return Math.Max(Proc, Math.Max(Disk, Net));
        }
        private double MinOf3(double Proc, double Disk, double Net)
        {
            return Math.Min(Proc, Math.Min(Disk, Net));
        }
        private double ComputeAve(List<double> List)
        {
            double Ave = 0;
            foreach (double e in List)
                Ave += e;
            // An empty list returns 0 / 0, which is NaN.
            return Ave / List.Count;
        }
        private double ComputeMax(List<double> List)
        {
            // An empty list returns double.MinValue. ComputeMin returns double.MaxValue.
            double Max = double.MinValue;
            foreach (double e in List)
                Max = Math.Max(Max, e);
            return Max;
        }
        private double ComputeMin(List<double> List)
        {
            double Min = double.MaxValue;
            foreach (double e in List)
                Min = Math.Min(Min, e);
            return Min;
        }
        internal double Select1Of3Outcomes(double CutLowToMid, double Value, double CutMidToHi)
        {
            double Bin = 0.0;
            // NaN fails both tests and lands in the high bin, 1.0.
            if (Value < CutLowToMid) Bin = -1.0; 
            else if (Value < CutMidToHi) Bin = 0.0; 
            else Bin = 1.0;
            return Bin;
        }

        internal double ScaleAndBound(double Low, double Scale, double Value, double High)
        {
            double Score;
            // A positive Scale clamps Scale * Value to Low..High.
            if (Scale > 0.0)
            {
                Score = Scale * Value;
                if (Score < Low) Score = Low;
                else if (Score > High) Score = High;
            }
            else
            {
                // A zero or negative Scale pivots on High: High + Scale * (High - Value). Example:
                // Scale -10, Value 0.95 and High 1 give 1 - 10 * 0.05 = 0.5. A zero Scale always
                // returns High.
                double Right = High - Value;
                double Positive = -1.0 * Scale;
                Score = Positive * Right;
                Score = High - Score;
                if (Score < Low) Score = Low;
                else if (Score > High) Score = High;
            }
            return Score;
        }

        internal double BottleneckRatio(dtHistoVect BneckVector, double HowMuchAttenuate)
        {
            double NumeratorBneck = BneckVector.Sum(HowMuchAttenuate);
            double DenominatorBneck = BneckVector.Sum(0.0);
            // A zero denominator gives 1.0 instead of NaN, but a zero numerator over a zero
            // denominator still gives 1.0.
            return (0 == DenominatorBneck) ? 1.0 : NumeratorBneck / DenominatorBneck;
        }

        // Score for SystemSoftwareLoad
        internal int SystemSoftwareLoadDefault(out double SystemSoftwareLoadScore)
        {
            int SysNaN = 0;
            double LowRangeSystemSoftwareLoad = 1.0;
            double DefaultSystemSoftwareLoad = 5.7;
            double HighRangeSystemSoftwareLoad = 7.0;

            ReptXmlWriter.WriteStartElement("SystemSoftwareLoad");   // Rule Name

            ReptXmlWriter.WriteStartElement("ImplicationSection");
            // Default Implications is empty

            ReptXmlWriter.WriteEndElement();     // ImplicationSection


            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            SysNaN += WriteIconMessage("Processor", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, double.NaN);
            SysNaN += WriteIconMessage("Disk", LowRangeSystemSoftwareLoad, HighRangeSystemSoftwareLoad, double.NaN);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /SystemSoftwareLoad rule

            ReptXmlWriter.Flush();

            // Emperically we know to return 5.7 so assign it for inline testing
            SystemSoftwareLoadScore = DefaultSystemSoftwareLoad;

            return 0;
        }

        internal int SystemSoftwareLoad(List<dtDtree> CurrProcDtrees, List<List<dtDtree>> ReverseTimeProcDtrees, List<dtDtree> PeerProcDtrees, out double SystemSoftwareLoadScore)
        {
            double CpuBneckRatioSum = 0;
            double IoBneckRatioSum = 0;
            int NumberOfProcesses = 0;

            int PeerComparisons = 0;

            List<string> MyNames = new List<string>();
            string noPeerProcDtrees = "";
            List<dtHistoCube.dtvox> ProcHistoVoxels = new List<dtHistoCube.dtvox>();
            List<tuple> CumulativeNormRatios = new List<tuple>();

            List<string> OrdPeerNames = new List<string>();
            List<tuple> OrdPeerNormRatios = new List<tuple>();
            List<tuple> YourPeerNormRatios = new List<tuple>();

            // Only Dtrees whose type is processSystem are compared.
            foreach (dtDtree Dtree in CurrProcDtrees)
            {
                // Only system processes are compared here
                if (Dtree.DtProcType != processType.processSystem || Dtree.DtProcType == processType.processUnknown) continue;
                NumberOfProcesses++;

                MyNames.Add(Dtree.DtMainModuleName);
                // Rescale all of the dtree histograms to be comparable
                dtHistoCube.dtvox ProcHistoVoxel = new dtHistoCube.dtvox(Dtree.DtreeRoot.NumberOfElements);
                // The voxel is widened to this process first, and then to its peer below, so both
                // cubes share bins.
                ProcHistoVoxel.MaxBound(Dtree.DtreeRoot.Histograms);

                // Store all of the proc histo voxels in one list for write out
                ProcHistoVoxels.Add(ProcHistoVoxel);

                double[,] ProcHistoVoxel32 = ProcHistoVoxel.View32();

                // Look for a peer process with the same name
                bool ProcNameMatchesAPeerProc = false;
                foreach (dtDtree PeerDtree in PeerProcDtrees)
                {
                    // The name match ignores case, and only the first matching peer is used,
                    // because of the break below.
                    if (string.Compare(Dtree.DtMainModuleName, PeerDtree.DtMainModuleName, true) == 0)
                    {
                        ProcNameMatchesAPeerProc = true;

                        OrdPeerNames.Add(PeerDtree.DtMainModuleName);
                        // Rescale the peer's dtree histograms to be comparable with this proc
                        ProcHistoVoxel.MaxBound(PeerDtree.DtreeRoot.Histograms);

                        ProcHistoVoxel32 = ProcHistoVoxel.View32();


                        // Construct the histogram cube for the bounding box histogram
                        dtHistoCube MaxBoundCube = new dtHistoCube(Dtree, ProcHistoVoxel);

                        // Compute CPU bottleneck and Disk bottleneck relative to rescaled ProcHistoVoxel
                        dtHistoVect MaxBoundProj = MaxBoundCube.ProjectI(0.0);

                        // Attenuation 2.0 in the numerator; the denominator is the full sum (see
                        // BottleneckRatio).
                        double CpuBneckRatio = BottleneckRatio(MaxBoundProj, 2.0);
                        CpuBneckRatioSum += CpuBneckRatio;

                        // IO bottleneck is histogram along J axis
                        dtHistoVect MaxBoundIoProj = MaxBoundCube.ProjectJ(0.0);   // The zero means sum all the attenuations

                        double IoBneckRatio = BottleneckRatio(MaxBoundIoProj, 2.0);         // The 2 is an exclusion attenuation to force partial sums below all maximum bins
                        IoBneckRatioSum += IoBneckRatio;

                        CumulativeNormRatios.Add(new tuple(CpuBneckRatio, IoBneckRatio, 0.0, 0.0));

                        // Compare this process to a peer process
                        dtHistoCube PeerMaxBoundCube = new dtHistoCube(PeerDtree, ProcHistoVoxel);

                        // Compute CPU bottleneck and Disk bottleneck relative to rescaled ProcHistoVoxel
                        dtHistoVect PeerMaxBoundProj = PeerMaxBoundCube.ProjectI(0.0);

                        double PeerCpuBneckRatio = BottleneckRatio(PeerMaxBoundProj, 2.0);

                        // IO bottleneck is histogram along J axis
                        dtHistoVect PeerMaxBoundIoProj = PeerMaxBoundCube.ProjectJ(0.0);   // The zero means sum all the attenuations

                        double PeerIoBneckRatio = BottleneckRatio(PeerMaxBoundIoProj, 2.0);         // The 2 is an exclusion attenuation to force partial sums below all maximum bins

                        OrdPeerNormRatios.Add(new tuple(PeerCpuBneckRatio, PeerIoBneckRatio, 0.0, 0.0));

                        // A value above 1 means this process is more bottlenecked than its peer. A
                        // zero peer ratio makes this Infinity or NaN.
                        YourPeerNormRatios.Add(new tuple(CpuBneckRatio / PeerCpuBneckRatio, IoBneckRatio / PeerIoBneckRatio, 0.0, 0.0));
                        PeerComparisons++;
                        break;
                    }
                }
                if (!ProcNameMatchesAPeerProc)
                    noPeerProcDtrees = noPeerProcDtrees + Dtree.DtMainModuleName + ", ";
            }

            // Unmatched processes add nothing to the sums but still count in the divisor, which
            // pulls the average toward zero. With no system processes this is 0 / 0, NaN, and the
            // icons fall back to their defaults.
            CpuBneckRatioSum /= NumberOfProcesses;
            IoBneckRatioSum /= NumberOfProcesses;

            // count how many of the YourPeerNormRatios are greater than 1
            int YourPeerCpuRank = 0;
            for (int j = 0; j < PeerComparisons; j++)
            {
                if (YourPeerNormRatios[j].Proc > 1.0)
                    YourPeerCpuRank++;
            }
            int YourPeerIoRank = 0;
            for (int j = 0; j < PeerComparisons; j++)
            {
                if (YourPeerNormRatios[j].Disk > 1.0)
                    YourPeerIoRank++;
            }


            // Score the average ratios on the point scale
            // Range from +7 down to +1
            int SysNaN = 0;
            double mimi = 1.0;
            double maxi = 7.0;

            const double Lambda = 2.0;
            // 7 - 6 * clamp(2 * average). Example: an average of 0.25 gives 4.0, and 0.5 or more
            // gives 1.
            tuple ProcIoScores = new tuple(ScaleAndScore(Lambda, CpuBneckRatioSum, maxi, mimi), ScaleAndScore(Lambda, IoBneckRatioSum, maxi, mimi), 0.0, 0.0);

            // The rule score is the higher of the two. A NaN in either propagates through
            // Math.Max.
            ProcIoScores.Syst = Math.Max(ProcIoScores.Proc, ProcIoScores.Disk);

            ReptXmlWriter.WriteStartElement("SystemSoftwareLoad");   // Rule Name
            // Write a comment for all the cpu and io ratios since we don't write them anywhere else
            for (int i = 0; i < YourPeerNormRatios.Count; i++)
            {
                // XmlWriter.WriteComment rejects text that contains "--" or ends in "-", so module
                // names reach the writer as they are.
                WriteComment(" Ratio of Proc/Peer >1 means you used " + OrdPeerNames[i] + " more than peers: " + YourPeerNormRatios[i].Proc.ToString(WriteNumFormat) + " , " + YourPeerNormRatios[i].Disk.ToString(WriteNumFormat));
            }

            ReptXmlWriter.WriteStartElement("ImplicationSection");

            WriteValueVar("NumProcesses", (NumberOfProcesses).ToString(WriteNumFormat));
            WriteValueVar("NumPeerComparisons", PeerComparisons.ToString(WriteNumFormat));
            WriteValueVar("YourPeerCpuRank", YourPeerCpuRank.ToString(WriteNumFormat));
            WriteValueVar("YourPeerIoRank", YourPeerIoRank.ToString(WriteNumFormat));
            // The list keeps a trailing ", " after the last name.
            WriteValueVar("NoPeerProcesses", noPeerProcDtrees);
            ReptXmlWriter.WriteEndElement();     // ImplicationSection


            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            double SysMin = 1.0;
            double SysMax = 7.0;

            SysNaN += WriteIconMessage("Processor", SysMin, SysMax, ProcIoScores.Proc);
            SysNaN += WriteIconMessage("Disk", SysMin, SysMax, ProcIoScores.Disk);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "ApplicationUsage");
            WriteFormatNextRule("2", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /SystemSoftwareLoad rule

            ReptXmlWriter.Flush();


            // The score is the higher of the processor and disk scores
            SystemSoftwareLoadScore = ProcIoScores.Syst;

            return SysNaN;
        }

        // Score for TopApp
        internal int TopAppRuleDefault(out double TopAppScore)
        {
            int AppNaN = 0;
            double LowRangeTopApp = 1.0;
            double DefaultTopApp = 5.7;
            double HighRangeTopApp = 9.0;

            ReptXmlWriter.WriteStartElement("ApplicationUsage");   // Rule Name

            ReptXmlWriter.WriteStartElement("ImplicationSection");
            // Default Implications is empty

            ReptXmlWriter.WriteEndElement();     // ImplicationSection


            ReptXmlWriter.WriteStartElement("IconSection");
            // Single gauge score for the whole report is a collection of all scaled rules
            AppNaN += WriteIconMessage("Application", LowRangeTopApp, HighRangeTopApp, double.NaN);
            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "Balance");
            WriteFormatNextRule("2", "SystemSoftwareLoad");
            WriteFormatNextRule("3", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            ReptXmlWriter.WriteEndElement();       // /TopApp rule

            ReptXmlWriter.Flush();

            // Emperically we know to return 5.7  so assign it for inline testing
            TopAppScore = DefaultTopApp;
            return 0;
        }

        internal int TopAppRule(dtHistoCube SystemCube, List<dtDtree> SortedAppDtrees, List<dtDtree> PeerDtrees, out double TopAppScore)
        {
            List<taRow> Apps = new List<taRow>();  // tuples of process specific information comprising the triangle array as rows by columns
            // Apps is index-aligned with SortedAppDtrees. The later loops index Apps by position
            // in that list.
            for (int i = 0; i < SortedAppDtrees.Count; i++)
            {
                dtDtree AppI = SortedAppDtrees[i];

                // Build as many new rows as there are processes
                taRow AppRow = new taRow();
                AppRow.AppName = AppI.DtMainModuleName;

                // Aggregate together the usages K dimension
                dtHistoCube.dtvox AppVoxel = new dtHistoCube.dtvox(AppI.DtreeRoot.NumberOfElements);

                // The fields of the tuple are passed by value, so these zeros are only inputs.
                tuple dummyVoxelBounds = new tuple();

                // Rescale the voxel to cover the histograms of this app
                AppVoxel.Rescale(AppI.DtreeRoot.Histograms, dummyVoxelBounds.Proc, dummyVoxelBounds.Disk, dummyVoxelBounds.Net);
                AppRow.AppVoxel = AppVoxel;

                // Keep a histogram for drawing colors on a dygraph using appview32
                AppRow.AppView32 = AppVoxel.View32();

                // Extract the icon ids from the peer analysis by matching the name
                AppRow.DtIconId = "Unknown";
                foreach (dtDtree PeerDtree in PeerDtrees)
                    if (string.Compare(AppI.DtMainModuleName, PeerDtree.DtMainModuleName, true) == 0)
                    {
                        // Found a match in the peer data for dtIconId values
                        // from the same names in the user's list of top processes!
                        AppI.DtIconId = PeerDtree.DtIconId;

                        // Also store the icon id in the screening rule's data structure so we can unionize the user's
                        // side collapsed instances from the same icon.
                        AppRow.DtIconId = PeerDtree.DtIconId;
                        // This also writes DtIconId onto the caller's dtDtree, not only onto the
                        // row.
                        break;
                    }

                // Without a name match, find the peer whose histogram extents are closest

                AppRow.DtIconBestFit = "Unknown";
                // With no name match, the best fit is the peer whose histogram tops are closest in
                // ratio.
                if (AppRow.DtIconId == "Unknown")
                {
                    double PeerMatchScore = Double.MaxValue;   // best matching extent ratio so far
                    int PeerMatchIndex = -1;
                    int PeerCount = 0;
                    foreach (dtDtree PeerDtree in PeerDtrees)
                    {
                        // rescale the peer dtree onto the same histogram size
                        dtHistoCube.dtvox PeerVoxel = new dtHistoCube.dtvox(PeerDtree.DtreeRoot.NumberOfElements);

                        tuple tempTuple = new tuple();

                        PeerVoxel.Rescale(PeerDtree.DtreeRoot.Histograms, tempTuple.Proc, tempTuple.Disk, tempTuple.Net);

                        double[,] PeerVoxel32 = PeerVoxel.View32();

                        // Compare the tops of the histogram extents
                        double[] ExtentScore = new double[3];
                        for (int k = 0; k < 3; k++)
                        {
                            // Ratios below 1 are inverted so that 1 means identical extents.
                            // Example: app tops 10, 20, 30 against peer tops 20, 20, 15 give 2, 1,
                            // 2, which scores 2. A zero peer top gives Infinity or NaN, and that
                            // peer never wins.
                            ExtentScore[k] = AppVoxel.Dim[k].Top / PeerVoxel.Dim[k].Top;

                            if (ExtentScore[k] < 1.0)
                                ExtentScore[k] = 1.0 / ExtentScore[k];   // Indifferent to ahead or behind peers
                        }

                        // Just use the dimension with the greatest headroom comparison so no process can pass off as another!
                        double ExtentScorePlus = MaxOf3(ExtentScore[0], ExtentScore[1], ExtentScore[2]);

                        // Store the best score so far and its index
                        if (ExtentScorePlus < PeerMatchScore)
                        {
                            // The strict < keeps the earlier peer on a tie.
                            PeerMatchScore = ExtentScorePlus;
                            PeerMatchIndex = PeerCount;
                        }

                        PeerCount++;
                    }

                    // After comparing this process to all peer dtrees save the bestfit icon type from the peer analysis.
                    if (PeerMatchIndex >= 0) AppRow.DtIconBestFit = PeerDtrees[PeerMatchIndex].DtIconId;

                }

                // Begin work on the column vectors
                Apps.Add(AppRow);
            }

            // Now go back and make rows out of the columns.
            // Fill in all the columns by iterating through for each app and comparing to all the other apps as Hypercubes
            int sapdI = 0;
            // Lower triangle: row i gets one column for each process before it, and row 0 gets an
            // empty list.
            foreach (dtDtree sapdi in SortedAppDtrees)
            {
                // Vector compare process I to all earlier listed processes
                Apps[sapdI].IJComps = new List<taCol>();
                List<taCol> IJCols = new List<taCol>();   // The discarding column structure

                // The break at the diagonal relies on both loops walking SortedAppDtrees in the
                // same order.
                int sapdJ = 0;
                foreach (dtDtree sapdj in SortedAppDtrees)
                {
                    // Fill IJ complement checker only to the edge of the array and not the diagonal
                    if (sapdJ == sapdI) break;

                    taCol IJCol = new taCol();

                    // Make a copy of an existing spanning rectangle and rescale it to cover the other application
                    dtHistoCube.dtvox IJVoxel = new dtHistoCube.dtvox(Apps[sapdI].AppVoxel);

                    // Store the name to the column to use it to make a 2D dygraph.
                    IJCol.AppName = sapdj.DtMainModuleName;

                    // Rescale the binning to cover the new voxel
                    tuple tempTupleB = new tuple();

                    IJVoxel.Rescale(sapdj.DtreeRoot.Histograms, tempTupleB.Proc, tempTupleB.Disk, tempTupleB.Syst);
                    IJCol.IJVoxel = IJVoxel;

                    IJCol.IJScale = new tuple(tempTupleB.Proc, tempTupleB.Disk, tempTupleB.Net, tempTupleB.Syst);

                    // Keep a histogram for drawing colors on a dygraph using appview32
                    IJCol.IJView32 = IJVoxel.View32();

                    // Insert this column into the untransposed list of columns
                    IJCols.Add(IJCol);

                    sapdJ++;
                }

                // IJComps is null until this call, and the later loops read it for every row.
                Apps[sapdI].AddIJComps(IJCols);
                sapdI++;
            }



            // Count the applications, system processes and how they complement or compete
            int NumberOfAppsOnly = 0;
            int NumberOfSystemProcsOnly = 0;
            int NumberOfAppsWhichComplementApps = 0;
            int NumberOfAppsWhichCompeteApps = 0;
            int NumberOfAppsWhichComplementProcs = 0;
            int NumberOfAppsWhichCompeteProcs = 0;

            int i_sA = 0;

            foreach (dtDtree sapd in SortedAppDtrees)
            {
                dtHistoCube.dtvox Voxel = new dtHistoCube.dtvox(sapd.DtreeRoot.NumberOfElements);
                Voxel.MaxBound(sapd.DtreeRoot.Histograms);
                double[,] Voxel32 = Voxel.View32();



                // Compute BM heat maps for cpu and disk
                dtHistoCube DtreeCube = new dtHistoCube(sapd, Voxel);

                // Import the aggregated attributes histogram cube
                dtHistoCube DtreeAttribsCube = new dtHistoCube(sapd.DtreeAttribs);

                // Project the attributes onto the 2D layout of the Dtree cube
                DtreeAttribsCube.ProjectTo2D(DtreeCube);

                // Compute cpu bneck
                dtHistoVect ProjectSideIJ = DtreeAttribsCube.ProjectDiagIJ(1.0);
                double NumeratorCpuBneck = ProjectSideIJ.Sum(0.0);
                dtHistoVect ProjectTopIJ = DtreeAttribsCube.ProjectDiagIJ(0.0);
                double DenominatorCpuBneck = ProjectTopIJ.Sum(0.0);
                // A zero denominator makes any of these ratios NaN.
                double RatioCpuBneck = NumeratorCpuBneck / DenominatorCpuBneck;

                // Compute memory bneck
                dtHistoVect ProjectFrontIJ = DtreeAttribsCube.ProjectI(0.0);
                double NumeratorMemBneck = ProjectFrontIJ.Sum(2.0);
                double DenominatorMemBneck = ProjectFrontIJ.Sum(0.0);
                double RatioMemBneck = NumeratorMemBneck / DenominatorMemBneck;

                // Compute disk bneck
                dtHistoVect ProjectRightIJ = DtreeAttribsCube.ProjectJ(0.0);
                double NumeratorDiskBneck = ProjectRightIJ.Sum(2.0);
                double DenominatorDiskBneck = ProjectRightIJ.Sum(0.0);
                double RatioDiskBneck = NumeratorDiskBneck / DenominatorDiskBneck;

                // For the utility rules use the default scores if there are no elements
                Apps[i_sA].AppCube = DtreeCube;

                // With no elements the row gets the score constants 5.7 and 7.7, not 0-1 ratios.
                // Such a process therefore counts as bottlenecked (7.7 > 0.6) and not as balanced,
                // and its group score clamps to 9.
                if (sapd.DtreeRoot.NumberOfElements == 0)
                {
                    Apps[i_sA].BalApp = ntScores.DefaultBal;
                    Apps[i_sA].BneckApp = ntScores.DefaultBneck;
                }
                else
                {
                    Apps[i_sA].BalApp = RatioCpuBneck;
                    Apps[i_sA].BneckApp = Math.Max(RatioMemBneck, RatioDiskBneck);
                }

                // Keep count of actual apps vs system processes
                if (sapd.DtProcType == processType.processApplication)
                    NumberOfAppsOnly++;
                else if (sapd.DtProcType == processType.processSystem || sapd.DtProcType == processType.processUnknown)
                    NumberOfSystemProcsOnly++;

                // The first process has nothing earlier to compare against.
                if (i_sA != 0)
                {
                    // Compare this process to all the earlier ones in attribute space
                    int j_sA = 0;
                    foreach (dtDtree sa in SortedAppDtrees)
                    {
                        // Reference equality stops at this process. j_sA then matches the column
                        // index built above.
                        if (sa == sapd) break;
                        dtHistoCube.dtvox TempVoxel = new dtHistoCube.dtvox(Apps[i_sA].IJComps[j_sA].IJVoxel);

                        dtHistoCube SubCube = new dtHistoCube(sa, TempVoxel);

                        dtHistoCube AppCube = new dtHistoCube(sapd, TempVoxel);

                        dtHistoCube DtinyCube = new dtHistoCube(sa.DtreeAttribs);
                        DtinyCube.Compare(AppCube, SubCube);

                        Apps[i_sA].IJComps[j_sA].IJComplements = DtinyCube.SumPluses();
                        Apps[i_sA].IJComps[j_sA].IJCompetes = DtinyCube.SumMinus();

                        // A net effect of exactly zero counts as complementing.
                        double Net_effect = Apps[i_sA].IJComps[j_sA].IJComplements - Apps[i_sA].IJComps[j_sA].IJCompetes;

                        // Count the apps that complement or compete with other apps
                        // and the apps and system processes that complement or compete with each other
                        if (sapd.DtProcType == processType.processApplication)
                        {
                            if (sa.DtProcType == processType.processApplication)
                                if (Net_effect >= 0)
                                    NumberOfAppsWhichComplementApps++;
                                else
                                    NumberOfAppsWhichCompeteApps++;
                            else
                            {
                                if (Net_effect >= 0)
                                    NumberOfAppsWhichComplementProcs++;
                                else
                                    NumberOfAppsWhichCompeteProcs++;
                            }
                        }
                        else // not an application: either a process of process type system or unknown 
                        {
                            // Pairs in which neither process is an application are not counted.
                            if (sa.DtProcType == processType.processApplication)
                            {
                                if (Net_effect >= 0)
                                    NumberOfAppsWhichComplementProcs++;
                                else
                                    NumberOfAppsWhichCompeteProcs++;
                            }
                        }


                        // Save/retain this column of computed apps 
                        j_sA++;
                    }
                }

                i_sA++;
            }

            // List of the balances of each process
            int TopBalApps = 0;
            int TopBneckApps = 0;
            string TopApps = " ";
            for (i_sA = 0; i_sA < Apps.Count; i_sA++)
            {
                TopApps += Apps[i_sA].AppName;
                if (i_sA < Apps.Count - 1) TopApps += ", ";
                else TopApps += " ";

                // A BalApp below 0.4 counts as balanced, and a BneckApp above 0.6 as bottlenecked.
                if (Apps[i_sA].BalApp < 0.4) TopBalApps++;
                if (Apps[i_sA].BneckApp > 0.6) TopBneckApps++;
            }

            // Unordered pairs of applications: 4 apps give 4 * 3 / 2 = 6.
            int NumTriangleCompares = (NumberOfAppsOnly * (NumberOfAppsOnly - 1)) / 2;
            // Every application paired with every system process: 4 apps and 3 system processes
            // give 12.
            int NumShortCompares = NumberOfAppsOnly * NumberOfSystemProcsOnly;

            ReptXmlWriter.WriteStartElement("ApplicationUsage");

            ReptXmlWriter.WriteStartElement("ImplicationSection");
            for (i_sA = 0; i_sA < Apps.Count; i_sA++)
            {
                string AppName = Apps[i_sA].AppName;
                string Complementers = "";
                string Competers = "";

                for (int j_sA = 0; j_sA < Apps[i_sA].IJComps.Count; j_sA++)
                {
                    // A tie lists the process under "Competes with", unlike the counts above,
                    // where a tie counts as complementing.
                    if (Apps[i_sA].IJComps[j_sA].IJComplements > Apps[i_sA].IJComps[j_sA].IJCompetes)
                        Complementers = Complementers + Apps[i_sA].IJComps[j_sA].AppName + "(" + Apps[i_sA].IJComps[j_sA].IJComplements.ToString() + ") ";
                    else
                        Competers = Competers + Apps[i_sA].IJComps[j_sA].AppName + "(" + Apps[i_sA].IJComps[j_sA].IJCompetes.ToString() + ") ";
                }
                WriteComment(i_sA.ToString() + ": " + AppName);
                WriteComment(" Complements:" + Complementers);
                WriteComment(" Competes with:" + Competers);
            }


            WriteValueVar("NumApps", NumberOfAppsOnly.ToString(WriteNumFormat));
            WriteValueVar("NumSystemProcs", NumberOfSystemProcsOnly.ToString(WriteNumFormat));
            WriteValueVar("NumProcessesBalanced", TopBalApps.ToString(WriteNumFormat));
            WriteValueVar("NumProcessesBnecked", TopBneckApps.ToString(WriteNumFormat));
            WriteValueVar("TopProcessNames", TopApps);
            WriteValueVar("NumAppCompares", NumTriangleCompares.ToString(WriteNumFormat));
            WriteValueVar("NumAppSysProcCompares", NumShortCompares.ToString(WriteNumFormat));
            WriteValueVar("NumAppsComplementOtherApps", NumberOfAppsWhichComplementApps.ToString(WriteNumFormat));
            WriteValueVar("NumAppsCompeteWithOtherApps", NumberOfAppsWhichCompeteApps.ToString(WriteNumFormat));
            WriteValueVar("NumProcsComplementApps", NumberOfAppsWhichComplementProcs.ToString(WriteNumFormat));
            WriteValueVar("NumProcsCompeteWithApps", NumberOfAppsWhichCompeteProcs.ToString(WriteNumFormat));
            // List of unknown apps
            ReptXmlWriter.WriteStartElement("list");
            ReptXmlWriter.WriteAttributeString("listid", "UnknownApps");

            // Group the apps by icon
            List<string> GroupId = new List<string>();
            List<double> GroupScore = new List<double>();
            List<double> GroupCount = new List<double>();
            for (i_sA = 0; i_sA < Apps.Count; i_sA++)
            {
                // Regroup all of the apps by icon names so they wait for the user report for display                        
                string thisIconId = Apps[i_sA].DtIconId;


                // Use literal match for now
                if (thisIconId == "Unknown")
                {
                    // Use the best fitting peer icon as the group
                    thisIconId = Apps[i_sA].DtIconBestFit;

                    // Write a message about this unknown app
                    WriteCondDataMessage("UnknownApp", Apps[i_sA].AppName, 0.0, 1.0, 0.50);
                }

                // Linear search. ThisGroup equals GroupId.Count when the id is not yet present.
                int ThisGroup = 0;
                foreach (string MatchingId in GroupId)
                {
                    if (thisIconId == MatchingId) break;
                    ThisGroup++;
                }

                // If start a new icon/group
                if (ThisGroup >= GroupId.Count)
                {
                    GroupId.Add(thisIconId);
                    GroupScore.Add(Apps[i_sA].BneckApp);
                    GroupCount.Add(1.0);
                }
                else
                {
                    GroupScore[ThisGroup] += Apps[i_sA].BneckApp;
                    GroupCount[ThisGroup]++;
                }
            }
            ReptXmlWriter.WriteEndElement();       // /list
            ReptXmlWriter.WriteEndElement();       // /ImplicationSection



            // Save possible icon options grouped by rule even if they are hidden
            ReptXmlWriter.WriteStartElement("IconSection");



            // Average the score of each group into one score to mark the icon
            int AppNaN = 0;
            double LowRangeTopApp = 1.0;
            double HighRangeTopApp = 9.0;

            double MidTopApp = 0.0;
            for (int GroupIdx = 0; GroupIdx < GroupId.Count; GroupIdx++)
            {
                // Average the group score into a final score for the MidTopApp value
                double ScoreBalance = GroupScore[GroupIdx] / GroupCount[GroupIdx];

                // 1 + 8 * clamp(average). Example: an average of 0.5 gives 5. A NaN average shows
                // the midpoint, 5, and is counted.
                AppNaN += WriteIconMessage(GroupId[GroupIdx], LowRangeTopApp, HighRangeTopApp, ScaleAndScore(1.0, ScoreBalance, LowRangeTopApp, HighRangeTopApp));

                MidTopApp += ScaleAndScore(1.0, ScoreBalance, LowRangeTopApp, HighRangeTopApp);
            }

            // Take the average over the number of groups
            MidTopApp /= GroupId.Count;

            ReptXmlWriter.WriteEndElement();       // /IconSection

            // Next step action section
            ReptXmlWriter.WriteStartElement("ActionSection");

            // Write the next rule name
            WriteFormatNextRule("0", "Bottlenecks");
            WriteFormatNextRule("1", "Balance");
            WriteFormatNextRule("2", "SystemSoftwareLoad");
            WriteFormatNextRule("3", "UsageTrend");

            ReptXmlWriter.WriteEndElement();      // /ActionSection
            // The element is named ApplicationUsage, the same name the other rules use in their
            // ActionSection.
            ReptXmlWriter.WriteEndElement();       // /TopApp rule

            ReptXmlWriter.Flush();

            // With no apps there are no groups, and the average is 0 / 0, NaN. ComputeTotal then
            // leaves TopApp out.
            TopAppScore = MidTopApp;

            // Return count of NaN error divisions by zero in the TopApp rule
            return AppNaN;
        }

        // Scores of all rules and their ranges
        internal class ntScores
        {
            internal double Bal;
            internal const double LowRangeBal = 3.0;
            internal const double DefaultBal = 5.7;
            internal const double HighRangeBal = 7.0;
            internal const double ScaleBal = 1.0;
            internal double Bneck;
            internal const double LowRangeBneck = 6.0;
            internal const double DefaultBneck = 7.7;
            internal const double HighRangeBneck = 10.0;
            internal const double ScaleBneck = 1.0;
            internal double UsageTrend;
            internal const double LowRangeUsageTrend = 10.0;
            internal const double DefaultUsageTrend = 5.7;
            internal const double HighRangeUsageTrend = 0.0;
            internal const double ScaleUsageTrend = 2.0;
            internal double SystemSoftwareLoad;
            internal const double LowRangeSystemSoftwareLoad = 1.0;
            internal const double DefaultSystemSoftwareLoad = 5.7;
            internal const double HighRangeSystemSoftwareLoad = 7.0;
            internal const double ScaleSystemSoftwareLoad = 2.0;
            internal double TopApp;
            internal const double LowRangeTopApp = 1.0;
            internal const double DefaultTopApp = 5.7;
            internal const double HighRangeTopApp = 9.0;
            internal const double ScaleTopApp = 1.0;
            internal double Total;
            internal const double LowRangeTotal = 0.0;
            internal const double DefaultTotal = 5.0;
            internal const double HighRangeTotal = 10.0;

            /// <summary>
            /// Every score starts as NaN so that a rule that never sets its score is left out of
            /// the total.
            /// </summary>
            internal ntScores()
            {
                Bal = double.NaN;
                Bneck = double.NaN;
                UsageTrend = double.NaN;
                SystemSoftwareLoad = double.NaN;
                TopApp = double.NaN;
                Total = double.NaN;
            }

            // Average all the scores that are not NaN
            internal double ComputeTotal()
            {
                // Overwrites the Total field and also returns it.
                Total = 0.0;
                int ScoreCount = 0;
                if (!double.IsNaN(Bal))
                {
                    Total += Bal;
                    ScoreCount++;
                }
                if (!double.IsNaN(Bneck))
                {
                    Total += Bneck;
                    ScoreCount++;
                }
                if (!double.IsNaN(UsageTrend))
                {
                    Total += UsageTrend;
                    ScoreCount++;
                }
                if (!double.IsNaN(SystemSoftwareLoad))
                {
                    Total += SystemSoftwareLoad;
                    ScoreCount++;
                }
                if (!double.IsNaN(TopApp))
                {
                    Total += TopApp;
                    ScoreCount++;
                }
                // Example: 4.6, 8.8 and 5.0 average to 6.13. With no scores the total is 5.0.
                if (ScoreCount > 0) Total /= ScoreCount;
                else Total = DefaultTotal;
                return Total;
            }
        }

        // Counts of NaN results per rule
        internal class ntNaNs
        {
            /// <summary>
            /// Each field counts NaN values replaced by defaults in one rule. The fields start at
            /// zero.
            /// </summary>
            internal int Bal;
            internal int Bneck;
            internal int UsageTrend;
            internal int SystemSoftwareLoad;
            internal int TopApp;
            internal int Total;

            public ntNaNs()
            {
            }
        }

        // Counts of the Dtree files analyzed
        internal class ntDtFiles
        {
            internal int Curr;
            internal int CurrSyst;
            internal int CurrProc;
            internal int PrevRept;
            internal int PeerRept;

            public ntDtFiles()
            {
            }
        }

        internal class ntUserRept
        {
            internal ntNaNs NaNs;
            internal ntDtFiles DtFiles;

            public ntUserRept()
            {
            }
        }

        // Values for processor, disk, network and the whole system
        internal class tuple
        {
            /// <summary>
            /// Syst holds the combined value across Proc, Disk and Net, for example a max, a min or
            /// a score.
            /// </summary>
            internal double Proc;
            internal double Disk;
            internal double Net;
            internal double Syst;

            internal tuple()
            {
                Proc = 0.0;
                Disk = 0.0;
                Net = 0.0;
                Syst = 0.0;
            }

            internal tuple(double proc, double disk, double net, double syst)
            {
                Proc = proc;
                Disk = disk;
                Net = net;
                Syst = syst;
            }
        }

        // Column of the triangle array: comparison of one app with another
        internal class taCol
        {
            internal string AppName;
            internal double IJComplements;
            internal double IJCompetes;
            internal dtHistoCube.dtvox IJVoxel;
            internal double[,] IJView32;
            internal tuple IJScale;

            public taCol()
            {
            }
        }

        // Row of the triangle array: one app and its comparisons
        internal class taRow
        {
            internal string AppName;
            internal string DtIconId;
            internal string DtIconBestFit;
            internal dtHistoCube AppCube;
            internal dtHistoCube.dtvox AppVoxel;
            internal double[,] AppView32;
            internal double BalApp;
            internal double BneckApp;
            internal List<taCol> IJComps;

            /// <summary>
            /// Replaces the list instead of appending to it. Callers pass one complete row of
            /// columns.
            /// </summary>
            internal void AddIJComps(List<taCol> NewIJComps)
            {
                IJComps = NewIJComps;
            }

            public taRow()
            {
            }
        }
    }
}
