using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace DSACommunicationServiceProxy
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LanguageSetting", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.Models")]
    public enum LanguageSetting
    {
        [EnumMember]
        SystemDefault = -1,
        [EnumMember]
        En,
        [EnumMember]
        Fr,
        [EnumMember]
        De,
        [EnumMember]
        Es,
        [EnumMember]
        It,
        [EnumMember]
        PtBr,
        [EnumMember]
        Ja,
        [EnumMember]
        Ru,
        [EnumMember]
        Ko,
        [EnumMember]
        ZhCn,
        [EnumMember]
        ZhTw
    }
}
