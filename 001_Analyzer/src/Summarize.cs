/*
 * Writes an interval's aggregated statistics, modules and processes to a binary .sum file in a
 * data directory, and reads such a file back. saveInterval wraps saveIntervalHelper so that the
 * write runs under the invariant culture and any exception becomes a logged warning. The helper
 * picks a free dated file name and writes the header, statistics, modules and processes in that
 * order. It can then delete the sample files the interval was built from. readfile consumes the
 * same sequence, so the write order in the helper and the read order in readfile must change
 * together.
 */
using System.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Intel.SUR.Common;

namespace Analyzer
{
    /*
      Summary file format:
         summaryhdr
         statistics_t
         SampleModule[]
         SampleProcess[]
     */

    public class Summarize
    {
        const uint file_magic = 0xdeadbeef;
        const int file_version = 1;

        /// <summary>
        /// Header at the start of every .sum file. BinaryWriter writes no field names, so save and
        /// restore must keep the same field order and the same types.
        /// </summary>
        internal struct summaryhdr
        {
            internal uint magic;
            internal int version;
            internal int nmodules;
            internal int nprocs;
            internal long starttime;
            internal long endtime;
            internal long summtime;
            internal int ncores;
            /// <summary>
            /// Written with BinaryWriter.Write(string), which puts a length prefix before the UTF-8
            /// bytes, so ReadString in restore gets back exactly this text.
            /// </summary>
            internal string sid;

            internal void save (BinaryWriter bw)
            {
                bw.Write (magic);
                bw.Write (version);
                bw.Write (nmodules);
                bw.Write (nprocs);
                bw.Write (starttime);
                bw.Write (endtime);
                bw.Write (summtime);
                bw.Write (ncores);
                bw.Write (sid);
            }

            /// <summary>
            /// Checks the magic number and the version before reading anything else. A file from
            /// another format or version therefore throws after at most eight bytes instead of
            /// handing garbage counts to readfile.
            /// </summary>
            internal void restore (BinaryReader br)
            {
                magic = br.ReadUInt32 ();
                if (magic != file_magic)
                    throw new Exception ("Magic number does not match");
                version = br.ReadInt32 ();
                if (version != file_version)
                    throw new Exception ("File version does not match");

                nmodules = br.ReadInt32 ();
                nprocs = br.ReadInt32 ();
                starttime = br.ReadInt64 ();
                endtime = br.ReadInt64 ();
                summtime = br.ReadInt64 ();
                ncores = br.ReadInt32 ();
                sid = br.ReadString ();
            }
        }
        /// <summary>
        /// Filled only by readfile; saveIntervalHelper builds its own local header and writes
        /// straight from the Interval.
        /// </summary>
        internal summaryhdr hdr;
        internal Interval.statistics_t statistics;
        internal SampleModule[] modules;
        internal SampleProcess[] procs;

        public static void saveInterval (Interval iv, String dirname, bool delete) {
            // Make sure that no matter what locale, we write the file with : and not any other format
            CultureOps.SwitchToInvariantCulture ();
            try {
                saveIntervalHelper(iv, dirname, delete);
            }
            catch (System.Exception e) {
                // Make sure we always switch culture back
                CultureOps.SwitchToLocalCulture ();
                globalData.addmsg ("Warning: Exception in Summarize.saveInterval " + e.ToString ());
            }
            CultureOps.SwitchToLocalCulture ();

        }

        /// <summary>
        /// Returns without writing anything when there are no sample intervals, no directory name
        /// or no such directory.
        /// </summary>
        public static void saveIntervalHelper (Interval iv, String dirname, bool delete)
        {
            if (iv.SampleIntervals.Length == 0)
                return;
            DateTime now = System.DateTime.Now;
            if (dirname == null)
                return;

            DirectoryInfo di = new DirectoryInfo(dirname);
            if (!di.Exists)
                return;

            String filedirname = now.ToString ("yyyyMMdd");
            String fileext = ".sum";
            // Tries dir\yyyyMMdd.sum first, then the suffixes -1 through -9. For example, if the
            // base name and -1 exist, the loop settles on -2. When -9 also exists, seqno reaches
            // 10, the loop stops and the method throws.
            String filename = dirname + @"\" + filedirname + fileext;
            int seqno = 1;
            while (File.Exists(filename) && seqno < 10)
            {
                filename = dirname + @"\" + filedirname + "-" + seqno.ToString() + fileext;
                seqno++;
            }
            if (File.Exists(filename))
            {
                throw new Exception("File " + filename + "exists, out of sequence numbers");
            }

            FileInfo fi = new FileInfo (filename);
            BinaryWriter bw = new BinaryWriter (fi.Create());

            summaryhdr h;
            h.magic = Summarize.file_magic;
            h.version = Summarize.file_version;
            List<SampleModule> l = iv.Modules;
            h.nmodules = l.Count;
            List<SampleProcess> pl = iv.Procs;
            h.nprocs = pl.Count;
            // The start time comes from the first interval and the end time from the last, both
            // stored as Windows file times via ToFileTime.
            h.starttime = iv.SampleIntervals [0].StartTime.ToFileTime ();
            h.endtime = iv.SampleIntervals [iv.SampleIntervals.Length - 1].EndTime.ToFileTime ();
            h.summtime = now.ToFileTime ();
            h.ncores = iv.ncores;
            h.sid = sysinfo.sid.ToString ();
            h.save (bw);

            iv.Statistics.save (bw);
            foreach (SampleModule m in l)
                m.save (bw);
            foreach (SampleProcess p in pl)
                p.save (bw);
            bw.Close();
            // Deletion runs only after the summary has been written and closed, so source files
            // are removed only once their summary is on disk.
            if (delete == true)
            {
                // Sort input array of file names
                SampleTime[] sortInputArray = new SampleTime[iv.SampleIntervals.Length];
                iv.SampleIntervals.CopyTo(sortInputArray, 0);

                // Invocation of SampleTime sorting algorithm
                mycomparer comparer = new mycomparer();
                // Sorts a copy of the intervals by path name, descending, before deleting; the
                // Interval's own SampleIntervals array keeps its order.
                Array.Sort(sortInputArray, comparer);

                // After sorting, the files need to be deleted
                foreach (SampleTime st in sortInputArray){
                    // Summary files that fed into this interval are kept; only raw sample files
                    // are deleted.
                    if (!st.file_is_summary)
                        CommonHelper.SafeDeleteFile(st.pathname);
                }
                String fnamex = dirname + @"\sstates.sdt";
                if (File.Exists(fnamex))
                    CommonHelper.SafeDeleteFile(fnamex);

                // Remove the userlogs foreground files.
                String UseLogsPath = dirname + "\\userlogs" ;
                // Remove the userlogs foreground
                try
                {
                    if (Directory.Exists(UseLogsPath))
                    {
                        // Get all foreground metrics files
                        string[] allFiles = Directory.GetFiles(UseLogsPath, "fgnd*.*");
                        foreach (string currentFile in allFiles)
                        {
                            try
                            {
                                // Strips the directory and its separator from the enumerated path
                                // and rebuilds the same path with Path.Combine. A failure on one
                                // file is logged and the loop moves on to the next.
                                string messageFileName = currentFile.Substring(UseLogsPath.Length + 1);
                                CommonHelper.SafeDeleteFile(Path.Combine(UseLogsPath, messageFileName));
                            }
                            catch (Exception ex)
                            {
                                globalData.addmsg("Warning: Failed on delte file " + currentFile.ToString() + " in saveIntervalHelper with msg " + ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    globalData.addmsg("Warning: Failed on delete fgnd files in saveIntervalHelper with msg " + ex.Message);
                }
            }
        }
    
        // Class to implement custom file path sorting in descending order
        internal class mycomparer : IComparer<SampleTime>
        {
            /// <summary>
            /// Swaps the arguments so that greater path names sort first. string.CompareTo uses the
            /// current culture, which is invariant when this runs through saveInterval.
            /// </summary>
            public int Compare(SampleTime d1, SampleTime d2)
            {
                return (d2.pathname.CompareTo(d1.pathname));
            }
        }

        /// <summary>
        /// Reads the header, statistics, modules and processes in the order saveIntervalHelper
        /// wrote them, sizing the arrays from the header counts. A missing file, or a magic number
        /// or version that does not match, throws.
        /// </summary>
        internal void readfile(string filename) {
            FileInfo fi = new FileInfo (filename);
            if (!fi.Exists)
                throw new Exception("File " + filename + " does not exist.");
            BinaryReader br = new BinaryReader (fi.OpenRead());
            this.hdr.restore(br);
            this.statistics.restore(br);
            this.modules = new SampleModule[this.hdr.nmodules];
            for (int i = 0; i < this.hdr.nmodules; i++) {
                SampleModule m = new SampleModule();
                m.restore(br);
                this.modules[i] = m;
            }
            this.procs = new SampleProcess[this.hdr.nprocs];
            for (int i = 0; i < this.hdr.nprocs; i++) {
                SampleProcess m = new SampleProcess();
                m.restore(br);
                this.procs[i] = m;
            }
            br.Close();
        }
    }
}
