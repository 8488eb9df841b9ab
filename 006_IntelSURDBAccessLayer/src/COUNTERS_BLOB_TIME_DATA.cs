/*
 * Holds one time-stamped counter sample with its input id, session id, private-data text and a
 * value of type T. The six subclasses fix T to a byte array, nullable double, nullable long or
 * string. DCADBQueryBase exposes each one through the shared ICOUNTERS_TIME_DATA<T> interface.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Intel.SUR.DBAccessLayer
{
    public class COUNTERS_TIME_DATA<T> : ICOUNTERS_TIME_DATA<T>
    {
        public DateTime MEASUREMENT_TIME { get; set; }
        public int ID_INPUT { get; set; }
        public T VALUE { get; set; }
        public string PRIVATE_DATA { get; set; }
        public long SESSION_ID { get; set; }
    }

    public class COUNTERS_BLOB_TIME_DATA : COUNTERS_TIME_DATA<Byte[]>
    {
    }

    public class COUNTERS_DOUBLE_TIME_DATA : COUNTERS_TIME_DATA<double?>
    {
    }

    public class COUNTERS_LL_TIME_DATA : COUNTERS_TIME_DATA<long?>
    {
    }

    public class COUNTERS_STRING_TIME_DATA : COUNTERS_TIME_DATA<string>
    {
    }

    /// <summary>
    /// The ULL and UUID rows use long? just like the LL row, so the three differ only by class.
    /// </summary>
    public class COUNTERS_ULL_TIME_DATA : COUNTERS_TIME_DATA<long?>
    {
    }

    public class COUNTERS_UUID_TIME_DATA : COUNTERS_TIME_DATA<long?>
    {
    }
}
