/*
 * Restores the access-point table and the locale groupings from a saved text file that has an
 * "[AccessPoints]" section and a "[Locales]" section of comma-separated rows. ReadFile opens the
 * file and calls ParseReptSection once per section. The current line is passed by ref, so each
 * call starts on the header where the previous call stopped. Each section object turns its rows
 * into calls on the static apHash and apRegistry given to the constructor. The access-point rows
 * must be restored first, because locale rows look up bssids in apHash. Any failure logs a message
 * and deletes the file.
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
    public class ApFileRestore {

        #region work flow
        // ReadFile
        public string Filename;
        public bool ValidTD5File;  // loaded successfully
        #endregion work flow

        #region report sections
        static System.Globalization.CultureInfo enCultureInfo;
        /// <summary>
        /// Static, so the nested section classes reach the objects passed to the most recent
        /// constructor call; each new ApFileRestore replaces them for every instance.
        /// </summary>
        public static ApHash apHash;  // filename to apId
        public static ApRegistry apRegistry;  // unambiguous name to ApData object
        public ApSection apSection;
        public LocaleSection localeSection;
        /// <summary>
        /// Never parsed itself; it only supplies the header name that ends the locale section.
        /// </summary>
        ReptSection endOfFileSection;
        #endregion report sections

        #region constructors
        public ApFileRestore(ApHash _apHash, ApRegistry _apRegistry) {
            Filename = null;
            ValidTD5File = false;

            apHash = _apHash;
            apRegistry = _apRegistry;

            // constructors
            apSection = new ApSection();
            localeSection = new LocaleSection();
            endOfFileSection = new ReptSection();
            endOfFileSection.name = "[EndOfFile]";

            enCultureInfo = new CultureInfo("en-US");
        }
        #endregion constructors

        #region main program functions
        /// <summary>
        /// Does nothing when the file is missing, leaving ValidTD5File false. The order of the two
        /// calls matters: the second one receives linestr already positioned on the "[Locales]"
        /// header by the first.
        /// </summary>
        public void ReadFile(Interval.dtConfigInfo DtConfig) {

            string file = Path.Combine(DtConfig.DirName, DtConfig.ApFileName);
            StreamReader sr = null;

            try {
                if (!File.Exists(file)) return;

                sr = new System.IO.StreamReader(file);

                string linestr = null;
                string pattern = ",";
                char[] delimiter = pattern.ToCharArray();
                string[] splitter = null;

                linestr = sr.ReadLine();
                ParseReptSection(
                     apSection,
                     localeSection,
                     file,
                     sr,
                     ref linestr,
                     delimiter,
                     ref splitter);

                ParseReptSection(
                     localeSection,
                     endOfFileSection,
                     file,
                     sr,
                     ref linestr,
                     delimiter,
                     ref splitter);

                // file valid?????????????
                ValidTD5File = true;
                sr.Close();
            }
            catch (Exception e) {
                // Any exception from either section lands here, including a null line when the
                // file ends before a header. The reader is closed first so the file is no longer
                // held open when it is deleted.
                if (sr != null) sr.Close();

                // couldnt read it for some reason - simply delete it
                globalData.addmsg("ApFileRestore Failed: <" + file + ">. Message: " + e.Message);
                DirectoryInfo myInfo = new DirectoryInfo(DtConfig.DirName);
                // ApFileName is used as a search pattern, so every matching file in DirName is
                // deleted.
                FileInfo[] fi = myInfo.GetFiles(DtConfig.ApFileName);
                foreach (FileInfo _fi in fi) {
                    _fi.Delete();
                }
            }
        }

        /// <summary>
        /// Parses one section. After skipping blank lines, linestr must start with this section's
        /// name; each following row then goes to ReportParser until the stream ends or a line
        /// starts with NextReptSection's name. On return linestr holds that next header (or null),
        /// which is why it is passed by ref.
        /// </summary>
        public void ParseReptSection(
            ReptSection ReptSection,
            ReptSection NextReptSection,
            string filename,
            StreamReader sw,
            ref string linestr,
            char[] delimiter,
            ref string[] splitter) {

            // skip blank lines
            while (linestr == "")
                linestr = sw.ReadLine();

            // A null linestr here (stream already ended) throws NullReferenceException rather than
            // ReptReadException; ReadFile's catch handles both the same way.
            if (!linestr.StartsWith(ReptSection.Name()))
                throw new ReptReadException(
                     "ApFileRestore Failed: <" + filename + ">. Corrupted File at " + ReptSection.Name() + ". Linestr:<" + linestr + ">");

            linestr = sw.ReadLine();
            while (linestr != null && linestr != "" && !linestr.StartsWith(NextReptSection.Name())) {
                try {
                    // Split keeps empty fields, so "a,,b" yields three entries.
                    splitter = linestr.Split(delimiter);

                    ReptSection.ReportParser(splitter);
                }
                catch (Exception e) {
                    // Wraps any row failure with the file name, section and offending line, so the
                    // message logged by ReadFile shows where parsing stopped.
                    throw new ReptReadException(
                         "ApFileRestore Failed: <" + filename + ">. Corrupted File at " + ReptSection.Name() +
                         ". Linestr:<" + linestr + ">. Message: <" + e.Message + ">.");
                }

                // next row, skipping blank lines
                do {
                    linestr = sw.ReadLine();
                } while (linestr != null && linestr == "" && !linestr.StartsWith(NextReptSection.Name()));
            }
        }
        #endregion main program functions

        #region utilities
        public class ReptSection {
            public string name;

            /// <summary>
            /// Virtual so subclasses that declare their own name field can return it; the base
            /// version returns the base field, which is how endOfFileSection's "[EndOfFile]" is
            /// matched.
            /// </summary>
            public virtual string Name() { return name; }
            public virtual void ReportParser(string[] splitter) { }
        }
        public class ReptRow {
          
            public virtual void ReportParser(string[] splitter) { }

            /// <summary>
            /// Reads (bin, amount) pairs from fields[nrBase] onward. Example: 7 fields with nrBase
            /// 3 leave 4, giving bin[0]=fields[3], amt[0]=fields[4], bin[1]=fields[5],
            /// amt[1]=fields[6]. With 6 fields, 3 remain and the method throws.
            /// </summary>
            public virtual void HistoParseSparse(
                string[] fields,
                int nrBase,  // first histo field in list
                out string[] bin,
                out double[] amt) {

                int odd;
                int nrEntry = Math.DivRem(fields.Length - nrBase, 2, out odd);
                if (odd != 0) throw new ReptReadException(
                     "WifiStateRept Failed: Parsing -- odd number of fields for sparse histogram.");

                bin = new string[nrEntry];
                amt = new double[nrEntry];

                for (int i = 0; i < nrEntry; i++) {
                    bin[i] = fields[nrBase + 2 * i];
                    amt[i] = Double.Parse(fields[nrBase + 2 * i + 1]);
                }
            }
            /// <summary>
            /// Copies n numbers starting at fields[nrBase]; if fewer remain, the index access
            /// throws instead of returning a short array.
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
        #endregion utilities

        #region report parsers
        // ApSection top(0)

        public class ApSection : ReptSection {

            /// <summary>
            /// Returns ApSection's own name field, which hides the base one, so this section's
            /// header is "[AccessPoints]".
            /// </summary>
            public override string Name() {
                return name;
            }
            /// <summary>
            /// Each row re-registers its bssid/apId pair in apHash.
            /// </summary>
            public override void ReportParser(string[] splitter) {
                ApRept _rept = new ApRept();
                _rept.ReptParse(splitter);
                ApFileRestore.apHash.RestoreApHash(_rept._Bssid, _rept._ApId);
            }
            public List<ApRept> Rows = new List<ApRept>();
            public string name = "[AccessPoints]";
        }
        public class ApRept : ReptRow {

            internal string _Bssid;
            internal string _ApId;

            public ApRept ReptParse(string[] fields) {

                // Columns match what ApFileSave.WriteItems writes: the apHash key first, its value
                // second. Extra columns are ignored; fewer than two throw.
                _Bssid = fields[0];
                _ApId = fields[1];

                return this;
            }
        }

        // LocaleSection top(0)

        public class LocaleSection : ReptSection {

            public override string Name() {
                return name;
            }
            /// <summary>
            /// Resolves each apId in the row to a bssid through apHash and restores it into
            /// apRegistry under the row's locale name. Ids for which apHash returns "" are skipped.
            /// Each RestoreAp call receives the ApData returned by the previous successful call in
            /// the same row (null for the first), so the row's access points are passed along in
            /// order.
            /// </summary>
            public override void ReportParser(string[] splitter) {
                LocaleRept _rept = new LocaleRept();
                Rows.Add(_rept.ReptParse(splitter));

                string localeName = _rept._Locale;

                ApData _apPrev = null;

                foreach (string apId in _rept._ApIds) {

                    string bssid = ApFileRestore.apHash.GetBssid(apId);

                    if (bssid != "") {
                        _apPrev = ApFileRestore.apRegistry.RestoreAp(bssid, _apPrev, _rept._Locale);
                    }
                }

            }

            public List<LocaleRept> Rows = new List<LocaleRept>();
            public string name = "[Locales]";
        }
        public class LocaleRept :  ReptRow {

            internal string _Locale;
            public LocaleRept ReptParse(string[] fields) {

                // The first column is the locale name and every remaining column is an apId; a row
                // holding only the name gives an empty id list.
                _Locale = fields[0];
                for (int i = 1; i < fields.Length; i++)
                    _ApIds.Add(fields[i]);

                return this;
            }

            internal List<string> _ApIds = new List<string>();
        }
        #endregion report parsers

    }
}
