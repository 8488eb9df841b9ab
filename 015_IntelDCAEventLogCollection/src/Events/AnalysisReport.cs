/*
 * Top-level report for one collection pass. It holds the task name, the system GUID, the total
 * duration and one EventReport for each configured entry that succeeded.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections.Generic;
    using System.Linq;

    public class AnalysisReport : IDictionarizable
    {
        public IList<EventReport> Data { get; private set; }
        public long Duration { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }

        public AnalysisReport()
        {
            Data = new List<EventReport>();
        }

        /// <summary>
        /// Nested reports convert through a lazy Select, so they run only when the serializer walks
        /// data.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { 
                { "name", Name },
                { "guid", Guid },
                { "duration", Duration },
                { "data", Data.Select( d => d.ToDictionary())}
            };
        }
    }
}
