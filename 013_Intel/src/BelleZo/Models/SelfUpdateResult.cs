/*
 * Lists the possible outcomes of a self-update attempt, from success or no update needed to each
 * failure case.
 */
namespace BelleZo.Models
{
    public enum SelfUpdateResult
    {
        Success,
        NoUpdateNeeded,
        FailedToGetServerVersion,
        FailedToDownloadFile,
        FailedToStartInstaller,
        WrongInstallerVersion
    }
}
