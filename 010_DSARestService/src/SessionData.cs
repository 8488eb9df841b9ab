/*
 * Bundles the state owned by one API session: a settings cache built from read-only settings, the
 * user's language, and install and download flow controllers created fresh for that session.
 */
using BelleZo.Controllers.Flow;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

namespace DSARestService
{
    public class SessionData
    {
        public DetectionResult DetectionResult { get; set; }
        public DownloadFlowController DownloadFlowController { get; }

        public InstallFlowController InstallFlowController { get; }

        public string SessionDownloadDirectory { get; set; }
        public CachedSettingsController CachedSettings { get; }
        public UserLanguage UserLanguage { get; }

        public SessionData(ISettingsRead readOnlySettings, UserLanguage userLanguage)
        {
            CachedSettings = new CachedSettingsController(readOnlySettings);
            UserLanguage = userLanguage;
            InstallFlowController = new InstallFlowController();
            // This must run after CachedSettings is assigned, because the download controller's
            // concurrency limit is read from that cache.
            DownloadFlowController = new DownloadFlowController(CachedSettings.GetConcurrentDownloads());
        }
    }
}
