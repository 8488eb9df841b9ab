using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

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

        [DataMember(Order=2)]
        public List<string> DetectionValues { get; private set; }

        [DataMember(Order=3)]
        public List<string> OperatingSystemOverrides { get; private set; }

        [DataMember(Order = 10)]
        public int ManifestId { get; private set; }

        public SoftwareConfigurationComponent()
        {
            DetectionValues = new List<string>();
            OperatingSystemOverrides = new List<string>();
        }
    }
}
