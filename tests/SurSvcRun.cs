using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the SUR tests share: an IDC database made from SQL scripts (SurSvc/idc-example*.sql), and SurSvc.exe run on it.
    /// </summary>
    internal static class SurSvcRun
    {
        /// <summary>
        /// Example scripts are read from the SurSvc folder one level above this one.
        /// </summary>
        public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        public static string Example(string file)
        {
            return File.ReadAllText(Path.Combine(BinFolder, "..", "SurSvc", file));
        }

        public static void CreateDatabase(string db, string sql)
        {
            // SQLite creates the file if it is absent, and the whole script, with all its
            // statements, runs as one command.
            using (var connection = new SQLiteConnection("Data Source=" + db))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs mono SurSvc.exe policy db output and returns its exit code.
        /// </summary>
        public static int Start(string policyFile, string db, string output)
        {
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"",
                Path.Combine(BinFolder, "SurSvc.exe"), policyFile, db, output)) { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }
    }
}
