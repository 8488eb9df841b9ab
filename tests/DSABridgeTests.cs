extern alias bridge;

using System.Collections.Generic;
using System.Linq;
using bridge::DSABridge.Managed;
using bridge::DSABridge.Managed.Models;
using Intel.DSA.CommonCore.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DSABridge.Managed, the client of the DSA service's REST API, with no service running.
    /// </summary>
    public class DSABridgeTests
    {
        [Fact]
        public void Session_WithNoServiceRunning_SaysTheServiceIsNotFound()
        {
            var session = new Session();

            // If the service is not found, available is left false.
            Assert.Equal(Result.ServiceNotFound, session.IsUpdateAvailable(1, out bool available, out var update, LanguageSetting.En));
            Assert.False(available);
            Assert.Equal(Result.ServiceNotFound, session.StartDownloadingUpdate(1));
            Assert.Equal(Result.ServiceNotFound, session.StartInstallingUpdate(1));
        }
    }

    /// <summary>
    /// DSABridge.Managed against the DSA service that the fixture starts (see <see cref="ServiceTests.Service"/>).
    /// </summary>
    public class DSABridgeServiceTests : IClassFixture<ServiceTests.Service>
    {
        [Fact]
        public void RestClient_FindsTheServicesPortByPing()
        {
            var client = new RestClient();

            // The client pings the configured ports, and the port that answers is the one its
            // request builder uses.
            Assert.Contains(client.ServicePort.Value, Config.HttpBindingPorts);
            Assert.Equal(client.ServicePort, client.RequestBuilder.Port);
        }

        [Fact]
        public void IsUpdateAvailable_AnswersFromTheScan()
        {
            var session = new Session();

            // 101 is in the service's scan, but 999 is not: the call still succeeds, with
            // available false.
            Assert.Equal(Result.Success, session.IsUpdateAvailable(101, out bool available, out var update, LanguageSetting.En));
            Assert.True(available);
            Assert.Equal("Intel Chipset Device Software", update.Name);
            Assert.Equal(Result.Success, session.IsUpdateAvailable(999, out available, out update, LanguageSetting.En));
            Assert.False(available);
        }

        [Fact]
        public void DownloadAndInstall_AreStartedAndTheirProgressRead()
        {
            var session = new Session();
            // The service downloads what its scan found
            session.IsUpdateAvailable(101, out bool available, out var update, LanguageSetting.En);

            Assert.Equal(Result.Success, session.StartDownloadingUpdate(101));
            // It starts as NotImplemented, so Success proves the polling loop set it.
            var result = Result.NotImplemented;
            bool complete = false;
            uint percent = 0;
            // WaitFor polls up to 150 times, 200 ms apart, about 30 s.
            Assert.True(ServiceTests.Service.WaitFor(() =>
            {
                result = session.CheckDownloadProgress(101, out complete, out percent);
                return complete;
            }));
            Assert.Equal(Result.Success, result);
            Assert.Equal(100u, percent);

            // The service takes the install once the session turns Ready, a moment after the progress reads Downloaded
            Assert.True(ServiceTests.Service.WaitFor(() => session.StartInstallingUpdate(101) == Result.Success));
            var progress = new List<Result>();
            Assert.True(ServiceTests.Service.WaitFor(() =>
            {
                // Every result is kept so that both the first and the last can be checked.
                progress.Add(session.CheckInstallProgress(101, out complete));
                return complete;
            }));
            Assert.Equal(Result.Success, progress.First());
            // The scan after the install still finds the device's driver out of date: the stand-in installer changes no driver
            Assert.Equal(Result.Error, progress.Last());
        }

        [Fact]
        public void SelfUpdate_IsAskedOfTheService()
        {
            // Success here means the service accepted the self-update request.
            Assert.Equal(Result.Success, new SelfUpdate().Update(new RestClient()));
        }
    }
}
