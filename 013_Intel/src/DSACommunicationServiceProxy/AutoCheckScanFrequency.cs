using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace DSACommunicationServiceProxy
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="AutoCheckScanFrequency", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.Models")]
    public enum AutoCheckScanFrequency
    {
        [EnumMember]
        Never = 0,
        [EnumMember]
        Daily = 1,
        [EnumMember]
        Weekly = 2,
        [EnumMember]
        Monthly = 3
    }
}
