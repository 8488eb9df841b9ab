/*
 * Drives an install through the local service over a RestClient and interprets the outcome.
 * StartInstallingUpdate posts the install request. CheckInstallProgress reads the service's list
 * of installs and maps one update's status to a Result plus a completion flag. GetUpdateResult
 * decides from fresh scan results whether the update is now current. Session uses them in that
 * order: it starts the install, polls until isComplete is true, then re-scans after install and
 * passes the results to GetUpdateResult.
 */
using System.Linq;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Rules.Enums;
using BelleZo.Models;
using DSABridge.Managed.Models;

namespace DSABridge.Managed
{
    public class Install
    {
        /// <summary>
        /// Starts installing an update.
        /// </summary>
        /// <param name="restClient">The RESTful client.</param>
        /// <param name="updateId">The update identifier.</param>
        /// <param name="installMode"></param>
        /// <returns>The result.</returns>
        public Models.Result StartInstallingUpdate(RestClient restClient, uint updateId, InstallMode installMode)
        {
            try
            {
                // The builder also returns the JSON body through the out parameter: the update id
                // in an ids list, plus the install mode.
                var request = restClient.RequestBuilder.GetInstallRequest(updateId, installMode, out var requestBody);
                // The response text is discarded. Only an exception, including one for a
                // non-success HTTP status, turns the result into Error.
                restClient.PostResponseFromService(request, requestBody);

                return Models.Result.Success;
            }
            catch
            {
                return Models.Result.Error;
            }
        }

        /// <summary>
        /// Checks the progress of an install.
        /// </summary>
        /// <param name="restClient">The RESTful client.</param>
        /// <param name="updateId">The update identifier.</param>
        /// <param name="isComplete">true to complete.</param>
        /// <returns>The result.</returns>
        public Models.Result CheckInstallProgress(RestClient restClient, uint updateId, out bool isComplete)
        {
            // Assigned before the try so the out flag holds a value on every return path.
            isComplete = false;

            try
            {
                var request = restClient.RequestBuilder.GetInstallProgressRequest();
                var response = restClient.GetResponseFromService(request);
                var allInstallsStatus = AllInstallsStatus.FromJson(response);
                var install = allInstallsStatus.Installs.FirstOrDefault(o => o.Id == updateId);
                switch (install.Status)
                {
                    case InstallationStatus.Success:
                    // PendingResult is treated as a finished success.
                    case InstallationStatus.PendingResult:
                        isComplete = true;
                        return Models.Result.Success;

                    // These statuses end polling but report that a reboot is still needed.
                    case InstallationStatus.AwaitingReboot:
                    case InstallationStatus.ImmediateReboot:
                    case InstallationStatus.SystemCanceled:
                        isComplete = true;
                        return Models.Result.RebootRequired;

                    // Still running: Success with isComplete left false tells the caller to poll
                    // again.
                    case InstallationStatus.Unstarted:
                    case InstallationStatus.Installing:
                        return Models.Result.Success;

                    // Failed, Canceled, Unknown and any unlisted value end polling as Error.
                    default:
                        isComplete = true;
                        return Models.Result.Error;
                }
            }
            catch
            {
                // A failed request or parse also sets isComplete, so a polling caller stops
                // instead of retrying.
                isComplete = true;
                return Models.Result.Error;
            }
        }

        /// <summary>
        /// Gets the download result.
        /// </summary>
        /// <param name="scanResults">The scan results.</param>
        /// <param name="updateId">The update identifier.</param>
        /// <returns>The download result.</returns>
        public Models.Result GetUpdateResult(ScanResults scanResults, uint updateId)
        {
            if (scanResults == null)
            {
                return Models.Result.Error;
            }

            // Graphics devices are checked first. Categories are keyed by the enum member's name
            // string.
            if (scanResults.DevicesAndDrivers != null &&
                scanResults.DevicesAndDrivers.Categories.ContainsKey(ComponentCategory.Graphics.ToString()))
            {
                // NotImplemented here means no graphics device has listed this update id yet.
                var res = Models.Result.NotImplemented;
                var category = scanResults.DevicesAndDrivers.Categories[ComponentCategory.Graphics.ToString()];
                foreach (var device in category.Devices.Where(d => d.UpdateIds.Any(id => id == updateId)))
                {
                    // Any matching device that is not up to date fails the result at once. For
                    // example, if two devices list id 7 and both are current, the result is
                    // Success; if the second is not current, Error is returned at that device.
                    res = device.UpToDate ? Models.Result.Success : Models.Result.Error;
                    if (res == Models.Result.Error)
                    {
                        return Models.Result.Error;
                    }
                }

                if (res != Models.Result.NotImplemented)
                {
                    return Models.Result.Success;
                }
            }
            
            // With no graphics match, the Intel software list decides. A missing list, or no entry
            // with this id, gives Error.
            if (scanResults.IntelSoftware == null)
            {
                return Models.Result.Error;
            }
            
            {
                var software = scanResults.IntelSoftware.FirstOrDefault(s => s.UpdateIds.Any(id => id == updateId));
                if (software == null)
                {
                    return Models.Result.Error;
                }

                return software.UpToDate ? Models.Result.Success : Models.Result.Error;
            }

        }



    }
}
