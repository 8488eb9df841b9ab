/*
 * Data contract describing one install file, for use with DataContractSerializer; every property
 * is a DataMember serialized under its property name.
 */
using System.Runtime.Serialization;

namespace BelleZo.WcfModels
{
    /// <summary>
    /// Data contracts match by name and namespace, so this explicit namespace, not the CLR
    /// namespace BelleZo.WcfModels, is what the other side must use.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.WcfModels")]
    public class InstallDetail
    {
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public long FileSize { get; set; }
        [DataMember]
        public string FileHash { get; set; }
        [DataMember]
        public string FileHashSha1 { get; set; }
        [DataMember]
        public string FileUrl { get; set; }
        [DataMember]
        public string FirstHardwareId { get; set; }
        [DataMember]
        public string InstallOptions { get; set; }
        [DataMember]
        public bool FromIntegrationBridge { get; set; }
        [DataMember]
        public string DownloadDirectory { get; set; }
    }
}
