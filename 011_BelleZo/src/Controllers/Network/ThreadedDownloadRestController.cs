/*
 * Downloads one software file on a thread-pool thread, checks it against the expected size and MD5
 * hash, and reports progress and the outcome through events. StartDownload prepares the directory,
 * marks the state Queued and queues DownloadThread, which calls Download and maps any exception
 * that escapes to a DownloadState. Download retries web failures by calling itself with a higher
 * count, streams the response to disk through an in-memory buffer, and deletes the file on
 * cancellation, a short read or a hash mismatch. StopDownload sets a flag that the copy loop
 * checks after each chunk. Each exit from DownloadThread sets DownloadThreadExitedEvent.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Network;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;

namespace BelleZo.Controllers.Network
{
    public class ThreadedDownloadRestController : LoggingBaseClass
    {
        /// <summary>
        /// Thrown when the server answers with an HTML page; DownloadThread maps it to the
        /// Unavailable state.
        /// </summary>
        private class DriverUnavailableException : Exception
        {
            public DriverUnavailableException(string s) : base(s)
            {
            }
        }

        /// <summary>
        /// Thrown when ContentLength differs from a non-zero expected size; DownloadThread maps it
        /// to Failed.
        /// </summary>
        private class WrongDownloadSizeException : Exception
        {
            public WrongDownloadSizeException(string s) : base(s)
            {
            }
        }

        /// <summary>
        /// Thrown when the MD5 of the saved file differs from the expected hash; DownloadThread
        /// maps it to Failed.
        /// </summary>
        private class WrongDownloadHashException : Exception
        {
            public WrongDownloadHashException(string s) : base(s)
            {
            }
        }

        #region Constants

        /// <summary>
        /// Capacity of the in-memory buffer that collects 4 KB network reads before they are
        /// written to disk: 8 * 1024 * 1024 = 8,388,608 bytes.
        /// </summary>
        private const int FILE_BUFFER_SIZE = 8 * 1024 * 1024; //8MB

        /// <summary>
        /// Download runs with retryCount 0 to 3, so a WebException is retried at most three times
        /// after the first attempt.
        /// </summary>
        private const int MAX_DOWNLOAD_ATTEMPTS = 4;

        #endregion

        private readonly AvailableSoftware _update;

        private string _downloadDirectory;


        #region Events

        public event DataReceivedRestEvent DownloadProgress;

        public event DownloadStoppedRestEvent DownloadStopped;

        #endregion

        /// <summary>
        /// Set on each way out of DownloadThread, including the early return for a download
        /// cancelled before it started; as an AutoResetEvent, each Set releases one waiter.
        /// </summary>
        private AutoResetEvent DownloadThreadExitedEvent { get; } = new AutoResetEvent(false);

        #region Properties

        /// <summary>
        /// True when cancellation came before the worker started (state None or Queued); it is
        /// reported in the cancel event and cleared once the worker begins.
        /// </summary>
        public bool WasQueued
        {
            get;
            set;
        }

        public DownloadState DownloadState { get; set; }

        public bool IsDownloaded => DownloadState.Downloaded == DownloadState;

        /// <summary>
        /// Read by the copy loop after each chunk; once StopDownload sets it, Download deletes the
        /// partial file and reports cancellation.
        /// </summary>
        public bool IsCanceled { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a ThreadedDownloadController object
        /// </summary>
        /// <param name="availableUpdate">The update to be downloaded</param>
        public ThreadedDownloadRestController(AvailableSoftware availableUpdate)
        {
            _update = availableUpdate;
        }
        #endregion

        #region Interface methods
        /// <summary>
        /// Starts downloading the provided driver to the provided directory
        /// </summary>
        /// <param name="downloadDirectory">Directory path where the driver will be downloaded</param>
        public void StartDownload(string downloadDirectory)
        {
            TraceMethodStart($"downloadDirectory: {downloadDirectory}");

            // Kept for Download, which builds the destination path from this directory and the
            // file name.
            _downloadDirectory = downloadDirectory;
            if (!Directory.Exists(_downloadDirectory))
            {
                Directory.CreateDirectory(_downloadDirectory);
            }

            // Set before queuing so that this assignment cannot overwrite the Downloading state
            // that the worker sets when it starts.
            DownloadState = DownloadState.Queued;
            ThreadPool.QueueUserWorkItem(DownloadThread);
            TraceMethodEnd();
        }

        /// <summary>
        /// Cancels an ongoing download. If the download was queued but not started yet, it will never start and
        /// the relevant event will be called here
        /// </summary>
        public void CancelDownload()
        {
            TraceMethodStart();
            // A cancel before the worker has started is flagged so listeners can tell it apart
            // from stopping a running download.
            if (DownloadState == DownloadState.None || DownloadState == DownloadState.Queued)
            {
                WasQueued = true;
            }

            DownloadState = DownloadState.Cancelled;
            // The event is raised at once on the caller's thread, whatever the previous state was.
            DownloadStopped?.Invoke(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId, DownloadState.Cancelled)
            {
                WasQueued = WasQueued
            });
            TraceMethodEnd();

        }

        /// <summary>
        /// Stops an ongoing download thread
        /// </summary>
        public void StopDownload()
        {
            TraceMethodStart();
            // Only these states set the flag; in any other state, such as Downloaded or Cancelled,
            // the request is only logged.
            if (DownloadState == DownloadState.Downloading || DownloadState == DownloadState.Queued || DownloadState == DownloadState.Failed || DownloadState == DownloadState.None)
            {
                IsCanceled = true;
            }
            else
            {
                Logging.TraceWarning($"Not stopping {_update.DownloadCenterRecord.RecordId} because DownloadState is {DownloadState}", GetType(), "", "StopDownload");
            }
            TraceMethodEnd();
        }
        #endregion

        #region Thread methods
        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="stateInfo"></param>
        private void DownloadThread(object stateInfo)
        {
            TraceMethodStart($"stateInfo: {stateInfo}");
            // CancelDownload ran before the pool thread got here and already raised
            // DownloadStopped, so the worker only signals its exit.
            if (DownloadState == DownloadState.Cancelled)
            {
                DownloadThreadExitedEvent.Set();
                TraceMethodEnd();
                return;
            }
            DownloadState = DownloadState.Downloading;
            WasQueued = false;
            // An initial report of 0 of 100 tells listeners the download has started before the
            // real size is known.
            DownloadProgress?.Invoke(this, new DataReceivedRestEventArgs(_update.DownloadCenterRecord.RecordId, 0, 100));
            Logging.TraceInformation("Start downloading file: " + _update.File.Name, GetType(), "", nameof(DownloadThread));
            try
            {
                // Starts at attempt 0 with no previous exception; WebExceptions are retried inside
                // Download, so one that reaches the catch below means every attempt failed.
                Download(0, null);
            }
            catch (WebException e)
            {
                // Set the download state to Timeout, if the download fails with a WebException.
                DownloadState = DownloadState.Timeout;
                ProcessDownloadError(e, DownloadState);
            }
            catch (NullReferenceException e)
            {
                // Null references, IO errors and access denials are all reported as write errors.
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(e, DownloadState);
            }
            catch (IOException e)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(e, DownloadState);
            }
            catch (UnauthorizedAccessException e)
            {
                DownloadState = DownloadState.WriteError;
                ProcessDownloadError(e, DownloadState);
            }
            catch (DriverUnavailableException e)
            {
                DownloadState = DownloadState.Unavailable;
                ProcessDownloadError(e, DownloadState);
            }
            catch (WrongDownloadSizeException e)
            {
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(e, DownloadState);
            }
            catch (WrongDownloadHashException e)
            {
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(e, DownloadState);
            }
            catch (Exception e)
            {
                // Anything else, including the exception Download throws for an unsafe path, ends
                // as Failed.
                DownloadState = DownloadState.Failed;
                ProcessDownloadError(e, DownloadState);
            }
            TraceMethodEnd();
        }

        /// <summary>
        /// Retries by recursion: each WebException in the try leads to a call with retryCount + 1
        /// and that exception, and once retryCount reaches MAX_DOWNLOAD_ATTEMPTS the last exception
        /// is rethrown. Other exceptions leave at once without a retry.
        /// </summary>
        private void Download(int retryCount, Exception lastException)
        {
            int downloadTimeOutInMilliseconds = DownloadController.RESPONSE_TIMEOUT;
            if (retryCount < MAX_DOWNLOAD_ATTEMPTS)
            {
                if (retryCount > 0)
                {
                    //Every time we retry, we will wait longer to download and the download timeout will be even longer
                    int sleepTime = (1000 + (retryCount - 1) * 2000);
                    // Worked numbers, with T as RESPONSE_TIMEOUT: retry 1 waits 1 s and uses 2T,
                    // retry 2 waits 3 s and uses 3T, retry 3 waits 5 s and uses 4T.
                    downloadTimeOutInMilliseconds += retryCount * DownloadController.RESPONSE_TIMEOUT;
                    Logging.TraceInformation($"Waiting {sleepTime / 1000} seconds before retrying download of {_update.File.Url} with {downloadTimeOutInMilliseconds}ms timeout", GetType(), "", nameof(Download));
                    Thread.Sleep(sleepTime);
                }

                try
                {
                    long totalBytesDownloaded = 0;

                    // A new request is built on every attempt, so each attempt gets its own
                    // timeout.
                    HttpWebRequest downloadMetaDataRequest = (HttpWebRequest)WebRequest.Create(_update.File.Url);

                    Intel.DSA.CommonCore.Global.Download.AddUserAgentToHttpWebRequest(downloadMetaDataRequest);

                    // When the check fails, the method returns without throwing, so DownloadThread
                    // sets no further state; the Failed event goes only to existing subscribers.
                    if (!SecurityController.ValidateHttpWebRequest(downloadMetaDataRequest))
                    {
                        DownloadState = DownloadState.Failed;
                        if (DownloadStopped != null)
                        {
                            Logging.TraceError($"The Request URL ({_update.File.Url}) for driver {_update.DownloadCenterRecord.RecordId} is invalid. Cannot download.", GetType(), "", nameof(Download));
                            DownloadStopped(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId, DownloadState.Failed));
                        }

                        DownloadThreadExitedEvent.Set();
                        return;
                    }



                    string destinationFilePath = Path.Combine(_downloadDirectory, _update.File.Name);
                    FileHelper fileHelper = new FileHelper();

                    // If the target path is not reported safe, any existing file there is deleted,
                    // with errors ignored, and the path is checked again. A second failure aborts
                    // with a plain Exception, which DownloadThread maps to Failed.
                    if (fileHelper.IsFileSafe(destinationFilePath) != FileHelper.PathSafetyEnum.FileSafe)
                    {
                        try
                        {
                            if (File.Exists(destinationFilePath))
                            {
                                File.Delete(destinationFilePath);
                            }
                        }
                        catch (Exception) { }

                        if (fileHelper.IsFileSafe(destinationFilePath) != FileHelper.PathSafetyEnum.FileSafe)
                        {
                            throw new Exception(destinationFilePath + " is not safe");
                        }
                    }

                    // The timeout grows with retryCount as computed above and is applied before
                    // GetResponse sends the request.
                    downloadMetaDataRequest.Timeout = downloadTimeOutInMilliseconds;
                    using (WebResponse webResponse = downloadMetaDataRequest.GetResponse())
                    {

                        // An HTML reply is taken to mean the file is not there; this is not a
                        // WebException, so no retry follows.
                        if (webResponse.ContentType == "text/html")
                        {
                            Logging.TraceError(_update.File.Url + " not found.", GetType(), "", nameof(Download));
                            throw new DriverUnavailableException("Failed to access URL: " + _update.File.Url);
                        }

                        long actualFileSize = webResponse.ContentLength;

                        Logging.TraceInformation($"Retrieved file size from request response, ContentLength: {webResponse.ContentLength}, File size: {actualFileSize}, File name: {_update.File.Name}", GetType(), "", nameof(Download));

                        // A File.Size of 0 means the expected size is unknown, so the size check
                        // is skipped.
                        if (_update.File.Size != 0)
                        {
                            if (_update.File.Size != actualFileSize)
                            {
                                Logging.TraceError($"File size is incorrect for driver {_update.DownloadCenterRecord.RecordId}. Expected {_update.File.Size}, but got {actualFileSize}. Cannot download.", GetType(), "", nameof(Download));
                                throw new WrongDownloadSizeException("File size is incorrect for URL: " + _update.File.Url);
                            }
                        }

                        using (MemoryStream dataBuffer = new MemoryStream(FILE_BUFFER_SIZE))
                        {
                            using (Stream sourceFileStream = webResponse.GetResponseStream())
                            {
                                using (FileStream destinationFileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    // Counts bytes written to dataBuffer since the last flush. It
                                    // is used instead of the stream length because Seek(0) rewinds
                                    // without shortening the stream, which leaves stale bytes past
                                    // bufferPos.
                                    int bufferPos = 0;
                                    byte[] tempBuffer = new byte[0x1000];
                                    do
                                    {
                                        int bytesRead = sourceFileStream.Read(tempBuffer, 0, tempBuffer.Length);
                                        if (bytesRead == 0)
                                        {
                                            break;
                                        }
                                        // Flushes before a chunk would overflow the buffer. For
                                        // example, with 2,048 full 4 KB chunks buffered, bufferPos
                                        // is 8,388,608, and the next 4,096 bytes would exceed
                                        // FILE_BUFFER_SIZE, so the buffer is written out first.
                                        if (FILE_BUFFER_SIZE < bufferPos + bytesRead)
                                        {
                                            destinationFileStream.Write(dataBuffer.ToArray(), 0, bufferPos);
                                            dataBuffer.Seek(0, SeekOrigin.Begin);
                                            bufferPos = 0;
                                        }
                                        dataBuffer.Write(tempBuffer, 0, bytesRead);
                                        bufferPos += bytesRead;
                                        totalBytesDownloaded += bytesRead;
                                        Array.Clear(tempBuffer, 0, tempBuffer.Length);
                                        // Progress is reported after each chunk as bytes received
                                        // so far against the response's ContentLength.
                                        DownloadProgress?.Invoke(this, new DataReceivedRestEventArgs(_update.DownloadCenterRecord.RecordId, totalBytesDownloaded, actualFileSize));

                                        if (IsCanceled)
                                        {
                                            Logging.TraceInformation($"Exiting download because of cancel for {_update.DownloadCenterRecord.RecordId}", GetType(), "", nameof(Download));
                                            break;
                                        }
                                    }
                                    while (actualFileSize > totalBytesDownloaded);

                                    //Write out remaining data in dataBuffer
                                    if (bufferPos != 0)
                                    {
                                        destinationFileStream.Write(dataBuffer.ToArray(), 0, bufferPos);
                                        dataBuffer.Seek(0, SeekOrigin.Begin);
                                    }

                                    // Closing here releases the FileShare.None handle, which would
                                    // otherwise block the delete or the hash read that follows.
                                    destinationFileStream.Close();
                                    // A cancel and a stream that ends short of ContentLength both
                                    // remove the file and go through CancelDownload, so either
                                    // case is reported as Cancelled.
                                    if (IsCanceled || actualFileSize != totalBytesDownloaded)
                                    {
                                        if (IsCanceled)
                                        {
                                            Logging.TraceInformation($"Deleting cancelled download {destinationFilePath} {_update.DownloadCenterRecord.RecordId}", GetType(), "", "Download");
                                        }
                                        else
                                        {
                                            Logging.TraceInformation($"Deleting incomplete download {destinationFilePath} {_update.DownloadCenterRecord.RecordId}", GetType(), "", "Download");
                                        }

                                        File.Delete(destinationFilePath);
                                        CancelDownload();
                                        DownloadThreadExitedEvent.Set();
                                        return;
                                    }

                                    // An empty or whitespace hash skips verification.
                                    if (!string.IsNullOrWhiteSpace(_update.File.Hash))
                                    {
                                        string hash;

                                        //If we're able to open and read the file stream, we also should close it, otherwise we have a handle open to the file and can't delete it if need be
                                        using (FileStream fileStream = File.OpenRead(destinationFilePath))
                                        {
                                            using (MD5 mD5 = MD5.Create())
                                            {
                                                StringBuilder sBuilder = new StringBuilder();
                                                foreach (byte singleByte in mD5.ComputeHash(fileStream))
                                                {
                                                    // Each byte becomes two lowercase hex digits, for
                                                    // example 0xAB becomes "ab", and the comparison
                                                    // below is an exact, case-sensitive string match
                                                    // against the stored hash.
                                                    sBuilder.Append(singleByte.ToString("x2"));
                                                }
                                                hash = sBuilder.ToString();
                                            }
                                        }

                                        if (hash != _update.File.Hash)
                                        {
                                            // Deleted before throwing, so a file that failed
                                            // verification does not stay in the download
                                            // directory.
                                            File.Delete(destinationFilePath);
                                            Logging.TraceError($"File hash is incorrect for driver {_update.DownloadCenterRecord.RecordId}. Expected {_update.File.Hash}, but got {hash}. Cannot download.", GetType(), "", nameof(Download));
                                            throw new WrongDownloadHashException("Downloaded file hash is incorrect for URL: " + _update.File.Url);
                                        }
                                    }

                                    // All conditions satisfy, we can fire up the Stop event, for downloaded state
                                    DownloadState = DownloadState.Downloaded;
                                    Logging.TraceInformation($"Downloaded driver size: {actualFileSize}, total size: {totalBytesDownloaded}, file name {_update.File.Name}", GetType(), "", nameof(Download));
                                    // Raises DownloadStopped with the Downloaded state and signals
                                    // the exit event.
                                    SetStopEvent(DownloadState);
                                }
                            }
                        }
                    }
                }
                catch (WebException webException)
                {
                    Logging.TraceInformation($"Web exception while downloading {_update.File.Url}: {webException.Message}", GetType(), "", nameof(Download));
                    // Failures of the recursive call, including its final rethrow, leave through
                    // this catch block and are not caught again at this level.
                    Download(retryCount + 1, webException);
                }

            }
            else
            {
                Logging.TraceInformation($"Failed to download {_update.File.Url} after {MAX_DOWNLOAD_ATTEMPTS} attempts. Aborting.", GetType(), "", nameof(Download));
                // Rethrows the WebException from the last attempt, which DownloadThread turns into
                // the Timeout state.
                throw lastException;
            }
        }



        /// <summary>
        /// Handles cleanup of download Error
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="stoppedState"></param>
        private void ProcessDownloadError(Exception ex, DownloadState stoppedState)
        {
            // Logging trace error for ThreadDownloadController logs
            Logging.TraceError(ex, GetType(), _update.File.Url ?? "", "ProcessDownloadError");

            // Each error path reports its mapped state through DownloadStopped and signals the
            // exit event.
            SetStopEvent(stoppedState);
        }

        /// <summary>
        /// Calls the Download Stopped Event handler, to indicate that the download has stopped.
        /// </summary>
        private void SetStopEvent(DownloadState stoppedState)
        {
            DownloadStopped?.Invoke(this, new DownloadStoppedRestEventArgs(_update.DownloadCenterRecord.RecordId, stoppedState));
            DownloadThreadExitedEvent.Set();
        }

        #endregion
    }
}
