using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common.EventLogCollection
{
    /// <summary>
    /// One kind of event to collect: its name in the report, the query that selects it and the fields taken from it.
    /// </summary>
    [DataContract]
    public class EventInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Query Query { get; set; }

        [DataMember]
        public List<EventOutput> Output { get; set; }
    }
}
