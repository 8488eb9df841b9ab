using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using BelleZo.Models;
using DSABridge.Managed.Models;
using Result = DSABridge.Managed.Models.Result;

namespace DSABridge.Managed
{
    /// <summary>
    /// Entry point that checks the service before each call and caches scan results between calls.
    /// </summary>
    public class Session
    {
        #region object

#pragma warning disable MAIN061
        /// <summary>
        /// Initializes a new instance of the <see cref="Session"/> class.
        /// </summary>
        public Session()
        {
#pragma warning restore MAIN061
            _scanCache = new Scan();

            Service = new Service();
            // Builds the RestClient, which probes the service ports now. A service started later
            // is not seen by this session.
            RestClient = new RestClient();
            Graphics = new Graphics();
            Download = new Download();
            Install = new Install();
            SelfUpdate = new SelfUpdate();
        }

        #endregion

        #region methods

        /// <summary>
        /// Determines whether [is update available].
        /// </summary>
        /// <param name="packageOrGroupId">packageOrGroupId</param>
        /// <param name="updateAvailable">AvailableUpdate if successful, null otherwise.</param>
        /// <param name="update"></param>
        /// <param name="languageSetting"></param>
        /// <param name="refreshData"></param>
        /// <returns>The result.</returns>
        public Result IsUpdateAvailable(uint packageOrGroupId,
                                        out bool updateAvailable,
                                        out AvailableUpdate update,
                                        LanguageSetting languageSetting,
                                        bool refreshData = false)
        {
            updateAvailable = false;
            update = null;

            // Checks run in a fixed order: installed, then running, then port. The first one that
            // fails decides the result.
            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            // Reuses the cached scan unless refreshData is set or the cache is older than
            // Config.ScanCacheSeconds.
            var scan = GetScan(languageSetting, refreshData);
            if (scan?.ScanResults == null)
            {
                return Result.Error;
            }

            // A self-updating service is reported before any update lookup.
            if (scan.ScanResults.IsSelfUpdating)
            {
                return Result.SelfUpdating;
            }

            if (scan.ScanResults?.AvailableUpdates == null)
            {
                return Result.Error;
            }

            // Matches either the numeric Id or the GroupId text. For example, 42 matches Id 42 or
            // GroupId "42", formatted with invariant culture.
            update = scan.ScanResults.AvailableUpdates.FirstOrDefault(u => u.Id == packageOrGroupId ||
                u.GroupId == packageOrGroupId.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Success with updateAvailable false means the scan worked but nothing matched.
            updateAvailable = update != null;
            return Result.Success;
        }

        /// <summary>
        /// Determines whether [is IGCC update available].
        /// </summary>
        /// <param name="updateAvailable">true to update available.</param>
        /// <param name="update">update if successful, null otherwise.</param>
        /// <param name="languageSetting"></param>
        /// <param name="dataRefresh"></param>
        /// <returns>The result.</returns>
        public Result IsIgccUpdateAvailable(out bool updateAvailable,
                                            out AvailableUpdate update,
                                            LanguageSetting languageSetting,
                                            bool dataRefresh = false)
        {
            updateAvailable = false;
            update = null;

            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            var scan = GetScan(languageSetting, dataRefresh);
            if (scan?.ScanResults == null)
            {
                return Result.Error;
            }

            if (scan.ScanResults.IsSelfUpdating)
            {
                return Result.SelfUpdating;
            }

            // Graphics decides availability from this same scan.
            return Graphics.IsIgccUpdateAvailable(out updateAvailable, out update, scan.ScanResults);
        }

        /// <summary>
        /// Determines whether [is graphics driver update available].
        /// </summary>
        /// <param name="updateAvailable">true to update available.</param>
        /// <param name="updates"></param>
        /// <param name="languageSetting"></param>
        /// <param name="dataRefresh"></param>
        /// <returns>The result.</returns>
        public Result IsGraphicsDriverUpdateAvailable(out bool updateAvailable,
                                                      List<AvailableUpdate> updates,
                                                      LanguageSetting languageSetting,
                                                      bool dataRefresh = false)
        {
            updateAvailable = false;

            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            var scan = GetScan(languageSetting, dataRefresh);
            if (scan?.ScanResults == null)
            {
                return Result.Error;
            }

            if (scan.ScanResults.IsSelfUpdating)
            {
                return Result.SelfUpdating;
            }

            // updates is handed to Graphics as given.
            return Graphics.IsGraphicsDriverUpdateAvailable(out updateAvailable, updates, scan.ScanResults);
        }
        
        /// <summary>
        /// Starts downloading an update.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <returns>The result.</returns>
        public Result StartDownloadingUpdate(uint updateId)
        {
            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            return Download.StartDownloadingUpdate(RestClient, updateId);
        }

        /// <summary>
        /// Cancel the download of an update
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <returns>The result.</returns>
        public Result CancelDownloadingUpdate(uint updateId)
        {
            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            return Download.CancelDownloadingUpdate(RestClient, updateId);
        }

        /// <summary>
        /// Checks the progress of the update download.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <param name="isComplete">The complete flag.</param>
        /// <param name="percentComplete">The percent complete.</param>
        /// <returns>The result.</returns>
        public Result CheckDownloadProgress(uint updateId, out bool isComplete, out uint percentComplete)
        {
            // No service checks are made here, unlike the other calls.
            return Download.CheckDownloadProgress(RestClient, updateId, out isComplete, out percentComplete);
        }

        /// <summary>
        /// Starts the install.
        /// </summary>
        /// <param name="UpdateId">The update identifier.</param>
        /// <param name="installMode">(Optional) the install mode.</param>
        /// <returns>The Result.</returns>
        public Result StartInstallingUpdate(uint UpdateId, InstallMode installMode = InstallMode.Default)
        {
            Service.GetServiceStatus(out bool isInstalled, out bool isRunning);
            if (!isInstalled)
            {
                return Result.ServiceNotFound;
            }

            if (!isRunning)
            {
                return Result.ServiceNotRunning;
            }

            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            return Install.StartInstallingUpdate(RestClient, UpdateId, installMode);
        }

        /// <summary>
        /// Checks the progress of the the update install.
        /// </summary>
        /// <param name="updateId">The update identifier.</param>
        /// <param name="isComplete">The complete flag.</param>
        /// <returns>The result.</returns>
        public Result CheckInstallProgress(uint updateId, out bool isComplete)
        {
            isComplete = false;
            // Only the port is checked, so polling skips the service controller query.
            if (!RestClient.ServicePort.HasValue)
            {
                return Result.NoServicePort;
            }

            var result = Install.CheckInstallProgress(RestClient, updateId, out isComplete);
            // Only a completed Success or RebootRequired triggers a rescan. Still-running and
            // failed installs are returned as reported.
            if ((result == Result.Success || result == Result.RebootRequired) && isComplete)
            {
                // A failed rescan leaves ScanResults null, which GetUpdateResult reports as Error.
                var scan = GetScanAfterInstall();
                if (scan == null)
                {
                    return Result.Error;
                }

                var updateRes = Install.GetUpdateResult(scan.ScanResults, updateId);
                // An install that awaits a reboot and whose update is not yet up to date keeps
                // RebootRequired instead of Error. If the rescan shows the update as current,
                // Success replaces RebootRequired.
                if (updateRes == Result.Error && result == Result.RebootRequired)
                {
                    //do nothing
                }
                else
                {
                    result = updateRes;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the scan.
        /// </summary>
        /// <param name="languageSetting"></param>
        /// <param name="refreshData"></param>
        /// <returns>The scan.</returns>
        private Scan GetScan(LanguageSetting languageSetting, bool refreshData)
        {
            // The lock keeps concurrent calls from scanning into the shared cache at the same
            // time.
            lock (_scanLock)
            {
                // refreshData always uses the refresh endpoint, whatever the cache age.
                if (refreshData)
                {
                    // The language setting is resolved against the current culture name.
                    _scanCache.GetProductsAndDownloadsRefresh(RestClient,
                        Localization.GetUserLanguageFromLanguageSetting(languageSetting,
                            Localization.GetCurrentCulture().Name));
                }
                else
                {
                    // For example, with ScanCacheSeconds set to 60, a scan 61 seconds old is
                    // redone and one 59 seconds old is reused. A never-run or failed scan has no
                    // LastScan and is always redone.
                    if (_scanCache?.LastScan == null ||
                        (DateTime.Now - _scanCache.LastScan.Value).TotalSeconds >
                        Config.ScanCacheSeconds)
                    {
                        _scanCache.GetProductsAndDownloads(RestClient,
                            Localization.GetUserLanguageFromLanguageSetting(languageSetting,
                                Localization.GetCurrentCulture().Name));
                    }
                }
            }

            return _scanCache;
        }

        /// <summary>
        /// Gets the scan after install.
        /// </summary>
        /// <returns>The scan.</returns>
        private Scan GetScanAfterInstall()
        {
            // Always rescans. The after-install result replaces the cache and resets LastScan for
            // later GetScan calls.
            lock (_scanLock)
            {
                _scanCache.GetProductsAndDownloadsAfterInstall(RestClient);
            }

            return _scanCache;
        }

        #endregion

        #region attributes

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        private Service Service { get; }

        /// <summary>
        /// Gets the restful client.
        /// </summary>
        /// <value>
        /// The restful client.
        /// </value>
        private RestClient RestClient { get; }

        /// <summary>
        /// Gets the graphics.
        /// </summary>
        /// <value>
        /// The graphics.
        /// </value>
        private Graphics Graphics { get; }

        /// <summary>
        /// Gets the download.
        /// </summary>
        /// <value>
        /// The download.
        /// </value>
        private Download Download { get; }

        /// <summary>
        /// Gets the install.
        /// </summary>
        /// <value>
        /// The install.
        /// </value>
        private Install Install { get; }

        /// <summary>
        /// Gets the self update.
        /// </summary>
        /// <value>
        /// The self update.
        /// </value>
        private SelfUpdate SelfUpdate { get; }

        #endregion

        #region data

        /// <summary>
        /// The scan cache.
        /// </summary>
        private readonly Scan _scanCache;

        /// <summary>
        /// The scan lock.
        /// </summary>
        private readonly object _scanLock = new object();

        #endregion
    }
}
