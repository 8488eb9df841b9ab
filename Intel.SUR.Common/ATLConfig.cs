using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// One analyzer task of the policy's ATL configuration: the class to create, the assembly that holds it
    /// (under ${sur_bin}), the tasks it depends on and its parameter string.
    /// </summary>
    [DataContract]
    public class ATLConfig
    {
        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string[] Dependency { get; set; }

        [DataMember]
        public string ParamString { get; set; }

        [DataMember]
        public bool BypassDigitalSignatureCheck { get; set; }
    }
}
