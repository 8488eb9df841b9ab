using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using AnalyzerTask;
using CapiEtlAnalyzer;
using Intel.DCA.EventLogCollection;
using Intel.DCA.EventLogCollection.Events;
using Intel.DCA.OSPerfCounterAnalyzerTasks;
using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SUR analyzers: the EF6 tasks (018, 044) and the tasks that read files, programs and event logs (046, 048, 004, 015).
    /// </summary>
    public class SurPowerFileEventTasksTests : IDisposable
    {
        /// <summary>
        /// The powercfg stub is looked up one folder above this one, in stubs/powercfg.
        /// </summary>
        private static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
        private const string C0Counter = "OS:PROCESSOR:PROCESSOR TIME:PERCENT:0,1";
        private const string MemoryCounter = "OS:MEMORY:AVAILABLE MBYTES:MB:";

        // Idle events and OSIL performance counters, added to the session of SurSvc/idc-example.sql.
        private const string OsilSql = @"INSERT INTO INPUTS VALUES (8, 2, 0, 0, 'IDLE_ON', 'OS:::IDLE_ON::', 1, '2024-05-06', '', 1),
  (9, 2, 0, 0, 'IDLE_OFF', 'OS:::IDLE_OFF::', 1, '2024-05-06', '', 1), (10, 2, 0, 0, 'C0', '" + C0Counter + @"', 0, '2024-05-06', '', 1),
  (11, 2, 0, 0, 'FREQ', 'OS:PROCESSOR:PROCESSOR FREQUENCY:MHZ:0,1', 0, '2024-05-06', '', 1), (12, 2, 0, 0, 'MEM', '" + MemoryCounter + @"', 0, '2024-05-06', '', 1);
INSERT INTO COUNTERS_ULL_TIME_DATA VALUES ('2024-05-06 08:10:00.000', 8, 0, '0', 1), ('2024-05-06 08:15:00.000', 9, 0, '0', 1), ('2024-05-06 08:29:55.000', 8, 0, '0', 1);
INSERT INTO COUNTERS_DOUBLE_TIME_DATA VALUES ('2024-05-06 08:05:00', 10, 5, '', 1), ('2024-05-06 08:35:00', 10, 55, '', 1), ('2024-05-06 09:05:00', 10, 100, '', 1),
  ('2024-05-06 08:05:00', 11, 800, '', 1), ('2024-05-06 08:35:00', 11, 2400, '', 1), ('2024-05-06 09:05:00', 11, 2400, '', 1),
  ('2024-05-06 08:05:00', 12, 1024, '', 1), ('2024-05-06 09:05:00', 12, 2048, '', 1);";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, database and
        /// reports.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "surtest_" + Guid.NewGuid().ToString("N"));
        private readonly string _data;
        private readonly SvcLogger _logger;

        public SurPowerFileEventTasksTests()
        {
            // Mono leaves LocalAppData empty; Intel.SUR.Config.Folders (which the scheduler reads) needs it.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LocalAppData")))
            {
                // This folder is set only when the variable is empty, and Dispose does not remove
                // it.
                Environment.SetEnvironmentVariable("LocalAppData", Path.Combine(Path.GetTempPath(), "surtest_localappdata"));
            }
            _data = Path.Combine(_dir, "data");
            Directory.CreateDirectory(_data);
            _logger = new SvcLogger(_dir, "tests", "log.txt");
            // The scheduler is a single shared instance, so tasks left from an earlier test are
            // cleared before this one runs.
            AnalyzerTaskScheduler.Instance.Logger = _logger;
            AnalyzerTaskScheduler.Instance.UnregisterAllTasks();

            string db = Path.Combine(_dir, "idc.db");
            // OsilSql runs in the same batch after the example script; its rows add inputs 8 to 12
            // to session 1.
            SurSvcRun.CreateDatabase(db, SurSvcRun.Example("idc-example.sql") + OsilSql);
            // This must come after the database file exists.
            DCADBHelper.Initialize(_dir, "idc.db", _logger, "guid-1");
        }

        public void Dispose()
        {
            AnalyzerTaskScheduler.Instance.UnregisterAllTasks();
            // The recursive delete removes the database, the log and every report written under
            // the folder.
            Directory.Delete(_dir, true);
        }

        private static string Atl(string className, string dll)
        {
            // "\\\\" in C# gives two backslashes in the JSON text, which JSON reads as one. For
            // example, Atl("A.B", "C") gives a Path of ${sur_bin}\C.dll.
            return "{\"ClassName\": \"" + className + "\", \"Path\": \"${sur_bin}\\\\" + dll + ".dll\", \"BypassDigitalSignatureCheck\": true}";
        }

        /// <summary>
        /// Runs the policy's tasks as SurSvc does: registered from its ATL configuration, scheduled and awaited.
        /// </summary>
        private void RunPolicy(string settings, DateTime lastAnalysisTime, params string[] atls)
        {
            string file = Path.Combine(_dir, "policy.json");
            // An empty settings string adds no comma, giving {"ATLConfiguration": {...}}.
            File.WriteAllText(file, "{" + settings + (settings.Length > 0 ? ", " : "") + "\"ATLConfiguration\": {\"ATLs\": [" + string.Join(", ", atls) + "]}}");
            var scheduler = AnalyzerTaskScheduler.Instance;
            // A test that calls RunPolicy twice would otherwise run the first call's tasks again.
            scheduler.UnregisterAllTasks();
            scheduler.RegisterTasksByATLConfigs(PolicyManager.Instance.Load(file).ATLConfiguration.ATLs);
            // Scheduling goes ahead only after the registered tasks pass VerifySchedule.
            Assert.True(scheduler.VerifySchedule());
            scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions
            {
                Logger = _logger, IdcDatabaseFilename = Path.Combine(_dir, "idc.db"), CollectorDataLocation = _data,
                UploadDataLocation = _data, SystemGuid = "guid-1", StartTime = DateTime.Now, LastAnalysisTime = lastAnalysisTime
            });
            scheduler.WaitAllTasks(-1);
        }

        private static string[][] Rows(string folder, string pattern)
        {
            // Single() throws on zero or several matches, so each pattern must find exactly one
            // report. Fields are split on U+0001.
            return File.ReadAllLines(Directory.GetFiles(folder, pattern).Single()).Select(r => r.Split('\u0001')).ToArray();
        }

        [Fact]
        public void SystemPowerState_WritesSStateAndIdleRows()
        {
            RunPolicy("", DateTime.Now, Atl("Intel.DCA.SystemPowerStateAnalyzerTask.SystemPowerStateAnalyzerTask", "Intel.DCA.SystemPowerStateAnalyzer"));

            // The reports go beside the IDC database, each row under the session's UTC and local bounds.
            var sstates = Rows(_dir, "V8SSTATE_*.V8");
            // The session is 08:00-09:00 UTC and 10:00-11:00 local, a two-hour offset.
            Assert.Equal(new[] { "guid-1", "2024-05-06 08:00:00", "2024-05-06 09:00:00", "2024-05-06 10:00:00", "2024-05-06 11:00:00" }, sstates[0].Take(5));
            Assert.Equal(new[] { "2024-05-06 08:30:00|SystemDown|Suspend", "2024-05-06 08:40:00|SystemUp|Invalid" }, sstates.Select(r => string.Join("|", r.Skip(5))));
            // An idle event that another state follows within 10 seconds is left out (08:29:55, then S-state down).
            Assert.Equal(new[] { "2024-05-06 08:10:00|IdleStart", "2024-05-06 08:15:00|IdleEnd" }, Rows(_dir, "V8IDLE_*.V8").Select(r => string.Join("|", r.Skip(5))));
        }

        [Fact]
        public void OSPerfCounterTasks_WriteDailyCStateAndPStateSummaries()
        {
            const string dll = "Intel.DCA.OSPerfCounterAnalyzerTasks";
            // C0 samples 5, 55 and 100 average 53.33 and land in the 0, 50 and 100 percent bins.
            // Frequencies 800, 2400 and 2400 give 800 once and 2400 twice.
            RunPolicy("", DateTime.Now, Atl(dll + ".CStateAnalyzerTask", dll), Atl(dll + ".PStateAnalyzerTask", dll), Atl(dll + ".MemorySampleAnalyzerTask", dll));

            // day, sample count, cpu id, average and the counts of the bins 0, 10, ... 100 percent
            Assert.Equal("2024-05-06 00:00:00|3|0,1|53.3333333333333|1|0|0|0|0|1|0|0|0|0|1", string.Join("|", Rows(_dir, "V8CSTATE_*.V8").Single().Skip(5)));
            // day, sample count, socket, cpu, and each frequency with its count
            Assert.Equal(new[] { "3|0|1|800|1", "3|0|1|2400|2" }, Rows(_dir, "V8PSTATE_*.V8").Select(r => string.Join("|", r.Skip(6))));
            // The memory task reads the physical memory through WMI, which Mono lacks: it fails and writes nothing.
            Assert.Empty(Directory.GetFiles(_dir, "V8MEMORYSAMPLES_*.V8"));
        }

        [Fact]
        public void OSPerfCounterSummaries_GroupHourlyAndRateMemoryAgainstPhysicalMemory()
        {
            using (var db = DCADBHelper.GetDCADataContext())
            {
                // Samples at 08:05 and 08:35 fall in hour 08 and the one at 09:05 in hour 09,
                // giving counts 2 and 1.
                var hourly = new CStateSummaries(SummaryDuration.Hourly);
                hourly.Analyze(hourly.Transform(hourly.ExecuteDBQuery(db, new[] { C0Counter }).DoubleData));
                // The results are sorted so the check does not depend on the order of Results.
                Assert.Equal(new[] { "2024-05-06 08:00:00 2", "2024-05-06 09:00:00 1" }, hourly.Results.Select(s => s.Date.ToDCAReportString() + " " + s.SampleCount).OrderBy(s => s));

                // This machine's physical memory, where WMI gives none: each sample is rated in 5 percent bins of it.
                ulong physicalMB = ulong.Parse(File.ReadLines("/proc/meminfo").First().Split(' ').Where(s => s.Length > 0).ElementAt(1)) / 1024;
                // physicalMB comes from the MemTotal line of /proc/meminfo, which is in kB, so
                // dividing by 1024 gives MB.
                var memory = new AvailableMemorySummaries(SummaryDuration.Daily);
                // Both memory samples fall on the same day, so Single() yields that day's group.
                var day = memory.Transform(memory.ExecuteDBQuery(db, new[] { MemoryCounter }).DoubleData).AsEnumerable().Single();
                var summary = new AvailableMemorySummary(physicalMB, day.ToList(), SummaryDuration.Daily);
                summary.Summarize();

                // There are 21 bins, for 0, 5, ... 100 percent.
                var bins = new int[21];
                // Available MB times 100 over physicalMB gives a percent, and /5 gives its bin.
                // With 8192 MB, 1024 is 12.5 percent, bin 2, and 2048 is 25 percent, bin 5.
                bins[(int)(102400.0 / physicalMB / 5)]++;
                bins[(int)(204800.0 / physicalMB / 5)]++;
                // Two samples, averaging (1024 + 2048) / 2 = 1536.
                Assert.Equal("2|1536|" + string.Join("|", bins), string.Join("|", summary.Report().Split('\u0001').Skip(6)));
            }
        }

        [Fact]
        public void TextExtractor_WritesMatchingLinesFilteredAndSkipsMissingFiles()
        {
            string logs = Path.Combine(_dir, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllLines(Path.Combine(logs, "app.log"), new[] { "boot ok", "ERROR disk at 192.168.1.20 failed", "ERROR fan" });
            // Doubled braces are escapes for string.Format, so {{3}} reaches the regex as {3}.
            // "\\\\d" becomes \\d in the JSON, which JSON reads as the regex \d, so any dotted
            // group of four numbers becomes <ip>.
            string extract = "{{\"searchPath\": \"{0}\", \"fileName\": \"{1}\", \"outputType\": \"partial\", \"outputFiltering\": [\"^ERROR\"], " +
                "\"outputBlacklist\": [[\"\\\\d+(\\\\.\\\\d+){{3}}\", \"<ip>\"]], \"fileIdentifier\": \"{2}\"}}";
            // The first entry points at a folder that does not exist and must produce no file.
            // Only the second entry yields a report.
            RunPolicy("\"TextExtractConfig\": {\"fileExtractList\": [" + string.Format(extract, Path.Combine(_dir, "none"), "app.log", "none") + ", " +
                string.Format(extract, logs, "*.log", "app_errors") + "]}", DateTime.Now, Atl("TextExtractorAnalyzerTask.TextExtractorAnalyzerTask", "TextExtractorAnalyzerTask"));

            // The report name starts with the fileIdentifier in upper case.
            string[] lines = File.ReadAllLines(Directory.GetFiles(_data, "*.V8").Single(f => Path.GetFileName(f).StartsWith("APP_ERRORS_")));
            Assert.StartsWith("guid-1\u00012024-05-06 08:00:00", lines[0]);
            // "boot ok" does not match ^ERROR and is dropped. Only the header line comes before
            // the matches.
            Assert.Equal(new[] { "ERROR disk at <ip> failed", "ERROR fan" }, lines.Skip(1));
            // The missing folder adds no file, not even an empty one.
            Assert.Single(Directory.GetFiles(_data));
        }

        [Fact]
        public void SleepStudy_FiltersPowercfgReportAsPolicySays()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // The stub folder goes first so it is found before any other powercfg; ':' is the Unix
            // PATH separator.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(BinFolder, "..", "stubs", "powercfg")) + ":" + path);
            try
            {
                string atl = Atl("SleepStudyAnalyzerTask.SleepStudyAnalyzerTask", "SleepStudyAnalyzerTask");
                string config = "\"SleepStudyConfig\": {{\"SleepStudyXml\": [\"/SleepStudy/ReportInformation\", \"/SleepStudy/SystemInformation\", \"/SleepStudy/ScenarioInstances\"], " +
                    "\"ValidReportVersions\": [\"{0}\"], \"ContentsToRemove\": [\"/SleepStudy/SystemInformation/ComputerName\"]}}";
                // 1.5 days since the last analysis: powercfg reports 2 days, one scenario instance per calendar day.
                RunPolicy(string.Format(config, "1.0"), DateTime.Now.AddDays(-1.5), atl);

                var report = new XmlDocument();
                report.Load(Directory.GetFiles(_data, "V8_1_*SLEEPSTUDY_REPORT_XML_*.V8").Single());
                Assert.Equal("1.0", report.SelectSingleNode("/SleepStudy/ReportInformation/ReportVersion").InnerText);
                Assert.NotNull(report.SelectSingleNode("/SleepStudy/SystemInformation/OSBuild"));
                Assert.Null(report.SelectSingleNode("/SleepStudy/SystemInformation/ComputerName"));
                // Batteries is not listed in SleepStudyXml, so it is not copied.
                Assert.Null(report.SelectSingleNode("/SleepStudy/Batteries"));
                // The last instance (today's, not complete) and the one before are removed.
                Assert.Equal(1, report.SelectNodes("/SleepStudy/ScenarioInstances/ScenarioInstance").Count);
                Assert.Single(Directory.GetFiles(_data));

                // A report version that the policy does not list gives no report.
                RunPolicy(string.Format(config, "2.0"), DateTime.Now.AddDays(-1.5), atl);
                // _data is not cleared between the two runs, so a second file here would mean the
                // 2.0 run wrote a report.
                Assert.Single(Directory.GetFiles(_data));
            }
            finally
            {
                // PATH is process-wide and other tests share the process, so it is restored even
                // on failure.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void EventLogCollection_ParsesConfiguredFieldsIntoJsonReport()
        {
            // Reading the events (EventLogReader, EventRecord) needs Windows; the configuration, the parsing of the
            // fields taken from an event and the JSON report do not.
            string file = Path.Combine(_dir, "policy.json");
            // As the expected JSON shows, DataType 1 reads "10" as 10 and DataType 2 reads "ff" as
            // 255.
            File.WriteAllText(file, "{\"EventLogCollection\": [{\"Name\": \"boots\", \"Query\": {\"QueryString\": \"*[System[(EventID=12)]]\", \"Sources\": [\"System\"]}, " +
                "\"Output\": [{\"Key\": \"major\", \"XPath\": \"/Event/EventData/Data[@Name='MajorVersion']\", \"DataType\": 1}, {\"Key\": \"flags\", \"XPath\": \"/Event/EventData/Data[@Name='Flags']\", \"DataType\": 2}]}]}");
            var info = ConfigurationProvider.Instance.GetConfig(PolicyManager.Instance.Load(file)).EventLogCollection.Single();
            Assert.Equal("System", info.Query.Sources.Single());

            var data = new EventData { Header = new EventDataHeader { Provider = "Kernel-General", EventId = 12, Channel = "System", TimeCreated = new DateTime(2024, 5, 6, 8, 0, 0, DateTimeKind.Utc) } };
            data.Body.Add(info.Output[0].Key, info.Output[0].DataType.Parse("10"));
            data.Body.Add(info.Output[1].Key, info.Output[1].DataType.Parse("ff"));
            var events = new EventReport { Name = info.Name };
            events.Data.Add(data);
            var report = new AnalysisReport { Name = ConfigurationProvider.EventLogCollectionTaskName, Guid = "guid-1" };
            report.Data.Add(events);

            Assert.Equal("{\"name\":\"event_log_colleciton\",\"guid\":\"guid-1\",\"duration\":0,\"data\":[{\"name\":\"boots\",\"duration\":0,\"data\":[{\"header\":" +
                "{\"provider\":\"Kernel-General\",\"event_id\":12,\"time_created\":\"2024-05-06T08:00:00.0000000Z\",\"channel\":\"System\"},\"body\":{\"major\":10,\"flags\":255}}]}]}", report.ToJson());
        }

        [Fact]
        public void CapiEvent_ParsesVersion16BlobsOfValidSizeOnly()
        {
            // The layout used: byte 0 is the version, a name starts at byte 1, byte 59 is set to
            // 1, a second name starts at byte 64, and an Int32 of 70 sits at 64 + 56 = 120.
            var blob = new byte[128];
            blob[0] = 16;
            Encoding.UTF8.GetBytes("ctlSetBrightness").CopyTo(blob, 1);
            blob[59] = 1;
            Encoding.UTF8.GetBytes("level").CopyTo(blob, 64);
            BitConverter.GetBytes(70).CopyTo(blob, 64 + 56);
            var events = new CAPIEvents();

            Assert.Equal(0, events.ParseCAPIEvent(blob, DateTime.Now));
            // Cut to 63 bytes the blob is too short and gives -2, before the version is looked at.
            Assert.Equal(-2, events.ParseCAPIEvent(blob.Take(63).ToArray(), DateTime.Now));
            blob[0] = 15;
            // The full-size blob with version 15 gives -1.
            Assert.Equal(-1, events.ParseCAPIEvent(blob, DateTime.Now));
        }
    }
}
