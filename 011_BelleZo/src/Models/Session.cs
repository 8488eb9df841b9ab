/*
 * Holds the state of one session as a data contract: updates, software and device components,
 * detected devices, the system inventory, download-center records and an optional system id.
 * Members marked DataMember, including the internal ones, are serialized by
 * DataContractSerializer, and IsIntelSystem is derived and excluded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BelleZo.Controllers;
using BelleZo.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.DownloadCenter;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models;

namespace BelleZo.Models
{
    [DataContract]
    public class Session
    {
        [DataMember]
        public List<Update> Updates { get; set; }

        [DataMember]
        public List<SystemComponent> SoftwareComponents { get; set; }

        [DataMember]
        public List<DeviceComponent> DeviceComponents { get; set; }

        [DataMember]
        public SystemComponent ComputerComponent { get; set; }

        [DataMember]
        internal List<Device> Devices { get; set; }

        [DataMember]
        internal List<Device> ScsiDevices { get; set; }
        
        [DataMember]
        internal SystemInventory SystemInventory { get; set; }

        [DataMember]
        internal List<DownloadCenterRecord> DriverDownloadRecords { get; set; }

        [DataMember]
        internal List<DownloadCenterRecord> ProgramDownloadRecords { get; set; }

        [DataMember]
        internal List<DownloadCenterRecord> OptaneRstDownloadRecords { get; set; }

        [DataMember]
        internal DownloadCenterRecord BiosDownloadRecord { get; set; }

        [DataMember]
        internal uint? IntelSystemId { get; set; }

        /// <summary>
        /// Excluded from serialization because it is computed from IntelSystemId, which is
        /// serialized; a deserialized session reports it from the restored id, true exactly when
        /// the id is present.
        /// </summary>
        [IgnoreDataMember]
        internal bool IsIntelSystem => IntelSystemId != null;

        [DataMember]
        internal Version AssociatedIdsaVersion { get; set; }
    }
}
