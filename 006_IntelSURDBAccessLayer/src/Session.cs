/*
 * Holds one session's timestamps, keyed by metadata key and filled by DCADBHelper.GetSessions. The
 * time properties read this table and fall back to MinValue for an open time and MaxValue for a
 * close time. As a result, a session with missing bounds reads as open-ended.
 */
using System;
using System.Collections.Generic;

namespace Intel.SUR.DBAccessLayer
{
    public class Session
    {
        public long SessionId { get; internal set; }

        /// <summary>
        /// Referencing constants declared below is fine because constants are compile-time values;
        /// GetSessions filters metadata keys against this list.
        /// </summary>
        public static readonly string[] SessionTimestampStrings = new string[] { STR_OPEN_TIME_UTC, STR_OPEN_TIME_LOCAL, STR_CLOSE_TIME_UTC,STR_CLOSE_TIME_LOCAL };

        private const string STR_OPEN_TIME_UTC = "OPEN_TIME_UTC";
        private const string STR_OPEN_TIME_LOCAL = "OPEN_TIME_LOCAL";
        public DateTime OpenTimeUTC { get { return GetSessionTime(STR_OPEN_TIME_UTC, DateTime.MinValue); } }
        public DateTime OpenTimeLocal { get { return GetSessionTime(STR_OPEN_TIME_LOCAL, DateTime.MinValue); } }

        private const string STR_CLOSE_TIME_UTC = "CLOSE_TIME_UTC";
        private const string STR_CLOSE_TIME_LOCAL = "CLOSE_TIME_LOCAL";
        public DateTime CloseTimeUTC { get { return GetSessionTime(STR_CLOSE_TIME_UTC, DateTime.MaxValue); } }
        public DateTime CloseTimeLocal { get { return GetSessionTime(STR_CLOSE_TIME_LOCAL, DateTime.MaxValue); } }
        /// <summary>
        /// Public and mutable; GetSessions replaces it with a dictionary built from the parsed
        /// metadata.
        /// </summary>
        public Dictionary<string, DateTime> timeTable = new Dictionary<string,DateTime>();

        /// <summary>
        /// A missing key yields the caller's default rather than throwing.
        /// </summary>
        private DateTime GetSessionTime(string key, DateTime defaultValue)
        {
            return timeTable.ContainsKey(key) ? timeTable[key] : defaultValue;
        }
    }


}
