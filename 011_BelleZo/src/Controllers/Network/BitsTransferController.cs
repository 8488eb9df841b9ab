/*
 * Starts a BITS download of one remote file into a local directory and returns the live job. The
 * local name is the URL text after the last slash. Each call creates its own manager and job, sets
 * timeout, file and priority, adds a User-Agent header where BITS 4.0 HTTP options exist, then
 * resumes the suspended job.
 */
using BITSReference1_5;
using System;
using System.IO;

namespace BelleZo.Controllers.Network
{
    internal class BitsTransferController : Interfaces.IBitsTransfer
    {
        private const String INTERACTIVE_DISPLAY_NAME = "IDSA Download";
        private const UInt64 MAX_FOREGROUND_FILE_SIZE = 2147483648;

        public IBackgroundCopyJob StartInteractiveTransfer(String remoteFilePath, String downloadDirectory,
                                                           UInt64 fileSize, uint timeout)
        {
            int lastSlashIndex = remoteFilePath.LastIndexOf("/");
            String fileName = remoteFilePath.Substring(lastSlashIndex + 1, remoteFilePath.Length - 1 - lastSlashIndex);
            String fileDownloadPath = Path.Combine(downloadDirectory, fileName);

            IBackgroundCopyJob backgroundCopyJob;
            BackgroundCopyManager1_5 backgroundCopyManager =
                new BackgroundCopyManager1_5();
            GUID guid;

            backgroundCopyManager.CreateJob(INTERACTIVE_DISPLAY_NAME,
                                            BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD,
                                            out guid, out backgroundCopyJob);
            backgroundCopyJob.SetNoProgressTimeout(timeout);
            backgroundCopyJob.AddFile(remoteFilePath, fileDownloadPath);
            backgroundCopyJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH);

            // Foreground replaces high only below 2147483648 bytes (2 GiB); exactly that size
            // stays high.
            if (fileSize < MAX_FOREGROUND_FILE_SIZE)
            {
                backgroundCopyJob.SetPriority(BG_JOB_PRIORITY.BG_JOB_PRIORITY_FOREGROUND);
            }

            BITSReference4_0.IBackgroundCopyJobHttpOptions options =
                backgroundCopyJob as BITSReference4_0.IBackgroundCopyJobHttpOptions;

            // The cast is null when the job lacks the BITS 4.0 interface, so the header is
            // skipped.
            if (options != null)
            {
                options.SetCustomHeaders("User-Agent: " + DsaApp.Download.DsaUserAgent);
            }

            backgroundCopyJob.Resume();
            return backgroundCopyJob;
        }
    }
}
