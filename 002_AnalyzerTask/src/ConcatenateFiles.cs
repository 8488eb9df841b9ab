/*
 * Reads a concatenation policy string into a map from lower-cased file-name prefixes to output
 * prefixes, then scans the per-user intermediate folders for files that match. For each such
 * folder it merges the prefix's .td5 files into one .tdt file under the collector data location,
 * deletes the sources and copies the result to the upload location. Execute must run first,
 * because it sets the logger and fills the map that ConcatenateAllFiles reads. MoveToUpload moves
 * single files to upload and is used by ProcessAdditionalFiles for disktrace files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    public class ConcatenateFiles
    {
        internal static readonly string FIND_TDT_V5_EXT = ".td5";
        internal static readonly string FIND_V8_EXT = ".V8";
        internal static readonly string LEGACY_TDX_PREFIX = "SURV8_";
        internal static readonly string WRITE_TDT_V5_EXT = ".tdt";
        internal static readonly string USERDATA_KEYWORD = "userdata";
        internal static readonly string ParameterInOutFilePrefix = "inoutfiles=";

        /// <summary>
        /// Keys are lower-cased search prefixes and values are upper-cased output prefixes starting
        /// with "SURV8_". Dictionary.Add throws on a repeated key, so a search prefix that appears
        /// twice in the policy ends parsing with an exception.
        /// </summary>
        private Dictionary<string, string> AllowedListedInOutFiles;

        /// <summary>
        /// Output prefixes in parse order. Keys in the map are unique, but two search prefixes can
        /// name the same output, so values here can repeat.
        /// </summary>
        public List<string> AllowedPrefixes;
        private SvcLogger Logger;

        public ConcatenateFiles()
        {
            AllowedListedInOutFiles = new Dictionary<string, string>();
            AllowedPrefixes = new List<string>();
        }

        public void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }

            // CreateFileAllowedList and the concatenation steps log through this field, so it must
            // be set before either runs.
            Logger = options.Logger;

            CreateFileAllowedList();
            ConcatenateAllFiles(options);
        }

        private void ProcessAdditionalFiles(AnalyzerTaskExecutionOptions options)
        {
            // Accepts names that start with fourteen digits followed by one of three forms:
            // partition-telemetry text, metablock-data text or smart-data JSON.
            Regex disktraceRegex = new Regex(@"(^\d{14}_disktrace_partitiontelemetry_.*_.*_.*(.txt)$)|(^\d{14}_disktrace_metablockdata(.txt)$)|(^\d{14}_disktrace_smartdata_.*_.*(.json)$)");

            DirectoryInfo directory = new DirectoryInfo(options.CollectorDataLocation);
            // The glob narrows the top-level listing cheaply, and the regex then does the exact
            // filtering.
            List<FileInfo> files = directory.GetFiles("*_disktrace_*", SearchOption.TopDirectoryOnly).Where(path => disktraceRegex.IsMatch(path.Name)).ToList();

            foreach (FileInfo filePath in files)
            {
                MoveToUpload(filePath.FullName, filePath.Name, options.UploadDataLocation);
            }
        }

        private void CreateFileAllowedList()
        {
            string concatParams = string.Empty;

            if (PolicyManager.Instance.Policy.concatetaskparams != null)
            {
                Logger.Log(SvcLogger.LogLevel.Information, "New concatetaskparams string in policy: " + PolicyManager.Instance.Policy.concatetaskparams);
                concatParams = PolicyManager.Instance.Policy.concatetaskparams.ToString();
            }
            else
            {
                Logger.Log(SvcLogger.LogLevel.Information, "Using default concat params");
                // By default no userdata keyword specified
                concatParams = "inoutfiles=sampler;";
            }

            // A string without the "inoutfiles=" prefix leaves the map empty, and
            // ConcatenateAllFiles then returns at once.
            if (!concatParams.StartsWith(ParameterInOutFilePrefix))
            {
                return;
            }

            concatParams = concatParams.Replace(ParameterInOutFilePrefix, "");
            var inoutfiles = concatParams.Split(';');

            foreach (var singleMapping in inoutfiles)
            {
                if (string.IsNullOrWhiteSpace(singleMapping))
                {
                    continue;
                }

                // Each mapping has the form "[userdata,]search[,output]". For example, "sampler"
                // maps "sampler" to "SURV8_SAMPLER", and "userdata,cpu,proc" maps "cpu" to
                // "SURV8_PROC".
                var inoutargs = singleMapping.Split(',');
                if (inoutargs.Length == 0 || inoutargs.Length > 3)
                {
                    continue;
                }

                int curIdx = 0;
                if (inoutargs[curIdx].ToLower().Trim().Equals(USERDATA_KEYWORD))
                {
                    curIdx++;
                }

                var searchPrefix = inoutargs[curIdx].ToLower().Trim();
                // When nothing follows the search prefix, the upper-cased search prefix is used as
                // the output name.
                var outputPrefix = LEGACY_TDX_PREFIX + ((curIdx + 1) == inoutargs.Length ? searchPrefix.ToUpper() : inoutargs[curIdx + 1].ToUpper().Trim());

                AllowedListedInOutFiles.Add(searchPrefix, outputPrefix);
                AllowedPrefixes.Add(outputPrefix);
            }
        }

        private void ConcatenateAllFiles(AnalyzerTaskExecutionOptions options)
        {
            if (AllowedListedInOutFiles.Count() == 0) return;
            List<FileInfo> files = new List<FileInfo>();
            // A folder that cannot be listed is logged and skipped, and the other folders are
            // still collected.
            string[] foldernames = CommonHelper.GetAllUserIntermediateDataFolders(Logger, true);
            foreach (string foldername in foldernames)
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(foldername);
                    files.AddRange(dir.GetFiles());
                }
                catch (Exception e)
                {
                    Logger.Log(SvcLogger.LogLevel.Error, "Exception in finding file(s) in the specific path. " + e.ToString());
                }
            }

            List<Tuple<string, string, string>> tdtFilesConcatOperation = new List<Tuple<string, string, string>>();
            foreach (FileInfo fi in files)
            {
                string path = fi.DirectoryName;

                // Matching ignores case and looks at file names of any extension, not only .td5.
                var matching = AllowedListedInOutFiles.Where(prefix => fi.Name.StartsWith(prefix.Key, StringComparison.OrdinalIgnoreCase));
                if (matching.Count() > 0)
                {
                    // When several prefixes match, the longest wins: for "cpufreq_01.td5",
                    // "cpufreq" beats "cpu".
                    var bestMatching = matching.OrderByDescending(matchPrefix => matchPrefix.Key.Length).First();
                    // One entry is added per matching file, so a folder can appear several times.
                    // The first run deletes its .td5 sources, so later runs for that folder find
                    // nothing and return early.
                    tdtFilesConcatOperation.Add(new Tuple<string, string, string>(bestMatching.Key, bestMatching.Value, path));
                }
            }

            // Every output in this run shares one tick. Because the target is opened for append,
            // several folders with the same prefix extend one .tdt file, each adding its own
            // header block.
            string tick = options.StartTime.ToString("yyyyMMddHHmmss");

            // concat files based on prefix in the destination file i.e. cpu
            foreach (var concatOperation in tdtFilesConcatOperation)
            {
                string searchPrefix = concatOperation.Item1;
                string dstPrefix = concatOperation.Item2;
                string path = concatOperation.Item3;

                // Search prefixes that begin with "V8" are never concatenated.
                if (!searchPrefix.ToUpper().StartsWith("V8"))
                {
                    // For example, output "SURV8_SAMPLER" with search "sampler" writes
                    // "SURV8_SAMPLER<tick>.tdt" from files matching "sampler*.td5".
                    string tdtFile = dstPrefix + tick + WRITE_TDT_V5_EXT;
                    string fromFile = searchPrefix + "*" + FIND_TDT_V5_EXT;
                    string concatTo = Path.Combine(options.CollectorDataLocation, tdtFile);

                    // Get all td5 files in the path specified
                    ConcatTdtsAndFiles(searchPrefix, concatTo, path, fromFile, options, true);

                    // Copy the Tdt file to upload directory.
                    CommonHelper.CopyFilesFromSourceToTarget(options.CollectorDataLocation, options.UploadDataLocation, tdtFile, true, options.Logger);
                }
            }
        }

        /// <summary>
        /// Appends a version and header block followed by every line of each file in the folder
        /// that matches the pattern, and optionally deletes the sources afterwards. Any failure is
        /// logged as a warning rather than thrown.
        /// </summary>
        private void ConcatTdtsAndFiles(string component, string concatTo, string concatFromFolder, string fromFilenames, AnalyzerTaskExecutionOptions options, bool delete)
        {
            string cfile = "Unknown";
            try
            {
                var dirInfo = new DirectoryInfo(concatFromFolder);
                FileInfo[] myFiles = dirInfo.GetFiles(fromFilenames);
                // Returning here when nothing matches means no empty or header-only file is
                // created.
                if (myFiles.GetLength(0) < 1)
                    return;
                // Append mode extends an existing file of the same name rather than replacing it.
                StreamWriter sw = new StreamWriter(new FileStream(concatTo, FileMode.Append, FileAccess.Write), new UTF8Encoding());
                sw.AutoFlush = true;

                // Targets ending in ".v8" get no header. The .tdt targets built by
                // ConcatenateAllFiles always get one.
                if (!concatTo.ToLower().EndsWith(".v8"))
                {
                    sw.WriteLine("[VersionDate]");
                    sw.WriteLine("{0}", options.VersionDate);

                    var head = new HeaderSave(sw);
                    head.WriteHeaderStream(component, options);
                }

                foreach (FileInfo fi in myFiles)
                {
                    cfile = fi.Name;
                    StreamReader csr = fi.OpenText();
                    if (csr != null)
                    {
                        // Lines are re-written with WriteLine, so each source ends in a line break
                        // even if it had none.
                        while (!csr.EndOfStream)
                            sw.WriteLine(csr.ReadLine());
                        csr.Close();
                    }
                }
                sw.Close();
                // Deletion comes only after every source is copied and the writer is closed. An
                // exception earlier skips it and leaves the sources in place.
                if (delete)
                {
                    foreach (FileInfo fi in myFiles)
                    {
                        fi.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // cfile names the last file opened, or "Unknown" if the failure came before any
                // file was read.
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception while concatenating tdt files. Src: <" + cfile + ">; Dst:<" + concatTo + ">: " + ex.Message);
            }
        }

        private void MoveToUpload(string srcFile, string desName, string uploadDir)
        {
            try
            {
                if (!File.Exists(srcFile))
                    return;

                var di = new DirectoryInfo(uploadDir);
                if (!di.Exists) di.Create();

                // File.Move throws if the destination already exists. That case is caught below
                // and leaves the source where it was.
                File.Move(srcFile, Path.Combine(uploadDir, desName));
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception moving tdt Summary file: <" + srcFile + "> to file: <" + desName + ">. Exception: <" + ex.Message + ">.");
            }
        }

        public class HeaderSave
        {
            /// <summary>
            /// Static, so it applies to every instance. When true, the header line is only
            /// "[HeaderV5]".
            /// </summary>
            public static bool brief = false;

            public string header;
            public string dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";

            public StreamWriter sw;

            public HeaderSave(StreamWriter __sw)
            {
                sw = __sw;
                header = "[HeaderV5]";
            }

            public string GetHeaderStr()
            {
                // With brief false the result is
                // "[HeaderV5]SerialNum,Model,Component,IntervalStart,IntervalEnd" on one line,
                // with no separator after the tag.
                return header + ((brief) ? "" : "SerialNum,Model,Component,IntervalStart,IntervalEnd");
            }

            public void WriteHeaderStream(string component, AnalyzerTaskExecutionOptions options)
            {
                dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";

                sw.WriteLine(GetHeaderStr());

                // The escaped slashes and colons in the format stay literal under any culture. The
                // interval runs from the last analysis time to this run's start time.
                sw.WriteLine("{0},{1},{2},{3},{4}",
                    options.SystemGuid, options.SystemModel, component,
                    options.LastAnalysisTime.ToString(dateTimeFormat),
                    options.StartTime.ToString(dateTimeFormat));
            }
        } // HeaderSave
    }
}
