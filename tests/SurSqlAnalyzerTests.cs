using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.SUR.Common;
using ProcessAnalyzer;
using WifiAnalyzer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SQL analyzer tasks of 003-034, run by SurSvc from a policy over the example IDC database with their inputs
    /// (SurSvc/idc-example.sql and idc-example-inputs.sql: sessions 10:00-11:00 and 14:00-15:00 local time).
    /// </summary>
    public class SurSqlAnalyzerTests : IClassFixture<SurSqlAnalyzerTests.SurSvcRuns>
    {
        private static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string[] Tasks =
        {
            "AnalyzerTask.StaticBatteryAnalyzerTask BatteryAnalyzerTask", "AnalyzerTask.DynamicBatteryAnalyzerTask BatteryAnalyzerTask",
            "ChasmFallsAnalyzer.ChasmFallsAnalyzerTask ChasmFallsAnalyzer", "WifiAnalyzer.WifiAnalyzerTask WifiAnalyzer",
            "Intel.DCA.CrashlogAnalyzer.CrashlogAnalyzerTask Intel.DCA.CrashlogAnalyzer", "OSSystemAnalyzerTask.OSSystemAnalyzerTask OSSystemAnalyzerTask",
            "ProcessAnalyzer.ProcessAnalyzerTask ProcessAnalyzer", "CSMEAnalyzerTask.CSMEAnalyzerTask CSMEAnalyzerTask", "AudioAnalyzer.AudioAnalyzerTask AudioAnalyzer"
        };
        private const string Header = "2024-05-06 08:00:00,2024-05-06 13:00:00,2024-05-06 10:00:00,2024-05-06 15:00:00,";
        private const string ShortSession2 = "UPDATE DB_META_DATA SET VALUE = '2024-05-06 12:02:00' WHERE SESSION_ID = 2 AND KEY = 'CLOSE_TIME_UTC';";
        private readonly SurSvcRuns _runs;

        public SurSqlAnalyzerTests(SurSvcRuns runs)
        {
            _runs = runs;
        }

        /// <summary>
        /// SurSvc runs the tasks once over the database with their inputs and once over the same sessions without counters.
        /// </summary>
        public class SurSvcRuns : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "sursql_" + Guid.NewGuid().ToString("N"));

            public SurSvcRuns()
            {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(Path.Combine(Dir, "policy.json"), "{\"ATLConfiguration\": {\"ATLs\": [" + string.Join(", ", Tasks.Select(t => t.Split(' ')).Select(t =>
                    "{\"ClassName\": \"" + t[0] + "\", \"Path\": \"${sur_bin}\\\\" + t[1] + ".dll\", \"BypassDigitalSignatureCheck\": true}")) + "]}}");
                RunSurSvc("idc.db", "out", Example("idc-example-inputs.sql"));
                RunSurSvc("empty.db", "empty", "DELETE FROM COUNTERS_ULL_TIME_DATA; DELETE FROM COUNTERS_STRING_TIME_DATA;");
            }

            private void RunSurSvc(string db, string output, string inputs)
            {
                CreateDatabase(Path.Combine(Dir, db), Example("idc-example.sql") + inputs);
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"",
                    Path.Combine(BinFolder, "SurSvc.exe"), Path.Combine(Dir, "policy.json"), Path.Combine(Dir, db), Path.Combine(Dir, output))) { UseShellExecute = false };
                using (var process = Process.Start(start))
                {
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
            }

            public void Dispose()
            {
                Directory.Delete(Dir, true);
            }
        }

        private static string Example(string file)
        {
            return File.ReadAllText(Path.Combine(BinFolder, "..", "SurSvc", file));
        }

        private static void CreateDatabase(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of the report, each without the system guid, joined by commas.
        /// </summary>
        private static string[] Rows(string folder, string filePrefix)
        {
            string file = Directory.GetFiles(folder, filePrefix + "_??????????????_*.V8").Single();
            return File.ReadAllLines(file).Select(r => string.Join(",", r.Split('\u0001').Skip(1))).ToArray();
        }

        private string[] Rows(string filePrefix)
        {
            return Rows(Path.Combine(_runs.Dir, "out"), filePrefix);
        }

        /// <summary>
        /// Runs the task as the scheduler does, over the example database with the given inputs; returns its output folder.
        /// </summary>
        private string Execute(AnalyzerTaskBase task, string inputs)
        {
            string dir = Path.Combine(_runs.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CreateDatabase(Path.Combine(dir, "idc.db"), Example("idc-example.sql") + inputs);
            task.Execute(new AnalyzerTaskExecutionOptions
            {
                Logger = new SvcLogger(dir, "tests", "log.txt"), IdcDatabaseFilename = Path.Combine(dir, "idc.db"), CollectorDataLocation = dir, SystemGuid = "guid-1"
            });
            return dir;
        }

        [Fact]
        public void StaticBattery_ReportsCapacitiesPerSession()
        {
            Assert.Equal(new[] { Header + "2024-05-06 10:00:00,0,LION,50000,45000,1", Header + "2024-05-06 14:00:00,0,LION,50000,44000,1" }, Rows("V8BATTINFO"));
        }

        [Fact]
        public void DynamicBattery_ReportsPowerEventsWithDurations()
        {
            Assert.Equal(new[]
            {
                Header + "2024-05-06 08:30:00,POWEROFF,UN,600,-1,-1", Header + "2024-05-06 08:40:00,POWERON,UN,19200,-1,-1",
                Header + "2024-05-06 14:00:00,POWERON,AC,1200,-1,80", Header + "2024-05-06 14:20:00,POWERON,DC,1200,120,78",
                Header + "2024-05-06 14:40:00,POWEROFF,DC,600,120,78", Header + "2024-05-06 14:50:00,POWERON,UN,600,120,78"
            }, Rows("V8BATTEVENTS"));
        }

        [Fact]
        public void ChasmFalls_ReportsPtdtHeaderVersionAndHealth()
        {
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00,120,1,42,INTEL,PTDT01,2,INTL,3" }, Rows("V8_1_PTDT_HEADER_"));
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00,1,48,1,0,65538,5,6,Retimer" }, Rows("V8_1_PTDT_VERSION_"));
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00,2,64,1,0,1,7,32,\\_SB.PC00.TRT0,A5" }, Rows("V8_1_PTDT_HEALTH_"));
        }

        [Fact]
        public void Wifi_ReportsCardStatesErrorsAndAccessPoints()
        {
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00,4a1f2c3d-1111-2222-3333-444455556666" }, Rows("V8WIFICARD"));
            Assert.Equal(new[]
            {
                Header + "2024-05-06 10:30:00.000,CONNECTED,1800", Header + "2024-05-06 14:00:00.000,CONNECTED,1800",
                Header + "2024-05-06 14:30:00.000,DISCONNECTED,1800"
            }, Rows("V8WIFISTATE"));
            Assert.Equal(new[] { Header + "2024-05-06 14:10:00,AUTH_TIMEOUT,dd:ee:ff,1" }, Rows("V8WIFIERROR"));
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00.000,CONNECTED,aa:bb:cc@1,1,866000,CCMP,RSNA_PSK,80" }, Rows("V8WIFIAP"));
        }

        [Fact]
        public void Crashlog_ReportsCleanedConsoleOutputAndItsHash()
        {
            Assert.Equal(new[] { Header + "2024-05-06 14:05:00,0,Installing|Done,8996c7772ef6bbaa8e74e1280a542d2b1bccc9a324b7ceddc2cd3fceb867155c" }, Rows("V8_1_CRASHLOG"));
        }

        [Fact]
        public void OSSystem_SplitsQueryResultsIntoAttributes()
        {
            Assert.Equal(new[] { Header + "MOTHERBOARD,Manufacturer,Intel", Header + "MOTHERBOARD,Product,NUC" }, Rows("V8OSSystem_Data"));
            Assert.Equal(new[] { Header + "OS:REGISTRY::BIOS_VERSION::,,1.2.3" }, Rows("V8OSSystemGeneric_Data"));
        }

        [Fact]
        public void Process_SummarizesRunsPerSession()
        {
            string empty = string.Concat(Enumerable.Repeat(",", 14));
            Assert.Equal(new[] { Header + "chrome.exe,120.0,,1,60000,1.5" + empty + ",NA,NA", Header + "chrome.exe,120.0,,2,40000,0.75" + empty + ",NA,NA" }, Rows("V8PLIST"));
        }

        [Fact]
        public void CSME_ReportsFirmwareStatus()
        {
            Assert.Equal(new[] { Header + "2024-05-06 14:00:00.000,2415919701,2197815296,0,0,0,0,3,16.1.25.2049" }, Rows("V8_1_CSMEAnalyzerTask_"));
        }

        [Fact]
        public void Audio_ReportsDeviceFormatAndStreamTimeOnAcAndDc()
        {
            Assert.Equal(new[] { Header + "2024-05-06 14:10:00,0.0.0.00000000.d1,Dell,HDMI,600,600" }, Rows("V8_1_AUDIO_DEVICES"));
            Assert.Equal(new[] { Header + "2024-05-06 14:10:00,0.0.0.00000000.d1,2,48000,16,600,1200" }, Rows("V8_1_AUDIO_FORMAT"));
            Assert.Equal(new[] { Header + "1,600,600" }, Rows("V8_1_AUDIO_STREAM"));
        }

        [Fact]
        public void Tasks_WithoutTheirInputsWriteNoReports()
        {
            string output = Path.Combine(_runs.Dir, "empty");
            Assert.Empty(Directory.GetFiles(output, "*.V8"));
            string log = File.ReadAllText(Path.Combine(output, "SURV8_log_SurSvc.txt"));
            Assert.Equal(Tasks.Length, log.Split('\n').Count(l => l.Contains("Task completed: ")));
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void DynamicBattery_DropsAcDcChangeWithinTenSecondsOfSleep()
        {
            string dir = Execute(new DynamicBatteryAnalyzerTask(new List<string>()),
                "INSERT INTO INPUTS (ID_INPUT, ID_INPUT_LIBRARY, INPUT_DESCRIPTION, SESSION_ID) VALUES (50, 2, 'ACPI-BATTERY:::AC_DC::', 1);" +
                "INSERT INTO COUNTERS_ULL_TIME_DATA VALUES ('2024-05-06 08:29:55.000', 50, 0, '0', 1);");

            const string header = "2024-05-06 08:00:00,2024-05-06 09:00:00,2024-05-06 10:00:00,2024-05-06 11:00:00,";
            Assert.Equal(new[] { header + "2024-05-06 08:30:00,POWEROFF,DC,600,-1,-1", header + "2024-05-06 08:40:00,POWERON,UN,8400,-1,-1" },
                Rows(dir, "V8BATTEVENTS"));
        }

        [Fact]
        public void SessionsUnderThreeMinutes_AreLeftOutOfProcessSummaryButKeptInBatteryInfo()
        {
            string dir = Execute(new ProcessAnalyzerTask(new List<string>()), Example("idc-example-inputs.sql") + ShortSession2);
            Assert.Equal(new[] { "1" }, Rows(dir, "V8PLIST").Select(r => r.Split(',')[7]));

            dir = Execute(new StaticBatteryAnalyzerTask(new List<string>()), Example("idc-example-inputs.sql") + ShortSession2);
            Assert.Equal(2, Rows(dir, "V8BATTINFO").Length);
        }

        [Fact]
        public void Wifi_WithAnUnknownStateReportsNoStatesOrAccessPoints()
        {
            string dir = Execute(new WifiAnalyzerTask(new List<string>()),
                Example("idc-example-inputs.sql") + "UPDATE COUNTERS_STRING_TIME_DATA SET VALUE = 'ROAMING' WHERE VALUE = 'DISCONNECTED';");

            Assert.Empty(Directory.GetFiles(dir, "V8WIFISTATE_*").Concat(Directory.GetFiles(dir, "V8WIFIAP_*")));
            Assert.Single(Rows(dir, "V8WIFICARD"));
            Assert.Single(Rows(dir, "V8WIFIERROR"));
        }
    }
}
