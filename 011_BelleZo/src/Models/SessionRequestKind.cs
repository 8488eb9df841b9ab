/*
 * Enumerates the kinds of request a session can receive, from result lookups and their retry
 * variants to download, install and settings-update commands, each with an explicit integer value.
 */
namespace BelleZo.Models
{
    public enum SessionRequestKind
    {
        GetResults = 0,
        GetResultsWrongLanguage = 1,
        GetResultsWrongSourceEnvironment = 2,
        GetResultsWrongOverrideIntelDetection = 3,
        GetResultsRefresh = 4,
        GetResultsAfterInstall = 5,
        GetResultsAfterInstallWrongLanguage = 6,
        BackgroundDataUpdate = 7,
        StartDownloads = 8,
        GetDownloadProgress = 9,
        CancelDownload = 10,
        StartInstalls = 11,
        GetInstallProgress = 12,
        CancelInstall = 13,
        UpdateUserLanguage = 14,
        UpdateSourceEnvironment = 15,
        UpdateOverrideIntelDetection = 16,
        /// <summary>
        /// Placed last with value 17 rather than beside the other GetResults variants, so the
        /// numbers of earlier members stay unchanged.
        /// </summary>
        GetResultsWrongBetaOptIn = 17,
    }
}
