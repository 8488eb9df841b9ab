/*
 * Converts the scan state in a UiData object into the ScanResults shape sent to the web client.
 * GetResponse fills each section through a static helper: updates and messages are split into
 * visible and hidden lists by complementary tests, device components are grouped by category and
 * converted recursively with their children, and the computer and software components are
 * flattened into dictionaries and lists. Install history is the one section read from the held
 * controller rather than from UiData. Most helpers return null when their input collection is
 * null, so those sections reach the client as null rather than empty.
 */
using System.Collections.Generic;
using System.Linq;
using DSARestService.ClientModels;
using BelleZo;
using BelleZo.Controllers;
using BelleZo.Models;
using AvailableUpdate = BelleZo.Models.AvailableUpdate;
using IntelSoftware = BelleZo.Models.IntelSoftware;
using System;
using Intel.DSA.CommonCore.Rules.Models;

namespace DSARestService
{
    public class ResponseAdapter
    {
        private readonly InstallHistoryController _installHistory;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResponseAdapter()
        {
            // The controller reference is read once, at construction, so a controller the app
            // exposes later is not picked up by this instance.
            _installHistory = DsaApp.InstallHistory;
        }

        /// <summary>
        /// Constructor used for unit testing.
        /// </summary>
        /// <param name="installHistory">The install history controller to use with this adapter.</param>
        /// <param name="initialize">True if TestInitialize should be called.</param>
        internal ResponseAdapter(InstallHistoryController installHistory, bool initialize)
        {
            _installHistory = installHistory;
            // With false, tests can pass a controller they have already prepared.
            if (initialize)
            {
                _installHistory.TestInitialize();
            }
        }

        /// <summary>
        /// Creates a response from the UiData.
        /// </summary>
        /// <param name="uiData">The UiData to create the response from.</param>
        /// <param name="historyPageSize">The number of records to return in the page.</param>
        /// <returns>The response to return to the client.</returns>
        public ScanResults GetResponse(UiData uiData, int historyPageSize)
        {
            // Both update calls walk the same collection with opposite flags, so each update lands
            // in exactly one list, and a null Updates leaves both lists null. The "o" format
            // writes LastUpdatedDate as a round-trip ISO 8601 string.
            var returnValue = new ScanResults
            {
                AutoStartInstall = uiData.AutoStartInstall,
                AutoStartAvailableUpdateIds = uiData.AutoStartUpdateIds?.ToList() ?? new List<int>(),
                AnyApplicableSoftware = uiData.AnyApplicableSoftware,
                ManufacturerName = uiData.Manufacturer,
                ManufacturerSupportLink = uiData.ManufacturerSupportUri?.AbsoluteUri,
                ManufacturerSoftwareLink = uiData.ManufacturerSoftwareUri?.AbsoluteUri,
                LastUpdatedDate = uiData.LastUpdatedDate.ToString("o"),
                AvailableUpdates = GetUpdates(uiData.Updates, false),
                HiddenUpdates = GetUpdates(uiData.Updates, true)
            };
            // Passes historyPageSize to the controller and receives the page count through the out
            // variable, which feeds TotalInstallHistoryPages below.
            returnValue.InstallHistory = _installHistory.GetInstallHistoryEntries(historyPageSize, out var totalPages);
            // Unlike the other sections, the progress lists fall back to empty lists on null.
            // ToList gives the response its own list instances.
            returnValue.DownloadProgress = uiData.DownloadProgress?.ToList() ?? new List<DownloadStatus>();
            returnValue.InstallProgress = uiData.InstallProgress?.ToList() ?? new List<InstallStatus>();
            returnValue.TotalInstallHistoryPages = totalPages;
            // Both message lists come from the same input with complementary tests, so each
            // message appears in exactly one of them.
            returnValue.Messages = GetVisibleMessages(uiData.Messages);
            returnValue.HiddenMessages = GetHiddenMessages(uiData.Messages);
            returnValue.ThisPc = GetThisPc(uiData.ComputerComponent);
            returnValue.DevicesAndDrivers = GetDevicesAndDrivers(uiData.DeviceComponents);
            returnValue.IntelSoftware = GetIntelSoftware(uiData.SoftwareComponents);
            returnValue.IsSelfUpdating = uiData.IsSelfUpdating;
            returnValue.IsWaitingForReboot = uiData.IsWaitingForReboot;
            returnValue.IsOutOfDate = uiData.IsOutOfDate;

            return returnValue;
        }

        /// <summary>
        /// UpdateStatus sets the flags: NotApplicable makes UpdateApplicable false, UpToDate sets
        /// UpToDate, and any other status gives an update that applies but is not up to date.
        /// </summary>
        private static List<IntelSoftware> GetIntelSoftware(IReadOnlyCollection<SystemComponent> softwareComponents)
        {
            if (softwareComponents == null)
            {
                return null;
            }

            var returnValue = new List<IntelSoftware>();
            foreach (var softwareComponent in softwareComponents)
            {
                // Version is the first attribute named "Version" in any category, or null if there
                // is none.
                var softwareDetails = new IntelSoftware
                {
                    Name = softwareComponent.Name,
                    UpdateApplicable = softwareComponent.UpdateStatus != UpdateStatus.NotApplicable,
                    UpToDate = softwareComponent.UpdateStatus == UpdateStatus.UpToDate,
                    Version = softwareComponent.Attributes.FirstOrDefault(a => a.Name == "Version")?.Value
                };
                // The UpdateId is added whatever its value, including zero, so each entry carries
                // exactly one id.
                softwareDetails.UpdateIds.Add(softwareComponent.UpdateId);
                returnValue.Add(softwareDetails);
            }

            return returnValue;
        }

        /// <summary>
        /// Groups components by their Category string. Example: A and C in "Display" and B in
        /// "Network" give two categories, and "Display" holds A then C.
        /// </summary>
        private static DevicesAndDrivers GetDevicesAndDrivers(IReadOnlyCollection<DeviceComponent> deviceComponents)
        {
            if (deviceComponents == null)
            {
                return null;
            }

            var returnValue = new DevicesAndDrivers();
            var categories = new Dictionary<string, Category>();
            foreach (var deviceComponent in deviceComponents)
            {
                Category category;
                // A component whose Category is null makes this lookup throw
                // ArgumentNullException.
                if (categories.ContainsKey(deviceComponent.Category))
                {
                    category = categories[deviceComponent.Category];
                }
                else
                {
                    category = new Category { Name = deviceComponent.Category };
                    categories.Add(category.Name, category);
                }

                category.Devices.Add(GetDeviceDetails(deviceComponent));
            }

            returnValue.Categories = categories;

            return returnValue;
        }

        /// <summary>
        /// Builds one device entry, and through recursion on Children its whole subtree, so the
        /// output depth matches the input tree.
        /// </summary>
        private static DeviceDetails GetDeviceDetails(DeviceComponent deviceComponent)
        {
            var returnValue = new DeviceDetails
            {
                Name = deviceComponent.Name,
                UpdateType = (int)deviceComponent.UpdateType,
                UpdateApplicable = deviceComponent.UpdateStatus != UpdateStatus.NotApplicable,
                UpToDate = deviceComponent.UpdateStatus == UpdateStatus.UpToDate,
            };
            // Only positive ids are recorded. A zero or negative UpdateId leaves UpdateIds empty.
            if (deviceComponent.UpdateId > 0)
            {
                returnValue.UpdateIds.Add(deviceComponent.UpdateId);
            }

            // Attributes are routed by category: the three known detail categories fill their own
            // lists, and every other category is treated as a drive.
            foreach (var attribute in deviceComponent.Attributes.Where(a => a.Category == "DriverDetails"))
            {
                returnValue.DriverProperties.Add(CreateNameValuePair(attribute));
            }

            foreach (var attribute in deviceComponent.Attributes.Where(a => a.Category == "FirmwareDetails"))
            {
                returnValue.FirmwareProperties.Add(CreateNameValuePair(attribute));
            }

            foreach (var attribute in deviceComponent.Attributes.Where(a => a.Category == "DeviceDetails"))
            {
                returnValue.Properties.Add(CreateNameValuePair(attribute));
            }

            var driveCategories = new Dictionary<string, DriveDetails>();
            // Each remaining category name becomes one DriveDetails captioned with it. Example:
            // two attributes in "Disk 0" and one in "Disk 1" give two drives, holding two
            // properties and one property.
            foreach (var attribute in deviceComponent.Attributes.Where(a => a.Category != "DeviceDetails" && a.Category != "DriverDetails" && a.Category != "FirmwareDetails"))
            {
                DriveDetails driveDetails;
                if (driveCategories.ContainsKey(attribute.Category))
                {
                    driveDetails = driveCategories[attribute.Category];
                }
                else
                {
                    driveDetails = new DriveDetails { Caption = attribute.Category };
                    driveCategories.Add(driveDetails.Caption, driveDetails);
                }

                driveDetails.Properties.Add(CreateNameValuePair(attribute));
            }

            // Drives has no setter, so the grouped drives are appended one by one.
            foreach (var category in driveCategories.Values)
            {
                returnValue.Drives.Add(category);
            }

            //If the device has children, add them
            //Since we're calling a recursive function here, the Child objects can exist with an unlimited depth.
            if (deviceComponent.Children != null)
            {
                foreach (var childDevice in deviceComponent.Children)
                {
                    returnValue.Children.Add(GetDeviceDetails(childDevice));
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Flattens the computer component into three string dictionaries from the BIOS,
        /// Motherboard and OperatingSystem categories. Attributes in any other category are
        /// dropped.
        /// </summary>
        private static ThisPc GetThisPc(SystemComponent computerComponent)
        {
            if (computerComponent == null)
            {
                return null;
            }

            var returnValue = new ThisPc { Name = computerComponent.Name };
            foreach (var attribute in computerComponent.Attributes.Where(a => a.Category == "BIOS"))
            {
                // Dictionary.Add throws ArgumentException when two attributes in one category
                // share a name.
                returnValue.Bios.Add(attribute.Name, attribute.Value);
            }

            // The update flags are stored as the strings "true" and "false" in the BIOS
            // dictionary, after the attributes. A BIOS attribute already named UpdateSupported or
            // UpToDate makes these calls throw.
            returnValue.Bios.Add("UpdateSupported", computerComponent.UpdateStatus != UpdateStatus.NotApplicable ? "true" : "false");
            returnValue.Bios.Add("UpToDate", computerComponent.UpdateStatus == UpdateStatus.UpToDate ? "true" : "false");
            foreach (var attribute in computerComponent.Attributes.Where(a => a.Category == "Motherboard"))
            {
                returnValue.Motherboard.Add(attribute.Name, attribute.Value);
            }

            foreach (var attribute in computerComponent.Attributes.Where(a => a.Category == "OperatingSystem"))
            {
                returnValue.OperatingSystem.Add(attribute.Name, attribute.Value);
            }

            return returnValue;
        }

        /// <summary>
        /// Copies each update whose IsHidden equals hiddenStatus and renames fields on the way:
        /// Size becomes FileSize, ExtendedDetails becomes LongDescription, IsBlocked becomes
        /// IsBlockedByDependency, IsDownloaded becomes PreviouslyDownloaded and PackageUrl becomes
        /// DcRecordUrl.
        /// </summary>
        private static List<AvailableUpdate> GetUpdates(IReadOnlyCollection<Update> updates, bool hiddenStatus)
        {
            if (updates == null)
            {
                return null;
            }

            var returnValue = new List<AvailableUpdate>();
            foreach (var update in updates)
            {
                if (update.IsHidden == hiddenStatus)
                {
                    // ShowLaunchMessage is derived, not copied: it is true exactly when
                    // LaunchMessage is neither null nor empty.
                    var newUpdate = new AvailableUpdate
                    {
                        Id = update.Id,
                        GroupId = update.GroupId,
                        Name = update.Name,
                        Version = update.Version,
                        ReleaseDate = update.ReleaseDate,
                        FileSize = update.Size,
                        Description = update.Description,
                        LongDescription = update.ExtendedDetails,
                        IsBlockedByDependency = update.IsBlocked,
                        PreviouslyDownloaded = update.IsDownloaded,
                        ShowLaunchMessage = !string.IsNullOrEmpty(update.LaunchMessage),
                        LaunchMessage = update.LaunchMessage,
                        IsIgccUpdate = update.IsIgccUpdate,
                        DownloadUrl = update.DownloadUrl,
                        DcRecordUrl = update.PackageUrl,
                        PreExpandMessageContent = update.PreInstallMessage,
                        HiddenDuration = update.HiddenDuration,
                        HiddenUntil = update.HiddenUntil,
                    };
                    returnValue.Add(newUpdate);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Copies each shown message into a UiMessage, taking the encoded title and description.
        /// </summary>
        private static List<UiMessage> GetVisibleMessages(IReadOnlyCollection<Message> messages)
        {
            if (messages == null)
            {
                return null;
            }

            var returnValue = new List<UiMessage>();
            foreach (var message in messages)
            {
                // && binds tighter than ||, so this test means "hideable and not hidden, or not
                // hideable". A message that cannot be hidden stays visible even when its IsHidden
                // is true.
                if (message.CanBeHidden && message.IsHidden == false || message.CanBeHidden == false)
                {
                    returnValue.Add(
                        new UiMessage
                        {
                            Id = message.Id,
                            Category = message.Category,
                            Type = message.Type,
                            Title = message.EncodedTitle,
                            AppliesToType = message.AppliesToType,
                            AppliesToIds = message.AppliesToIds,
                            Description = message.EncodedDescription,
                            ButtonText = message.ButtonText,
                            ButtonLink = message.ButtonLink,
                            IsHidden = message.IsHidden,
                            HiddenDuration = message.HiddenDuration,
                            HiddenUntil = message.HiddenUntil,
                            CanBeHidden = message.CanBeHidden
                        });
                }
            }

            return returnValue;
        }

        private static List<UiMessage> GetHiddenMessages(IReadOnlyCollection<Message> messages)
        {
            if (messages == null)
            {
                return null;
            }

            var hiddenMessages = new List<UiMessage>();
            foreach (var message in messages)
            {
                // Both flags must hold, so IsHidden alone on a message that cannot be hidden keeps
                // it out of this list.
                if (message.CanBeHidden && message.IsHidden)
                {
                    hiddenMessages.Add(
                        new UiMessage
                        {
                            Id = message.Id,
                            Category = message.Category,
                            Type = message.Type,
                            Title = message.EncodedTitle,
                            AppliesToType = message.AppliesToType,
                            AppliesToIds = message.AppliesToIds,
                            Description = message.EncodedDescription,
                            ButtonText = message.ButtonText,
                            ButtonLink = message.ButtonLink,
                            IsHidden = message.IsHidden,
                            HiddenDuration = message.HiddenDuration,
                            HiddenUntil = message.HiddenUntil,
                            CanBeHidden = message.CanBeHidden
                        });
                }
            }

            return hiddenMessages;
        }

        /// <summary>
        /// Each attribute becomes a two-entry dictionary keyed "Name" and "Value", so it serializes
        /// as {"Name":"Version","Value":"1.2"} rather than as one key-value pair.
        /// </summary>
        private static Dictionary<string, string> CreateNameValuePair(ComponentAttribute attribute) =>
            new Dictionary<string, string> { { "Name", attribute.Name }, { "Value", attribute.Value } };
    }
}
