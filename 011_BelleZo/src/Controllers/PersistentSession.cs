/*
 * Keeps one process-wide session that wraps a SessionController and keeps it saved and updated in
 * the background. OnStart builds the controller, waits as long as needed for internet access,
 * starts it, and then launches a loop that saves every 10 seconds and a loop that updates every
 * second. The GetResults variants take a lock, cancel the update loop and wait for it, compute
 * results synchronously, and then restart the loop. OnShutdown cancels and waits on both loops
 * before stopping actions and doing a final save. Every other public method assumes OnStart has
 * already created _sessionController.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.ManifestTypes;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Network;
using BelleZo.Helpers;
using BelleZo.Interfaces;
using BelleZo.Models;
using BelleZo.WcfModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RebootReason = Intel.DSA.CommonCore.Enums.RebootReason;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace BelleZo.Controllers.Session
{
    public class PersistentSession
    {
        /// <summary>
        /// Serializes the three GetResults variants, so only one caller at a time stops and
        /// restarts the update loop.
        /// </summary>
        private readonly object _getResultsLock = new object();
        /// <summary>
        /// Stays null until OnStart assigns it, and every public method except OnStart dereferences
        /// it.
        /// </summary>
        private SessionController _sessionController;
        private Task _backgroundSaveTask;
        private CancellationTokenSource _saveTokenSource;
        /// <summary>
        /// The save loop reads this field rather than a captured token, so it stops only when the
        /// source that issued this token is cancelled.
        /// </summary>
        private CancellationToken _saveCancellationToken;
        private Task _backgroundDataUpdateTask;
        private CancellationTokenSource _dataUpdateTokenSource;
        /// <summary>
        /// Replaced on every restart of the update loop, so the old loop must finish before a new
        /// token is stored here, as the GetResults variants ensure by waiting first.
        /// </summary>
        private CancellationToken _dataUpdateCancellationToken;

        /// <summary>
        /// Created eagerly when the type initializes, and the private constructor leaves
        /// GetInstance as the only way to reach it.
        /// </summary>
        private static readonly PersistentSession _instance = new PersistentSession();
        public static PersistentSession GetInstance()
        {
            return _instance;
        }

        private PersistentSession()
        {
        }

        /// <summary>
        /// Both branches build the same operating-system controller and call
        /// SessionController.OnStart; the offline branch only delays that until connectivity
        /// appears.
        /// </summary>
        public async Task OnStart(ISettings settings, Version currentDsaVersion, ILocalization localization, ILogging logging, uint telemetrySessionId)
        {
            IFileSystem fileSystem = new FileSystemController();
            var fileSystemSafetyController = new FileSystemSafetyController(fileSystem);
            _sessionController = new SessionController(currentDsaVersion, fileSystemSafetyController, localization, logging);

            if (NetworkHelpers.IsInternetAvailable())
            {
                var operatingSystemController =
                    new DownloadCenterOperatingSystemController(new ConfigurationController(settings),
                        new SystemInformationController(), telemetrySessionId);
                await _sessionController.OnStart(settings, operatingSystemController);
            }
            else
            {
                // Polls every 500 ms with no limit, so OnStart does not complete, and the
                // background loops do not start, until the network check succeeds.
                while (!NetworkHelpers.IsInternetAvailable())
                {
                    await Task.Delay(500); // eh, the user isn't around to wait for this anyway ...
                }

                var operatingSystemController =
                    new DownloadCenterOperatingSystemController(new ConfigurationController(settings),
                        new SystemInformationController(), telemetrySessionId);
                await _sessionController.OnStart(settings, operatingSystemController);
            }

            // The loops start only after SessionController.OnStart has completed, so they never
            // save or update an unstarted controller.
            StartBackgroundSaveTask();
            StartBackgroundDataUpdateTaskWithDelay();
        }

        /// <summary>
        /// Each loop is cancelled and awaited only if it was started. Failures while waiting are
        /// swallowed so that StopActions and the final Save always run.
        /// </summary>
        public void OnShutdown()
        {
            try
            {
                var tasks = new List<Task>();

                if (_backgroundSaveTask != null)
                {
                    _saveTokenSource.Cancel();
                    tasks.Add(_backgroundSaveTask);
                }
                if (_backgroundDataUpdateTask != null)
                {
                    _dataUpdateTokenSource.Cancel();
                    tasks.Add(_backgroundDataUpdateTask);
                }

                // WaitAll throws AggregateException if a task faulted, or if it was cancelled
                // before Task.Run began it because the token was passed there. The catch absorbs
                // that.
                Task.WaitAll(tasks.ToArray());
            }
            catch
            {
                // do nothing
            }
            // The final save comes after the save loop has ended, so the two saves never overlap.
            _sessionController.StopActions();
            _sessionController.Save(DsaApp.Settings);
        }

        public bool IsFirstScanCompleted()
        {
            return _sessionController.IsFirstScanCompleted();
        }

        /// <summary>
        /// Stops the update loop so Update never runs concurrently with result computation, then
        /// restarts it at once with no initial delay.
        /// </summary>
        public UiData GetResults(UserLanguage userLanguage, ISettings settings)
        {
            lock (_getResultsLock)
            {
                try
                {
                    _dataUpdateTokenSource.Cancel();
                    // Wait rethrows any failure of the loop as AggregateException, which the empty
                    // catch discards.
                    _backgroundDataUpdateTask.Wait();
                }
                catch
                {
                    // ignored
                }

                // Result blocks this thread until the session controller finishes, and any failure
                // surfaces wrapped in AggregateException.
                var result = _sessionController.GetResults(userLanguage, settings).Result;

                StartBackgroundDataUpdateTask();

                return result;
            }
        }

        /// <summary>
        ///     This is like GetResults but resets the state to Created. This
        ///     can be used by the UI to initiate the state at the beginning of the flow but
        ///     after the user has manually reached the desired flow. This leaves the data alone
        ///     but corrects the state.
        /// </summary>
        /// <param name="userLanguage"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public UiData GetResultsRefresh(UserLanguage userLanguage, ISettings settings)
        {
            lock (_getResultsLock)
            {
                try
                {
                    _dataUpdateTokenSource.Cancel();
                    _backgroundDataUpdateTask.Wait();
                }
                catch
                {
                    // ignored
                }

                // Resetting the state before GetResults means the computed UI data reflects the
                // Created state.
                _sessionController.SetState(SessionState.Created);
                var result = _sessionController.GetResults(userLanguage, settings).Result;

                // Unlike GetResults, the update loop restarts with a one-second initial delay.
                StartBackgroundDataUpdateTaskWithDelay();

                return result;
            }
        }

        /// <summary>
        ///     This is an alert for the service to rescan. Normally, some change to system state
        ///     has occurred and the UI is asking the service to scan again. This
        ///     call will cause the service to run through the computations again and return the
        ///     UI data.
        /// </summary>
        /// <returns></returns>
        public UiData GetResultsAfterInstall(UserLanguage userLanguage, ISettings settings)
        {
            lock (_getResultsLock)
            {
                try
                {
                    _dataUpdateTokenSource.Cancel();
                    _backgroundDataUpdateTask.Wait();
                }
                catch
                {
                    // ignored
                }

                // The state is set before computing results, so GetResults runs with the
                // AfterInstall state.
                _sessionController.SetState(SessionState.AfterInstall);
                var result = _sessionController.GetResults(userLanguage, settings).Result;

                StartBackgroundDataUpdateTaskWithDelay();

                return result;
            }
        }

        public string GetReportFilePath()
        {
            return _sessionController.GetReportFilePath();
        }

        public async Task StartDownloads(IReadOnlyCollection<uint> ids)
        {
            await _sessionController.StartDownloads(ids);
        }

        public void CancelDownload(uint? id)
        {
            _sessionController.CancelDownload(id);
        }

        /// <summary>
        ///     Get download pct complete (doubles from 0.00 to 100.00)
        /// </summary>
        /// <returns>map from id to pct complete</returns>
        public Dictionary<string, object> GetDownloadProgress()
        {
            return _sessionController.GetDownloadProgress();
        }

        /// <summary>
        /// Add the users downloads directory to the event data so that the service can place downloads there.
        /// The Downloads folder is per-user, we must get and deliver the path instead of providing environment variable address.
        /// </summary>
        /// <param name="userDownloadsDirectory">Users Downloads folder</param>
        public void SetUserDownloadsDirectory(string userDownloadsDirectory)
        {
            // The directory path is appended to the log message only when the build is not a
            // production build.
            Global.Logging.TraceInformation("Received user's Downloads directory from ServiceHelper" + (Common.IsProdBuild() ? "" : ": " + userDownloadsDirectory), GetType(), "SetUserDownloadsDirectory");

            _sessionController.SetUserDownloadsDirectory(userDownloadsDirectory);
        }

        public void SetIsDownloaded(uint id)
        {
            _sessionController.SetIsDownloaded(id);
        }

        /// <summary>
        ///     Indicate to the backend that the session is done with downloads and ready to begin install.
        /// </summary>
        public void DownloadsComplete()
        {
            _sessionController.SetState(SessionState.Ready);
        }

        public async Task StartInstalls(IReadOnlyCollection<uint> ids)
        {
            await _sessionController.StartInstalls(ids);
        }

        public void CancelInstall(uint? id)
        {
            _sessionController.CancelInstall(id);
        }

        public Dictionary<string, object> GetInstallProgress()
        {
            return _sessionController.GetInstallProgress();
        }

        public InstallDetail GetInstallDetail(uint id)
        {
            return _sessionController.GetInstallDetail(id);
        }

        /// <summary>
        /// A pending reboot only marks the session WaitingForReboot.
        /// SessionController.InstallsComplete runs, after the state becomes Ready, only when no
        /// reboot is needed.
        /// </summary>
        public void InstallsComplete(RebootReason reboot)
        {
            if (reboot != RebootReason.None)
            {
                _sessionController.SetState(SessionState.WaitingForReboot);
            }
            else
            {
                _sessionController.SetState(SessionState.Ready);
                _sessionController.InstallsComplete(DsaApp.Settings);
            }
        }

        private void StartBackgroundSaveTask()
        {
            _saveTokenSource = new CancellationTokenSource();
            _saveCancellationToken = _saveTokenSource.Token;
            // Passing the token to Task.Run means a cancel issued before the task starts leaves it
            // cancelled without running.
            _backgroundSaveTask = Task.Run(BackgroundSaveTask, _saveCancellationToken);
        }

        /// <summary>
        /// The flag is checked before and after Save so a cancel during the save exits without
        /// waiting. Task.Delay gets no token, though, so a cancel during the wait is seen only
        /// after the 10 seconds end, and OnShutdown's WaitAll can block that long.
        /// </summary>
        private async Task BackgroundSaveTask()
        {
            while (true)
            {
                if (_saveCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _sessionController.Save(DsaApp.Settings);

                if (_saveCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await Task.Delay(10000);
            }
        }

        private void StartBackgroundDataUpdateTask()
        {
            _dataUpdateTokenSource = new CancellationTokenSource();
            _dataUpdateCancellationToken = _dataUpdateTokenSource.Token;
            _backgroundDataUpdateTask = Task.Run(() => BackgroundDataUpdateTask(false), _dataUpdateCancellationToken);
        }


        /// <summary>
        /// Identical to StartBackgroundDataUpdateTask except that the loop first sleeps one second.
        /// </summary>
        private void StartBackgroundDataUpdateTaskWithDelay()
        {
            _dataUpdateTokenSource = new CancellationTokenSource();
            _dataUpdateCancellationToken = _dataUpdateTokenSource.Token;
            _backgroundDataUpdateTask = Task.Run(() => BackgroundDataUpdateTask(true), _dataUpdateCancellationToken);
        }

        /// <summary>
        /// Each pass awaits Update before the next one, so updates never overlap. Passes without
        /// internet only sleep. Cancellation is polled around each Update, and the one-second
        /// delays are not interrupted by it.
        /// </summary>
        private async Task BackgroundDataUpdateTask(bool initialDelay)
        {
            if (initialDelay)
            {
                await Task.Delay(1000);
            }

            while (true)
            {
                if (_dataUpdateCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (NetworkHelpers.IsInternetAvailable())
                {
                    await _sessionController.Update(DsaApp.Settings);
                }

                if (_dataUpdateCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await Task.Delay(1000);
            }
        }
    }
}
