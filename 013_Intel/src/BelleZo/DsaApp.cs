using Intel.DSA.CommonCore.Controllers.Network;

namespace BelleZo
{
    public static class DsaApp
    {
        public static DownloadController Download { get; private set; }
        static DsaApp()
        {
            Download = new DownloadController();
        }

    }
}
