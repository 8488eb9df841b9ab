/*
 * xUnit tests of the Analyzer engine. Each test builds its input in a fresh temporary folder,
 * either as collector sample files written byte by byte or as in-memory samples wrapped by FileOf.
 * The tests check the process summary plist, Analyzer.exe run under mono with and without the
 * collector's enrollment value in the registry, generating a decision tree and reading it back
 * from XML, gathering previous reports, and the Wi-Fi connection summary. The constructor creates
 * the folder, and Dispose removes it together with the enrollment key, so no file or key is left
 * for the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Analyzer;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder from the field
    /// initializer and the constructor.
    /// </summary>
    public class AnalyzerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "analyzer-" + Guid.NewGuid().ToString("N"));
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0);
        /// <summary>
        /// The key whose run value marks the collector as enrolled. Only the Analyzer.exe test
        /// creates it, and Dispose deletes it with false, so its absence after the other tests
        /// raises no error.
        /// </summary>
        private const string EsrvKey = @"SYSTEM\CurrentControlSet\Services\ESRV_SVC_QUEENCREEK";

        public AnalyzerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKey(EsrvKey, false);
            Directory.Delete(dir, true);
        }

        // A version 7 collector sample file (as smgr reads it) holding one process per main module and one empty sample.
        private static void WriteSampleFile(string path, DateTime start, DateTime end, params (string exe, DateTime? pstart, DateTime? pend, ulong kernel, ulong user, ulong memory)[] procs)
        {
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                // Header: version 7, the process count twice, then the start and end times as
                // FILETIMEs, among further fixed fields the reader expects.
                bw.Write(7); bw.Write(0u); bw.Write((uint)procs.Length); bw.Write((uint)procs.Length); bw.Write(0u); bw.Write(1u); bw.Write(1u);
                bw.Write(start.ToFileTime()); bw.Write(end.ToFileTime()); bw.Write(10000000UL); bw.Write(4); bw.Write(0); bw.Write(1u);
                for (int i = 0; i < procs.Length; i++)
                {
                    // Each process record holds its index and 100 plus the index, then its start
                    // and end as FILETIMEs, with 0 standing for an absent time.
                    bw.Write(i); bw.Write(100 + i);
                    bw.Write(procs[i].pstart.HasValue ? procs[i].pstart.Value.ToFileTime() : 0L);
                    bw.Write(procs[i].pend.HasValue ? procs[i].pend.Value.ToFileTime() : 0L);
                    bw.Write(0);
                    // Of the fifteen 64-bit counters, slot 3 takes the kernel time, slot 4 the
                    // user time and slots 13 and 14 the memory. Times are in 100-nanosecond units,
                    // so 20000000 shows as 2 seconds in the plist.
                    for (int s = 0; s < 15; s++)
                        bw.Write(s == 3 ? procs[i].kernel : s == 4 ? procs[i].user : s >= 13 ? procs[i].memory : 0UL);
                    // The record ends with the SID string, which appears as the plist's type
                    // column, and the index again.
                    bw.Write(0); WriteString(bw, "S-1-5-18"); bw.Write(1u); bw.Write(i); bw.Write(0UL);
                }
                foreach (var p in procs)
                {
                    foreach (int v in new[] { unchecked((int)0xFEEF04BD), 0, 0x10002, 0x30004, 0x10002, 0x30004, 0, 0, 0, 0, 0 })
                        bw.Write(v);
                    bw.Write(0L); bw.Write(0L); bw.Write(0L);
                    WriteString(bw, p.exe); WriteString(bw, @"C:\Apps\" + p.exe);
                }
                bw.Write((ushort)0); bw.Write((ushort)sampleTypes.sampleHdr); bw.Write(1u); bw.Write(0UL);
            }
        }

        private static void WriteString(BinaryWriter bw, string s)
        {
            // A string is a 16-bit character count followed by UTF-16 text, padded with zeros to a
            // multiple of four bytes. S-1-5-18 takes 2 + 16 = 18 bytes and gets 2 padding bytes;
            // notepad.exe takes 2 + 22 = 24 and gets none.
            bw.Write((ushort)s.Length);
            bw.Write(System.Text.Encoding.Unicode.GetBytes(s));
            for (int i = s.Length * 2 + 2; i < ((s.Length * 2 + 2 + 3) / 4) * 4; i++)
                bw.Write((byte)0);
        }

        // Two sample files: notepad.exe in both (memory 100, then 300), svchost.exe in the first (memory 100).
        private void WriteTwoSampleFiles()
        {
            // First file, 10:00 to 11:00: notepad.exe runs 10:10 to 10:40 with 2 s kernel and 1 s
            // user time; svchost.exe started two hours before the file and has no end.
            WriteSampleFile(Path.Combine(dir, "s1.da5"), T0, T0.AddHours(1),
                ("notepad.exe", T0.AddMinutes(10), T0.AddMinutes(40), 20000000UL, 10000000UL, 100UL),
                ("svchost.exe", T0.AddHours(-2), null, 5000000UL, 5000000UL, 100UL));
            // Second file, 12:00 to 13:00: one 15-minute notepad.exe run with 1 s kernel time and
            // memory 300.
            WriteSampleFile(Path.Combine(dir, "s2.da5"), T0.AddHours(2), T0.AddHours(3),
                ("notepad.exe", T0.AddHours(2).AddMinutes(5), T0.AddHours(2).AddMinutes(20), 10000000UL, 0UL, 300UL));
        }

        [Fact]
        public void ProcessSummary_ListsTheProcessesOfTheSampleFilesWithTheirTimes()
        {
            WriteTwoSampleFiles();
            // samplefiles must skip a file that is not in sample format, which is why exactly two
            // files are expected.
            File.WriteAllText(Path.Combine(dir, "x.dat"), "not a sample file");

            // Each file is read by its own smgr and folded into one ProcessSmryMgr before the
            // summary is saved.
            var smry = new ProcessSmryMgr();
            var files = new smgr().samplefiles(dir);
            Assert.Equal(2, files.Length);
            foreach (smgr.summary_t f in files)
            {
                var sm = new smgr();
                sm.readfile(f.path);
                smry.incorporateASampleFile(sm);
            }
            smry.saveProcessSummary(dir, default(Interval.dtSysInfo), new FgndTimeTdtReader.FgndReports(), NoUpload());

            string[] lines = File.ReadAllLines(Directory.GetFiles(dir, "*.plist").Single());
            // The header starts at the first file's start, and 02:00:00 is the two one-hour files
            // added together.
            Assert.Contains("<pList:03/05/2024 10:00:00,03/05/2024 23:59:59,02:00:00>", lines);
            // name, version, type, first start, total run, runs, kernel s, user s: runs add up, a run is cut at the file start
            Assert.StartsWith("notepad.exe,1.2.3.4,S-1-5-18 ,03/05/2024 10:10:00,00:45:00,2,3,1,", lines.Single(l => l.StartsWith("notepad.exe")));
            Assert.StartsWith("svchost.exe,1.2.3.4,S-1-5-18 ,03/05/2024 08:00:00,01:00:00,1,0.5,0.5,", lines.Single(l => l.StartsWith("svchost.exe")));
        }

        private string RunAnalyzerExe(string registry)
        {
            // Analyzer.exe is taken from the folder of the assembly that holds smgr and run under
            // mono with the data folder and /section/key=value options.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(typeof(smgr).Assembly.Location), "Analyzer.exe") + "\" \"" + dir + "\" /sysinfo/serialnum=sn42 /sysinfo/model=xps13 /configinfo/saveplistforupload=yes")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // MONO_REGISTRY_PATH points mono's emulated registry at another folder. With null, the
            // child uses the same default registry as this test process.
            if (registry != null)
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to its end before waiting, so a full pipe cannot block
                // the child. The wait fails the test after 60 s.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void AnalyzerExe_RunsTheEngineOnTheFolderWithItsOptionsOnlyWhenEnrolled()
        {
            WriteTwoSampleFiles();
            string upload = Path.Combine(dir, "UpldReports");

            // a registry of its own, without the collector's enrollment value: only Main's own plist in the folder
            Assert.Contains("# of files read: 2", RunAnalyzerExe(Path.Combine(dir, "registry")));
            Assert.False(Directory.Exists(upload));
            Assert.Single(Directory.GetFiles(dir, "*.plist"));

            // enrolled as the collector's installer does: the engine's plist, for upload, with the system info of the options
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EsrvKey))
                key.SetValue("run", 1, RegistryValueKind.DWord);
            // This run sees the run value of 1 just set in the shared default registry; Dispose
            // deletes the key afterwards.
            RunAnalyzerExe(null);
            string[] lines = File.ReadAllLines(Directory.GetFiles(upload, "*.plist").Single());
            Assert.Contains("serialNum=sn42", lines);
            Assert.Contains("modelVersion=xps13", lines);
            // ...,avgMemory,peakMemory,processDesc,processCompany: svchost.exe was seen in one file only
            Assert.EndsWith(",200,300,,", lines.Single(l => l.StartsWith("notepad.exe,")));
            Assert.EndsWith(",100,100,,", lines.Single(l => l.StartsWith("svchost.exe,")));
        }

        private static Interval.dtConfigInfo NoUpload()
        {
            // All three flags are No and the last string is empty, so saveProcessSummary writes
            // its plist straight into the given folder rather than UpldReports.
            return new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.No, Interval.dtConfigInfo.SaveForUploadFlag.No, Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
        }

        private static Interval.filesamples_t FileOf(string path, List<Interval.Sample> samples)
        {
            // The file starts at T0 and ends at the last sample's timestamp in seconds, so samples
            // must be non-empty and in time order. For example, 60 samples 5 s apart end at T0 +
            // 295 s.
            return new Interval.filesamples_t
            {
                path = path,
                samples = samples,
                starttime = T0,
                endtime = T0.AddSeconds(samples.Last().timestamp),
                duration = TimeSpan.FromSeconds(samples.Last().timestamp)
            };
        }

        [Fact]
        public void DecisionTree_IsGeneratedFromSamplesAndReadBackAsWritten()
        {
            // a busy and an idle processor cluster, with net and disk rates that say little
            var samples = new List<Interval.Sample>();
            // Counter values follow the order of attribs. Net and disk cycle through small values,
            // while processor time is 10 to 12 on even samples and 90 to 92 on odd ones, a 30/30
            // split on which the root is expected to decide.
            for (int i = 0; i < 60; i++)
                samples.Add(new Interval.Sample { timestamp = i * 5, ctrvals = new double[] { (i * 7) % 5, (i * 3) % 4, i % 2 == 0 ? 10 + i % 3 : 90 + i % 3 } });
            var attribs = new List<dtAttrib> { dtAttrib.dtCtrNetBytesPerSec, dtAttrib.dtCtrDiskBytesPerSec, dtAttrib.dtCtrPercentProcTime };
            // GenerateDecisionTree returns the span it covers through start and end, and the
            // written dtDtree takes that span over.
            var tree = new GenerateDecisionTree(new List<Interval.filesamples_t> { FileOf("s1.da5", samples) }, out DateTime start, out DateTime end, -1, attribs);

            Assert.Equal(60, tree.SamplesInDtree);
            Assert.Equal(dtAttrib.dtCtrPercentProcTime, tree.RootDTNode.DecisionAttribute);
            Assert.Equal(30, tree.RootDTNode.LeftDT.NumberOfElements);

            string file = Path.Combine(dir, "DT.xml");
            var written = new dtDtree(-1, processType.processIgnore, "Whole System", "UnkIcon", "SystemNotProcess", start, end, attribs, tree.RootDTNode)
            {
                DtreeStatistics = new dtDtreeStatistics()
            };
            new DtreeWrite(file).WriteDtree(new List<dtDtree> { written }, default(Interval.dtSysInfo), new Interval.dtConfigInfo());
            var read = new List<dtDtree>();
            new DtreeRead(file).ReadDtree(read, out Interval.dtSysInfo sysInfo, out DateTime versionDate, true, new dtDtreeStatistics());

            Assert.Equal("Whole System", read.Single().DtMainModuleName);
            Assert.Equal(written.DtreeStatistics.LogDtStatNumNodes, read.Single().DtreeStatistics.LogDtStatNumNodes);
            AssertSameNodes(tree.RootDTNode, read.Single().DtreeRoot);
        }

        [Fact]
        public void PreviousReports_ASingleReportIsKeptAndItsSystemTreeFound()
        {
            // Twenty samples in which only processor time varies, alternating between 10 and 90.
            var samples = Enumerable.Range(0, 20).Select(i => new Interval.Sample { timestamp = i * 5, ctrvals = new double[] { 0, 0, i % 2 == 0 ? 10 : 90 } }).ToList();
            var attribs = new List<dtAttrib> { dtAttrib.dtCtrNetBytesPerSec, dtAttrib.dtCtrDiskBytesPerSec, dtAttrib.dtCtrPercentProcTime };
            var tree = new GenerateDecisionTree(new List<Interval.filesamples_t> { FileOf("s1.da5", samples) }, out DateTime start, out DateTime end, -1, attribs);
            // a process tree with elements stands before the system tree
            var dtrees = new List<dtDtree>
            {
                new dtDtree(0, processType.processIgnore, "notepad.exe", "UnkIcon", "notepad", start, end, attribs, tree.RootDTNode) { DtreeStatistics = new dtDtreeStatistics() },
                new dtDtree(-1, processType.processIgnore, "Whole System", "UnkIcon", "SystemNotProcess", start, end, attribs, tree.RootDTNode) { DtreeStatistics = new dtDtreeStatistics() }
            };
            string prevReports = Path.Combine(dir, "PrevReports");
            Directory.CreateDirectory(prevReports);
            // Both trees go into one report file, DT1.xml, in PrevReports.
            new DtreeWrite(Path.Combine(prevReports, "DT1.xml")).WriteDtree(dtrees, default(Interval.dtSysInfo), new Interval.dtConfigInfo());

            var writer = new DtreeUserReptWriter(new Interval.dtConfigInfo { DirName = dir, UserReptFileName = "UserRept.xml" });
            var systemDtrees = new List<dtDtree>();
            int kept = 0;
            // one report spans no time, so the spread over its time span has no step
            Assert.True(System.Threading.Tasks.Task.Run(() => kept = writer.GatherPreviousDtReports(prevReports, systemDtrees, new List<List<dtDtree>>())).Wait(10000));
            Assert.Equal(1, kept);
            // Although the process tree comes first in the file, only the system tree ends up in
            // systemDtrees.
            Assert.Equal("Whole System", systemDtrees.Single().DtMainModuleName);
        }

        /// <summary>
        /// Walks both trees together. Whether each child exists is asserted before recursing, so a
        /// missing child fails an assert instead of dereferencing null, and decision values are
        /// rounded to six decimal places before comparing.
        /// </summary>
        private static void AssertSameNodes(dtNode expected, dtNode actual)
        {
            Assert.Equal(expected.NodeName, actual.NodeName);
            Assert.Equal(expected.DecisionAttribute, actual.DecisionAttribute);
            Assert.Equal(expected.DecisionValue, actual.DecisionValue, 6);
            Assert.Equal(expected.NumberOfElements, actual.NumberOfElements);
            Assert.Equal(expected.LeftDT == null, actual.LeftDT == null);
            Assert.Equal(expected.RightDT == null, actual.RightDT == null);
            if (expected.LeftDT != null)
                AssertSameNodes(expected.LeftDT, actual.LeftDT);
            if (expected.RightDT != null)
                AssertSameNodes(expected.RightDT, actual.RightDT);
        }

        /// <summary>
        /// Builds a sample that carries only Wi-Fi counters: card, interface GUID and state, whose
        /// val is the state as parsed by WifiState. When a BSSID is given, it also adds the access
        /// point and a signal level of 70; the three ordinary counters stay 0.
        /// </summary>
        private static Interval.Sample WifiSample(int second, string state, string bssid)
        {
            var ctrs = new List<Interval.wifi_ctrSample>
            {
                new Interval.wifi_ctrSample { wifiType = Interval.wifiSampleTypes.wifiConnInterfaceCard, wifiString = "Wireless-AC 9560" },
                new Interval.wifi_ctrSample { wifiType = Interval.wifiSampleTypes.wifiConnInterfaceGuid, wifiString = "{5e6f}" },
                new Interval.wifi_ctrSample { wifiType = Interval.wifiSampleTypes.wifiState, wifiString = state, val = (int)new WifiState(state).state }
            };
            if (bssid != null)
            {
                ctrs.Add(new Interval.wifi_ctrSample { wifiType = Interval.wifiSampleTypes.wifiConnBssid, wifiString = bssid });
                ctrs.Add(new Interval.wifi_ctrSample { wifiType = Interval.wifiSampleTypes.wifiConnLevel, val = 70 });
            }
            return new Interval.Sample { timestamp = second, ctrvals = new double[3], wifi_ctrvals = ctrs };
        }

        [Fact]
        public void WifiSummary_CountsTheConnectionsToEachAccessPoint()
        {
            // Access point 01 is connected at 0 and 10 s, dropped at 20 s and connected again at
            // 30 s, so it counts 2 connections. Access point 02 is connected from 40 s on and
            // counts 1.
            var samples = new List<Interval.Sample>
            {
                WifiSample(0, "connected", "00:11:22:33:44:01"),
                WifiSample(10, "connected", "00:11:22:33:44:01"),
                WifiSample(20, "disconnected", null),
                WifiSample(30, "connected", "00:11:22:33:44:01"),
                WifiSample(40, "connected", "00:11:22:33:44:02"),
                WifiSample(50, "connected", "00:11:22:33:44:02")
            };
            // SaveForUpload Yes sends the summary file to UpldReports under the folder.
            var config = new Interval.dtConfigInfo(Interval.dtConfigInfo.SaveDtreeFlag.No, Interval.dtConfigInfo.SaveForUploadFlag.Yes, Interval.dtConfigInfo.SaveAsPreviousFlag.No, "");
            config.DirName = dir;
            config.WifiFileName = "Wifi.TDT";
            var wifi = new WifiSummary();
            wifi.ComputeSummaries(new List<Interval.filesamples_t> { FileOf(Path.Combine(dir, "s1.da5"), samples) }, config);
            wifi.SaveSummaries(config, default(Interval.dtSysInfo), T0, T0.AddSeconds(50));

            string[] lines = File.ReadAllLines(Path.Combine(dir, "UpldReports", "Wifi.TDT"));
            // AccessPoint, "Time Connected:", connections, ...
            var connected = lines.SkipWhile(l => !l.StartsWith("[WifiConnected]")).Skip(1).TakeWhile(l => l != "").ToList();
            // The [WifiConnected] section runs to the first empty line. Sorting the third fields
            // makes the check independent of line order.
            Assert.Equal(new[] { "1", "2" }, connected.Select(l => l.Split(',')[2]).OrderBy(n => n));
        }
    }
}
