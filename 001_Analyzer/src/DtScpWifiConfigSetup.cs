/*
 * Builds the names of the report files one analysis writes into a collector folder and holds the
 * wildcard patterns for the collector files it reads. The constructor stamps every output name
 * with the config's base name and the local time, so all reports of one run share a suffix, and it
 * writes the names and patterns into the DtConfigInfo it is given.
 */
using System;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// Names the report files (decision trees, S/C/P states, Wi-Fi and the device TDTs) that an
    /// analysis of a collector folder writes, and the files it reads and cleans up there.
    /// </summary>
    internal class DtScpWifiConfigSetup
    {
        internal const string UPLOAD_DIR = "UpldReports";
        internal static readonly string USERLOGS_DIR = Path.DirectorySeparatorChar + "userlogs";

        // collector files consumed by the analysis
        internal const string FIND_PROCESS_V4_FILES = "*.dat";
        internal const string FIND_PROCESS_V6_FILES = "*.da5";
        internal const string FIND_SSTATE_FILES = "sstates.sdt";
        internal const string FIND_WIFI_FILES = "wifi*.td5";
        internal const string FIND_MERGE_FILES = "*.merge";
        internal const string FIND_COUNTER_FILES = "*.counter";
        internal const string FIND_SAMPLE_FILES = "*.sample";
        internal const string FIND_STRING_FILES = "*.string";

        internal DtScpWifiConfigSetup(string Directory, Interval.dtConfigInfo DtConfigInfo)
        {
            // The yyyyMMddHHmmss stamp has 14 digits and second resolution, e.g. base name Foo at
            // 14:05:09 ends in ...140509, so two runs within one second get the same names.
            string name = DtConfigInfo.FileBaseName + DateTime.Now.ToString("yyyyMMddHHmmss");

            DtConfigInfo.DirName = Directory;
            // The XML reports get a two-letter prefix (DT, UR, PR); every other output is a .TDT
            // named after its subject.
            DtConfigInfo.DtreeReptFileName = "DT" + name + ".xml";
            DtConfigInfo.UserReptFileName = "UR" + name + ".xml";
            DtConfigInfo.PeerReptFileName = "PR" + name + ".xml";
            DtConfigInfo.SCPStatesFileName = "SCPStates" + name + ".TDT";
            DtConfigInfo.WifiFileName = "Wifi" + name + ".TDT";
            DtConfigInfo.BattFileName = "Battery" + name + ".TDT";
            DtConfigInfo.ThermFileName = "Thermal" + name + ".TDT";
            DtConfigInfo.FgndFileName = "Foreground" + name + ".TDT";
            DtConfigInfo.DiskTraceFileName = "Disktrace" + name + ".TDT";
            DtConfigInfo.DeviceUseFileName = "DeviceUse" + name + ".TDT";
            DtConfigInfo.QnRFileName = "Qnr" + name + ".TDT";
            DtConfigInfo.ProcHotPLogFileName = "ProcHotPLog" + name + ".TDT";

            // Unlike the output names, these patterns carry no timestamp; the Wi-Fi one reuses
            // FIND_WIFI_FILES so both places use one pattern.
            DtConfigInfo.FindWifiFiles = FIND_WIFI_FILES;
            DtConfigInfo.FindBattFiles = "batt*.td5";
            DtConfigInfo.FindThermFiles = "therm*.td5";
            DtConfigInfo.FindFgndFiles = "fgnd*.td5";
            DtConfigInfo.FindDiskTraceFiles = "disktrace*.td5";
            DtConfigInfo.FindDeviceUseFiles = "deviceuse*.td5";
            DtConfigInfo.FindQnRFiles = "qnr*.td5";
            DtConfigInfo.FindProcHotPLogFiles = "prochotplog*.td5";
        }
    }
}
