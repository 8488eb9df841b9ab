using Intel.DSA.CommonCore.Controllers.Network;

namespace BelleZo
{
    public static class DsaApp
    {
        public static DownloadController Download { get; private set; }
        public static Controllers.Network.DownloadCacheController DownloadCache { get; } = new Controllers.Network.DownloadCacheController();
        static DsaApp()
        {
            Download = new DownloadController();
        }

    }
}
