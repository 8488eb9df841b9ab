using Intel.DSA.CommonCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// The data contract serializer writes members in Order, not in declaration order, so
    /// renumbering changes the output layout.
    /// </summary>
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

        /// <summary>
        /// Not serialized, so a deserialized instance keeps its default here.
        /// </summary>
        [IgnoreDataMember]
        public UserLanguage Language { get; private set; }

        [DataMember(Order=18)]
        public SoftwareConfigurationFile PickedFile { get; set; }

        /// <summary>
        /// The download center's name for <see cref="Id"/>.
        /// </summary>
        [IgnoreDataMember]
        public int RecordId => Id;

        /// <summary>
        /// The download center's name for <see cref="DisplayReleaseDate"/>.
        /// </summary>
        [IgnoreDataMember]
        public DateTime ReleaseDate => DisplayReleaseDate;

        /// <summary>
        /// The date of the record's file, which the download center releases with the record.
        /// </summary>
        [IgnoreDataMember]
        public DateTime FileDate => DisplayReleaseDate;

        /// <summary>
        /// The data contract serializer skips this constructor, so lists missing from the input
        /// stay null after deserialization.
        /// </summary>
        public SoftwareConfiguration()
        {
            Files = new List<SoftwareConfigurationFile>();
            BoardNumbers = new List<string>();
            Components = new List<SoftwareConfigurationComponent>();
        }

        /// <summary>
        /// A copy of a download center record for one operating system: the picked file is the record's file for
        /// that operating system (a file that names no operating system serves all).
        /// </summary>
        /// <param name="record">The download center record.</param>
        /// <param name="osId">The download center's operating system id.</param>
        public SoftwareConfiguration(SoftwareConfiguration record, uint osId)
        {
            Id = record.Id;
            Version = record.Version;
            DisplayReleaseDate = record.DisplayReleaseDate;
            Details = record.Details;
            ExtendedDetails = record.ExtendedDetails;
            Name = record.Name;
            // Files, BoardNumbers and Components are shared with the record, not copied, so
            // changes to them show in both.
            Files = record.Files;
            InstallOptions = record.InstallOptions;
            ForceReboot = record.ForceReboot;
            IntelSystemOnly = record.IntelSystemOnly;
            IsCritical = record.IsCritical;
            AllowSilentInstallation = record.AllowSilentInstallation;
            AllowAutomaticInstallation = record.AllowAutomaticInstallation;
            Url = record.Url;
            GroupId = record.GroupId;
            BoardNumbers = record.BoardNumbers;
            Components = record.Components;
            Language = record.Language;
            // Picks the first file whose list holds osId as a decimal string (42 matches "42").
            // Otherwise it picks the first file that names no operating system, and otherwise
            // null. A null here breaks the Update constructor, which reads PickedFile.
            PickedFile = record.Files.FirstOrDefault(f => f.OperatingSystems.Contains(osId.ToString())) ??
                         record.Files.FirstOrDefault(f => f.OperatingSystems.Count == 0);
        }
    }
}
