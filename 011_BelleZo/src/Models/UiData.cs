/*
 * Holds the state a user interface reads, in two forms: MutableUiData, whose properties are all
 * settable so a producer can fill them in any order, and UiData, a get-only snapshot built from
 * it. UiData's constructor copies each of its properties from the mutable object once, so later
 * sets on the MutableUiData do not change a snapshot already made. Collections and Uris are copied
 * as references, so a snapshot shares the same instances as its source.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System;
using System.Collections.ObjectModel;

namespace BelleZo.Models
{
    /// <summary>
    /// Snapshot with no setters; every value is fixed when the constructor runs.
    /// </summary>
    public class UiData
    {
        public ReadOnlyCollection<Update> Updates { get; }
        public ReadOnlyCollection<Message> Messages { get; }
        public ReadOnlyCollection<DownloadStatus> DownloadProgress { get; }
        public ReadOnlyCollection<InstallStatus> InstallProgress { get; }
        public SystemComponent ComputerComponent { get; }
        public ReadOnlyCollection<DeviceComponent> DeviceComponents { get; }
        public ReadOnlyCollection<SystemComponent> SoftwareComponents { get; }
        public string Manufacturer { get; }
        public Uri ManufacturerSupportUri { get; }
        public Uri ManufacturerSoftwareUri { get; }
        public bool AnyApplicableSoftware { get; }
        public bool AutoStartInstall { get; }
        public ReadOnlyCollection<int> AutoStartUpdateIds { get; }
        public DateTime LastUpdatedDate { get; }
        public bool IsSelfUpdating { get; }
        public bool IsWaitingForReboot { get; }
        public bool IsOutOfDate { get; }

        /// <summary>
        /// A null argument throws NullReferenceException at the first read. Source properties left
        /// unset carry over as null, false or default(DateTime).
        /// </summary>
        public UiData(MutableUiData mutableUiData)
        {
            Updates = mutableUiData.Updates;
            Messages = mutableUiData.Messages;
            DownloadProgress = mutableUiData.DownloadProgress;
            InstallProgress = mutableUiData.InstallProgress;
            ComputerComponent = mutableUiData.ComputerComponent;
            DeviceComponents = mutableUiData.DeviceComponents;
            SoftwareComponents = mutableUiData.SoftwareComponents;
            Manufacturer = mutableUiData.Manufacturer;
            ManufacturerSupportUri = mutableUiData.ManufacturerSupportUri;
            ManufacturerSoftwareUri = mutableUiData.ManufacturerSoftwareUri;
            AnyApplicableSoftware = mutableUiData.AnyApplicableSoftware;
            AutoStartInstall = mutableUiData.AutoStartInstall;
            AutoStartUpdateIds = mutableUiData.AutoStartUpdateIds;
            LastUpdatedDate = mutableUiData.LastUpdatedDate;
            IsSelfUpdating = mutableUiData.IsSelfUpdating;
            IsWaitingForReboot = mutableUiData.IsWaitingForReboot;
            IsOutOfDate = mutableUiData.IsOutOfDate;
        }
    }

    /// <summary>
    /// Builder for UiData; pass it to the UiData constructor once its properties are set.
    /// </summary>
    public class MutableUiData
    {
        /// <summary>
        /// A ReadOnlyCollection blocks changes made through itself but still reflects changes to
        /// the list it wraps.
        /// </summary>
        public ReadOnlyCollection<Update> Updates { get; set; }
        public ReadOnlyCollection<Message> Messages { get; set; }
        public ReadOnlyCollection<DownloadStatus> DownloadProgress { get; set; }
        public ReadOnlyCollection<InstallStatus> InstallProgress { get; set; }
        public SystemComponent ComputerComponent { get; set; }
        public ReadOnlyCollection<DeviceComponent> DeviceComponents { get; set; }
        public ReadOnlyCollection<SystemComponent> SoftwareComponents { get; set; }
        public string Manufacturer { get; set; }
        public Uri ManufacturerSupportUri { get; set; }
        public Uri ManufacturerSoftwareUri { get; set; }
        public bool AnyApplicableSoftware { get; set; }
        public bool AutoStartInstall { get; set; }
        public ReadOnlyCollection<int> AutoStartUpdateIds { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public bool IsSelfUpdating { get; set; }
        public bool IsWaitingForReboot { get; set; }
        public bool IsOutOfDate { get; set; }
        /// <summary>
        /// Has no counterpart on UiData, so the UiData constructor does not copy it and a snapshot
        /// cannot expose it.
        /// </summary>
        public bool IsIntelSystem { get; set; }
    }
}
