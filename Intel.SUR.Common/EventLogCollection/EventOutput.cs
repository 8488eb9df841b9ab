using System.Runtime.Serialization;

namespace Intel.SUR.Common.EventLogCollection
{
    /// <summary>
    /// One field of a collected event: the key it is reported under, the XPath of its value in the event's XML,
    /// and optionally the regular expression (Pattern) or the start and length (SubString) of the part to keep.
    /// </summary>
    [DataContract]
    public class EventOutput
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string XPath { get; set; }

        [DataMember]
        public string Pattern { get; set; }

        [DataMember]
        public int[] SubString { get; set; }

        [DataMember]
        public DataType DataType { get; set; }
    }
}
