using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.Session;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Controllers.Computer;
using RebootReason = Intel.DSA.CommonCore.Enums.RebootReason;
using TelemetryEventUpdateAction = Intel.DSA.CommonCore.Models.TelemetryEventUpdateAction;

namespace BelleZo.Controllers.Flow
{
    /// <summary>
    /// Installs downloaded updates one after the other: for each, the service helper is started with
    /// "install &lt;id&gt;" and gets the update's file and installer options from the session's install detail.
    /// The helper's exit code is the installer's process id times ten (plus one when it ran elevated), or negative
    /// when it failed.
    /// </summary>
    public class InstallFlowController : LoggingBaseClass
    {
        /// <summary>
        /// The limit applies to each wait separately, first to the helper and then to the
        /// installer. One update can therefore take up to two hours.
        /// </summary>
        private const int INSTALL_TIMEOUT_MILLISECONDS = 60 * 60 * 1000;

        private readonly object _installProgressLock = new object();

        public Dictionary<uint, InstallStatus> InstallProgressById { get; } = new Dictionary<uint, InstallStatus>();

        internal void InitializeInstallProgress(IReadOnlyCollection<uint> ids)
        {
            lock (_installProgressLock)
            {
                foreach (uint id in ids)
                {
                    // An entry already Installing is kept. Every other entry, finished or canceled
                    // ones included, is reset to Unstarted.
                    if (!InstallProgressById.ContainsKey(id) || InstallProgressById[id].Status != InstallationStatus.Installing)
                    {
                        InstallProgressById[id] = new InstallStatus { Id = (int)id, Status = InstallationStatus.Unstarted };
                    }
                }
            }
        }

        internal void SetAllInstallsToCanceled()
        {
            lock (_installProgressLock)
            {
                // Finished installs are marked Canceled as well; only a running install keeps its
                // state.
                foreach (var status in InstallProgressById.Values.Where(s => s.Status != InstallationStatus.Installing))
                {
                    status.Status = InstallationStatus.Canceled;
                }
            }
        }

        /// <summary>
        /// Cancels an install that has not started yet, or all of them when no id is given.
        /// </summary>
        public void CancelInstall(uint? id)
        {
            lock (_installProgressLock)
            {
                // Only Unstarted entries can be canceled. A running install is never interrupted.
                foreach (var entry in InstallProgressById.Where(e => (!id.HasValue || e.Key == id.Value) && e.Value.Status == InstallationStatus.Unstarted))
                {
                    entry.Value.Status = InstallationStatus.Canceled;
                }
            }
        }

        /// <summary>
        /// Starts installing the updates in the background.
        /// </summary>
        /// <param name="updatesToInstall">The updates, downloaded.</param>
        /// <param name="isUserInitiated">Whether the user asked for the install (recorded in telemetry).</param>
        /// <param name="downloadDirectory">The folder the updates were downloaded into.</param>
        internal void InstallDrivers(ReadOnlyCollection<UpdateInstall> updatesToInstall, bool isUserInitiated, string downloadDirectory)
        {
            TraceMethodStart($"updatesToInstall.Count: {updatesToInstall.Count}, downloadDirectory: {downloadDirectory}");
            foreach (var update in updatesToInstall)
            {
                update.TelemetryInstallAction = isUserInitiated ? TelemetryEventUpdateAction.ManualDownloadAndInstall : TelemetryEventUpdateAction.None;
            }

            // Returns at once. Progress is read from InstallProgressById.
            Task.Run(() => InstallAll(updatesToInstall));
        }

        private void InstallAll(ReadOnlyCollection<UpdateInstall> updatesToInstall)
        {
            var reboot = RebootReason.None;
            foreach (var update in updatesToInstall)
            {
                uint id = (uint)update.Id;
                lock (_installProgressLock)
                {
                    // Checked and set under one lock, so a CancelInstall cannot slip in between.
                    // The id must already have an entry from InitializeInstallProgress, or the
                    // indexer throws.
                    if (InstallProgressById[id].Status != InstallationStatus.Unstarted)
                    {
                        continue;
                    }
                    InstallProgressById[id].Status = InstallationStatus.Installing;
                }

                // Runs outside the lock so progress reads and cancels are not blocked for the
                // length of an install.
                var status = Install(id);
                // The update keeps Success, while the progress entry below may show
                // AwaitingReboot.
                update.InstallationStatus = status;
                if (status == InstallationStatus.Success && update.ForceReboot)
                {
                    status = InstallationStatus.AwaitingReboot;
                    // One update that forces a reboot makes the whole batch report
                    // RestartRequired.
                    reboot = RebootReason.RestartRequired;
                }
                lock (_installProgressLock)
                {
                    InstallProgressById[id].Status = status;
                }
            }

            // Called once after the loop, even when every update failed or was canceled.
            PersistentSession.GetInstance().InstallsComplete(reboot);
        }

        private InstallationStatus Install(uint id)
        {
            try
            {
                int helperExitCode = ProcessController.GetInstance().WaitForProcessWithTimeout(ServiceHelperController.GetInstance().Install(id), INSTALL_TIMEOUT_MILLISECONDS);
                if (helperExitCode < 0)
                {
                    Logging.TraceError($"Service helper failed to install {id}: {helperExitCode}", GetType(), nameof(Install));
                    return InstallationStatus.Failed;
                }

                // Dividing by ten drops the elevation digit: 45671 and 45670 both give process id
                // 4567.
                int installerExitCode = ProcessController.GetInstance().WaitForProcessWithTimeout(helperExitCode / 10, INSTALL_TIMEOUT_MILLISECONDS);
                Logging.TraceInformation($"Installed {id}: installer exit code {installerExitCode}", GetType(), nameof(Install));
                // -1: the installer could not be waited for (already gone, or not this process's child)
                return installerExitCode == 0 || installerExitCode == -1 ? InstallationStatus.Success : InstallationStatus.Failed;
            }
            catch (Exception e)
            {
                // Any exception counts as a failed install, and the loop moves on to the next
                // update.
                Logging.TraceError($"Failed to install {id}", e, GetType(), nameof(Install));
                return InstallationStatus.Failed;
            }
        }
    }
}
