/*
 * Enumerations naming how a download or install was started (manual, automatic or API) and each
 * outcome of a self-update attempt.
 */
namespace BelleZo.Models
{
    public enum DownloadInitiationType
    {
        Manual = 0,
        Automatic,
        Api,
    }

    public enum InstallInitiationType
    {
        Manual = 0,
        Automatic,
        Api,
    }

    public enum SelfUpdateResult
    {
        Success,
        NoUpdateNeeded,
        FailedToGetServerVersion,
        FailedToDownloadFile,
        FailedToStartInstaller,
        WrongInstallerVersion,
    }
}
