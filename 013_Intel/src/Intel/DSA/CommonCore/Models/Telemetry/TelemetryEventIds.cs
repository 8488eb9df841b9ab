/*
 * Telemetry event codes, running one by one from 2000 for AppInstall to 2006 for UpdateDetail.
 */
namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public enum TelemetryEventIds
    {
          AppInstall = 2000
        , AppUninstall = 2001
        , AppUpgrade = 2002
        , Exception = 2003
        , UpdateDownload = 2004
        , UpdateInstall = 2005
        , UpdateDetail = 2006
    }
}
