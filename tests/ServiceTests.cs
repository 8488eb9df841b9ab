using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using DSACommunicationServiceProxy;
using DownloadState = BelleZo.Models.DownloadState;
using InstallationStatus = BelleZo.Models.InstallationStatus;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DSA service's jobs, each against one DSAService.exe that the fixture starts (with its own ProgramData and
    /// Mono registry) over the web server stand-in's catalogue: a driver for this computer's Intel PCI device (101,
    /// whose installer is WindowsRegistry.exe) and a newer version of an installed program (102, whose payload
    /// trickles in so that its download can be cancelled).
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceTests.Service>
    {
        private readonly Service _service;

        public ServiceTests(Service service)
        {
            _service = service;
        }

        [Fact]
        public void Ping_AnswersAsTheBridgeExpects()
        {
            Assert.Equal(200, (int)_service.Get("ping")["id"]);
        }

        [Fact]
        public void Scan_ReturnsTheCataloguesUpdatesForThisComputer()
        {
            var results = _service.Get("detect/getproductsanddownloads?language=en&country=us");

            Assert.Equal(new[] { 101, 102 }, results["AvailableUpdates"].Select(u => (int)u["Id"]).OrderBy(id => id));
            var tool = results["IntelSoftware"].Single();
            Assert.Equal("1.0.0.0", (string)tool["Version"]);
            Assert.Equal(102, (int)tool["UpdateIds"].Single());
        }

        [Fact]
        public void Download_IsStartedAndItsProgressRead_ASecondIsCancelled()
        {
            _service.Download(101);
            Assert.Equal(_service.Payload, File.ReadAllBytes(Path.Combine(_service.DownloadFolder, "chipset.exe")));

            _service.StartDownload(102);
            _service.WaitForStatus("download/progress", "Downloads", 102, (int)DownloadState.Downloading);
            _service.Post("download/cancel", "{\"id\":102}");
            _service.WaitForStatus("download/progress", "Downloads", 102, (int)DownloadState.Cancelled);
        }

        [Fact]
        public void Install_IsStartedThroughTheHelperAndItsProgressRead()
        {
            _service.Download(101);
            File.Delete(_service.BiosValues);

            _service.PostOnceTaken("install", "{\"ids\":[101],\"mode\":0}");
            _service.WaitForStatus("install/progress", "Installs", 101, (int)InstallationStatus.Success);
            Assert.True(Service.WaitFor(() => File.Exists(_service.BiosValues)), "the installer did not run");
            _service.Post("install/cancel", "{\"id\":101}"); // too late for this one, but answered
            _service.WaitForStatus("install/progress", "Installs", 101, (int)InstallationStatus.Success);
        }

        [Fact]
        public void Settings_AreReadAndOneIsSet_ABadNameIsRefused()
        {
            Assert.Equal("Daily", Setting("NotificationFrequency"));

            Assert.True((bool)_service.Get("settings/setsetting?settingname=NotificationFrequency&settingvalue=Weekly")["Success"]);
            Assert.Equal("Weekly", Setting("NotificationFrequency"));

            Assert.True((bool)_service.Get("settings/setsetting?settingname=LanguageSetting&settingvalue=De")["Success"]);
            Assert.Equal("De", Setting("LanguageSetting"));
            _service.Get("settings/setsetting?settingname=LanguageSetting&settingvalue=SystemDefault");

            var refused = _service.Get("settings/setsetting?settingname=NoSuchSetting&settingvalue=1");
            Assert.False((bool)refused["Success"]);
            Assert.Equal(1, (int)refused["ErrorCode"]);
        }

        [Fact]
        public void SelfUpdateCheck_ComparesTheInstalledVersionWithVersionJson()
        {
            var result = _service.Get("selfupdate/update");

            Assert.False((bool)result["IsLatest"]);
            Assert.Equal("0.0.0.0", (string)result["InstalledVersion"]);
        }

        [Fact]
        public void External_ScansAndDownloadsOverWcf()
        {
            Service.OnOwnThread(() =>
            {
                var factory = new ChannelFactory<DSAExternalServiceProxy.IExternal>(ServiceEndpoints.CreateBinding(), ServiceEndpoints.ExternalAddress);
                var external = factory.CreateChannel();
                try
                {
                    var detection = external.GetProductsAndDownloads("en", "us");
                    Assert.True(detection.Success);
                    Assert.Contains(detection.Devices, d => d.UpdatedDriver.Id == 101 && d.UpdatedDriver.IsUpdate);

                    external.StartDownload(detection.SessionId, new uint[] { 101 });
                    Assert.True(Service.WaitFor(() => external.DownloadProgress(detection.SessionId).Any(s => s.Id == 101 && s.Status == (int)DownloadState.Downloaded)));
                }
                finally
                {
                    factory.Close();
                }
            });
        }

        [Fact]
        public void InstallDetail_IsGivenToTheProxyAndTheHelper()
        {
            _service.Get("detect/getproductsanddownloads");
            Service.OnOwnThread(() =>
            {
                using (var client = new DsaClient(ServiceEndpoints.CreateBinding(), ServiceEndpoints.DsaAddress))
                {
                    var detail = client.GetInstallDetail(101);
                    Assert.Equal("chipset.exe", detail.FileName);
                    Assert.Equal(_service.Payload.Length, detail.FileSize);
                    Assert.Equal(_service.DownloadFolder, detail.DownloadDirectory);
                    Assert.Null(client.GetInstallDetail(999));
                }
            });

            // The helper returns Install.Start's -1 (no detail) * 10 + 1
            Assert.Equal(-9, (sbyte)_service.RunHelper("install", "999"));
        }

        [Fact]
        public void FolderDialogResult_ReachesTheServiceWithoutATray()
        {
            // No tray answers: the helper fails and tells the service
            Assert.Equal(-1, (sbyte)_service.RunHelper("openfolderdialog"));

            Assert.True(Service.WaitFor(() => _service.ReadLog().Contains("Folder dialog result: ErrorServiceHelper")));
        }

        private string Setting(string name)
        {
            return (string)((JArray)_service.Get("settings/getallsettings")).Single(s => (string)s["Name"] == name)["Value"];
        }

        /// <summary>
        /// The catalogue (web server stand-in), WindowsRegistry.exe and DSAService.exe, started once for the class.
        /// </summary>
        public sealed class Service : IDisposable
        {
            private static readonly string BinDirectory = Path.GetDirectoryName(typeof(Service).Assembly.Location);
            private const string ToolGuid = "{11111111-2222-3333-4444-555555555555}";

            private readonly string _dir = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
            private readonly Process _webServer;
            private readonly Process _service;
            private readonly TcpListener _slowServer = new TcpListener(IPAddress.Loopback, 0);
            private readonly string _restAddress;

            public Service()
            {
                string web = Path.Combine(_dir, "web");
                int webPort = BelleZoTests.FreePort();
                string slowPayload = $"http://127.0.0.1:{StartSlowServer()}/tool.exe";
                Payload = File.ReadAllBytes(Path.Combine(BinDirectory, "WindowsRegistry.exe"));
                DownloadFolder = Path.Combine(_dir, "downloads", "Intel Driver and Support Assistant");
                BiosValues = Path.Combine(_dir, "registry", "LocalMachine", "hardware", "description", "system", "bios", "values.xml");
                string intelDevice = Directory.GetDirectories("/sys/bus/pci/devices").Where(d => File.ReadAllText(Path.Combine(d, "vendor")).Trim() == "0x8086")
                    .Select(d => "PCI\\\\VEN_8086&DEV_" + File.ReadAllText(Path.Combine(d, "device")).Trim().Substring(2).ToUpperInvariant()).First();
                string[] kernel = File.ReadAllText("/proc/sys/kernel/osrelease").Split('.');

                Write(web, "config/version-dev.json", "{\"LatestVersion\":\"24.1\",\"DownloadUrl\":\"https://downloadmirror.example/dsa/Installer.exe\",\"DownloadSize\":1234,\"DownloadHash\":\"ab12\",\"ReleaseDate\":\"2024-03-05T00:00:00\"}");
                Write(web, "config/os-list-dev.json", $"[{{\"Id\":88002,\"Name\":\"Test OS\",\"Version\":\"{kernel[0]}.{kernel[1]}\",\"Is64Bit\":true,\"IsServer\":false}}]");
                Directory.CreateDirectory(Path.Combine(web, "payload"));
                File.WriteAllBytes(Path.Combine(web, "payload", "chipset.exe"), Payload);
                Write(web, "api/dsa/records.json", "[" +
                    Record(101, "Intel Chipset Device Software", "10.1.2.3", $"http://127.0.0.1:{webPort}/payload/chipset.exe", BelleZoTests.Sha1(Payload), Payload.Length, $"\"Category\":4,\"DetectionType\":0,\"DetectionValues\":[\"{intelDevice}\"]") + "," +
                    Record(102, "Intel Tool", "2.0.0.0", slowPayload, "00", 100000, $"\"Category\":14,\"DetectionType\":1,\"DetectionValues\":[\"{ToolGuid}\"],\"Version\":\"2.0.0.0\"") + "]");
                Write(_dir, "registry/LocalMachine/software/intel/dsa/values.xml", Values(("DataSourceDirectory", $"http://127.0.0.1:{webPort}/config/"), ("DownloadsDirectory", Path.Combine(_dir, "downloads"))));
                Write(_dir, $"registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/{ToolGuid}/values.xml", Values(("DisplayName", "Intel Tool"), ("DisplayVersion", "1.0.0.0")));
                Directory.CreateDirectory(Path.Combine(_dir, "downloads"));

                using (var registry = Process.Start(StartInfo("WindowsRegistry.exe")))
                {
                    registry.WaitForExit();
                }
                _webServer = Process.Start(StartInfo("DsaWebServer.exe", webPort.ToString(), web));
                _webServer.StandardOutput.ReadLine();
                _service = Process.Start(StartInfo("DSAService.exe"));
                string serving = _service.StandardOutput.ReadLine();
                Assert.StartsWith("DSAService serving http://127.0.0.1:2838", serving);
                _restAddress = serving.Split(' ', ',')[2] + "v1.0/";
                Task.Run(() => _service.StandardOutput.ReadToEnd());
                Task.Run(() => _webServer.StandardOutput.ReadToEnd());
            }

            public byte[] Payload { get; }

            public string DownloadFolder { get; }

            public string BiosValues { get; }

            public void Dispose()
            {
                // SIGTERM: the service shuts the session down and stops
                Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
                bool stopped = _service.WaitForExit(60000);
                if (!stopped)
                {
                    _service.Kill();
                }
                _webServer.Kill();
                _slowServer.Stop();
                string log = ReadLog();
                Directory.Delete(_dir, true);
                Assert.True(stopped && log.Contains("Stopped"), "the service did not stop");
            }

            public JToken Get(string method)
            {
                using (var client = new WebClient())
                {
                    return JToken.Parse(client.DownloadString(_restAddress + method));
                }
            }

            public void Post(string method, string body)
            {
                using (var client = new WebClient())
                {
                    client.UploadString(_restAddress + method, body);
                }
            }

            /// <summary>
            /// Scans, downloads an update over REST and waits until it is downloaded.
            /// </summary>
            public void Download(int id)
            {
                Get("detect/getproductsanddownloads");
                StartDownload(id);
                WaitForStatus("download/progress", "Downloads", id, (int)DownloadState.Downloaded);
            }

            public void StartDownload(int id)
            {
                PostOnceTaken("download", $"{{\"ids\":[{id}]}}");
            }

            /// <summary>
            /// Posts once the service takes it: it refuses a download while the session is still downloading, and an
            /// install until the session turns Ready, a moment after the progress reads Downloaded.
            /// </summary>
            public void PostOnceTaken(string method, string body)
            {
                Assert.True(WaitFor(() =>
                {
                    try
                    {
                        Post(method, body);
                        return true;
                    }
                    catch (WebException)
                    {
                        return false;
                    }
                }));
            }

            public void WaitForStatus(string method, string list, int id, int status)
            {
                Assert.True(WaitFor(() => Get(method)[list].Any(s => (int)s["Id"] == id && (int)s["Status"] == status)), $"{id} never reached {status}: {Get(method)}");
            }

            public int RunHelper(params string[] args)
            {
                using (var helper = Process.Start(StartInfo("DSAServiceHelper.exe", args)))
                {
                    helper.WaitForExit();
                    return helper.ExitCode;
                }
            }

            public string ReadLog()
            {
                return string.Concat(Directory.GetFiles(Path.Combine(_dir, "Intel", "DSA", "Logs"), "DSAService2*.log").Select(log =>
                {
                    using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        return reader.ReadToEnd();
                    }
                }));
            }

            /// <summary>
            /// Runs WCF client calls on a thread of their own: Mono's WCF client leaves a completed TransactionScope
            /// as the thread's ambient transaction, which breaks later database connections on that thread.
            /// </summary>
            public static void OnOwnThread(Action action)
            {
                Exception failure = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                });
                thread.Start();
                thread.Join();
                if (failure != null)
                {
                    throw new AggregateException(failure);
                }
            }

            public static bool WaitFor(Func<bool> condition)
            {
                for (int i = 0; i < 150; i++)
                {
                    if (condition())
                    {
                        return true;
                    }
                    Thread.Sleep(200);
                }
                return false;
            }

            private ProcessStartInfo StartInfo(string program, params string[] args)
            {
                var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(BinDirectory, program) }.Concat(args).Select(a => "\"" + a + "\"")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = program != "DSAServiceHelper.exe"
                };
                startInfo.EnvironmentVariables["ProgramData"] = _dir;
                startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
                startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_dir, "local");
                startInfo.EnvironmentVariables.Remove("DISPLAY");
                return startInfo;
            }

            /// <summary>
            /// A payload server that sends one byte every 100 ms of a 100000-byte file.
            /// </summary>
            private int StartSlowServer()
            {
                _slowServer.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        var client = _slowServer.AcceptTcpClient();
                        Task.Run(() =>
                        {
                            using (client)
                            {
                                var stream = client.GetStream();
                                stream.Read(new byte[4096], 0, 4096);
                                var headers = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n");
                                stream.Write(headers, 0, headers.Length);
                                for (int i = 0; i < 100000; i++)
                                {
                                    stream.WriteByte(0);
                                    Thread.Sleep(100);
                                }
                            }
                        });
                    }
                });
                return ((IPEndPoint)_slowServer.LocalEndpoint).Port;
            }

            private static string Record(int id, string name, string version, string url, string hash, int size, string component)
            {
                return $"{{\"Id\":{id},\"Name\":\"{name}\",\"Version\":\"{version}\",\"DisplayReleaseDate\":\"2024-02-01T00:00:00\",\"InstallOptions\":\"-s\"," +
                    $"\"Files\":[{{\"Url\":\"{url}\",\"Hash\":\"{hash}\",\"Size\":{size}}}],\"Components\":[{{{component}}}]}}";
            }

            /// <summary>
            /// A key's values as Mono's registry keeps them.
            /// </summary>
            private static string Values(params (string Name, string Value)[] values)
            {
                return "<values>" + string.Concat(values.Select(v => $"<value name=\"{v.Name}\" type=\"string\">{v.Value}</value>")) + "</values>";
            }

            private static void Write(string folder, string path, string content)
            {
                BelleZoTests.WriteFile(Path.Combine(folder, path), content);
            }
        }
    }
}
