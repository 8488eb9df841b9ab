using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The analyzer tasks that the policy asks the service to run.
    /// </summary>
    [DataContract]
    public class ATLConfigs
    {
        [DataMember]
        public ATLConfig[] ATLs { get; set; }
    }
}
