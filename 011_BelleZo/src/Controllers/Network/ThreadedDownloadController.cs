/*
 * Downloads one file on a thread-pool thread into a download folder, buffering it in memory before
 * writing to disk, checking its size and hash, and reporting progress and a final state through
 * two events. StartDownload queues DownloadThread, which calls Download. Download retries itself
 * on WebException with growing waits and timeouts. DownloadThread maps whatever exception finally
 * escapes to a DownloadState, and ProcessDownloadError and SetStopEvent then raise
 * DownloadStopped. CancelDownload and StopDownload run on the caller's thread and set IsCanceled,
 * which the read loop polls after each chunk. DownloadState is written by both the caller's thread
 * and the worker thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using DataReceivedEventArgs = BelleZo.Models.DataReceivedEventArgs;
using SourceEnvironment = Intel.DSA.CommonCore.Enums.SourceEnvironment;

namespace BelleZo.Controllers.Network
{
    /// <summary>
    ///     Class that handles downloading a file
    /// </summary>
    public class ThreadedDownloadController : LoggingBaseClass
    {
        /// <summary>
        /// The memory buffer is flushed to disk once adding the next chunk would pass this
        /// 8,388,608-byte limit. It is also the MemoryStream's starting capacity.
        /// </summary>
        private const int FILE_BUFFER_SIZE = 1048576*8; // 8MB
        /// <summary>
        /// Download runs with retryCount 0, 1, 2 and 3, so there are at most four requests. At
        /// retryCount 4 it rethrows the last WebException.
        /// </summary>
        private const int MAX_DOWNLOAD_ATTEMPTS = 4;

        /// <summary>
        /// Start is called before every attempt but the timer is not reset between retries, so the
        /// elapsed time includes failed attempts and retry sleeps until SetStopEvent stops it.
        /// </summary>
        private readonly Stopwatch _downloadTimer;
        private readonly SourceEnvironment _sourceEnvironment;
        /// <summary>
        /// Stored by StartDownload for the worker thread, and only used when a hash mismatch is
        /// recorded to telemetry.
        /// </summary>
        private bool _fromIntegrationBridge;

        /// <summary>
        /// Immutable copy of the UpdateDownload fields taken in the constructor.
        /// </summary>
        private readonly DownloadInfo _downloadInfo;

        /// <summary>
        ///     Downloading  progress delegate
        /// </summary>
        public event DataReceivedEvent DownloadProgress;

        /// <summary>
        ///     Download stopped delegate
        /// </summary>
        public event DownloadStoppedRestEvent DownloadStopped;

        // Tells us whether the download was queued already
        public bool WasQueued { get; set; }

        // Describes the download state
        public DownloadState DownloadState { get; set; }

        /// <summary>
        /// True only while the state is Downloaded. Cancelled, Failed and the error states all read
        /// as false.
        /// </summary>
        public bool IsDownloaded
        {
            get { return DownloadState.Downloaded == DownloadState; }
        }

        /// <summary>
        /// Only ever set to true in this class. StartDownload does not clear it, so a controller
        /// that was cancelled keeps the flag.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// The folder to download into; when null, the DSA download directory of the settings.
        /// </summary>
        internal string DownloadDirectory { get; set; }

        /// <summary>
        ///     Begin the downloading the update
        /// </summary>
        public void StartDownload(bool fromIntegrationBridge)
        {
            // The state is set to Queued before the work item is queued, so a CancelDownload that
            // arrives before the worker starts is recorded as a queued cancel.
            TraceMethodStart();
            DownloadState = DownloadState.Queued;

            _fromIntegrationBridge = fromIntegrationBridge;

            // Returns at once. DownloadThread runs later on a pool thread, and every progress and
            // stop event from the download is raised on that thread.
            ThreadPool.QueueUserWorkItem(DownloadThread);
            TraceMethodEnd();
        }

        /// <summary>
        ///     Cancels the download if initiated by user.
        /// </summary>
        public void CancelDownload()
        {
            TraceMethodStart();

            // WasQueued travels in the event args so listeners can tell a cancel before the worker
            // started from one during the transfer.
            if ((DownloadState.NotDownloaded == DownloadState) || (DownloadState == DownloadState.Queued))
            {
                WasQueued = true;
            }

            // The event is raised here with zero elapsed ticks, without waiting for the worker. A
            // worker mid-transfer later sees IsCanceled, deletes the file and calls this method
            // again, which raises a second Cancelled event.
            DownloadState = DownloadState.Cancelled;
            IsCanceled = true;
            DownloadStopped?.Invoke(this,
                new DownloadStoppedRestEventArgs(_downloadInfo.Id, DownloadState.Cancelled, 0) {WasQueued = WasQueued});
            TraceMethodEnd();
        }

        /// <summary>
        ///     Stops the download if initiated by system.
        /// </summary>
        public void StopDownload()
        {
            TraceMethodStart();
            // Only sets the flag: no event is raised and DownloadState is not changed. A running
            // worker ends through its own cancel path, which calls CancelDownload. In other
            // states, such as Downloaded or Cancelled, it only logs a warning.
            if ((DownloadState.Downloading == DownloadState) || (DownloadState.Queued == DownloadState) ||
                (DownloadState.Failed == DownloadState) || (DownloadState.NotDownloaded == DownloadState))
            {
                IsCanceled = true;
            }
            else
            {
                Logging.TraceWarning(
                    $"Not stopping {_downloadInfo.Id} because DownloadState is {DownloadState}", GetType(), nameof(StopDownload));
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// Set on every exit path of Download. It is an AutoResetEvent, so each Set releases a
        /// single waiter, and nothing in this class waits on it.
        /// </summary>
        private AutoResetEvent DownloadThreadExitedEvent { get; } = new AutoResetEvent(false);

        internal ThreadedDownloadController(UpdateDownload updateDownload, SourceEnvironment sourceEnvironment)
        {
            // A Size of 0 turns off the expected-size check in Download.
            _downloadInfo = new DownloadInfo(updateDownload.FileName, updateDownload.Id, updateDownload.DownloadUrl, updateDownload.Size, updateDownload.Hash);
            _sourceEnvironment = sourceEnvironment;
            _downloadTimer = new Stopwatch();
        }

        /// <summary>
        /// stateInfo is null because the single-argument QueueUserWorkItem overload is used.
        /// </summary>
        private void DownloadThread(object stateInfo)
        {
            TraceMethodStart($"stateInfo: {stateInfo}");
            // Switching to Downloading and clearing WasQueued first means a cancel from here on is
            // reported as an active, not queued, download.
            DownloadState = DownloadState.Downloading;
            WasQueued = false;

            // Send a 0 percent progress event
            DownloadProgress?.Invoke(this, new DataReceivedEventArgs(_downloadInfo.Id, 0L, 100L));
            Logging.TraceInformation("Start downloading file: " + _downloadInfo.FileName, GetType(), nameof(DownloadThread));

            try
            {
                // Starts the first attempt. Retries happen inside Download, so any exception
                // caught below is final.
                Download(0, null);
            }
            catch (WebException wex)
            {
                // Download catches WebException itself, so one only reaches here after all four
                // attempts. It is mapped to Timeout whatever the HTTP cause, for example a 404.
                DownloadState = DownloadState.Timeout;
                ProcessDownloadError(wex, DownloadState);
            }
            catch (NullReferenceException nre)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(nre, DownloadState);
            }
            catch (IOException ioe)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(ioe, DownloadState);
            }
            catch (UnauthorizedAccessException ue)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(ue, DownloadState);
            }
            catch (DriverUnavailableException due)
            {
                // Raised when the server answers with a text/html page instead of the file.
                DownloadState = DownloadState.Unavailable;
                ProcessDownloadError(due, DownloadState);
            }
            catch (WrongDownloadSizeException wse)
            {
                // The expected size from the constructor did not match ContentLength. This is not
                // retried.
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(wse, DownloadState);
            }
            catch (WrongDownloadHashException whe)
            {
                // The file was fully received but its hash differed, and it has already been
                // deleted.
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(whe, DownloadState);
            }
            catch (Exception ex)
            {
                // something went very very wrong...
                DownloadState = DownloadState.Failed;
                // This also catches the plain Exceptions thrown for an unsafe directory or file,
                // or a folder that cannot be created. None of these are retried.
                ProcessDownloadError(ex, DownloadState);
            }
            TraceMethodEnd();
        }


        /// <summary>
        /// Each caught WebException recurses with retryCount + 1, so the stack grows by at most
        /// four frames. Any other exception escapes to DownloadThread on the first try.
        /// </summary>
        void Download(int retryCount, Exception lastException)
        {
            // function with recursive retries
            const int timeoutIncrementMillis = DownloadController.RESPONSE_TIMEOUT;
            // Attempt n gets (n + 1) × RESPONSE_TIMEOUT. For example, retryCount 3 gives four
            // times the base timeout.
            int timeoutMillis = timeoutIncrementMillis;
            if (retryCount < MAX_DOWNLOAD_ATTEMPTS)
            {
                if (retryCount > 0)
                {
                    // wait before retrying (we sleep 1s, 3s, 5s each time around)
                    var sleepMillis = 1000 + (retryCount - 1) * 2000;
                    timeoutMillis += retryCount * timeoutIncrementMillis;
                    Logging.TraceInformation(
                        $"Waiting {sleepMillis / 1000} seconds before retrying download of {_downloadInfo.DownloadUrl} with {timeoutMillis}ms timeout", GetType(), nameof(Download));
                    // This blocks the pool thread, and IsCanceled is not checked while sleeping,
                    // so a cancel takes effect only once reading starts.
                    Thread.Sleep(sleepMillis);
                }

                try
                {
                    // Counted per attempt. A retry starts from zero and FileMode.Create rewrites
                    // the file, so there is no resuming.
                    long bytesReceived = 0L;

                    // Verify the download url
                    if(!SecurityController.VerifyDownloadUrl(_downloadInfo.DownloadUrl, _sourceEnvironment))
                    {
                        // url was not valid, so stop here
                        DownloadState = DownloadState.Failed;
                        // With no subscriber, the invalid URL is neither logged nor reported. Only
                        // the state and the exit event change.
                        if (DownloadStopped != null)
                        {
                            Logging.TraceError($"The Request URL ({_downloadInfo.DownloadUrl}) for driver {_downloadInfo.Id} is invalid. Cannot download.", GetType(), nameof(Download));
                            DownloadStopped(this, new DownloadStoppedRestEventArgs(_downloadInfo.Id, DownloadState.Failed, 0));
                        }
                        DownloadThreadExitedEvent.Set();
                        return;
                    }

                    ISettingsRead settingsRead = new SettingsReadController();
                    // The directory and the safety checks are resolved again on every attempt.
                    string downloadsDirectory = DownloadDirectory ?? settingsRead.GetDsaDownloadDirectory();

                    var fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                    // An unsafe directory throws a plain Exception, which ends as Failed with no
                    // retry.
                    if (fileSystemSafetyController.IsDirectorySafe(downloadsDirectory) != PathSafetyEnum.SafeDirectory)
                    {
                        throw new Exception("Downloads directory is not safe");
                    }

                    var downloadDirectoryExists = Directory.Exists(downloadsDirectory);
                    if (!downloadDirectoryExists)
                    {
                        // Creation goes through the settings-based DSA setup, not through
                        // downloadsDirectory itself.
                        if (!fileSystemSafetyController.CreateOrVerifyDsaDirectoriesAndFiles(settingsRead))
                        {
                            throw new Exception("Downloads directory does not exist and cannot be created");
                        }
                    }

                    // FileName is used exactly as given, and IsFileSafe below decides whether the
                    // combined path is acceptable.
                    var outputFileName = Path.Combine(downloadsDirectory, _downloadInfo.FileName);

                    if (fileSystemSafetyController.IsFileSafe(outputFileName) != PathSafetyEnum.SafeFile)
                    {
                        throw new Exception(_downloadInfo.FileName + " is not safe");
                    }

                    var httpRequest = (HttpWebRequest)WebRequest.Create(_downloadInfo.DownloadUrl);
                    DsaApp.Download.AddUserAgentToHttpWebRequest(httpRequest);
                    // start timer
                    _downloadTimer.Start();
                    // For HttpWebRequest this limits GetResponse. Reads from the response stream
                    // are governed by ReadWriteTimeout instead.
                    httpRequest.Timeout = timeoutMillis;

                    // Error HTTP statuses make GetResponse throw WebException, which leads into
                    // the retry path.
                    using (WebResponse httpResponse = httpRequest.GetResponse())
                    {
                        NetworkLogging.TraceInformation("Url: " + _downloadInfo.DownloadUrl + " Verb: " + httpRequest.Method, GetType(), nameof(Download));

                        // An exact string match, so a value such as "text/html; charset=utf-8"
                        // passes this check.
                        if (httpResponse.ContentType == "text/html")
                        {
                            Logging.TraceError($"{_downloadInfo.DownloadUrl} not found.", GetType(), nameof(Download));
                            throw new DriverUnavailableException("Failed to access URL: " + _downloadInfo.DownloadUrl);
                        }

                        // This is -1 when the server sends no length. With FileSize 0 the loop
                        // then ends after the first chunk, because -1 > bytesReceived is false,
                        // and the file is deleted as incomplete.
                        var actualFileSize = httpResponse.ContentLength;
                        Logging.TraceInformation($"Retrieved file size from request response, ContentLength: {httpResponse.ContentLength}, File size: {actualFileSize}, File name: {_downloadInfo.FileName}",
                                GetType(), nameof(Download));

                        // FileSize 0 skips the comparison. Otherwise any mismatch, including -1,
                        // fails without retry.
                        if (_downloadInfo.FileSize != 0 && _downloadInfo.FileSize != actualFileSize)
                        {
                            Logging.TraceError($"File size is incorrect for driver {_downloadInfo.Id}. Expected {_downloadInfo.FileSize}, but got {actualFileSize}. Cannot download.", GetType(), nameof(Download));
                            throw new WrongDownloadSizeException("File size is incorrect for URL: " + _downloadInfo.DownloadUrl);
                        }

                        using (var dataBufferWriter = new MemoryStream(FILE_BUFFER_SIZE))
                        {
                            using (Stream httpResponseStream = httpResponse.GetResponseStream())
                            {
                                using (
                                    var objFile = new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    // The number of valid bytes in dataBufferWriter, which the
                                    // flush logic relies on instead of the stream length.
                                    int dataBufferBufferCount = 0;
                                    var dataBuffer = new byte[4096]; // 4KB
                                    do
                                    {
                                        // Read may return fewer than 4096 bytes. Zero means the
                                        // body ended, and breaking here skips the size-based loop
                                        // condition.
                                        int bytesSize = httpResponseStream.Read(dataBuffer, 0, dataBuffer.Length);
                                        if (bytesSize == 0)
                                        {
                                            break;
                                        }
                                        //-- the data buffer is full --//
                                        if (FILE_BUFFER_SIZE < dataBufferBufferCount + bytesSize)
                                        {
                                            // Write the buffer to file
                                            objFile.Write(dataBufferWriter.ToArray(), 0, dataBufferBufferCount);
                                            // Rewinding makes later writes overwrite, but the
                                            // stream keeps its old length, so ToArray can hold
                                            // stale bytes past the count. That is why each file
                                            // write passes dataBufferBufferCount. With full
                                            // 4096-byte chunks, 2048 chunks fill exactly 8,388,608
                                            // bytes and the 2049th triggers this flush.
                                            dataBufferWriter.Seek(0, SeekOrigin.Begin);
                                            dataBufferBufferCount = 0;
                                        }
                                        // Write to data buffer
                                        dataBufferWriter.Write(dataBuffer, 0, bytesSize);
                                        dataBufferBufferCount += bytesSize;
                                        bytesReceived += bytesSize;

                                        // Erase the byte buffer
                                        Array.Clear(dataBuffer, 0, dataBuffer.Length);

                                        // Send an update as progress is made
                                        DownloadProgress?.Invoke(this, new DataReceivedEventArgs(_downloadInfo.Id, bytesReceived, actualFileSize));

                                        // Checked after the chunk is buffered and progress is
                                        // reported, so a cancel still counts the current chunk.
                                        if (IsCanceled)
                                        {
                                            Logging.TraceInformation($"Exiting download because of cancel for {_downloadInfo.Id}", GetType(), nameof(Download));
                                            break;
                                        }
                                    } while (actualFileSize > bytesReceived);
                                    //-- Write the buffer one last time --//
                                    if (dataBufferBufferCount != 0)
                                    {
                                        // Flushes what remains after the loop, whether it ended
                                        // normally, on a short body or on a cancel.
                                        objFile.Write(dataBufferWriter.ToArray(), 0, dataBufferBufferCount);
                                        dataBufferWriter.Seek(0, SeekOrigin.Begin);
                                    }
                                    // close the stream
                                    objFile.Close();

                                    // Only save if completed
                                    if (IsCanceled || actualFileSize != bytesReceived)
                                    {
                                        if (IsCanceled)
                                        {
                                            Logging.TraceInformation($"Deleting cancelled download {outputFileName} {_downloadInfo.Id}", GetType(), nameof(Download));
                                        }
                                        else
                                        {
                                            Logging.TraceInformation($"Deleting incomplete download {outputFileName} {_downloadInfo.Id}", GetType(), nameof(Download));
                                        }

                                        try
                                        {
                                            // Delete file on cancellation.
                                            fileSystemSafetyController.SafeFileDelete(outputFileName);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Log for debug purpose only.
                                            Logging.TraceWarning("Failed to delete file", ex, GetType(), nameof(Download));
                                        }

                                        // A truncated body is also routed here, so it ends as
                                        // Cancelled, with zero ticks, rather than Failed.
                                        // SetStopEvent is not called, so the timer is left
                                        // running.
                                        CancelDownload();
                                        DownloadThreadExitedEvent.Set();
                                    }
                                    else //-- success --//
                                    {
                                        //-- calculate the hash to ensure we got what we asked for --//
                                        var checkHash = SecurityController.CalculateDownloadCenterFileHash(outputFileName);

                                        // Hex case is ignored. A null expected hash never matches,
                                        // so the file is deleted and the download fails.
                                        if (!checkHash.Equals(_downloadInfo.FileHash, StringComparison.OrdinalIgnoreCase))
                                        {
                                            Logging.TraceError($"File hash is incorrect for driver {_downloadInfo.Id}. Expected {_downloadInfo.FileHash}, but got {checkHash}.", GetType(), nameof(Download));
                                            Telemetry.RecordException(new HashIncorrectException(_downloadInfo.Id.ToString()), GetType(), _fromIntegrationBridge, nameof(Download));

                                            try
                                            {
                                                // Delete file on if hash is incorrect
                                                fileSystemSafetyController.SafeFileDelete(outputFileName);
                                            }
                                            catch (Exception ex)
                                            {
                                                // Log for debug purpose only.
                                                Logging.TraceWarning("Failed to delete downloaded file with bad hash", ex, GetType(), nameof(Download));
                                            }

                                            // The catch below only handles WebException, so this
                                            // reaches DownloadThread and ends as Failed without
                                            // retry.
                                            throw new WrongDownloadHashException("Downloaded file hash is incorrect for URL: " + _downloadInfo.DownloadUrl);
                                        }


                                        // Set before SetStopEvent so the event args and
                                        // IsDownloaded agree when listeners run.
                                        DownloadState = DownloadState.Downloaded;

                                        Logging.TraceInformation($"Downloaded driver size: {actualFileSize}, total size: {bytesReceived}, file name: {_downloadInfo.FileName}, hash: {checkHash}", GetType(), nameof(Download));

                                        SetStopEvent(DownloadState);
                                    }
                                }
                            }
                        }

                    }
                }
                catch (WebException wex)
                {
                    Logging.TraceInformation($"Web exception while downloading {_downloadInfo.DownloadUrl}: {wex.Message}", GetType(), nameof(Download));
                    // Retries with the caught exception kept, so it can be rethrown once the
                    // attempts run out.
                    this.Download(retryCount + 1, wex);
                }
            }
            else
            {
                // Reached only with retryCount == 4, where lastException is the WebException from
                // the fourth attempt.
                Logging.TraceInformation($"Failed to download {_downloadInfo.DownloadUrl} after {MAX_DOWNLOAD_ATTEMPTS} attempts. Aborting.", GetType(), nameof(Download));
                // do not try this URL again
                throw lastException;
            }
        }

        /// <summary>
        /// Shared by every catch in DownloadThread, so every failure both logs and raises
        /// DownloadStopped with the chosen state.
        /// </summary>
        private void ProcessDownloadError(Exception ex, DownloadState stoppedState)
        {
            Logging.TraceError(ex, _downloadInfo.DownloadUrl, GetType(), nameof(ProcessDownloadError));
            SetStopEvent(stoppedState);
        }

        private void SetStopEvent(DownloadState stoppedState)
        {
            _downloadTimer.Stop();
            long downloadElapsedTicks = _downloadTimer.ElapsedTicks;
            // Resetting means the next download starts timing from zero.
            _downloadTimer.Reset();

            // ElapsedTicks counts Stopwatch ticks, scaled by Stopwatch.Frequency, not TimeSpan
            // ticks.
            DownloadStopped?.Invoke(this, new DownloadStoppedRestEventArgs(_downloadInfo.Id, stoppedState, downloadElapsedTicks));
            // Together with the exit-event sets in Download, this covers every way the worker
            // finishes.
            DownloadThreadExitedEvent.Set();
        }

        /// <summary>
        /// The exception that is thrown when the driver is unavailable at the server
        /// </summary>
        private class DriverUnavailableException : Exception
        {
            public DriverUnavailableException(string s)
                : base(s)
            { }
        }

        /// <summary>
        /// The exception that is thrown when the expected file size does not match the downloaded file size
        /// Indicates corrupted driver download or server error
        /// </summary>
        private class WrongDownloadSizeException : Exception
        {
            public WrongDownloadSizeException(string s)
                : base(s)
            { }
        }

        /// <summary>
        /// The exception that is thrown when the expected file hash does not match the downloaded file hash
        /// Indicates corrupted driver download or server error
        /// </summary>
        private class WrongDownloadHashException : Exception
        {
            public WrongDownloadHashException(string s)
                : base(s)
            { }
        }

        /// <summary>
        /// Holds the values fixed at construction that Download reads on every attempt.
        /// </summary>
        private class DownloadInfo
        {
            internal string FileName { get; }

            internal int Id { get; }

            internal string DownloadUrl { get; }

            internal long FileSize { get; }

            internal string FileHash { get; }

            internal DownloadInfo(string fileName, int id, string downloadUrl, long fileSize, string fileHash)
            {
                FileName = fileName;
                Id = id;
                DownloadUrl = downloadUrl;
                FileSize = fileSize;
                FileHash = fileHash;
            }
        }
    }
}
