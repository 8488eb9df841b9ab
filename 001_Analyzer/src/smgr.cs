/*
 * Reads one raw binary sample file into arrays of processes, modules, counter paths, samples and
 * strings. It also scans a directory and lists its sample and summary files ordered by start time.
 * readfile must run before cvts, because it stores the file's counter frequency in a static field
 * shared by all instances, and reading another file replaces that value. Strings in this format
 * carry a length prefix, are stored as UTF-16 and are padded to four bytes, which strin and
 * strbytes handle. samplefiles reads only each file's header.
 */
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System;

namespace Analyzer
{
    internal class smgr
    {
        procinfo_t[] procs;
        modinfo_t[] modules;
        string[] ctrpaths;
        internal filehdr_t hdr;
        sample_t[] samples;
        string[] samplestrings;

        // global variables
        static ulong pcFrequency;
        internal string directory;

        public string filename;

        /// <summary>
        /// Converts a raw timestamp to seconds by dividing by the frequency from the last file
        /// read; for example, 3000000 ticks at a frequency of 1000000 gives 3.0. Before any
        /// readfile the frequency is 0, and the double division yields infinity, or NaN when ts is
        /// also 0.
        /// </summary>
        internal static double cvts(ulong ts) {
            return (double) ts/(double)pcFrequency;
        }

        /// <summary>
        /// Counts the bytes a stored string occupies: a 2-byte count plus 2 bytes per character,
        /// rounded up to a multiple of 4. For len 3: 6 + 2 = 8, already aligned. For len 4: 8 + 2 =
        /// 10, rounded up to 12.
        /// </summary>
        internal static int strbytes(ushort len) {
            int nb = len*2;
            nb+=2;
            nb=((nb+4-1)/4)*4;
            return nb;
        }
        // Note string reading values taken 16 bit counts of 2-byte WCHARs.

        internal static string strin(BinaryReader br) {
            int i;
            System.Text.Encoding utf16;

            // Encoding.Unicode is UTF-16 little-endian, which matches the 2-byte characters
            // counted by the prefix.
            utf16 = System.Text.Encoding.Unicode;
            ushort len = br.ReadUInt16();
            byte[] buf = br.ReadBytes(2*len);
            string vb = new string (utf16.GetChars(buf));
            // i counts the bytes consumed so far, the count plus the characters. The loop then
            // discards padding up to the aligned size; for example, len 4 consumes 10 bytes and
            // skips 2.
            i = len*2+2;
            int nlen = strbytes(len);
            while (i<nlen) {
                byte b = br.ReadByte();
                i++;
            }
            return vb;
        }

        internal procinfo_t[] Procs 
        {
            get { return procs; }
        }

        internal modinfo_t[] Modules 
        {
            get { return modules; }
        } 

        internal sample_t[] Samples
        {
            get { return samples; }
        }

        internal string[] Ctrpaths
        {
            get { return ctrpaths; }
        }

        internal string[] SampleStrings
        {
            get { return samplestrings; }
        }

        internal void readfile(string filename)
        {
            this.filename = filename;
            FileInfo fi = new FileInfo(filename);
            BinaryReader br = new BinaryReader(fi.OpenRead());
            hdr = new filehdr_t();
            // The header must be restored first: its counts size every array that follows, and its
            // version selects the layout of the process records.
            hdr.restore(br);
            // global variable
            pcFrequency = hdr.pcFrequency;

            procs = new procinfo_t[hdr.nprocs];
            for (int i = 0; i < procs.Length; i++)
            {
                // The layout of process records depends on the file version, so the header's
                // version is passed through.
                procs[i].restore(br, hdr.version);
            }
            modules = new modinfo_t[hdr.nmodules];
            for (int i = 0; i < modules.Length; i++)
                modules[i].restore(br);
            ctrpaths = new string[hdr.ncounters];
            for (int i = 0; i < ctrpaths.Length; i++)
                ctrpaths[i] = strin(br);
            samples = new sample_t[hdr.ntotsamples];
            string [] pathfrag = filename.Split('\\', '/');
            // Files whose names start with w go through the reordering path below; all others are
            // read one sample record after another.
            if (pathfrag[pathfrag.Length - 1].StartsWith("w")) // bigfile check
            {
                // bigfile case
                for (int i = 0; i < samples.Length; i++)
                {
                    // read the sublist of samples that are stuck together and move the header up front
                    List<sample_t> sl = new List<sample_t>();
                    sl.Add(new sample_t());
                    sample_t st = new sample_t();
                    // In this layout a group's header record comes after its member records, so
                    // the group is collected and the header is moved to the front. For example,
                    // file order A, B, H gives sl = [H, A, B], stored at i, i+1 and i+2, and the
                    // outer loop resumes after B.
                    for (int j = i; j < samples.Length; j++)
                    {
                        st.restore(br);
                        if (st.type == sampleTypes.sampleHdr)
                        {
                            sl[0] = st;
                            break;
                        }
                        sl.Add(st);
                    }
                    samples[i] = sl[0];
                    for (int j = 1; j < sl.Count; j++)
                    {
                        i++;
                        samples[i] = sl[j];
                    }
                }
            }
            else
            {
                // regular data case
                for (int i = 0; i < samples.Length; i++)
                    samples[i].restore(br);
            }
            // Sample strings follow the samples and use the same padded format as the counter
            // paths.
            samplestrings = new string[hdr.nstrings];
            for (int i = 0; i < samplestrings.Length; i++)
                samplestrings[i] = strin(br);
            br.Close();
        }

        internal struct summary_t
        {
            /// <summary>
            /// One file found by samplefiles. is_summary_file tells whether hdr or sumhdr holds the
            /// header that was read.
            /// </summary>
            internal bool is_summary_file;
            internal DateTime starttime;
            internal DateTime endtime;
            internal filehdr_t hdr;
            internal Summarize.summaryhdr sumhdr;
            internal string path;
        }

        internal class mycomparer : IComparer<summary_t>
        {
            public int Compare(summary_t d1, summary_t d2)
            {
                // Sorts ascending by start time, so the oldest file comes first.
                return (d1.starttime.CompareTo(d2.starttime));
            }
        }

        internal summary_t[] samplefiles (string dirname)
        {
            summary_t s = new summary_t();
            summary_t s2 = new summary_t();

            // directory keeps the requested name even when it is null, and is cleared when the
            // directory does not exist.
            directory = dirname;
            if (dirname == null)
                return new summary_t[0];
            DirectoryInfo di = new DirectoryInfo(dirname);
            if (!di.Exists)
            {
                directory = null;
                return new summary_t[0];
            }

            List<summary_t> l = new List<summary_t>();
            FileInfo[] fi = di.GetFiles ("*.dat");       // Sample data files
            FileInfo[] fi2 = di.GetFiles("*.da5");       // Sample data files

            FileInfo[] fi3 = new FileInfo[fi.Length + fi2.Length];
            fi.CopyTo(fi3, 0);
            fi2.CopyTo(fi3, fi.Length);

            if (fi3.Length != 0)
            {
                for (int i = 0; i < fi3.Length; i++)
                {
                    try {
                        // Skips empty files and any file whose name does not start with s, w or p.
                        if (fi3[i].Length == 0 || (!fi3[i].Name.StartsWith("s") && !fi3[i].Name.StartsWith("w") && !fi3[i].Name.StartsWith("p")))
                            continue;
                        System.IO.BinaryReader br = new System.IO.BinaryReader(fi3[i].OpenRead());
                        s.path = fi3[i].FullName;
                        s.starttime = DateTime.MinValue;
                        s.endtime = DateTime.MinValue;
                        s.hdr = new filehdr_t();
                        s.sumhdr = new Summarize.summaryhdr();
                        s.is_summary_file = false;
                        try
                        {
                            s.hdr.restore(br);
                            // Only headers of version 2 or later are listed; earlier files are
                            // closed and dropped without a message. A header that fails to read is
                            // logged and skipped.
                            if (s.hdr.version >= 2)
                            {
                                s.starttime = DateTime.FromFileTime(s.hdr.starttime);
                                s.endtime = DateTime.FromFileTime(s.hdr.endtime);
                                // summary_t is a struct, so Add stores a copy, and refilling s for
                                // the next file leaves earlier entries unchanged.
                                l.Add(s);
                            }
                        }
                        catch (Exception e)
                        {
                            globalData.addmsg("Warning: Exception reading " + fi3[i].FullName + ":");
                            globalData.addmsg("   " + e.ToString());
                        }
                        br.Close();
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Warning: Could not open samplefile:" + fi3[i].Name + " Exception message:" + e.Message);
                    }
                }
            }

            FileInfo[] fi4 = di.GetFiles ("*.sum");      // Summary data files
            if (fi4.Length != 0)
            {
                for (int i = 0; i < fi4.Length; i++)
                {
                    s2.path = fi4[i].FullName;
                    s2.starttime = DateTime.MinValue;
                    s2.endtime = DateTime.MinValue;
                    System.IO.BinaryReader br;
                    try {
                        br = new System.IO.BinaryReader(fi4[i].OpenRead());
                    }
                    catch (Exception e) {
                        globalData.addmsg("Warning: Could not open summaryfile:" + fi4[i].Name + " Exception message:" + e.Message);
                        continue;
                    }
                    s2.hdr = new filehdr_t();
                    s2.sumhdr = new Summarize.summaryhdr();
                    s2.is_summary_file = true;
                    try {
                        // A file whose magic number or version does not match throws here and is
                        // logged instead of listed.
                        s2.sumhdr.restore(br);
                        s2.starttime = DateTime.FromFileTime(s2.sumhdr.starttime);
                        s2.endtime = DateTime.FromFileTime(s2.sumhdr.endtime);
                        l.Add(s2);
                    }
                    catch (Exception e) {
                        globalData.addmsg("Warning: Exception reading " + fi4[i].FullName + ":");
                        globalData.addmsg("   " + e.ToString());
                    }
                    br.Close();
                }
            }
            // Sort by start time, oldest files first

            summary_t[] ss = new summary_t[l.Count];
            l.CopyTo(ss, 0);
            var comparer = new mycomparer();
            Array.Sort(ss, comparer);
            return ss;
        }
    }
}
