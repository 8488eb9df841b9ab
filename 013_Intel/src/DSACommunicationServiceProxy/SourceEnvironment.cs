using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace DSACommunicationServiceProxy
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="SourceEnvironment", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.Models")]
    public enum SourceEnvironment
    {
        [EnumMember]
        Production,
        [EnumMember]
        Test,
        [EnumMember]
        Dev
    }
}
