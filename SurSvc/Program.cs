using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AnalyzerTask;
using Intel.SUR.Common;
using Intel.SUR.Config;
using Intel.SUR.DBAccessLayer;

namespace SurSvc
{
    /// <summary>
    /// Start of the SUR service's analysis run: reads the policy, registers the analyzer tasks that its ATL
    /// configuration names (assemblies under ${sur_bin}, the folder of this program), runs them over the IDC
    /// collector's database in the order of their dependencies, joins the intermediate files and exits.
    /// </summary>
    public static class Program
    {
        private const string LogFileName = "SURV8_log_SurSvc.txt";

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SurSvc.exe <policy file> <idc database> <output folder>");
                return 2;
            }

            // Mono leaves LocalAppData empty; Intel.SUR.Config.Folders builds the SUR data paths from it
            // (set before Run, whose compilation may already initialize Folders).
            if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("LocalAppData")))
            {
                Environment.SetEnvironmentVariable("LocalAppData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }
            return Run(args);
        }

        private static int Run(string[] args)
        {
            string idcDatabase = Path.GetFullPath(args[1]);
            if (!File.Exists(idcDatabase))
            {
                Console.Error.WriteLine("IDC database not found: " + idcDatabase);
                return 2;
            }
            string outputFolder = Path.GetFullPath(args[2]);
            Directory.CreateDirectory(outputFolder);

            var logger = new SvcLogger(outputFolder, "SurSvc", LogFileName);
            // The analyzer tasks build their scratch databases (*.atldb) in the output folder afresh on every run.
            foreach (string scratchDatabase in Directory.GetFiles(outputFolder, "*.atldb"))
            {
                CommonHelper.SafeDeleteFile(scratchDatabase, logger);
            }
            AnalyzerTaskScheduler.AnalyzerTaskSetLogger(logger);
            var scheduler = AnalyzerTaskScheduler.Instance;

            try
            {
                var policy = PolicyManager.Instance.Load(args[0]);
                var atlConfigs = scheduler.GetATLConfiguration(policy, args[0]);
                scheduler.RegisterTasksByATLConfigs(atlConfigs == null ? null : atlConfigs.ATLs);
                if (!scheduler.VerifySchedule())
                {
                    Console.Error.WriteLine("The analyzer tasks cannot be scheduled; see " + Path.Combine(outputFolder, LogFileName));
                    return 1;
                }

                string systemGuid = GetSystemGuid();
                DCADBHelper.Initialize(Path.GetDirectoryName(idcDatabase), Path.GetFileName(idcDatabase), logger, systemGuid);

                var options = new AnalyzerTaskExecutionOptions
                {
                    Logger = logger,
                    IdcDatabaseFilename = idcDatabase,
                    CollectorDataLocation = outputFolder,
                    UploadDataLocation = Path.Combine(outputFolder, Folders.DefaultRelativeUploadFolderStr.Trim('\\')),
                    CollectorInstallLocation = AppDomain.CurrentDomain.BaseDirectory,
                    SystemGuid = systemGuid,
                    SystemModel = GetSystemModel(),
                    VersionDate = typeof(Program).Assembly.GetName().Version.ToString(),
                    StartTime = DateTime.Now,
                    LastAnalysisTime = GetDatabaseOpenTime(idcDatabase, logger)
                };
                Directory.CreateDirectory(options.UploadDataLocation);

                logger.Log(SvcLogger.LogLevel.Info, "Running " + scheduler.GetNumOfTasks() + " analyzer tasks on " + idcDatabase);
                scheduler.ScheduleTasks(options);
                scheduler.WaitAllTasks(-1);

                new ConcatenateFiles().Execute(options);
                logger.Log(SvcLogger.LogLevel.Info, "Analysis run completed");
                Console.WriteLine("Ran " + scheduler.GetNumOfTasks() + " analyzer tasks; output in " + outputFolder);
                return 0;
            }
            catch (Exception ex)
            {
                logger.Log(SvcLogger.LogLevel.Critical, "Analysis run failed: " + ex);
                Console.Error.WriteLine("Analysis run failed: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// A stable id of this computer, made from its name.
        /// </summary>
        private static string GetSystemGuid()
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
            }
        }

        private static string GetSystemModel()
        {
            const string dmiProductName = "/sys/class/dmi/id/product_name";
            return File.Exists(dmiProductName) ? File.ReadAllText(dmiProductName).Trim() : Environment.MachineName;
        }

        /// <summary>
        /// The analyzed period starts when the collector opened the database.
        /// </summary>
        private static DateTime GetDatabaseOpenTime(string idcDatabase, SvcLogger logger)
        {
            var engine = new DBQueryEngine();
            try
            {
                DateTime openTime, closeTime;
                if (engine.InitDBConnection(idcDatabase, logger) && engine.GetdbOpenCloseTimeUTC(out openTime, out closeTime))
                {
                    return openTime.ToLocalTime();
                }
                return DateTime.Now.Date;
            }
            finally
            {
                engine.CloseDBConnection();
            }
        }
    }
}
