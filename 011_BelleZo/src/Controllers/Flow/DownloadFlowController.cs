/*
 * Coordinates a batch of update downloads. A caller first seeds per-record progress entries.
 * DownloadDrivers then builds one job controller per update, marks any whose URL fails
 * verification as Unavailable, and queues StartDownloadJob on the thread pool. StartDownloadJob
 * walks the updates in order, skips files already on disk with the right size and hash, and starts
 * the rest, while a counter and a ManualResetEvent cap how many run at once. Job controllers
 * report back through the progress and stopped handlers, which update the shared
 * DownloadProgressByRecordId map under one lock, free a slot and record telemetry; once no entry
 * is Downloading, Queued or Unstarted, the persistent session is told that downloads are complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using BelleZo.Controllers.Network;
using BelleZo.Controllers.Session;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using SourceEnvironment = Intel.DSA.CommonCore.Enums.SourceEnvironment;
using DownloadJobController = BelleZo.Controllers.Network.ThreadedDownloadController;


namespace BelleZo.Controllers.Flow
{
    /// <summary>
    /// Gets TraceMethodStart and TraceMethodEnd from LoggingBaseClass. One instance can serve later
    /// batches too, since its maps are only created when they are still null.
    /// </summary>
    public class DownloadFlowController : LoggingBaseClass
    {
        /// <summary>
        /// Guards _currentNumberOfJobs. It is taken on its own or inside _downloadProgressLock,
        /// never the other way round.
        /// </summary>
        private readonly object _currentNumberOfJobsLock = new object();
        /// <summary>
        /// Maximum number of downloads counted as running. The constructors also apply it as the
        /// process-wide HTTP connection limit.
        /// </summary>
        private readonly int _concurrentDownloadsLimit;
        /// <summary>
        /// Gate that StartDownloadJob waits on after each job. It starts signaled, so early waits
        /// pass; it is reset when the job count reaches the limit and set again by
        /// DisposeDownloadJob when a slot frees.
        /// </summary>
        private readonly ManualResetEvent _jobsMaxNumLimitEvent = new ManualResetEvent(true);
        /// <summary>
        /// Guards DownloadProgressByRecordId, the controller map and the batch fields.
        /// StartDownloadJob holds it for its whole loop except while waiting on the gate.
        /// </summary>
        private readonly object _downloadProgressLock = new object();
        /// <summary>
        /// Number of downloads started and not yet reported stopped. It is incremented in
        /// StartDownloadJob and decremented in DisposeDownloadJob, floored at 0.
        /// </summary>
        private int _currentNumberOfJobs;
        private bool _doesDownloadLoopRestart = false;
        /// <summary>
        /// Progress per update record id, readable by callers. It is created by
        /// InitializeDownloadProgress, which must run before DownloadDrivers, because that method
        /// reads the map without a null check.
        /// </summary>
        public Dictionary<int, DownloadStatus> DownloadProgressByRecordId { get; private set; }
        /// <summary>
        /// The batch from the most recent DownloadDrivers call. StartDownloadJob iterates it in
        /// order, and the stopped handler looks updates up in it for telemetry.
        /// </summary>
        private ReadOnlyCollection<UpdateDownload> _updatesToDownload;
        /// <summary>
        /// Job controller per update id. An entry is replaced, not removed, when the same id comes
        /// in a later batch.
        /// </summary>
        private Dictionary<int, DownloadJobController> _downloadJobControllersById;
        /// <summary>
        /// Set by the folder overload of DownloadDrivers. When it is null, StartDownloadJob uses
        /// the download directory from settings for its file check.
        /// </summary>
        private string _downloadDirectory;


        /// <summary>
        /// Constructor for DownloadFlowController
        /// </summary>
        public DownloadFlowController()
        {
            // DefaultConnectionLimit is a process-wide per-host connection cap, kept equal to the
            // job limit. The last instance constructed sets it for the whole process.
            System.Net.ServicePointManager.DefaultConnectionLimit = 5;
            _concurrentDownloadsLimit = 5;
        }

        /// <summary>
        /// Constructor for DownloadFlowController
        /// </summary>
        /// <param name="concurrentDownloads">The number of downloads that run at the same time</param>
        public DownloadFlowController(int concurrentDownloads)
        {
            // The ServicePointManager setter throws for 0 or less, so concurrentDownloads must be
            // positive. With 1, the gate closes on every start, and downloads run one after
            // another.
            System.Net.ServicePointManager.DefaultConnectionLimit = concurrentDownloads;
            _concurrentDownloadsLimit = concurrentDownloads;
        }

        /// <summary>
        /// Downloads the updates into the given folder, which is made if it does not exist.
        /// </summary>
        internal void DownloadDrivers(ReadOnlyCollection<UpdateDownload> updatesToDownload, string downloadDirectory)
        {
            // CreateDirectory does nothing for an existing folder and creates any missing parent
            // folders.
            Directory.CreateDirectory(downloadDirectory);
            _downloadDirectory = downloadDirectory;
            // The source environment from settings is used both for URL verification and by each
            // job controller.
            DownloadDrivers(updatesToDownload, DsaApp.Settings.GetSourceEnvironment());
        }

        /// <summary>
        /// Ensures a progress entry for each id and returns the ids that were added or reset to
        /// Unstarted. An id whose attempt is still open keeps its entry and is left out of the
        /// result. Example: with 7 Downloading, 9 Failed and 11 absent, ids {7, 9, 11} return [9,
        /// 11].
        /// </summary>
        internal List<int> InitializeDownloadProgress(IReadOnlyCollection<int> ids)
        {
            List<int> reinitializedIds = new List<int>();
            lock(_downloadProgressLock)
            {
                // new object
                if (DownloadProgressByRecordId == null)
                {
                    DownloadProgressByRecordId = new Dictionary<int, DownloadStatus>();
                }
                foreach (int driverId in ids)
                {

                    // add new after not exist
                    if (!DownloadProgressByRecordId.ContainsKey(driverId))
                    {
                        DownloadProgressByRecordId.Add(driverId, new DownloadStatus
                        {
                            Id = driverId,
                            Status = DownloadState.Unstarted
                        });

                        reinitializedIds.Add(driverId);
                    } 
                    // reset for second attempt
                    else if (IsDownloadAttemptCompleted(DownloadProgressByRecordId[driverId].Status))
                    {
                        // A fresh status object replaces the old one, so size and byte counts from
                        // the earlier attempt are dropped.
                        DownloadProgressByRecordId[driverId] = new DownloadStatus
                        {
                            Id = driverId,
                            Status = DownloadState.Unstarted
                        };

                        reinitializedIds.Add(driverId);
                    }
                }
            }
            return reinitializedIds;
        }

        /// <summary>
        /// True for the states that end an attempt, Paused included, so an id in any of them may be
        /// started again. Unstarted, Queued, Downloading and any other state fall to the default
        /// and return false.
        /// </summary>
        private bool IsDownloadAttemptCompleted(DownloadState downloadState)
        {
            switch(downloadState)
            {
                case DownloadState.Failed:
                case DownloadState.Downloaded:
                case DownloadState.Paused:
                case DownloadState.Completed:
                case DownloadState.Unavailable:
                case DownloadState.Cancelled:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates a job controller and a progress entry for every update under the progress lock,
        /// then hands the downloading to a thread-pool thread. Each progress entry is overwritten
        /// with its controller's state, which is Unavailable when URL verification fails. On any
        /// exception, unfinished entries of the batch become Failed, completion is signaled, and
        /// the exception is rethrown.
        /// </summary>
        internal void DownloadDrivers(ReadOnlyCollection<UpdateDownload> updatesToDownload, SourceEnvironment sourceEnvironment)
        {
            TraceMethodStart(String.Format("updatesToDownload.Count: {0}", updatesToDownload.Count));

            lock(_downloadProgressLock)
            {
                try
                {
                    _updatesToDownload = updatesToDownload;

                    // new object
                    if (_downloadJobControllersById == null)
                    {
                        _downloadJobControllersById = new Dictionary<int, DownloadJobController>();
                    }

                    foreach (UpdateDownload updateToDownload in _updatesToDownload)
                    {
                        // Create a job controller
                        DownloadJobController downloadJobController = new DownloadJobController(updateToDownload, sourceEnvironment);
                        // Keeps the folder from an earlier folder-overload call, or null if there
                        // was none.
                        downloadJobController.DownloadDirectory = _downloadDirectory;
                        // Handlers are attached to every new controller, even one that replaces an
                        // older controller for the same id; the older one keeps its own
                        // subscriptions.
                        downloadJobController.DownloadStopped += DownloadRecordStoppedDownloadingHandler;
                        downloadJobController.DownloadProgress += DownloadProgressHandler;
                        if (!_downloadJobControllersById.ContainsKey(updateToDownload.Id))
                        {
                            _downloadJobControllersById.Add(updateToDownload.Id, downloadJobController);
                        }
                        else
                        {
                            // A repeated id replaces the previous controller, so CancelDownload
                            // and StartDownloadJob reach only the newest one.
                            _downloadJobControllersById[updateToDownload.Id] = downloadJobController;
                        }

                        // Check if URL is valid
                        if (!SecurityController.VerifyDownloadUrl(updateToDownload.DownloadUrl, sourceEnvironment))
                        {
                            // Unavailable keeps the job out of the Unstarted check below, makes
                            // StartDownloadJob skip it, and is copied into its progress entry.
                            downloadJobController.DownloadState = DownloadState.Unavailable;
                            Logging.TraceError(
                                $"Skipping download ({updateToDownload.Id}) from {updateToDownload.DownloadUrl} because it is not from a trusted source.",
                                GetType(), nameof(DownloadDrivers));
                        }

                        // Add to progress dictionary
                        if (!DownloadProgressByRecordId.ContainsKey(updateToDownload.Id))
                        {
                            DownloadProgressByRecordId.Add(updateToDownload.Id, new DownloadStatus
                            {
                                Id = updateToDownload.Id,
                                Status = downloadJobController.DownloadState
                            });

                        }
                        else
                        {
                            // A new status object replaces any earlier one, resetting its size and
                            // byte counts.
                            DownloadProgressByRecordId[updateToDownload.Id] = new DownloadStatus
                            {
                                Id = updateToDownload.Id,
                                Status = downloadJobController.DownloadState
                            };
                        }
                    }

                    // Looks at every controller in the map, including those left from earlier
                    // batches. If none is Unstarted, for example when every URL failed
                    // verification, completion is signaled at once.
                    if (_downloadJobControllersById.Values.Any(tdc => tdc.DownloadState == DownloadState.Unstarted))
                    {
                        // Start all download jobs
                        ThreadPool.QueueUserWorkItem(StartDownloadJob, null);
                    }
                    else
                    {
                        //Set downloads complete since there are no downloaded needed.
                        PersistentSession.GetInstance().DownloadsComplete();
                    }
                }
                catch
                {
                    //Set all download states to failed
                    foreach (UpdateDownload updateToDownload in updatesToDownload)
                    {
                        if (DownloadProgressByRecordId.ContainsKey(updateToDownload.Id))
                        {
                            DownloadStatus status = DownloadProgressByRecordId[updateToDownload.Id];
                            // Only states in which the attempt never finished become Failed;
                            // Downloaded, Unavailable and other states are kept.
                            if (status.Status == DownloadState.Downloading ||
                                status.Status == DownloadState.Unstarted ||
                                status.Status == DownloadState.Queued)
                            {
                                // The status object is changed in place, so anyone holding the
                                // same object sees Failed.
                                status.Status = DownloadState.Failed;
                            }
                        }
                        else
                        {
                            DownloadProgressByRecordId.Add(updateToDownload.Id, new DownloadStatus
                            {
                                Id = updateToDownload.Id,
                                Status = DownloadState.Failed
                            });
                        }
                    }

                    //Call the downloads complete to make sure the exception doesn't kill the entire agent.
                    PersistentSession.GetInstance().DownloadsComplete();
                    // Rethrown after completion was signaled; the lock statement releases the lock
                    // as the exception leaves it.
                    throw;
                }
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Set all download state to cancelled
        /// </summary>
        internal void SetAllDownloadsToCancelled()
        {
            // Sets a property on each status object rather than the dictionary slot, so
            // enumerating the keys is not disturbed. No job controller is stopped here, and a
            // later stop event from one overwrites its entry.
            lock(_downloadProgressLock)
            {
                foreach(int id in DownloadProgressByRecordId.Keys)
                {
                    DownloadProgressByRecordId[id].Status = DownloadState.Cancelled;
                }
            }
        }

        /// <summary>
        /// A null id stops every known job controller. A given id stops only its own controller and
        /// is ignored if unknown. Needs DownloadDrivers to have run first, since the controller map
        /// is created there.
        /// </summary>
        public void CancelDownload(int? recordId)
        {
            TraceMethodStart("downloadCenterRecordId: " + (recordId.HasValue ? recordId.Value.ToString() : "null"));

            lock (_downloadProgressLock)
            {
                if (!recordId.HasValue)
                {
                    foreach (DownloadJobController controller in _downloadJobControllersById.Values)
                    {
                        controller.StopDownload();
                    }
                }
                else
                {
                    if (_downloadJobControllersById.ContainsKey(recordId.Value))
                    {
                        _downloadJobControllersById[recordId.Value].StopDownload();
                    }
                }
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Unpacks name, size and hash from a configuration file entry; file must not be null.
        /// </summary>
        public static bool IsUpdateAlreadyDownloaded(int updateId, SoftwareConfigurationFile file, string downloadDirectory, bool fromIntegrationBridge)
        {
            return IsUpdateAlreadyDownloaded(updateId, file.Name, file.Size, file.Hash, downloadDirectory, fromIntegrationBridge);
        }

        /// <summary>
        /// Returns true only when the named file exists in the folder, passes the path check and
        /// has a hash equal to fileHash ignoring case. A length mismatch rejects the file, but if
        /// the length can't be read, the hash alone decides. A null folder, a null name or a
        /// failure while hashing returns false, and a null name is also reported to telemetry with
        /// the update id.
        /// </summary>
        internal static bool IsUpdateAlreadyDownloaded(int updateId, string fileName, long fileSize, string fileHash, string downloadDirectory, bool fromIntegrationBridge)
        {
            if (downloadDirectory == null)
            {
                return false;
            }
            if (fileName == null)
            {
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                    new NullFileNameException(string.Format("Update ID: {0}", updateId)),
                    typeof(DownloadJobController),
                    fromIntegrationBridge,
                    "IsUpdateAlreadyDownloaded");

                return false;
            }

            // If fileName is an absolute path, Path.Combine returns it unchanged and ignores the
            // folder.
            string updatePath = Path.Combine(downloadDirectory, fileName);

            // Any result other than SafeFile counts as not downloaded, before the file is even
            // looked for.
            if (new FileSystemSafetyController(new FileSystemController()).IsFileSafe(updatePath) != PathSafetyEnum.SafeFile)
            {
                return false;
            }

            if (!File.Exists(updatePath))
            {
                return false;
            }

            try
            {
                FileInfo fileInfo = new FileInfo(updatePath);
                // Checked before hashing, so a file of the wrong length is rejected without
                // computing its hash.
                if (fileInfo.Length != fileSize)
                {
                    Logging.TraceError(String.Format("File size is incorrect for {0}. Expected {1} but got {2}.",
                        updatePath, fileSize, fileInfo.Length), typeof(DownloadJobController), "IsUpdateAlreadyDownloaded");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only logged; the method goes on to the hash check.
                Logging.TraceError("Unable to check file size for " + updatePath, ex, typeof(DownloadJobController), "IsUpdateAlreadyDownloaded");
            }

            try
            {
                string calculatedDownloadCenterFileHash = SecurityController.CalculateDownloadCenterFileHash(updatePath);
                // Hash strings that differ only in letter case match; a null expected hash never
                // matches.
                if (calculatedDownloadCenterFileHash.Equals(fileHash, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    Logging.TraceError("SHA1 hash is incorrect for " + updatePath +
                                       ". Expected " + fileHash +
                                       " but got " + calculatedDownloadCenterFileHash + ".", typeof(DownloadJobController), "IsUpdateAlreadyDownloaded");
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError("Unable to calculate hash for " + updatePath, ex, typeof(DownloadJobController), "IsUpdateAlreadyDownloaded");
            }
            return false;
        }

        /// <summary>
        /// - Calls the DownloadController to download the pending/stopped jobs
        /// </summary>
        private void StartDownloadJob(object unused)
        {
            // Runs on the thread-pool thread queued by DownloadDrivers. It walks the batch in
            // order: it skips Unavailable, non-Unstarted and cancelled jobs, marks files already
            // on disk as Downloaded, and starts the rest, blocking on the gate after each one
            // while the limit is reached. The progress lock is held throughout except during that
            // wait, which lets the stopped and progress handlers run.
            TraceMethodStart();

            // Check if the current number of jobs is expected and has been reseted
            lock (_currentNumberOfJobsLock)
            {
                // Only logged; the count is not reset here, so leftover jobs still occupy slots in
                // this run.
                if (_currentNumberOfJobs != 0)  Logging.TraceWarning(
                    $"currentNumberOfJobs is {_currentNumberOfJobs}, expected 0", GetType(), nameof(StartDownloadJob));
            }

            // Start the download for every unstarted DownloadJobController
            lock (_downloadProgressLock)
            {
                foreach (UpdateDownload updateToDownload in _updatesToDownload)
                {
                    // Only manual download-and-install actions set this flag, which goes both to
                    // the file check and to StartDownload.
                    bool isTelemetryInitiated = updateToDownload.TelemetryDownloadAction == TelemetryEventUpdateAction.ManualDownloadAndInstall;
                    // An update without a controller is skipped without a log entry.
                    if (_downloadJobControllersById.ContainsKey(updateToDownload.Id))
                    {
                        DownloadJobController currentDownloadJobController = _downloadJobControllersById[updateToDownload.Id];
                        
                        // Exit if source verification failed
                        if (currentDownloadJobController.DownloadState == DownloadState.Unavailable)
                        {
                            // A job whose URL failed verification gets no attempt and keeps its
                            // Unavailable entry.
                            continue;
                        }
                        if (_doesDownloadLoopRestart)
                        {
                            Logging.TraceInformation("Restarting loop.", GetType(), nameof(StartDownloadJob));
                            _doesDownloadLoopRestart = false;
                            StartDownloadJob(null);
                        }

                        // Any state other than Unstarted, for example one set by an earlier stop
                        // event, is left as it is.
                        if (currentDownloadJobController.DownloadState != DownloadState.Unstarted)
                        {
                            Logging.TraceInformation(String.Format(
                            "{0} is not in Unstarted state ({1}), skipping.",
                            updateToDownload.Id,
                            currentDownloadJobController.DownloadState), GetType(), nameof(StartDownloadJob));
                            continue;
                        }

                        // Check if already canceled
                        if (currentDownloadJobController.IsCanceled)
                        {
                            Logging.TraceInformation(String.Format(
                            "{0} is cancelled. Cancelling download.",
                            updateToDownload.Id), GetType(), nameof(StartDownloadJob));
                            // Reached only for an Unstarted job already flagged as cancelled.
                            currentDownloadJobController.CancelDownload();
                            continue;
                        }

                        // The same directory choice is used for the file check below.
                        string downloadDirectory = _downloadDirectory ?? new SettingsReadController().GetDsaDownloadDirectory();
                        
                        if (IsUpdateAlreadyDownloaded(updateToDownload.Id, updateToDownload.FileName, updateToDownload.Size, updateToDownload.Hash, downloadDirectory, isTelemetryInitiated))
                        {
                            Logging.TraceInformation(String.Format(
                            "Marking {0} downloaded because it's already downloaded.",
                            updateToDownload.Id), GetType(), nameof(StartDownloadJob));
                            // Both the job state and its progress entry are set, with byte counts
                            // equal to the expected size, so the entry reads as fully downloaded.
                            // The job count is not touched on this path.
                            currentDownloadJobController.DownloadState = DownloadState.Downloaded;
                            DownloadStatus downloadStatus = DownloadProgressByRecordId[updateToDownload.Id];
                            downloadStatus.Status = currentDownloadJobController.DownloadState;
                            downloadStatus.Size = updateToDownload.Size;
                            downloadStatus.BytesDownloaded = updateToDownload.Size;
                            continue;
                        }

                        // Change download job controller state to Downloading
                        currentDownloadJobController.DownloadState = DownloadState.Downloading;
                        
                        // Change dp state to Downloading
                        DownloadProgressByRecordId[updateToDownload.Id].Status = currentDownloadJobController.DownloadState;

                        // Start the download if not already downloaded
                        if (!currentDownloadJobController.IsDownloaded)
                        {
                            // The count rises before the start. When it reaches the limit, the
                            // gate is reset so the wait below blocks. Example with limit 5: starts
                            // 1 to 4 leave the gate open, and the fifth resets it until a stopped
                            // job drops the count to 4.
                            lock (_currentNumberOfJobsLock)
                            {
                                _currentNumberOfJobs++;
                                if (_concurrentDownloadsLimit <= _currentNumberOfJobs)
                                {
                                    // Limit of concurrent downloads is reached. Wait until some tasks finish.
                                    _jobsMaxNumLimitEvent.Reset();

                                }
                            }

                            // Start the download (counted first: a quick failure gives its slot back at once)
                            currentDownloadJobController.StartDownload(isTelemetryInitiated);
                        }

                        // Wait for a free slot without the lock that the running downloads report their progress under
                        Monitor.Exit(_downloadProgressLock);
                        // Also reached when the controller was already downloaded and nothing was
                        // started; the wait then blocks only if earlier jobs closed the gate.
                        _jobsMaxNumLimitEvent.WaitOne();
                        // Taken again before the next update is read; handlers may have changed
                        // entries in the meantime. The check after the loop signals completion for
                        // batches where every job was skipped or already on disk, and the stopped
                        // handler can signal it too.
                        Monitor.Enter(_downloadProgressLock);
                    }
                }
                // All the download jobs are done
                if (DownloadProgressByRecordId.Values.All(dp =>
                    dp.Status != DownloadState.Downloading &&
                    dp.Status != DownloadState.Queued &&
                    dp.Status != DownloadState.Unstarted))
                {
                    //Set downloads complete to ensure that the service will properly stop.
                    PersistentSession.GetInstance().DownloadsComplete();
                }
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Builds one telemetry event from the update's fields and the final state, with the state
        /// written as its numeric value by format "D", and sends it. Any exception is logged and
        /// not rethrown, so telemetry errors stay out of the stopped handler.
        /// </summary>
        private void RecordDownload(UpdateDownload update, DownloadState downloadState, long duration)
        {
            try
            {
                var evt = new TelemetryUpdateDetails
                {
                    SourceId = update.Id.ToString(),
                    SourceVersion = update.VersionNoMask,
                    SourceDate = update.TelemetryReleaseDate,
                    ComponentType = update.TelemetryComponentType,
                    FileName = update.FileName,
                    FileSize = update.Size,
                    PreviousVersion = update.TelemetryInstalledVersion,
                    PreviousDate = update.TelemetryInstalledDate,
                    Action = ((int)update.TelemetryDownloadAction).ToString(),
                    Duration = duration,
                    Result = downloadState.ToString("D")
                };

                // Matching entries are added one by one to the event's own collections.
                foreach (string match in update.TelemetryMatchingHardware)
                {
                    evt.MatchingHardware.Add(match);
                }
                foreach (string match in update.TelemetryMatchingSoftware)
                {
                    evt.MatchingSoftware.Add(match);
                }
                foreach (string match in update.TelemetryAdditionalMatching)
                {
                    evt.AdditionalMatching.Add(match);
                }

                Intel.DSA.CommonCore.Global.Telemetry.RecordDownload(evt);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), nameof(RecordDownload));
            }
        }

        /// <summary>
        /// - Check if all drivers are updated
        /// </summary>
        private void DownloadRecordStoppedDownloadingHandler(object sender, DownloadStoppedRestEventArgs downloadStoppedData)
        {
            // A stop reported as queued leaves the job count alone. Any other stop frees a slot
            // first, outside the progress lock.
            if (!downloadStoppedData.WasQueued)
            {
                DisposeDownloadJob();
            }

            lock (_downloadProgressLock)
            {
                // Update progress object
                DownloadProgressByRecordId[downloadStoppedData.DriverId].Status =
                    downloadStoppedData.Status;

                // Telemetry is recorded only for states that end the attempt. The update is looked
                // up in the current batch, so a stop for an id that is not in it records nothing.
                if (downloadStoppedData.Status != DownloadState.Downloading 
                    && downloadStoppedData.Status != DownloadState.Queued 
                    && downloadStoppedData.Status != DownloadState.Unstarted)
                {
                    UpdateDownload update = _updatesToDownload.FirstOrDefault(x => x.Id == downloadStoppedData.DriverId);
                    if (update != null)
                    {
                        RecordDownload(update, downloadStoppedData.Status, downloadStoppedData.Duration);
                    }
                }
                if (downloadStoppedData.Status == DownloadState.Downloaded)
                {
                    // Only Downloaded stops are saved to the persistent session, with the id
                    // passed as uint.
                    PersistentSession.GetInstance().SetIsDownloaded((uint)downloadStoppedData.DriverId);
                }
                
                // Signals completion once no entry is Downloading, Queued or Unstarted. This can
                // happen on more than one stop event, and also from StartDownloadJob.
                if (DownloadProgressByRecordId.Values.All(dp =>
                    dp.Status != DownloadState.Downloading &&
                    dp.Status != DownloadState.Queued &&
                    dp.Status != DownloadState.Unstarted))
                {
                    PersistentSession.GetInstance().DownloadsComplete();
                }
            }
        }

        /// <summary>
        /// Copies the latest total size and byte count into the record's entry. It blocks while
        /// StartDownloadJob holds the lock and proceeds once that loop waits on the gate. The id
        /// must already have an entry, or the indexer throws.
        /// </summary>
        private void DownloadProgressHandler(object sender, DataReceivedEventArgs dataReceived)
        {
            // Update DownloadProgressDS
            lock (_downloadProgressLock)
            {
                // Update dsDownloadProgress Size, if available
                DownloadProgressByRecordId[dataReceived.DriverId].Size = dataReceived.TotalSize;
                DownloadProgressByRecordId[dataReceived.DriverId].BytesDownloaded = dataReceived.BytesReceived;
            }
        }

        /// <summary>
        /// Frees one slot: the count drops by one, never below 0, and the gate opens whenever the
        /// count is under the limit. Example with limit 5: a count of 5 drops to 4, and since 5
        /// &gt; 4 the wait in StartDownloadJob returns.
        /// </summary>
        private void DisposeDownloadJob()
        {
            lock (_currentNumberOfJobsLock)
            {
                _currentNumberOfJobs--;
                if (_currentNumberOfJobs < 0)
                {
                    // Clamped so that extra stop events can't make the count negative.
                    _currentNumberOfJobs = 0;
                }

                if (_concurrentDownloadsLimit > _currentNumberOfJobs)
                {
                    // Limit of concurrent downloads is not reached.
                    // Notify waiting threads to continue waiting
                    // for all available slots to be filled.
                    _jobsMaxNumLimitEvent.Set();
                }
            }
        }
    }
}
