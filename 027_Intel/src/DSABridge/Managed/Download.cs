/*
 * Wraps three download operations against the service, each taking the RestClient for the call and
 * keeping no state between calls. Start and cancel build a POST through the client's
 * RequestBuilder and send it. Progress fetches the status of all downloads, picks the entry for
 * one update id, and derives a percentage. It then maps that entry's state to a Result plus a
 * completion flag. Every exception is turned into Result.Error rather than thrown.
 */
using BelleZo.Models;
using DSABridge.Managed.Models;
using System.Linq;
using System.Text.Json;
using System.Net.Http;
using Intel.DSA.CommonCore.Rules.Enums;

namespace DSABridge.Managed
{
    public class Download
    {
        public Result StartDownloadingUpdate(RestClient restClient, uint updateId)
        {
            try
            {
                var uri = restClient.RequestBuilder.GetDownloadRequest(updateId, out var content);
                // The service's reply is discarded, so Success means only that building and
                // posting the request did not throw.
                restClient.PostResponseFromService(uri, content);

                return Result.Success;
            }
            catch
            {
                // Any exception, from building the request or from the POST, becomes Error with no
                // detail kept.
                return Result.Error;
            }
        }

        public Result CancelDownloadingUpdate(RestClient restClient, uint updateId)
        {
            try
            {
                var uri = restClient.RequestBuilder.GetCancelDownloadRequest(updateId, out var content);
                restClient.PostResponseFromService(uri, content);

                return Result.Success;
            }
            catch
            {
                return Result.Error;
            }
        }

        public Result CheckDownloadProgress(RestClient restClient,
            uint updateId, out bool isComplete, out uint percentComplete)
        {
            // Outputs are set before the try, so they hold defined values on every return path,
            // the catch included.
            isComplete = false;
            percentComplete = 0;
            try
            {
                var uri = restClient.RequestBuilder.GetDownloadProgressRequest();
                var response = restClient.GetResponseFromService(uri);

                var allDownloadStatus = AllDownloadsStatus.FromJson(response);
                // Only the first entry with a matching Id is used. If none matches, download is
                // null and reading Size throws, which the catch turns into Error with isComplete
                // true.
                var download = allDownloadStatus.Downloads.FirstOrDefault(o => o.Id == updateId);

                if (download.Size > 0)
                {
                    // Multiplying before dividing keeps integer precision: 512 of 2048 bytes gives
                    // 51200 / 2048 = 25. A zero Size skips this step, leaving percentComplete at
                    // 0.
                    percentComplete = (uint) ((download.BytesDownloaded * 100) / download.Size);
                }

                switch (download.Status)
                {
                    // Downloaded is the only state that reports both completion and success.
                    case Intel.DSA.CommonCore.Enums.DownloadState.Downloaded:
                        isComplete = true;
                        return Result.Success;

                    // These states leave isComplete false, marking the download as still pending.
                    case Intel.DSA.CommonCore.Enums.DownloadState.Unstarted:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Downloading:
                        return Result.Success;

                    case Intel.DSA.CommonCore.Enums.DownloadState.Failed:
                    case Intel.DSA.CommonCore.Enums.DownloadState.NoFilename:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Stopped:
                    case Intel.DSA.CommonCore.Enums.DownloadState.InternalError:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Unsafed:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Cancelled:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Unavailable:
                    case Intel.DSA.CommonCore.Enums.DownloadState.Timeout:
                    case Intel.DSA.CommonCore.Enums.DownloadState.WriteError:
                    case Intel.DSA.CommonCore.Enums.DownloadState.OutOfDiskSpace:
                    // Every listed failure state, and through default any state not listed, ends
                    // as complete with Error.
                    default:
                        isComplete = true;
                        return Result.Error;
                }                
            }
            catch
            {
                // Marking the download complete on exception tells the caller there is nothing
                // more to wait for.
                isComplete = true;
                return Result.Error;
            }
        }
    }
}
