/*
 * Describes one component of a software configuration for data-contract serialization: what it is,
 * how it is detected, and which versions and hardware it fits. The Order values fix member order
 * in the serialized form. The two ignored properties are computed views and are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Intel.DSA.CommonCore.Models.ManifestTypes;

namespace BelleZo.Models
{
    [DataContract]
    public class SoftwareConfigurationComponent
    {
        [DataMember(Order=4)]
        public ComponentCategory Category { get; set; }

        [DataMember(Order=5)]
        public string Version { get; internal set; }

        [DataMember(Order=1)]
        public DateTime? RevisionDate { get; private set; }

        [DataMember(Order=7)]
        public DetectionType DetectionType { get; set; }

        [DataMember(Order=8)]
        public string VersionDisplayMask { get; private set; }

        [DataMember(Order = 6)]
        public string VersionComparisonMask { get; private set; }

        [DataMember(Order=9)]
        public bool DchDriver { get; private set; }

        /// <summary>
        /// HardwareSignatures reads this list only when DetectionType is Default; any other
        /// detection type yields an empty list there.
        /// </summary>
        [DataMember(Order=2)]
        public List<string> DetectionValues { get; private set; }

        [DataMember(Order=3)]
        public List<string> OperatingSystemOverrides { get; private set; }

        [DataMember(Order = 10)]
        public int ManifestId { get; private set; }

        [DataMember(Order = 11)]
        public ComponentType Type { get; set; }

        [DataMember(Order = 12)]
        public List<string> CompatibleHardwareSignatures { get; private set; }

        [DataMember(Order = 13)]
        public bool Overwrite4Id { get; set; }

        /// <summary>
        /// The hardware ids of a component detected by hardware id (the detection values).
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> HardwareSignatures => DetectionType == DetectionType.Default ? DetectionValues : new List<string>();

        /// <summary>
        /// The mask that versions are compared under (<see cref="VersionComparisonMask"/>).
        /// </summary>
        [IgnoreDataMember]
        public string VersionDetectionMask => VersionComparisonMask;

        /// <summary>
        /// Starts the three lists empty, so code that reads DetectionValues,
        /// OperatingSystemOverrides or CompatibleHardwareSignatures on a newly constructed
        /// component, including through HardwareSignatures, gets no null.
        /// </summary>
        public SoftwareConfigurationComponent()
        {
            DetectionValues = new List<string>();
            OperatingSystemOverrides = new List<string>();
            CompatibleHardwareSignatures = new List<string>();
        }
    }
}
