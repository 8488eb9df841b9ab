/*
 * Exposes driver detection, download, install and self-update as WCF operations by delegating to
 * DSARestService objects and reshaping their models into client types. Detection runs a scan and
 * flattens its categorized devices into a Device list keyed by each device's first update record
 * id, and it reports failure inside the returned DetectionResult rather than throwing. Download
 * and install are started and cancelled through new DSARestService Download and Install objects,
 * and each call waits for the request to finish. The progress calls read status lists from the
 * PersistentSession instance. These operations record telemetry and rethrow on failure, so their
 * errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using DSARestService.ClientModels;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using BelleZo.Models;
using PersistentSession = BelleZo.Controllers.Session.PersistentSession;
using DownloadStatus = DSARestService.ClientModels.DownloadStatus;
using UserLanguage = Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage;

namespace DSAExternalService
{
    /// <summary>
    /// Holds no fields: each operation creates the service objects it needs, so calls share state
    /// only through those objects and the PersistentSession instance.
    /// </summary>
    public class External : LoggingBaseClass, IExternal, IDetection, IDownload, IInstall, ISelfUpdate
    {
        /// <summary>
        /// Get Dependency Doctor Product and Driver Updates (wrapper)
        /// </summary>
        /// <returns>DetectionResult</returns>
        public DetectionResult GetDownloads(string language, string country)
        {
            // Both detection operations return the same result, because this one only forwards its
            // arguments.
            return GetProductsAndDownloads(language, country);
        }

        /// <summary>
        /// Builds one client Device for each detected device that has at least one update id,
        /// looking up full details for its first id among the scan's available updates. A device
        /// whose first id matches no available update is still returned, with UpdatedDriver holding
        /// only that id and IsUpdate set to false.
        /// </summary>
        private List<ClientModels.Device> PopulateDevices(ScanResults results)
        {
            List<ClientModels.Device> returnVal = new List<ClientModels.Device>();

            // Output order follows the enumeration order of the Categories dictionary, then each
            // category's Devices list.
            foreach (KeyValuePair<string, Category> item in results.DevicesAndDrivers.Categories)
            {
                Category category = item.Value;
                foreach (DeviceDetails categoryDevice in category.Devices)
                {
                    // Filter out devices not supported (not in database)
                    if (categoryDevice.UpdateIds.Count == 0)
                        continue;

                    // Only the first update id is used; the count check above keeps this index in
                    // range. FirstOrDefault yields null when no available update carries that id,
                    // which selects the else branch below.
                    AvailableUpdate update = results.AvailableUpdates.FirstOrDefault(u => u.Id == categoryDevice.UpdateIds[0]);
                    // Both current-version fields get the same value here, as Version and
                    // UnmodifiedVersion do later. UpdatedDriver is always created, so code that
                    // reads d.UpdatedDriver after this method needs no null check.
                    ClientModels.Device device = new ClientModels.Device
                    {
                        CurrentDriverVersion = categoryDevice.CurrentDriverVersion,
                        UnmodifiedCurrentDriverVersion = categoryDevice.CurrentDriverVersion,
                        Category = category.Name,
                        Id = (uint) categoryDevice.UpdateIds[0],
                        Name = categoryDevice.Name,
                        UpdatedDriver = new ClientModels.AvailableUpdate
                        {
                            Id = (uint)categoryDevice.UpdateIds[0],
                        },
                    };

                    if (update != null)
                    {
                        device.UpdatedDriver.Name = update.Name;
                        device.UpdatedDriver.Description = update.Description;
                        device.UpdatedDriver.ExtendedDescription = update.LongDescription;
                        device.UpdatedDriver.Version = update.Version;
                        device.UpdatedDriver.FileSize = update.FileSize;

                        device.UpdatedDriver.IsUpdate = true;
                        // For example, IsBlockedByDependency false with ShowMessagePreExpand set
                        // to Is4IdRecord gives UpdateAllowed false, Is4Id true and
                        // RequirePreInstallOptIn true.
                        device.UpdatedDriver.UpdateAllowed = !update.IsBlockedByDependency && update.ShowMessagePreExpand != PreExpandMessageType.Is4IdRecord;
                        device.UpdatedDriver.ReleaseDate = update.ReleaseDate;
                        device.UpdatedDriver.Is4Id = update.ShowMessagePreExpand == PreExpandMessageType.Is4IdRecord;
                        device.UpdatedDriver.IsBlockedByDependency = update.IsBlockedByDependency;
                        device.UpdatedDriver.PreviouslyDownloaded = update.PreviouslyDownloaded;
                        // Equals the device Id, because the update was matched on that same id.
                        device.UpdatedDriver.LearnMoreRecordId = (uint) update.Id;
                        device.UpdatedDriver.DownloadUrl = update.DownloadUrl;
                        device.UpdatedDriver.DcRecordUrl = update.DcRecordUrl;
                        device.UpdatedDriver.UnmodifiedVersion = update.Version;
                        // Any nonzero message type turns this on, including Is4IdRecord, so an
                        // Is4Id record both shows its message and requires opt-in.
                        device.UpdatedDriver.ShowMessagePreInstall = (uint)update.ShowMessagePreExpand != 0 ;
                        device.UpdatedDriver.PreInstallMessage = update.PreExpandMessageContent;
                        device.UpdatedDriver.RequirePreInstallOptIn = update.ShowMessagePreExpand == PreExpandMessageType.Is4IdRecord;
                    }
                    else
                    {
                        // The other detail fields keep their defaults: null strings and zero size.
                        device.UpdatedDriver.IsUpdate = false;
                        device.UpdatedDriver.Is4Id = true;
                    }

                    returnVal.Add(device);
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Get Dependency Doctor Product and Driver Updates (wrapper)
        /// </summary>
        /// <returns>DetectionResult</returns>
        public DetectionResult GetProductsAndDownloads(string language, string country)
        {
            try
            {
                // The language is resolved first because both the thread culture and the scan
                // below use it.
                UserLanguage userLanguage = Localization.GetUserLanguageFromUriPath(language, country);

                // Set the thread's culture to match the language we want to use
                Localization.SetThreadCulture(userLanguage);

                // Result waits for the scan to finish; the other two arguments are passed as fixed
                // values.
                ScanResults results = new DSARestService.Detect().GetProductsAndDownloads(userLanguage, 0, false).Result;

                // A null scan gets a dedicated telemetry exception and is returned as a failed
                // response with a generic message, instead of throwing.
                if (results == null)
                {
                    Telemetry.RecordException(new GetProductsAndDownloadsResultsNullException(), GetType());
                    return new DetectionResult
                    {
                        Success = false,
                        Exception = new ExceptionDetail(new Exception("GetProductsAndDownloads results null"))
                    };
                }

                // Success stays false until the devices are built and logged. An exception in
                // between is turned into a new failure response by the catch blocks below.
                DetectionResult returnVal = new DetectionResult
                {
                    SessionId = 1,
                    Inventory = null
                };

                // Populate devices
                returnVal.Devices = PopulateDevices(results);

                // Log data for troubleshooting
                Logging.TraceInformation("Sending the following data to WCF client:", GetType());
                // Writes two trace lines per device. Dereferencing UpdatedDriver is safe here
                // because PopulateDevices always sets it.
                foreach (ClientModels.Device d in returnVal.Devices)
                {
                    Logging.TraceInformation(String.Format("Record {0} device data: Device Name {1}, Category: {2}, Unmodified Current Driver Version: {3}, Current Driver Version: {4}", 
                    d.UpdatedDriver.Id, d.Name, d.Category, d.UnmodifiedCurrentDriverVersion, d.CurrentDriverVersion), GetType());
                    Logging.TraceInformation(string.Format(
                        "Record {0} update data: Version {1}, UnmodifiedVersion {2}, Release Date: {3}, File Size: {4}, File Url: {5} IsUpdate: {6}, UpdateAllowed: {7}, Description: {8}",
                        d.UpdatedDriver.Id, d.UpdatedDriver.Version, d.UpdatedDriver.UnmodifiedVersion, d.UpdatedDriver.ReleaseDate, d.UpdatedDriver.FileSize, d.UpdatedDriver.DownloadUrl, d.UpdatedDriver.IsUpdate, d.UpdatedDriver.UpdateAllowed, d.UpdatedDriver.Description), GetType());
                }

                returnVal.Success = true;
                return returnVal;
            }
            catch (HttpRequestException ex)
            {
                // HTTP request failures are returned without telemetry, while the general catch
                // below records every other exception first.
                DetectionResult returnVal = new DetectionResult
                {
                    Success = false,
                    Exception = new ExceptionDetail(ex)
                };

                return returnVal;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, GetType());
                DetectionResult returnVal = new DetectionResult
                {
                    Success = false,
                    Exception = new ExceptionDetail(ex)
                };

                return returnVal;
            }
        }

        /// <summary>
        /// Start the driver download for records specified
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="recordIds"></param>
        public void StartDownload(ulong sessionId, List<uint> recordIds)
        {
            try
            {
                // A new Download object is created for each call, and Wait holds this WCF call
                // until the start request completes.
                DSARestService.Download downloadObj = new DSARestService.Download();

                var idList = new List<int>();
                // Each uint is cast to int; in an unchecked context, values above int.MaxValue
                // wrap, so 4294967295 becomes -1.
                foreach (var record in recordIds)
                {
                    idList.Add((int)record);
                }
                //The internal API's use expect a non-uint then cast to uint.
                downloadObj.Start(idList).Wait();
            }
            catch (ArgumentException argEx)
            {
                // Only an ArgumentException naming recordIds is sent to telemetry, as an
                // invalid-record-id exception. Other argument errors are rethrown without logging,
                // and throw; keeps the original stack trace.
                if (argEx.ParamName == "recordIds")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType());
                }
                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, GetType());
                throw;
            }
        }

        /// <summary>
        /// Get the progress of current downloads
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public List<DownloadStatus> DownloadProgress(ulong sessionId)
        {
            List<DownloadStatus> returnVal;

            try
            {
                returnVal = new List<DownloadStatus>();

                // Reads the list stored under "Downloads" in the session's progress data and
                // indexes it by Id. A duplicate Id makes ToDictionary throw ArgumentException, and
                // a value that is not a List<DownloadStatus> throws InvalidCastException.
                System.Collections.ObjectModel.ReadOnlyDictionary<int, BelleZo.Models.DownloadStatus> downloadStatus =
                    new System.Collections.ObjectModel.ReadOnlyDictionary<int, BelleZo.Models.DownloadStatus>(((List<BelleZo.Models.DownloadStatus>)PersistentSession.GetInstance().GetDownloadProgress()["Downloads"]).ToDictionary(d => d.Id));

                if (downloadStatus != null)
                {
                    foreach (int key in downloadStatus.Keys)
                    {
                        // For example, an entry with Id 5, Size 1000 and BytesDownloaded 250
                        // yields a client status with 5, 1000 and 250, with Status set to the
                        // enum's int value.
                        DownloadStatus clientDownloadStatus = new DownloadStatus();
                        clientDownloadStatus.Id = (uint) key;

                        BelleZo.Models.DownloadStatus serviceDownloadStatus = downloadStatus[key];

                        clientDownloadStatus.Size = serviceDownloadStatus.Size;
                        clientDownloadStatus.BytesDownloaded = serviceDownloadStatus.BytesDownloaded;
                        clientDownloadStatus.Status = (int)serviceDownloadStatus.Status;

                        returnVal.Add(clientDownloadStatus);
                    }
                }
            }
            catch (Exception ex)
            {

                // The exact-type check matches only ArgumentException itself, which is rewrapped
                // as a plain Exception with the original as InnerException and skips telemetry.
                // Subclasses such as ArgumentNullException are recorded and rethrown unchanged.
                if (ex.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(ex.Message, ex);
                }
                Telemetry.RecordException(ex, GetType());
                throw;
            }

            return returnVal;
        }

        /// <summary>
        /// Cancel the driver download for record or all records specified
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="recordId"></param>
        public void CancelDownload(ulong sessionId, uint? recordId)
        {
            try
            {
                DSARestService.Download downloadObj = new DSARestService.Download();
                // A null recordId is passed on as null rather than being converted; a value is
                // cast to int, as the ids in StartDownload are.
                downloadObj.Cancel(recordId.HasValue ? (int?)recordId.GetValueOrDefault() : null).Wait();
            }
            catch (ArgumentException argEx)
            {
                // Same telemetry rule as StartDownload, here keyed on the parameter name recordId.
                if (argEx.ParamName == "recordId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType());
                }
                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, GetType());
                throw;
            }
        }

        /// <summary>
        /// Start Intel drivers installation
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="updateIds"></param>
        public void StartInstall(ulong sessionId, List<uint> updateIds)
        {
            try
            {
                // Mirrors StartDownload, but starts installs in InstallMode.Default; the ids are
                // converted to int by the same unchecked cast.
                DSARestService.Install installObj = new DSARestService.Install();

                var idList = new List<int>();
                foreach (var record in updateIds)
                {
                    idList.Add((int)record);
                }

                installObj.Start(idList, InstallMode.Default).Wait();
            }
            catch (ArgumentException argEx)
            {
                // A bad updateIds argument is logged with the same invalid-record-id exception
                // type that the download calls use.
                if (argEx.ParamName == "updateIds")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType());
                }
                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, GetType());
                throw;
            }
        }

        /// <summary>
        /// Get the progress of current installs
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId)
        {
            try
            {
                var returnVal = new List<DSARestService.ClientModels.InstallStatus>();
                // Same shape as DownloadProgress, reading the "Installs" list. A duplicate Id
                // throws ArgumentException from ToDictionary, and only Id and Status are copied.
                Dictionary<int, BelleZo.Models.InstallStatus> installStatuses = ((List<BelleZo.Models.InstallStatus>)PersistentSession.GetInstance().GetInstallProgress()["Installs"]).ToDictionary(i => i.Id);

                if (installStatuses != null)
                {
                    foreach (int key in installStatuses.Keys)
                    {
                        DSARestService.ClientModels.InstallStatus installStatus = new DSARestService.ClientModels.InstallStatus();
                        installStatus.Id = (uint)key;

                        BelleZo.Models.InstallStatus serviceInstallStatus = installStatuses[key];

                        installStatus.Status = (int)serviceInstallStatus.Status;

                        returnVal.Add(installStatus);
                    }
                }

                return returnVal;
            }
            catch (Exception ex)
            {
                // Same rewrapping rule as DownloadProgress: only an exact ArgumentException
                // becomes a plain Exception, without telemetry.
                if (ex.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(ex.Message, ex);
                }
                Telemetry.RecordException(ex, GetType());
                throw;
            }
        }

        /// <summary>
        /// Cancel the driver installation for record or all records specified
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="updateId"></param>
        public void CancelInstall(ulong sessionId, uint? updateId)
        {
            try
            {
                DSARestService.Install installObj = new DSARestService.Install();
                // A null updateId stays null; a value is cast to int before the cancel request.
                installObj.Cancel(updateId.HasValue ? (int?)updateId.GetValueOrDefault() : null).Wait();
            }
            catch (ArgumentException argEx)
            {
                if (argEx.ParamName == "updateId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType());
                }
                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, GetType());
                throw;
            }
        }

        /// <summary>
        /// Check if the DCM is up to date
        /// </summary>
        /// <returns></returns>
        public   IsLatestResult IsLatest()
        {
            // There is no try/catch here, so a failure of the self-update check reaches the caller
            // without telemetry; Result waits until the check completes.
            var selfUpdateObj = new DSARestService.SelfUpdate();
            IsLatestResult result = selfUpdateObj.IsLatest().Result;

            return result;
        }
    }
}
