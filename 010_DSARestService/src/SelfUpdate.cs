using System.Threading.Tasks;
using BelleZo;
using BelleZo.Controllers.Network;
using BelleZo.Controllers.SelfUpdate;
using DSARestService.ClientModels;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;

namespace DSARestService
{
    /// <summary>
    /// Rest verb for DSA's self-update: compares the installed DSA with the latest released version (version.json).
    /// </summary>
    public class SelfUpdate : LoggingBaseClass
    {
        public Task<IsLatestResult> IsLatest()
        {
            var latest = new ConfigurationController(DsaApp.Settings).GetVersion();
            return Task.FromResult(new IsLatestResult
            {
                IsLatest = DsaVersionController.IsUpToDate(latest.VersionNumber, Common.DsaVersion, DsaApp.Settings),
                InstalledVersion = Common.DsaVersionString
            });
        }
    }
}
