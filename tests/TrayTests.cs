/*
 * Runs the helper program's commands as separate mono processes against a live tray process.
 * ProgramData, ProgramFiles and XDG_DATA_HOME point into a per-test temp folder, so settings, logs
 * and program files stay inside it. Tests that need the tray call StartTray, which waits for its
 * first stdout line; Dispose kills the tray if it is still running and deletes the folder. Exit
 * codes are cast to sbyte because a negative return arrives as its low byte, for example -1 read
 * as 255.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using LanguageSetting = Intel.DSA.CommonCore.Enums.LanguageSetting;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DSAServiceHelper's commands, each run as its own process against a DSATray that the test starts on the X display
    /// of DISPLAY (Xvfb :99 in .ci/run).
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly, where the tray and helper executables are looked up.
        /// </summary>
        private static readonly string BinDirectory = Path.GetDirectoryName(typeof(TrayTests).Assembly.Location);

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by StartTray and null in tests that never start the tray, which Dispose checks
        /// before killing it.
        /// </summary>
        private Process _tray;

        public TrayTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (_tray != null && !_tray.HasExited)
            {
                _tray.Kill();
            }
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void StopTray_StopsTheTray()
        {
            StartTray();

            Assert.Equal(0, RunHelper("stoptray"));
            Assert.True(_tray.WaitForExit(10000));
            // A second stoptray, with no tray left to reach, exits with -1.
            Assert.Equal(-1, (sbyte)RunHelper("stoptray"));
        }

        [Fact]
        public void UpdateTrayLanguage_ReturnsTheLanguageSetting()
        {
            StartTray();
            // Stores LanguageSetting.De before asking the helper. The finally block deletes the
            // value again so later tests see no stored language.
            new SettingsSourceController().SaveIntSetting("LanguageSetting", (int)LanguageSetting.De);
            try
            {
                // The helper's exit code is the stored setting's integer value.
                Assert.Equal((int)LanguageSetting.De, RunHelper("updatetraylanguage"));
            }
            finally
            {
                new RegistryController().DeleteValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "LanguageSetting");
            }
        }

        [Fact]
        public void RestartTrayLogging_ReopensTheTraysLog()
        {
            StartTray();
            // The tray's log folder under the redirected XDG_DATA_HOME.
            var logDirectory = Path.Combine(_dir, "local", "Intel", "DSA", "Logs");
            Assert.True(WaitFor(() => Directory.GetFiles(logDirectory, "DSATray*.log").Any()));
            // Deleting the existing logs means any log that later contains "Logging restarted" was
            // written after the restarttraylogging command.
            foreach (var log in Directory.GetFiles(logDirectory, "DSATray*.log"))
            {
                File.Delete(log);
            }

            Assert.Equal(0, RunHelper("restarttraylogging"));
            // Opened with ReadWrite sharing since the tray may still hold the log open.
            Assert.True(WaitFor(() => Directory.GetFiles(logDirectory, "DSATray*.log").Any(log => ReadShared(log).Contains("Logging restarted"))));
        }

        [Fact]
        public void OpenFolderDialog_IsHandedToTheTray()
        {
            StartTray();

            Assert.Equal(0, RunHelper("openfolderdialog"));
        }

        [Fact]
        public void Install_IdTheServiceDoesNotGive_ExitsWithTheErrorCode()
        {
            // Install.Start gives -1 without an install detail; the helper, already elevated, returns it * 10 + 1
            Assert.Equal(-9, (sbyte)RunHelper("install", "13230"));
        }

        [Fact]
        public void OpenIcip_StartsTheConsentProgram()
        {
            var consent = Path.Combine(_dir, "pf", "Intel", "SUR", "QUEENCREEK", "SurConsent.exe");
            var marker = Path.Combine(_dir, "consent-started");
            Directory.CreateDirectory(Path.GetDirectoryName(consent));
            // A two-line shell script is written at the consent program's path under the
            // redirected ProgramFiles. Running it creates the marker file the test waits for.
            File.WriteAllText(consent, "#!/bin/sh\ntouch " + marker + "\n");
            Process.Start("chmod", "+x " + consent).WaitForExit();

            // The exit code is ignored; only the marker shows the program ran.
            RunHelper("openicip");
            Assert.True(WaitFor(() => File.Exists(marker)));
        }

        [Fact]
        public void OpenFolder_MissingFolder_Fails()
        {
            Assert.Equal(-1, (sbyte)RunHelper("openfolder", Path.Combine(_dir, "missing")));
        }

        [Fact]
        public void InstallStartup_StartsTheTrayFromProgramFiles()
        {
            var programFolder = Path.Combine(_dir, "pf", "Intel", "Driver and Support Assistant");
            Directory.CreateDirectory(Path.GetDirectoryName(programFolder));
            // Links the expected program folder under the redirected ProgramFiles to the build
            // output, so the tray the helper starts is this build's executable.
            Process.Start("ln", $"-s \"{BinDirectory}\" \"{programFolder}\"").WaitForExit();

            RunHelper("installstartup");

            // Retrying stoptray until it returns 0 shows that a tray was started and is answering.
            Assert.True(WaitFor(() => RunHelper("stoptray") == 0));
        }

        private void StartTray()
        {
            _tray = Process.Start(StartInfo("DSATray.exe"));
            // Blocks until the tray's first output line, so commands run only after it reports
            // serving.
            Assert.StartsWith("DSATray serving", _tray.StandardOutput.ReadLine());
        }

        private int RunHelper(params string[] args)
        {
            using (var helper = Process.Start(StartInfo("DSAServiceHelper.exe", args)))
            {
                helper.WaitForExit();
                return helper.ExitCode;
            }
        }

        private ProcessStartInfo StartInfo(string program, params string[] args)
        {
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(BinDirectory, program) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                // Only the tray's stdout is redirected, because StartTray reads its first line.
                UseShellExecute = false,
                RedirectStandardOutput = program == "DSATray.exe"
            };
            // Every started program gets the per-test folders, so its data, program files and logs
            // land under _dir.
            startInfo.EnvironmentVariables["ProgramData"] = _dir;
            startInfo.EnvironmentVariables["ProgramFiles"] = Path.Combine(_dir, "pf");
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_dir, "local");
            return startInfo;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Up to 50 checks 200 ms apart, about ten seconds, before returning false.
            for (int i = 0; i < 50; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }

        private static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
