using System;

namespace Analyzer
{
    /// <summary>
    /// The time span of one sample or summary file, or of a requested interval.
    /// </summary>
    public struct SampleTime
    {
        internal string pathname;
        internal bool file_is_summary;
        private DateTime _StartTime;
        private DateTime _EndTime;

        public DateTime StartTime
        {
            get { return _StartTime; }
        }

        public DateTime EndTime
        {
            get { return _EndTime; }
        }

        internal void SetSampleTime(DateTime start, DateTime end)
        {
            _StartTime = start;
            _EndTime = end;
        }

        /// <summary>
        /// True when the two spans have no time in common.
        /// </summary>
        internal bool Disjoint(SampleTime other)
        {
            return _EndTime < other._StartTime || _StartTime > other._EndTime;
        }

        /// <summary>
        /// True when the other span lies inside this one.
        /// </summary>
        internal bool Contains(SampleTime other)
        {
            return _StartTime <= other._StartTime && _EndTime >= other._EndTime;
        }
    }
}
