using Intel.DSA.CommonCore.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    [DataContract]
    public class SoftwareConfiguration
    {
        [DataMember(Order=9)]
        public int Id { get; internal set; }

        [DataMember(Order=11)]
        public string Version { get; internal set; }

        [DataMember(Order = 10)]
        public DateTime DisplayReleaseDate { get; internal set; }

        [DataMember(Order=3)]
        public string Details { get; internal set; }

        [DataMember(Order=4)]
        public string ExtendedDetails { get; internal set; }

        [DataMember(Order=6)]
        public string Name { get; internal set; }

        [DataMember(Order=5)]
        public List<SoftwareConfigurationFile> Files { get; set; }

        [DataMember(Order=1)]
        public string InstallOptions { get; private set; }

        [DataMember(Order=8)]
        public bool ForceReboot { get; private set; }

        [DataMember(Order=7)]
        public bool IntelSystemOnly { get; internal set; }

        [DataMember(Order=12)]
        public bool IsCritical { get; private set; }

        [DataMember(Order=13)]
        public bool AllowSilentInstallation { get; private set; }

        [DataMember(Order=14)]
        public bool AllowAutomaticInstallation { get; private set; }

        [DataMember(Order=15)]
        public string Url { get; private set; }

        [DataMember(Order=16)]
        public string GroupId { get; private set; }

        [DataMember(Order=17)]
        public List<string> BoardNumbers { get; private set; }

        [DataMember(Order=2)]
        public List<SoftwareConfigurationComponent> Components { get; internal set; }

        [IgnoreDataMember]
        public UserLanguage Language { get; private set; }

        [IgnoreDataMember]
        public SoftwareConfigurationFile PickedFile { get; set; }

        public SoftwareConfiguration()
        {
            Files = new List<SoftwareConfigurationFile>();
            BoardNumbers = new List<string>();
            Components = new List<SoftwareConfigurationComponent>();
        }
    }
}
