using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using BelleZo.Controllers;
using BelleZo.Controllers.Network;
using BelleZo.Helpers;
using BelleZo.Models;
using DsaWebServer;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Microsoft.Win32;
using Xunit;
using SelfUpdateVersion = BelleZo.Controllers.SelfUpdate.DsaVersionController;

namespace Tests
{
    /// <summary>
    /// BelleZo's configuration, self-update check and downloads, against the web server stand-in on 127.0.0.1,
    /// which the DataSourceDirectory setting points at.
    /// </summary>
    public class BelleZoTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bellezo-" + Guid.NewGuid().ToString("N"));
        private readonly string _data;
        private readonly string _downloads;
        private readonly WebServer _server;
        private readonly RegistryController _registry = RegistryController.GetInstance();

        public BelleZoTests()
        {
            _data = Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName;
            _downloads = Directory.CreateDirectory(Path.Combine(_dir, "downloads")).FullName;
            _server = new WebServer(FreePort(), _data);
            SetSetting("DataSourceDirectory", _server.Prefix + "config/");
            SetSetting("DownloadsDirectory", _downloads);
            Global.Telemetry = new TelemetryController(new FileSystemTelemetry(_dir, "1.0"), "1.0");
        }

        public void Dispose()
        {
            Global.Telemetry = null;
            _registry.DeleteKey(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SelfUpdateCheck_ComparesTheInstalledVersionWithVersionJson()
        {
            var settings = new SettingsReadController();
            var installed = new Version(23, 4, 39, 9);

            WriteData("config/version-dev.json", VersionJson("23.4.39.9"));
            var latest = new ConfigurationController(settings).GetVersion();
            Assert.Equal(installed, latest.VersionNumber);
            Assert.True(SelfUpdateVersion.IsUpToDate(latest.VersionNumber, installed, settings));
            Assert.True(NetworkHelpers.IsInternetAvailable());

            WriteData("config/version-dev.json", VersionJson("24.1.10.6"));
            latest = new ConfigurationController(settings).GetVersion();
            Assert.Equal("https://downloadmirror.example/dsa/Installer.exe", latest.DownloadUrl);
            Assert.False(SelfUpdateVersion.IsUpToDate(latest.VersionNumber, installed, settings));
        }

        [Fact]
        public void SelfUpdateCheck_RefusesAnIncompleteVersionJsonAndHonoursTheDisableSetting()
        {
            Assert.Throws<ArgumentNullException>(() => DsaVersionController.ParseVersionDetails("{\"LatestVersion\":\"24.1\",\"DownloadSize\":5,\"ReleaseDate\":\"2024-01-01\"}"));
            Assert.Throws<ArgumentOutOfRangeException>(() => DsaVersionController.ParseVersionDetails(VersionJson("24.1").Replace("\"DownloadSize\":1234", "\"DownloadSize\":0")));

            SetSetting("DisableAutoSelfUpdate", 1);
            Assert.True(SelfUpdateVersion.IsUpToDate(new Version(24, 1), new Version(23, 4), new SettingsReadController()));
        }

        [Fact]
        public void OperatingSystems_AreReadFromTheServerFromADataFolderAndFromTheFallback()
        {
            WriteData("config/os-list-dev.json", "[{\"Id\":88002,\"Name\":\"Windows® 10, 64-bit*\",\"Version\":\"10.0\",\"Is64Bit\":true,\"IsServer\":false}]");
            var fromServer = new ConfigurationController(new SettingsReadController()).GetOperatingSystems();
            Assert.Equal(new uint[] { 88002 }, fromServer.Select(os => os.Id));
            Assert.True(fromServer[0].Is64Bit);

            WriteData("folder/os-list.json", "[{\"Id\":88001,\"Name\":\"Windows® 10, 32-bit*\",\"Version\":\"10.0\",\"Is64Bit\":false,\"IsServer\":false}]");
            SetSetting("DataSourceDirectory", Path.Combine(_data, "folder"));
            Assert.Equal("Windows® 10, 32-bit*", new ConfigurationController(new SettingsReadController()).GetOperatingSystems().Single().Name);

            var fallback = new ConfigurationFallbackController().GetOperatingSystems();
            Assert.Contains(fallback, os => os.Id == 88002 && os.Version == "10.0" && os.Is64Bit && !os.IsServer);
        }

        [Fact]
        public void Download_ChecksSizeAndHashAndReportsProgress()
        {
            byte[] payload = Payload(300000);
            var progress = new List<long>();
            var download = StartDownload(7, payload, Sha1(payload), (controller, e) => progress.Add(e.BytesReceived));

            Assert.Equal(DownloadState.Downloaded, download.Status);
            Assert.Equal(payload, File.ReadAllBytes(Path.Combine(_downloads, "driver-7.zip")));
            Assert.Equal(payload.Length, progress.Last());
            Assert.True(progress.Count > 2);
        }

        [Fact]
        public void Download_RefusesAWrongHashOrHostAndCanBeCancelled()
        {
            byte[] payload = Payload(300000);
            var wrongHash = StartDownload(8, payload, Sha1(new byte[] { 1 }), null);
            Assert.Equal(DownloadState.Failed, wrongHash.Status);
            Assert.False(File.Exists(Path.Combine(_downloads, "driver-8.zip")));

            var cancelled = StartDownload(9, payload, Sha1(payload), (controller, e) =>
            {
                if (e.BytesReceived > 0)
                {
                    controller.StopDownload();
                }
            });
            Assert.Equal(DownloadState.Cancelled, cancelled.Status);
            Assert.False(File.Exists(Path.Combine(_downloads, "driver-9.zip")));

            SetSetting("DataSourceDirectory", "https://localhost/config/"); // the payload's server is no data source now
            Assert.Equal(DownloadState.Failed, StartDownload(10, payload, Sha1(payload), null).Status);
        }

        [Fact]
        public void DownloadCenter_AnswersTheRecordsOfAnOperatingSystemAndTheProductOfABoard()
        {
            WriteData("api/dsa/products.json", "{\"NUC8i7BEH\":4242}");
            WriteData("api/dsa/records.json", "[" +
                "{\"Id\":1,\"Name\":\"Graphics\",\"Files\":[{\"Url\":\"http://127.0.0.1/gfx.zip\",\"OperatingSystems\":[\"88002\"]}]}," +
                "{\"Id\":2,\"Name\":\"Wi-Fi 32-bit\",\"Files\":[{\"Url\":\"http://127.0.0.1/wifi.zip\",\"OperatingSystems\":[\"88001\"]}]}," +
                "{\"Id\":3,\"Name\":\"BIOS\",\"IntelSystemOnly\":true,\"BoardNumbers\":[\"4242\"],\"Files\":[{\"Url\":\"http://127.0.0.1/bios.zip\"}]}]");
            var source = new DownloadCenterSourceController(Intel.DSA.CommonCore.Enums.SourceEnvironment.Production);
            var english = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage.En;

            Assert.Equal(new[] { 1 }, source.GetRecords(88002, english).Result.Select(r => r.Id));
            Assert.Equal("Graphics", source.GetRecords(88002, english).Result[0].Name);
            uint? product = source.GetProductId("NUC8i7BEH").Result;
            Assert.Equal(4242u, product);
            Assert.Equal(new[] { 1, 3 }, source.GetIntelSystemRecords(product.Value, 88002, english).Result.Select(r => r.Id));
            Assert.Null(source.GetProductId("Z390 AORUS").Result);
        }

        private DownloadStoppedRestEventArgs StartDownload(int id, byte[] payload, string hash, Action<ThreadedDownloadController, DataReceivedEventArgs> onProgress)
        {
            WriteData($"payload/driver-{id}.zip", payload);
            var update = new UpdateDownload(new MutableUpdate
            {
                Id = id,
                FileName = $"driver-{id}.zip",
                DownloadUrl = $"{_server.Prefix}payload/driver-{id}.zip",
                Size = payload.Length,
                Hash = hash
            });
            var controller = new ThreadedDownloadController(update, Intel.DSA.CommonCore.Enums.SourceEnvironment.Production);
            DownloadStoppedRestEventArgs stopped = null;
            var done = new ManualResetEvent(false);
            controller.DownloadProgress += (sender, e) => onProgress?.Invoke(controller, e);
            controller.DownloadStopped += (sender, e) => { stopped = e; done.Set(); };
            controller.StartDownload(false);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return stopped;
        }

        private void SetSetting(string name, object value)
        {
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY);
            if (value is int number)
            {
                _registry.SetIntvalue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, name, number);
            }
            else
            {
                _registry.SetStringValue(RegistryHive.LocalMachine, SettingsSourceController.SETTINGS_SUBKEY, name, (string)value);
            }
        }

        private void WriteData(string path, object content)
        {
            WriteFile(Path.Combine(_data, path), content);
        }

        internal static void WriteFile(string file, object content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (content is byte[] bytes)
            {
                File.WriteAllBytes(file, bytes);
            }
            else
            {
                File.WriteAllText(file, (string)content);
            }
        }

        private static string VersionJson(string version)
        {
            return $"{{\"LatestVersion\":\"{version}\",\"DownloadUrl\":\"https://downloadmirror.example/dsa/Installer.exe\",\"DownloadSize\":1234,\"DownloadHash\":\"ab12\",\"ReleaseDate\":\"2024-03-05T00:00:00\"}}";
        }

        private static byte[] Payload(int size)
        {
            return Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
        }

        internal static string Sha1(byte[] bytes)
        {
            using (var sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
