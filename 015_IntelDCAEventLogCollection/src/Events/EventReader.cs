/*
 * Adapts EventLogReader to IEnumerable so records can be consumed with foreach. Each GetEnumerator
 * call opens a new query and reader, so the sequence can be enumerated again from the start. The
 * reader is closed when the enumerator is disposed, which foreach does even when an exception is
 * thrown.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;

    public class EventReader : IEnumerable<EventRecord>
    {
        private readonly string m_Path;
        private readonly string m_Query;
        private readonly PathType m_PathType;


        public EventReader(string path, string query, PathType pathType)
        {
            this.m_Path = path;
            this.m_Query = query;
            this.m_PathType = pathType;
        }

        private class EventEnumerator : IEnumerator<EventRecord>
        {
            private readonly EventLogReader m_Reader;

            public EventEnumerator(EventLogReader reader)
            {
                this.m_Reader = reader;
            }

            public void Dispose()
            {
                m_Reader.Dispose();
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public EventRecord Current { get; private set; }

            /// <summary>
            /// ReadEvent returns null after the last record, which ends enumeration and leaves
            /// Current null.
            /// </summary>
            public bool MoveNext()
            {
                return (Current = m_Reader.ReadEvent()) != null;
            }

            /// <summary>
            /// Seeks the open reader back to the first record instead of reissuing the query.
            /// </summary>
            public void Reset()
            {
                m_Reader.Seek(System.IO.SeekOrigin.Begin,0);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<EventRecord> GetEnumerator()
        {
            var query = new EventLogQuery(m_Path, m_PathType, m_Query);
            var reader = new EventLogReader(query);
            return new EventEnumerator(reader);
        }
    }
}
