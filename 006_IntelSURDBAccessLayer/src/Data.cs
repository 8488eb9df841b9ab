using System;

namespace Intel.SUR.DBAccessLayer
{
    /// <summary>
    /// Common container class for <see cref="COUNTERS_DOUBLE_TIME_DATA"/> <see cref="COUNTERS_LL_TIME_DATA"/> <see cref="COUNTERS_STRING_TIME_DATA"/>
    /// </summary>
    public class Data<T>
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills these rows. Description comes from the
        /// joined INPUT.
        /// </summary>
        public DateTime MeasurementTime { get; internal set; }
        public int InputId { get; internal set; }

        public long SessionId { get; internal set; }

        public string Description { get; internal set; }
        public string PrivateData { get; internal set; }
        public T Value { get; internal set; }
    }
}
