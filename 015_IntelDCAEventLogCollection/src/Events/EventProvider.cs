/*
 * Default record source: it treats the path as an event log channel name and returns a lazily
 * opened reader.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;

    public class EventProvider : IEventProvider
    {
        public IEnumerable<EventRecord> GetEventReader(string path, string query)
        {
            return new EventReader(path, query, PathType.LogName);
        }
    }
}
