using Intel.DSA.CommonCore.Controllers.Network;
using BelleZo.Controllers.Computer;
using BelleZo.Interfaces;

namespace BelleZo
{
    public static class DsaApp
    {
        public static DownloadController Download { get; private set; }
        public static ISettings Settings { get; set; } = new SettingsController();
        static DsaApp()
        {
            Download = new DownloadController();
        }

    }
}
