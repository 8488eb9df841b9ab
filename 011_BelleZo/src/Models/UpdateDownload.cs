/*
 * Builds an update record carrying what is needed to fetch and check a file, along with telemetry
 * fields reported about it. One constructor takes values from a software configuration and its
 * picked file and starts the telemetry match lists empty. The other copies every field from a
 * MutableUpdate, so an editable update can be turned into this read-only form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace BelleZo.Models
{
    ///<summary>Immutable representation of all the required information to download and install a driver.</summary>
    [DataContract]
    internal class UpdateDownload : Update
    {
        [DataMember]
        internal String FileName { get; private set; }

        [DataMember]
        public String Hash { get; private set; }

        [DataMember]
        public String TelemetryReleaseDate { get; private set; }

        [DataMember]
        public String TelemetryComponentType { get; private set; }

        [DataMember]
        public String TelemetryInstalledVersion { get; private set; }

        [DataMember]
        public String TelemetryInstalledDate { get; private set; }

        /// <summary>
        /// In this class, this is the only property with a public setter, so it can still change
        /// after construction.
        /// </summary>
        [DataMember]
        public TelemetryEventUpdateAction TelemetryDownloadAction { get; set; }

        [DataMember]
        public ReadOnlyCollection<String> TelemetryMatchingHardware { get; private set; }

        [DataMember]
        public ReadOnlyCollection<String> TelemetryMatchingSoftware { get; private set; }

        [DataMember]
        public ReadOnlyCollection<String> TelemetryAdditionalMatching { get; private set; }

        /// <summary>
        /// TelemetryInstalledVersion and TelemetryInstalledDate stay null on this path. Formatting
        /// the enum with "D" writes its underlying number, so a member with value 3 becomes "3".
        /// </summary>
        internal UpdateDownload(SoftwareConfiguration configuration, String version, String versionNoMask, String localizedReleaseDate, Boolean isDownloaded, ComponentCategory componentType)
            : base(configuration, version, versionNoMask, localizedReleaseDate, isDownloaded)
        {
            Hash = configuration.PickedFile.Hash;
            FileName = configuration.PickedFile.Name;
            TelemetryReleaseDate = configuration.DisplayReleaseDate.ToString(Intel.DSA.CommonCore.Controllers.Telemetry.TelemetryController.XML_DATE_FORMAT);
            TelemetryComponentType = componentType.ToString("D");
            TelemetryMatchingHardware = new ReadOnlyCollection<String>(new List<String>());
            TelemetryMatchingSoftware = new ReadOnlyCollection<String>(new List<String>());
            TelemetryAdditionalMatching = new ReadOnlyCollection<String>(new List<String>());
        }

        internal UpdateDownload(MutableUpdate mutableUpdate)
            : base(mutableUpdate)
        {
            // When given null, the base constructor still runs and every property declared here
            // keeps its default.
            if (mutableUpdate == null)
                return;

            Hash = mutableUpdate.Hash;
            FileName = mutableUpdate.FileName;
            TelemetryReleaseDate = mutableUpdate.TelemetryReleaseDate;
            TelemetryComponentType = mutableUpdate.TelemetryComponentType;
            TelemetryInstalledVersion = mutableUpdate.TelemetryInstalledVersion;
            TelemetryInstalledDate = mutableUpdate.TelemetryInstalledDate;
            TelemetryDownloadAction = mutableUpdate.TelemetryDownloadAction;
            // Each collection wraps the mutable update's list rather than copying it, so later
            // changes to that list are visible through these properties.
            TelemetryMatchingHardware = new ReadOnlyCollection<String>(mutableUpdate.TelemetryMatchingHardware);
            TelemetryMatchingSoftware = new ReadOnlyCollection<String>(mutableUpdate.TelemetryMatchingSoftware);
            TelemetryAdditionalMatching = new ReadOnlyCollection<String>(mutableUpdate.TelemetryAdditionalMatching);
        }
    }
}
