using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.SUR.Common.EventLogCollection
{
    /// <summary>
    /// What the event log collection task collects: the events to read and the fields to take from each.
    /// </summary>
    [DataContract]
    public class Configuration
    {
        public Configuration()
            : this(new List<EventInfo>())
        {
        }

        public Configuration(List<EventInfo> eventLogCollection)
        {
            EventLogCollection = eventLogCollection;
        }

        [DataMember]
        public List<EventInfo> EventLogCollection { get; set; }
    }
}
