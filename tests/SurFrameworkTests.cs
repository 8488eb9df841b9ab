using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AnalyzerTask;
using Intel.SUR.Common;
using Intel.SUR.DBAccessLayer;
using Xunit;

namespace Tests
{
    public class SurFrameworkTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "surtest_" + Guid.NewGuid().ToString("N"));
        private readonly SvcLogger _logger;

        public SurFrameworkTests()
        {
            // Mono leaves LocalAppData empty; Intel.SUR.Config.Folders (which the scheduler reads) needs it.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LocalAppData")))
            {
                Environment.SetEnvironmentVariable("LocalAppData", Path.Combine(Path.GetTempPath(), "surtest_localappdata"));
            }
            Directory.CreateDirectory(_dir);
            _logger = new SvcLogger(_dir, "tests", "log.txt");
            AnalyzerTaskScheduler.Instance.Logger = _logger;
            AnalyzerTaskScheduler.Instance.UnregisterAllTasks();
        }

        public void Dispose()
        {
            AnalyzerTaskScheduler.Instance.UnregisterAllTasks();
            Directory.Delete(_dir, true);
        }

        private class RecordingTask : AnalyzerTaskBase
        {
            public static readonly List<string> Runs = new List<string>();

            public RecordingTask(string id, params string[] dependencies) : base(id, dependencies.ToList(), null) { }

            public override void Execute(AnalyzerTaskExecutionOptions options)
            {
                System.Threading.Thread.Sleep(50);
                lock (Runs) Runs.Add(Id);
            }
        }

        private void LoadPolicy(string json)
        {
            string file = Path.Combine(_dir, "policy.json");
            File.WriteAllText(file, json);
            PolicyManager.Instance.Load(file);
        }

        private string CreateIdcDatabase()
        {
            string db = Path.Combine(_dir, "idc.db");
            SurSvcRun.CreateDatabase(db, SurSvcRun.Example("idc-example.sql"));
            return db;
        }

        private AnalyzerTaskExecutionOptions Options()
        {
            return new AnalyzerTaskExecutionOptions
            {
                Logger = _logger, CollectorDataLocation = Path.Combine(_dir, "data"), UploadDataLocation = Path.Combine(_dir, "upload"),
                CollectorInstallLocation = Path.Combine(_dir, "install"), SystemGuid = "guid-1", SystemModel = "model-1",
                VersionDate = "20240506", StartTime = new DateTime(2024, 5, 6, 12, 0, 0), LastAnalysisTime = new DateTime(2024, 5, 5, 12, 0, 0)
            };
        }

        [Fact]
        public void Scheduler_RunsTasksAfterTheirDependencies()
        {
            LoadPolicy("{\"ATLDegreeOfParallelism\": \"all\"}");
            var scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.RegisterTask(new RecordingTask("C", "B"));
            scheduler.RegisterTask(new RecordingTask("B", "A"));
            scheduler.RegisterTask(new RecordingTask("A"));
            RecordingTask.Runs.Clear();

            Assert.True(scheduler.VerifySchedule());
            scheduler.ScheduleTasks(Options());
            scheduler.WaitAllTasks(-1);

            Assert.Equal(new[] { "A", "B", "C" }, RecordingTask.Runs);
        }

        [Fact]
        public void Scheduler_RefusesCyclesAndMissingDependencies()
        {
            var scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.RegisterTask(new RecordingTask("A", "B"));
            scheduler.RegisterTask(new RecordingTask("B", "A"));
            Assert.False(scheduler.VerifySchedule());
            // the same cycle, each of its tasks also depended on by a task outside it
            scheduler.RegisterTask(new RecordingTask("C", "A"));
            scheduler.RegisterTask(new RecordingTask("D", "B"));
            Assert.False(scheduler.VerifySchedule());

            scheduler.UnregisterAllTasks();
            scheduler.RegisterTask(new RecordingTask("A", "missing"));
            Assert.False(scheduler.VerifySchedule());
        }

        [Fact]
        public void Scheduler_SizesWorkerPoolFromPolicyDegree()
        {
            int cpus = Environment.ProcessorCount;
            var expected = new Dictionary<string, int>
            {
                { "single", 1 }, { "quarter", Math.Max(cpus / 4, 1) }, { "half", Math.Max(cpus / 2, 1) }, { "all", cpus }, { "no_throttle", -1 }
            };
            foreach (var degree in expected)
            {
                LoadPolicy("{\"ATLDegreeOfParallelism\": \" " + degree.Key.ToUpper() + " \"}");
                Assert.Equal(degree.Value, AnalyzerTaskScheduler.Instance.GetMaxATLWorkerThreadCount());
            }
        }

        [Fact]
        public void Scheduler_RegistersOnlySignedTasksUnderSurBin()
        {
            var scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.RegisterTasksByATLConfigs(new[]
            {
                new ATLConfig { ClassName = "PelmeTec.RensaVo", Path = "${sur_bin}\\PelmeTec.dll" },
                new ATLConfig { ClassName = "PelmeTec.RensaVo", Path = "${sur_bin}\\..\\bin\\PelmeTec.dll", BypassDigitalSignatureCheck = true }
            });
            Assert.Equal(0, scheduler.GetNumOfTasks());

            scheduler.RegisterTasksByATLConfigs(new[] { new ATLConfig { ClassName = "PelmeTec.RensaVo", Path = "${sur_bin}\\PelmeTec.dll", BypassDigitalSignatureCheck = true } });
            Assert.NotNull(scheduler.GetTask("RensaVo"));
        }

        [Fact]
        public void SurSvc_RunsPolicyTaskAndWritesV8Report()
        {
            string db = CreateIdcDatabase();
            string output = Path.Combine(_dir, "out");
            File.WriteAllText(Path.Combine(_dir, "sursvc.json"),
                "{\"ATLConfiguration\": {\"ATLs\": [{\"ClassName\": \"PelmeTec.RensaVo\", \"Path\": \"${sur_bin}\\\\PelmeTec.dll\", \"BypassDigitalSignatureCheck\": true}]}}");

            Assert.Equal(0, SurSvcRun.Start(Path.Combine(_dir, "sursvc.json"), db, output));

            string[] rows = File.ReadAllLines(Directory.GetFiles(output, "V8_3_Frgnd_*.V8").Single());
            Assert.Equal(3, rows.Length);
            string[] first = rows[0].Split('\u0001');
            Assert.Equal(new[] { "2024-05-06 08:00:00", "2024-05-06 09:00:00", "2024-05-06 10:00:00", "2024-05-06 11:00:00" }, first.Skip(1).Take(4));
            Assert.Equal(new[] { "2024-05-06 08:00:00.000", "1200", "chrome.exe:Intel Docs", "1200000", "0.5" }, first.Skip(5));
        }

        [Fact]
        public void CreateDebugZipTask_ZipsTheNamedLogs()
        {
            var options = Options();
            Directory.CreateDirectory(options.CollectorDataLocation);
            File.WriteAllText(Path.Combine(options.CollectorDataLocation, "trace.log"), "trace");
            File.WriteAllText(Path.Combine(options.CollectorDataLocation, "other.txt"), "other");

            new CreateDebugZipTask(new List<string>(), "debuglogfiles=*.log;").Execute(options);

            string zip = Directory.GetFiles(options.UploadDataLocation, "DebugLogs_20240506120000_guid-1.zip").Single();
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(new[] { "trace.log" }, archive.Entries.Select(e => e.Name));
            }
        }

        [Fact]
        public void ConcatenateFiles_JoinsTd5FilesUnderHeader()
        {
            LoadPolicy("{}");
            string intermediate = ServiceIntermediateFolder();
            Directory.CreateDirectory(intermediate);
            File.WriteAllText(Path.Combine(intermediate, "sampler_1.td5"), "row1\n");
            File.WriteAllText(Path.Combine(intermediate, "sampler_2.td5"), "row2\n");
            File.WriteAllText(Path.Combine(intermediate, "other_1.td5"), "other\n");
            var options = Options();
            Directory.CreateDirectory(options.CollectorDataLocation);
            try
            {
                new ConcatenateFiles().Execute(options);

                string[] lines = File.ReadAllLines(Path.Combine(options.UploadDataLocation, "SURV8_SAMPLER20240506120000.tdt"));
                Assert.Equal(new[] { "[VersionDate]", "20240506", "[HeaderV5]SerialNum,Model,Component,IntervalStart,IntervalEnd",
                    "guid-1,model-1,sampler,05/05/2024 12:00:00,05/06/2024 12:00:00" }, lines.Take(4));
                Assert.Equal(new[] { "row1", "row2" }, lines.Skip(4).OrderBy(l => l));
                Assert.Equal(new[] { "other_1.td5" }, Directory.GetFiles(intermediate).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(intermediate, true);
            }
        }

        private static string ServiceIntermediateFolder()
        {
            return Path.Combine(Intel.SUR.Config.Folders.DefaultDataPathStrBase.Replace('\\', Path.DirectorySeparatorChar), "intermediate_data");
        }

        [Fact]
        public void DCADBHelper_ReadsSessionsAndCountersThroughEF6()
        {
            string db = CreateIdcDatabase();
            DCADBHelper.Initialize(_dir, Path.GetFileName(db), _logger, "guid-1");
            using (var context = DCADBHelper.GetDCADataContext())
            {
                var result = new DCADBQuery(context, new[] { "OS:::SSTATE_DOWN::", "OS:::SSTATE_UP::" }).ExecuteQuery();

                Assert.Equal(new DateTime(2024, 5, 6, 10, 0, 0), result.Sessions[1].OpenTimeLocal);
                Assert.Equal(new DateTime(2024, 5, 6, 9, 0, 0), result.Sessions[1].CloseTimeUTC);
                var events = result.UnsignedLongData.OrderBy(d => d.MeasurementTime).ToList();
                Assert.Equal(new[] { "OS:::SSTATE_DOWN::", "OS:::SSTATE_UP::" }, events.Select(e => e.Description));
                Assert.Equal(new long?[] { 3, 0 }, events.Select(e => e.Value));
                Assert.Empty(result.DoubleData.ToList());
            }
        }
    }
}
