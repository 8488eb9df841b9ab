using System;
using System.Runtime.Serialization;

namespace BelleZo.WcfModels
{
    /// <summary>
    /// Details of the latest released DSA version, as read from version.json.
    /// </summary>
    [DataContract]
    public class DsaVersionDetails
    {
        [DataMember]
        public Version VersionNumber { get; set; }
        [DataMember]
        public string DownloadUrl { get; set; }
        [DataMember]
        public int DownloadSize { get; set; }
        [DataMember]
        public string DownloadHash { get; set; }
        [DataMember]
        public DateTime ReleaseDate { get; set; }
    }
}
