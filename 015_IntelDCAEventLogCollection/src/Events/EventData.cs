/*
 * Holds one extracted event: header fields from the record, and a body that maps configured keys
 * to parsed values. Both convert to dictionaries for JSON output.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections.Generic;

    public class EventData : IDictionarizable
    {
        public Dictionary<string, object> Body { get; private set; }
        public EventDataHeader Header { get; set; }

        public EventData()
        {
            Body = new Dictionary<string, object>();
        }

        /// <summary>
        /// Body is placed into the dictionary as is, so its keys become JSON property names.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            { 
                { "header", Header.ToDictionary() },
                { "body", Body }
            };
        }
    }

    public class EventDataHeader : IDictionarizable
    {
        public string Channel { get; set; }
        public int EventId { get; set; }
        public string Provider { get; set; }
        public System.DateTime TimeCreated { get; set; }

        /// <summary>
        /// TimeCreated is emitted as UTC in round-trip "o" format, and the keys use snake_case
        /// names.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                { "provider", Provider },
                { "event_id", EventId },
                { "time_created", TimeCreated.ToUniversalTime().ToString("o") },
                { "channel", Channel } 
            };
        }
    }
}
