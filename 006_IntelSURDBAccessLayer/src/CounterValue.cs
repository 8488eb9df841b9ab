/*
 * Counter sample with a timestamp, input id and numeric private data, settable only inside the
 * class.
 */
using System;

namespace Intel.SUR.DBAccessLayer
{
    public class CounterValue<T>
    {
        public DateTime Timestamp { get; private set; }
        public int InputId { get; private set; }
        public long PrivateData { get; private set; }
    }
}
