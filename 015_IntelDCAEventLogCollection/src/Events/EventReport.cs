/*
 * Result for one configured event entry: its name, its elapsed milliseconds and the records
 * extracted for it.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections.Generic;
    using System.Linq;

    public class EventReport : IDictionarizable
    {
        public IList<EventData> Data { get; private set; }
        public long Duration { get; set; }
        public string Name { get; set; }

        public EventReport()
        {
            Data = new List<EventData>();
        }

        /// <summary>
        /// data is a lazy Select, so records convert to dictionaries only when they are serialized.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { 
                { "name", Name },
                { "duration", Duration },
                { "data", Data.Select( d => d.ToDictionary())}
            };
        }
    }
}
