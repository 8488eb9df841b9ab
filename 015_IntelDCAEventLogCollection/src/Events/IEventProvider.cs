/*
 * Abstraction over where records come from, passed into Analyzer's three-argument constructor.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;

    public interface IEventProvider
    {
        IEnumerable<EventRecord> GetEventReader(string path, string query);
    }
}
