using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// An operating system as the download center lists it (os-list.json).
    /// </summary>
    [DataContract]
    public class DownloadCenterOperatingSystem
    {
        [DataMember]
        public uint Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool Is64Bit { get; set; }

        [DataMember]
        public bool IsServer { get; set; }
    }
}
