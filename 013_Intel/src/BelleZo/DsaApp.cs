/*
 * Holds shared controllers as static properties so all callers reach the same download, settings,
 * cache and install-history instances.
 */
using Intel.DSA.CommonCore.Controllers.Network;
using BelleZo.Controllers.Computer;
using BelleZo.Interfaces;

namespace BelleZo
{
    public static class DsaApp
    {
        public static DownloadController Download { get; private set; }
        /// <summary>
        /// Has a public setter, so the default SettingsController can be swapped for another
        /// ISettings.
        /// </summary>
        public static ISettings Settings { get; set; } = new SettingsController();
        public static Controllers.Network.DownloadCacheController DownloadCache { get; } = new Controllers.Network.DownloadCacheController();
        public static Controllers.InstallHistoryController InstallHistory { get; } = new Controllers.InstallHistoryController();
        static DsaApp()
        {
            Download = new DownloadController();
        }

    }
}
