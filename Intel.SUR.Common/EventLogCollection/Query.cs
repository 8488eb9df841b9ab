using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common.EventLogCollection
{
    /// <summary>
    /// An event log query: the XPath filter of the events and the logs (e.g. "System") it reads.
    /// </summary>
    [DataContract]
    public class Query
    {
        [DataMember]
        public string QueryString { get; set; }

        [DataMember]
        public List<string> Sources { get; set; }
    }
}
