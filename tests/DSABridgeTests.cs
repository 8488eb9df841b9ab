extern alias bridge;

using bridge::DSABridge.Managed;
using bridge::DSABridge.Managed.Models;
using Intel.DSA.CommonCore.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DSABridge.Managed, the client of the DSA service's REST API.
    /// </summary>
    public class DSABridgeTests
    {
        [Fact]
        public void Session_WithNoServiceRunning_SaysTheServiceIsNotFound()
        {
            var session = new Session();

            Assert.Equal(Result.ServiceNotFound, session.IsUpdateAvailable(1, out bool available, out var update, LanguageSetting.En));
            Assert.False(available);
            Assert.Equal(Result.ServiceNotFound, session.StartDownloadingUpdate(1));
            Assert.Equal(Result.ServiceNotFound, session.StartInstallingUpdate(1));
        }
    }
}
