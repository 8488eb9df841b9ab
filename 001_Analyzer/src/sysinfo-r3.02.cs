/*
 * Gathers machine and user facts once, in the static constructor of sysinfo. These are an optional
 * apptable.csv of per-executable process types, the current user's SID and name, and the processor
 * count and names from the registry. The table is looked for in the directory of the loaded
 * analyzer.dll, or in the working directory when that module is not found. A missing or unreadable
 * table leaves procTable empty or partly filled and only logs a warning.
 */
using System.Security.Principal;
using System.IO;
using System.Collections.Generic;
using System;

//
// Machine  specific general "features"
// Known machine constants
namespace Analyzer
{
    /// <summary>
    /// One row of apptable.csv, stored in procTable under its lowercased executable name.
    /// </summary>
    struct procTableEntry
    {
        internal string exename;
        internal processType type;
        internal bool stop_aggregation;
    }
    static class sysinfo
    {
        internal static int ncores;
        internal static string[] processors;
        internal static SecurityIdentifier sid;
        internal static string username;
        internal static Dictionary<string, procTableEntry> procTable;

        /// <summary>
        /// Each line is exename,type[,stop]. Matching ignores case: bg maps to processSystem, fg to
        /// processApplication and anything else to processUnknown, and a third field of yes sets
        /// stop_aggregation. The first line for a given name wins. A line without a comma throws,
        /// which ends reading but keeps the entries added so far.
        /// </summary>
        static void readProcTable (string filename)
        {
            procTable = new Dictionary<string, procTableEntry>();
            if (!File.Exists (filename)) {
                globalData.addmsg("Warning: Application table " + filename + " does not exist.");
                return;
            }
            try {
                StreamReader sr = new StreamReader (filename);
                while (!sr.EndOfStream) {
                    string line = sr.ReadLine();
                    string[] strAry = line.Split(',');
                    procTableEntry pte = new procTableEntry();
                    pte.exename = strAry[0].ToLowerInvariant();
                    if (strAry[1].Equals("bg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processSystem;
                    else if (strAry[1].Equals("fg", StringComparison.InvariantCultureIgnoreCase))
                        pte.type = processType.processApplication;
                    else
                        pte.type = processType.processUnknown;
                    pte.stop_aggregation = false;
                    if (strAry.Length > 2) {
                        if (strAry[2].Equals ("yes", StringComparison.InvariantCultureIgnoreCase))
                            pte.stop_aggregation = true;
                    }
                    if (!procTable.ContainsKey(pte.exename))
                        procTable.Add(pte.exename, pte);
                }
            }
            catch (Exception e) {
                globalData.addmsg("Warning: Could not read Application table " + filename + ": Exception " + e.ToString());
            }
        }

        static sysinfo ()
        {
            // Get number of core from registary
            Microsoft.Win32.RegistryKey HKLMLocalMachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey CenterProcessorkey;

            WindowsIdentity wid = System.Security.Principal.WindowsIdentity.GetCurrent();

            // If a file is named apptable.csv in the same directory as the analyzer.dll,
            //  then read it and if an executable is mentioned in the file, use those program
            //  types rather than the sid calculations.
            string dirname = null, filename;
            System.Diagnostics.Process cp = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.ProcessModule pm in cp.Modules) {
                if (pm.ModuleName.ToLowerInvariant().Equals("analyzer.dll")) {
                    // FileName is the module's full path; the text from the last backslash onward
                    // is cut off below to leave its directory.
                    dirname = pm.FileName;
                    break;
                }
            }
            if (dirname != null) {
                int lastslash = dirname.LastIndexOf('\\');
                dirname = dirname.Substring(0, lastslash);
            }
            else dirname = ".";

            filename = dirname + "\\apptable.csv";
            readProcTable(filename);

            // Get SecurityIdentifier id for the account
            try { sid = wid.User; } catch (NotImplementedException) { } // Mono has no user SID (WindowsIdentity.User)
            username = wid.Name;

            CenterProcessorkey = HKLMLocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor");
            if (CenterProcessorkey != null) {
                // ncores is the number of subkeys, and the subkeys are opened by the names 0 to
                // ncores-1. A missing ProcessorNameString reads as NONE. Without the key, ncores
                // is 0 and processors stays null.
                ncores = CenterProcessorkey.SubKeyCount;
                processors = new string[ncores];
                for (int i = 0; i < ncores; i++) {
                    // Get processor name from subkey
                    Microsoft.Win32.RegistryKey subkey = CenterProcessorkey.OpenSubKey(i.ToString());
                    processors[i] = (string)subkey.GetValue("ProcessorNameString", "NONE");
                }
            }
            else
                ncores = 0;
        }
    }
}
