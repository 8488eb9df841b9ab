using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BelleZo;
using BelleZo.Controllers;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Session;
using BelleZo.Models;
using DsaWebServer;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Microsoft.Win32;
using Xunit;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace Tests
{
    /// <summary>
    /// BelleZo's session through PersistentSession, as the service drives it: this machine's devices (the registry
    /// and device stand-ins) against download center records that the web server stand-in serves on 127.0.0.1.
    /// </summary>
    public class BelleZoSessionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bellezo-session-" + Guid.NewGuid().ToString("N"));
        private readonly string _data;
        private readonly string _downloads;
        private readonly WebServer _server;
        private readonly RegistryController _registry = RegistryController.GetInstance();
        private readonly SettingsController _settings = new SettingsController();
        private Device _device;
        /// <summary>
        /// 200000 bytes, more than the 50000 that ServeSlowly sends before it waits; (byte)(i * 7)
        /// keeps the low eight bits, so the pattern repeats every 256 bytes.
        /// </summary>
        private readonly byte[] _payload = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// The session is a single shared instance, so Dispose must shut it down or its background
        /// work and state carry into the next test.
        /// </summary>
        private readonly PersistentSession _session = PersistentSession.GetInstance();
        private bool _started;

        public BelleZoSessionTests()
        {
            WindowsRegistry.Program.Main(new string[0]);
            _data = Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName;
            _downloads = Directory.CreateDirectory(Path.Combine(_dir, "Downloads")).FullName;
            Directory.CreateDirectory(Path.Combine(_dir, "Logs"));
            // Port 0 is not used here: the server needs a known port for the DataSourceDirectory
            // setting set just after.
            _server = new WebServer(BelleZoTests.FreePort(), _data);
            // Settings are written to the registry before the session starts, since OnStart reads
            // them through _settings.
            SetSetting("DataSourceDirectory", _server.Prefix + "config/");
            SetSetting("DsaDirectory", _dir);
            SetSetting("DownloadsDirectory", _downloads);
            Global.Telemetry = new TelemetryController(new FileSystemTelemetry(_dir, "1.0"), "1.0");
            DsaApp.Settings = _settings;

            string[] kernel = File.ReadAllText("/proc/sys/kernel/osrelease").Split('.');
            // The session's internet check requests this file, so it must exist before any test
            // starts the session.
            WriteData("config/version-dev.json", "{\"LatestVersion\":\"24.1\",\"DownloadUrl\":\"https://downloadmirror.example/dsa/Installer.exe\",\"DownloadSize\":1234,\"DownloadHash\":\"ab12\",\"ReleaseDate\":\"2024-03-05T00:00:00\"}");
            // The OS entry's version is this machine's major.minor kernel version, e.g. 6.5, so
            // the session finds its OS in the list.
            WriteData("config/os-list-dev.json", $"[{{\"Id\":88002,\"Name\":\"This machine's OS\",\"Version\":\"{kernel[0]}.{kernel[1]}\",\"Is64Bit\":true,\"IsServer\":false}}]");
            WriteData("payload/chipset.exe", _payload);
            // Record reads _device, so this must be set before any test writes records.
            _device = new DeviceController(0).GetDevices().Result.First();
        }

        public void Dispose()
        {
            // OnShutdown is called only after OnStart; tests that shut down themselves clear the
            // flag.
            if (_started)
            {
                _session.OnShutdown();
            }
            Global.Telemetry = null;
            // Clearing this sends later device scans back to the real sysfs after
            // MadeUpDeviceWithDriver has pointed them elsewhere.
            Environment.SetEnvironmentVariable("DSACOREINTEROP_SYSFS", null);
            if (_registry.DoesKeyExist(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY))
            {
                _registry.DeleteKey(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            }
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void GetResults_ListsTheCatalogueUpdateOfThisMachinesIntelDevice()
        {
            WriteRecords(Record(101, "99.1.2.3", _server.Prefix + "payload/chipset.exe", _payload));

            UiData results = Start();

            var update = results.Updates.Single();
            Assert.Equal(101, update.Id);
            Assert.Equal("99.1.2.3", update.Version);
            var component = results.DeviceComponents.Single(c => c.UpdateId == 101);
            Assert.Equal(UpdateStatus.NeedsUpdate, component.UpdateStatus);
            Assert.Contains(component.Attributes, a => a.Value == _device.DeviceId);
        }

        [Fact]
        public void GetResults_ListsACatalogueVersionOnlyWhenItIsNewerThanTheDevicesDriver()
        {
            _device = MadeUpDeviceWithDriver("lpc_ich", "10.1.18.0");
            WriteRecords(Record(101, "10.1.17.0", _server.Prefix + "payload/chipset.exe", _payload));

            Assert.Empty(Start().Updates);

            WriteRecords(Record(102, "10.1.19.0", _server.Prefix + "payload/chipset.exe", _payload));
            // A refresh rescans and reads the records file again, so only the record written last
            // appears.
            Assert.Equal(new[] { 102 }, _session.GetResultsRefresh(UserLanguage.En, _settings).Updates.Select(u => u.Id));
        }

        [Fact]
        public void GetResultsRefreshAndAfterInstall_ScanAgain()
        {
            WriteRecords(Record(101, "99.1", _server.Prefix + "payload/chipset.exe", _payload));
            Start();

            WriteRecords(Record(102, "99.2", _server.Prefix + "payload/chipset.exe", _payload));
            // Each write replaces the records file, so each rescan lists only the newest record.
            Assert.Equal(new[] { 102 }, _session.GetResultsRefresh(UserLanguage.En, _settings).Updates.Select(u => u.Id));

            WriteRecords(Record(103, "99.3", _server.Prefix + "payload/chipset.exe", _payload));
            Assert.Equal(new[] { 103 }, _session.GetResultsAfterInstall(UserLanguage.En, _settings).Updates.Select(u => u.Id));
        }

        [Fact]
        public void StartDownloads_PutsTheFilesInTheDownloadFolderWithProgressAndCancelStopsOne()
        {
            var slow = new TcpListener(IPAddress.Loopback, 0);
            slow.Start();
            var release = new ManualResetEvent(false);
            // The slow server runs on its own thread, because AcceptTcpClient and the wait on
            // release both block.
            var serving = Task.Run(() => ServeSlowly(slow, _payload, release));
            WriteRecords(Record(101, "99.1", _server.Prefix + "payload/chipset.exe", _payload));
            Start();

            _session.StartDownloads(new uint[] { 101 }).Wait();
            Assert.True(ServiceTests.Service.WaitFor(() => Download(101).Status == DownloadState.Downloaded));
            Assert.Equal(_payload.Length, Download(101).BytesDownloaded);
            string folder = Path.Combine(_downloads, SessionController.DOWNLOAD_DIRECTORY_SUBFOLDER);
            Assert.True(ServiceTests.Service.WaitFor(() => File.Exists(Path.Combine(folder, "chipset.exe"))));
            Assert.Equal(_payload, File.ReadAllBytes(Path.Combine(folder, "chipset.exe")));

            // A refresh is needed so that the session knows record 102 before it is asked to
            // download it.
            WriteRecords(Record(102, "99.2", $"http://127.0.0.1:{((IPEndPoint)slow.LocalEndpoint).Port}/slow.exe", _payload));
            _session.GetResultsRefresh(UserLanguage.En, _settings);
            _session.StartDownloads(new uint[] { 102 }).Wait();
            Assert.True(ServiceTests.Service.WaitFor(() => Download(102).BytesDownloaded > 0));
            _session.CancelDownload(102);
            // The slow server is released only after the cancel, so the download is still open
            // when the cancel arrives.
            release.Set();
            Assert.True(ServiceTests.Service.WaitFor(() => Download(102).Status == DownloadState.Cancelled));
            Assert.False(File.Exists(Path.Combine(folder, "slow.exe")));
            slow.Stop();
            // Stopping the listener before waiting lets the serving task end even if it never
            // accepted a connection.
            serving.Wait();
        }

        [Fact]
        public void StartInstalls_StartsTheHelperAndGetInstallDetailGivesItsInstallCommand()
        {
            WriteRecords(Record(101, "99.1", _server.Prefix + "payload/chipset.exe", _payload));
            Start();
            _session.StartDownloads(new uint[] { 101 }).Wait();
            Assert.True(ServiceTests.Service.WaitFor(() => Download(101).Status == DownloadState.Downloaded));

            // The progress reads Downloaded a moment before the session turns Ready for installs.
            bool started = false;
            // Once an attempt succeeds, started short-circuits the ||, so the install is never
            // started twice.
            Assert.True(ServiceTests.Service.WaitFor(() => started || (started = TryStartInstall(101))));
            var detail = _session.GetInstallDetail(101);

            Assert.Equal(Path.Combine(_downloads, SessionController.DOWNLOAD_DIRECTORY_SUBFOLDER), detail.DownloadDirectory);
            Assert.Equal("chipset.exe", detail.FileName);
            Assert.Equal("-s", detail.InstallOptions);
            Assert.Equal(BelleZoTests.Sha1(_payload), detail.FileHash);
            Assert.Equal(_device.HardwareIds[0], detail.FirstHardwareId);
            Assert.Contains(101, ((IEnumerable<InstallStatus>)_session.GetInstallProgress()["Installs"]).Select(s => s.Id));
            // An ID with no update gives null rather than throwing.
            Assert.Null(_session.GetInstallDetail(999));
        }

        [Fact]
        public void OnShutdown_SavesTheSessionAndOnStartLoadsItAgain()
        {
            WriteRecords(Record(101, "99.1", _server.Prefix + "payload/chipset.exe", _payload));
            Start();
            _session.OnShutdown();
            _started = false;
            Assert.True(File.Exists(Path.Combine(_dir, "Logs", "session.xml")));

            // With no records left on the server, update 101 can only come from the saved
            // session.xml.
            WriteRecords();
            _session.OnStart(_settings, new Version(24, 1), Global.Localization, Global.Logging, 0).Wait();
            _started = true;

            Assert.Equal(new[] { 101 }, _session.GetResults(UserLanguage.En, _settings).Updates.Select(u => u.Id));
        }

        [Fact]
        public void OnShutdown_StopsTheBackgroundUpdates()
        {
            WriteRecords(Record(101, "99.1", _server.Prefix + "payload/chipset.exe", _payload));
            Start();
            // Counted over 2.5 seconds, which must be long enough to see at least one check while
            // the session runs.
            Assert.True(CountVersionChecks(2500) > 0);

            _session.OnShutdown();
            _started = false;

            // Any check in the same span after shutdown shows that the background work is still
            // running.
            Assert.Equal(0, CountVersionChecks(2500));
        }

        private UiData Start()
        {
            _session.OnStart(_settings, new Version(24, 1), Global.Localization, Global.Logging, 0).Wait();
            _started = true;
            return _session.GetResults(UserLanguage.En, _settings);
        }

        /// <summary>
        /// Points the device stand-in at a made-up sysfs tree that holds one Intel PCI device bound to the driver of the
        /// given module version, and returns that device as the scan gives it.
        /// </summary>
        private Device MadeUpDeviceWithDriver(string driver, string version)
        {
            // The slot folder name is the last part of the DeviceId the scan builds.
            string sysfs = Path.Combine(_dir, "sys"), folder = Path.Combine(sysfs, "bus", "pci", "devices", "0000:00:1f.0");
            var files = new[] { "vendor=0x8086", "device=0xa3c8", "subsystem_vendor=0x8086", "subsystem_device=0x7270", "revision=0x00", "class=0x060100", "uevent=DRIVER=" + driver };
            foreach (string file in files)
            {
                // Each "name=value" entry becomes a file called name that holds value and a
                // newline, as sysfs files do.
                BelleZoTests.WriteFile(Path.Combine(folder, file.Substring(0, file.IndexOf('='))), file.Substring(file.IndexOf('=') + 1) + "\n");
            }
            // The module version is the installed driver version that catalogue versions are
            // compared against.
            BelleZoTests.WriteFile(Path.Combine(sysfs, "module", driver, "version"), version + "\n");
            Environment.SetEnvironmentVariable("DSACOREINTEROP_SYSFS", sysfs);
            return new DeviceController(0).GetDevices().Result.Single();
        }

        private DownloadStatus Download(int id)
        {
            return ((IEnumerable<DownloadStatus>)_session.GetDownloadProgress()["Downloads"]).Single(d => d.Id == id);
        }

        /// <summary>
        /// Counts the session's checks for the internet (a HEAD request of version-dev.json, which the web server
        /// stand-in writes to the console) within the given time.
        /// </summary>
        private static int CountVersionChecks(int milliseconds)
        {
            var console = Console.Out;
            var output = new StringWriter();
            // The server writes from its own threads, so the writer is synchronized; the original
            // is restored before the count.
            Console.SetOut(TextWriter.Synchronized(output));
            Thread.Sleep(milliseconds);
            Console.SetOut(console);
            return output.ToString().Split('\n').Count(l => l.StartsWith("HEAD /config/version-dev.json"));
        }

        /// <summary>
        /// Answers one request with the first part of the payload, and the rest once released.
        /// </summary>
        private static void ServeSlowly(TcpListener listener, byte[] payload, ManualResetEvent release)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var request = new StringBuilder();
                var buffer = new byte[4096];
                // Reads until the blank line that ends the request headers; any body is ignored.
                while (!request.ToString().Contains("\r\n\r\n"))
                {
                    request.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                }
                // Content-Length announces the whole payload, so the client stays waiting after
                // the first 50000 bytes.
                byte[] headers = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {payload.Length}\r\n\r\n");
                stream.Write(headers, 0, headers.Length);
                stream.Write(payload, 0, 50000);
                // The 30-second bound keeps this thread from hanging if the test fails before Set.
                release.WaitOne(TimeSpan.FromSeconds(30));
                try
                {
                    // After a cancel the client may have closed the connection, and the
                    // IOException that causes is expected.
                    stream.Write(payload, 50000, payload.Length - 50000);
                }
                catch (IOException)
                {
                }
            }
        }

        private bool TryStartInstall(uint id)
        {
            try
            {
                // Wait wraps the session's exception in an AggregateException while the session is
                // not yet Ready for installs.
                _session.StartInstalls(new[] { id }).Wait();
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        private string Record(int id, string version, string url, byte[] payload)
        {
            return $"{{\"Id\":{id},\"Name\":\"Intel Chipset Device Software\",\"Version\":\"{version}\",\"DisplayReleaseDate\":\"2024-02-01T00:00:00\",\"InstallOptions\":\"-s\"," +
                   $"\"Files\":[{{\"Url\":\"{url}\",\"Hash\":\"{BelleZoTests.Sha1(payload)}\",\"Size\":{payload.Length}}}]," +
                   $"\"Components\":[{{\"Category\":4,\"DetectionType\":0,\"DetectionValues\":[\"{_device.HardwareIdsForComparison[0].Replace("\\", "\\\\")}\"]}}]}}";
        }

        private void WriteRecords(params string[] records)
        {
            WriteData("api/dsa/records.json", "[" + string.Join(",", records) + "]");
        }

        private void SetSetting(string name, string value)
        {
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            _registry.SetStringValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, name, value);
        }

        private void WriteData(string path, object content)
        {
            BelleZoTests.WriteFile(Path.Combine(_data, path), content);
        }
    }
}
