/*
 * Answers two self-update questions by comparing System.Version values: whether the running build
 * still counts as current, and whether a downloaded installer should replace the installed one.
 * Both methods catch and log any exception but fall back in opposite ways: the first says up to
 * date, the second says not a valid update.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Diagnostics;

namespace BelleZo.Controllers.SelfUpdate
{
    public class DsaVersionController
    {
        /// <summary>
        /// Returns false only when an update should be sought; disabled auto-update, equal
        /// versions, or a dev build ahead of the release all count as up to date.
        /// </summary>
        public static bool IsUpToDate(Version latestVersion, Version currentVersion, ISettingsRead settings)
        {
            try
            {
                if (settings.GetDisableAutoSelfUpdate())
                {
                    CrossSolutionCommon.SafeLogInfo("Automatic self-updates are disabled.", typeof(DsaVersionController), nameof(IsUpToDate));
                    return true;
                }

                // CompareTo is positive when latest is higher; latest 2.1 against current 2.0
                // gives 1 and falls through to false.
                var currentIsLatest = latestVersion.CompareTo(currentVersion);
                if (currentIsLatest == 0)
                {
                    // Same version number
                    return true;
                }

                // Latest 2.1 against current 2.2 gives -1; a dev build returns true here, any
                // other build returns false.
                if (Common.IsDevBuild() && currentIsLatest < 0)
                {
                    // For dev build, the latest released version may be less than the current build version
                    CrossSolutionCommon.SafeLogInfo("This version is newer than the latest released version.", typeof(DsaVersionController), nameof(IsUpToDate));
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                CrossSolutionCommon.SafeLogError("Error determining if IDSA is up-to-date. Defaulting to yes.", e, typeof(DsaVersionController), nameof(IsUpToDate));
            }

            // Reached only after an exception, so an error never triggers an update.
            return true;
        }

        public static bool IsDownloadedInstallerValidUpdate(string downloadedFilename, Version installedDsaVersion)
        {
            Version downloadedInstallerVersion = null;
            try
            {
                var downloadedFileVersion = FileVersionInfo.GetVersionInfo(downloadedFilename);
                // new Version throws when ProductVersion is not plain dotted numbers, and the
                // catch turns that into false.
                downloadedInstallerVersion = new Version(downloadedFileVersion.ProductVersion);
                CrossSolutionCommon.SafeLogInfo($"Downloaded installer version: {downloadedInstallerVersion}", typeof(DsaVersionController), nameof(IsDownloadedInstallerValidUpdate));

                var currentIsLatest = downloadedInstallerVersion.CompareTo(installedDsaVersion);
                if (currentIsLatest > 0)
                {
                    // Definitely a valid update.
                    return true;
                }
                if (currentIsLatest == 0)
                {
                    // Exact same version.
                    return false;
                }
                // currentIsLatest < 0. Newer version currently installed than the downloaded one.
                if (Common.IsDevBuild() || Common.IsBetaBuild())
                {
                    if(currentIsLatest < 0)
                    {
                        // Always valid update for dev and beta builds.
                        return true;
                    }
                }
                // Non-dev and non-beta shouldn't downgrade.
                return false;
            }
            catch (Exception e)
            {
                CrossSolutionCommon.SafeLogError("Failed to compare downloaded installer version with installed DSA version", e, typeof(DsaVersionController), nameof(IsDownloadedInstallerValidUpdate));
                // If parsing failed, the downloaded version is still null and prints empty in this
                // message.
                Global.Telemetry.RecordException(new FailedDownloadInstallerCompareException($"Downloaded: {downloadedInstallerVersion} Installed: {installedDsaVersion}"),
                    typeof(DsaVersionController), false, nameof(IsDownloadedInstallerValidUpdate));
            }

            return false;
        }
    }
}
