/*
 * Tests the shared core controllers one at a time: log file output, registry-backed settings, raw
 * registry access, version masks, file-system link checks, HTTP downloads with caching and
 * verification, and telemetry files. Each test gets its own temp folder. The constructor points
 * the ProgramData environment variable at that folder so that defaults derived from it fall inside
 * it, and Dispose clears the variable and deletes the folder. Downloads run against a WebServer
 * that Serve starts per test on a free loopback port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DsaWebServer;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Models;
using LanguageSetting = Intel.DSA.CommonCore.Enums.LanguageSetting;
using PathSafetyEnum = Intel.DSA.CommonCore.Models.PathSafetyEnum;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class CommonCoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder and
        /// the file and link tests don't collide.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "commoncore-" + Guid.NewGuid().ToString("N"));

        public CommonCoreTests()
        {
            Directory.CreateDirectory(_dir);
            // the DSA directory falls back to %ProgramData%\Intel\DSA
            Environment.SetEnvironmentVariable("ProgramData", _dir);
        }

        public void Dispose()
        {
            // Setting the variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("ProgramData", null);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LoggingController_WritesTracesToTheLogFile()
        {
            var logDirectory = Path.Combine(_dir, "Logs");
            // The log file is read only after the using block has disposed the controller.
            using (var logging = new LoggingController(false))
            {
                logging.Initialize(logDirectory, "Test.log", false, false);
                Assert.True(logging.IsActive);
                logging.TraceInformation("scan started", GetType());
                logging.TraceError("scan failed", new IOException("disk"), GetType());
            }

            var log = File.ReadAllText(Path.Combine(logDirectory, "Test.log"));
            Assert.Contains("Information", log);
            // An information trace carries the full name of the calling type and method, then a
            // tab, then the message.
            Assert.Contains("Tests.CommonCoreTests.LoggingController_WritesTracesToTheLogFile\tscan started", log);
            // An error trace appends ": " and the exception's ToString text, type name first, to
            // the message.
            Assert.Contains("scan failed: System.IO.IOException: disk", log);
        }

        [Fact]
        public void SettingsReadController_ReadsTheDsaSettingsFromTheRegistry()
        {
            var registry = RegistryController.GetInstance();
            // The finally block deletes the settings subkey even when an assertion fails, so the
            // LocalMachine values don't reach other tests.
            try
            {
                registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
                registry.SetIntvalue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "LanguageSetting", (int)LanguageSetting.De);
                // DsaDirectory holds a plain path. The data directory is its Data subfolder, and
                // the fallback flag stays false while the value exists.
                registry.SetStringValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "DsaDirectory", "/srv/dsa");

                var settings = new SettingsReadController();
                Assert.Equal(LanguageSetting.De, settings.GetLanguageSetting());
                Assert.Equal(Path.Combine("/srv/dsa", "Data"), settings.GetDsaDataDirectory());
                Assert.False(settings.GetDsaDirectoryFallback());

                // a number that names no language is not used
                registry.SetIntvalue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "LanguageSetting", 4);
                // The same SettingsReadController sees the new value, so it reads the registry on
                // each call. An invalid number makes GetLanguageSetting return SystemDefault.
                Assert.False(settings.IsLanguageSettingValid());
                Assert.Equal(LanguageSetting.SystemDefault, settings.GetLanguageSetting());

                // without the setting, the DSA directory is in ProgramData
                registry.DeleteValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, "DsaDirectory");
                // GetDsaDirectory now returns the fallback under ProgramData, which the
                // constructor set to _dir, and GetDsaDirectoryFallback turns true.
                Assert.Equal(Path.Combine(_dir, "Intel", "DSA"), settings.GetDsaDirectory());
                Assert.True(settings.GetDsaDirectoryFallback());
            }
            finally
            {
                registry.DeleteKey(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            }
        }

        [Fact]
        public void RegistryController_WritesReadsAndDeletes()
        {
            // Uses a fresh RegistryController instead of GetInstance, working in CurrentUser under
            // a GUID-named subkey so runs don't share values.
            var registry = new RegistryController();
            var subkey = @"SOFTWARE\Intel\DSA-Tests-" + Guid.NewGuid().ToString("N");
            registry.CreateKeyIfNotExist(RegistryHive.CurrentUser, subkey);
            registry.SetStringValue(RegistryHive.CurrentUser, subkey, "Name", "value");
            registry.SetIntvalue(RegistryHive.CurrentUser, subkey, "Count", 3);

            Assert.Equal("value", registry.GetStringValue(RegistryHive.CurrentUser, subkey, "Name"));
            Assert.Equal(3, registry.GetIntValue(RegistryHive.CurrentUser, subkey, "Count"));
            // DoesValueMatch compares the kind as well as the value, so the stored DWORD 3 matches
            // DWord 3 but not the string "3".
            Assert.True(registry.DoesValueMatch(RegistryHive.CurrentUser, subkey, "Count", RegistryValueKind.DWord, 3));
            Assert.False(registry.DoesValueMatch(RegistryHive.CurrentUser, subkey, "Count", RegistryValueKind.String, "3"));
            // Reading a DWORD value as a string throws InvalidCastException instead of converting
            // it.
            Assert.Throws<InvalidCastException>(() => registry.GetStringValue(RegistryHive.CurrentUser, subkey, "Count"));

            registry.DeleteValue(RegistryHive.CurrentUser, subkey, "Name");
            // The out parameter is discarded; only whether the value exists is checked after the
            // delete.
            Assert.False(registry.DoesValueExist(RegistryHive.CurrentUser, subkey, "Name", out _));
            registry.DeleteKey(RegistryHive.CurrentUser, subkey);
            Assert.False(registry.DoesKeyExist(RegistryHive.CurrentUser, subkey));
        }

        [Fact]
        public void MaskController_KeepsTheUnmaskedPartsForComparisonAndHidesTheOthers()
        {
            // Each X hides a part and each O keeps one. For 26.20.100.7262, the comparison keeps
            // 100 and 7262 as ints, and the display shows the hidden parts as lowercase x.
            Assert.Equal(new[] { 100, 7262 }, MaskController.ApplyComparisonMask("26.20.100.7262", "X.X.O.O", Global.Logging));
            Assert.Equal("x.x.100.7262", MaskController.ApplyDisplayMask("26.20.100.7262", "X.X.O.O", Global.Logging));
        }

        [Fact]
        public void MaskController_WithoutAMaskComparesAllPartsAndRefusesABadMask()
        {
            // Without a mask every part counts, so Version 1.2.3 yields 1, 2, 3. A Version object
            // is accepted as well as a string.
            Assert.Equal(new[] { 1, 2, 3 }, MaskController.ApplyComparisonMask(new Version(1, 2, 3), null, Global.Logging));
            // The mask OO.X is refused: the comparison gets no parts at all, and the display
            // returns the version unmasked.
            Assert.Empty(MaskController.ApplyComparisonMask("1.2.3", "OO.X", Global.Logging));
            Assert.Equal("1.2.3", MaskController.ApplyDisplayMask("1.2.3", "OO.X", Global.Logging));
        }

        [Fact]
        public void FileSystemSafetyController_JudgesSafeFileSymbolicLinkAndMissingPath()
        {
            var safety = new FileSystemSafetyController(new FileSystemController());
            var file = Path.Combine(_dir, "safe.txt");
            var link = Path.Combine(_dir, "link.txt");
            File.WriteAllText(file, "x");
            // ln -s makes a symbolic link to the file. The test waits for the process to exit
            // before checking, and it needs ln on the path.
            Process.Start("ln", $"-s \"{file}\" \"{link}\"").WaitForExit();

            Assert.Equal(PathSafetyEnum.SafeFile, safety.IsFileSafe(file));
            Assert.Equal(PathSafetyEnum.FileSymbolicLink, safety.IsFileSafe(link));
            // A path in a folder that doesn't exist yet is still judged SafeFile.
            Assert.Equal(PathSafetyEnum.SafeFile, safety.IsFileSafe(Path.Combine(_dir, "missing", "new.txt")));
            Assert.Equal(PathSafetyEnum.SafeDirectory, safety.IsDirectorySafe(_dir));
            // A regular file given as a directory is judged DirectoryIsFile rather than safe.
            Assert.Equal(PathSafetyEnum.DirectoryIsFile, safety.IsDirectorySafe(file));
        }

        [Fact]
        public void FileSystemSafetyController_RefusesHardLinksAndDeletesOnlySafeFiles()
        {
            var safety = new FileSystemSafetyController(new FileSystemController());
            var file = Path.Combine(_dir, "data.txt");
            var hardLink = Path.Combine(_dir, "hard.txt");
            File.WriteAllText(file, "x");
            // Without -s, ln makes a hard link, so data.txt and hard.txt are two names for one
            // file.
            Process.Start("ln", $"\"{file}\" \"{hardLink}\"").WaitForExit();

            // The original name is judged FileHardLink as well, since the file now has a second
            // name.
            Assert.Equal(PathSafetyEnum.FileHardLink, safety.IsFileSafe(file));
            // SafeFileDelete refuses the linked file, returns false and leaves it in place.
            Assert.False(safety.SafeFileDelete(hardLink));
            Assert.True(File.Exists(hardLink));
            // Once the second name is removed the file has a single name again, and SafeFileDelete
            // deletes it.
            File.Delete(hardLink);
            Assert.True(safety.SafeFileDelete(file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DownloadController_DownloadsJsonAndAsksAgainOnlyIfModified()
        {
            // Serve writes version.json into _dir/web and serves that folder. The using blocks
            // dispose the downloader, then the server.
            using (var server = Serve("version.json", "{\"version\":\"1.0\"}"))
            using (var download = new DownloadController())
            {
                var uri = new Uri(server.Prefix + "version.json");
                Assert.Equal("{\"version\":\"1.0\"}", download.DownloadJson(uri).Result);

                // Not modified since (the same time stamp): the server answers 304 and the cached text comes back.
                string file = Path.Combine(_dir, "web", "version.json");
                // The old time stamp is restored after the rewrite, so the content changes while
                // the modification time stays the same. The 1.0 answer shows the text came from
                // the cache, since a fresh download would return 2.0.
                DateTime stamp = File.GetLastWriteTimeUtc(file);
                File.WriteAllText(file, "{\"version\":\"2.0\"}");
                File.SetLastWriteTimeUtc(file, stamp);
                Assert.Equal("{\"version\":\"1.0\"}", download.DownloadJson(uri).Result);
            }
        }

        [Fact]
        public void DownloadController_DownloadsToFileWithSizeAndHash()
        {
            var content = "installer bytes";
            using (var server = Serve("installer.exe", content))
            using (var download = new DownloadController())
            {
                var file = Path.Combine(_dir, "installer.exe");
                // The size is the 15 characters of the ASCII content and the hash is its lowercase
                // SHA-256. Wait blocks on the returned task.
                download.DownloadToFile(new Uri(server.Prefix + "installer.exe"), file, content.Length, Sha256(content), CancellationToken.None).Wait();
                Assert.Equal(content, File.ReadAllText(file));
            }
        }

        [Fact]
        public void DownloadController_RefusesAWrongHashOrSize()
        {
            var content = "installer bytes";
            using (var server = Serve("installer.exe", content))
            using (var download = new DownloadController())
            {
                var file = Path.Combine(_dir, "installer.exe");
                var uri = new Uri(server.Prefix + "installer.exe");

                // Wait wraps the failure in an AggregateException, so the message is read from
                // InnerException. A wrong hash leaves no file behind.
                var wrongHash = Assert.Throws<AggregateException>(() => download.DownloadToFile(uri, file, content.Length, Sha256("other"), CancellationToken.None).Wait());
                Assert.Contains("Hashes don't match", wrongHash.InnerException.Message);
                Assert.False(File.Exists(file));

                // A size of 3 against the 15 bytes served fails with the size message.
                var wrongSize = Assert.Throws<AggregateException>(() => download.DownloadToFile(uri, file, 3, Sha256(content), CancellationToken.None).Wait());
                Assert.Contains("Sizes don't match", wrongSize.InnerException.Message);
            }
        }

        [Fact]
        public void TelemetryController_WritesEventsToTheTelemetryFile()
        {
            var folder = Path.Combine(_dir, "Telemetry");
            Directory.CreateDirectory(folder);
            // FileSystemTelemetry writes into the given folder, and its file names carry the
            // version that the search pattern below matches.
            var telemetry = new TelemetryController(new FileSystemTelemetry(folder, "1.2.3"), "1.2.3");

            telemetry.RecordException(new InvalidOperationException("no session"), GetType());

            // The text is polled for rather than read once, so an event written a little later
            // still passes within the wait.
            var written = WaitForText(folder, "*-1.2.3-Telemetry*.log", "InvalidOperationException");
            Assert.Contains("\"Event\":\"Exception\"", written);
            Assert.Contains("\"Version\":\"1.2.3\"", written);
        }

        [Fact]
        public void TelemetryController_RecordsSessionEventsThroughTheTelemetrySdk()
        {
            var telemetry = new TelemetryController(new FileSystemTelemetry(_dir, "1.2.3"), "1.2.3");
            var id = Guid.NewGuid();
            // Initialize returns a task of bool. The events file is then found under
            // _dir/DSA/<id>, with the GUID in D format.
            Assert.True(telemetry.Initialize(id, _dir, "DSA", "1.2.3").Result);

            var session = telemetry.BeginSession(TelemetrySessionName.Scan);
            Assert.True(telemetry.RecordEvent(session, TelemetryEvent.ScanFailed, TelemetryEventDetail.ReasonCode,
                new TelemetryScanFailureKind(TelemetryScanFailureKindEnum.ErrorPopulatingSystemInventory)));
            telemetry.EndSession(session);
            // After EndSession, the session accepts no more events and RecordEvent returns false.
            Assert.False(telemetry.RecordEvent(session, TelemetryEvent.ScanFailed));

            var events = File.ReadAllText(Path.Combine(_dir, "DSA", id.ToString("D"), "telemetry", "events.log"));
            Assert.Contains("\tScan", events);
            // One ScanFailed event is logged as tab-separated fields: count=1, sum=0, and the
            // ReasonCode detail named by its enum value.
            Assert.Contains("ScanFailed\tcount=1\tsum=0\tReasonCode=ErrorPopulatingSystemInventory", events);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as lowercase hex, two characters per byte via the
        /// x2 format, 64 characters in all.
        /// </summary>
        private static string Sha256(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Checks every file matching the pattern up to 50 times, 100 ms apart, about 5 seconds in
        /// all. It returns the first content that contains the text, or an empty string on timeout
        /// so the caller's Contains assertions fail.
        /// </summary>
        private static string WaitForText(string folder, string pattern, string text)
        {
            for (var attempt = 0; attempt < 50; attempt++)
            {
                foreach (var file in Directory.GetFiles(folder, pattern))
                {
                    // FileShare.ReadWrite allows the file to be opened while a writer still holds
                    // it open.
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        var content = reader.ReadToEnd();
                        if (content.Contains(text))
                        {
                            return content;
                        }
                    }
                }
                Thread.Sleep(100);
            }
            return string.Empty;
        }

        /// <summary>
        /// The web-server stand-in, serving one file with the given content on a free loopback port.
        /// </summary>
        private WebServer Serve(string name, string content)
        {
            // All served files share _dir/web, which the JSON test edits directly by that path.
            // The port comes from the same FreePort helper that BelleZoTests uses.
            string folder = Path.Combine(_dir, "web");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), content);
            return new WebServer(BelleZoTests.FreePort(), folder);
        }
    }
}
