using System;
using System.Collections.Generic;
using System.Linq;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Counts of values per bin: bin i holds the values from Bins[i] up to (not including) Bins[i + 1]; the last
    /// bin holds the values from its edge on, the first also those below it.
    /// </summary>
    public class Histogram<T> where T : IComparable<T>
    {
        private readonly T[] _bins;
        private readonly int[] _counts;

        public Histogram(IEnumerable<T> values, T[] bins)
        {
            _bins = bins;
            _counts = new int[bins.Length];
            foreach (T value in values)
            {
                _counts[Math.Max(bins.Count(edge => edge.CompareTo(value) <= 0) - 1, 0)]++;
            }
        }

        /// <summary>
        /// The report's column names, one per bin ("bin_" and its lower edge).
        /// </summary>
        public string ReportHeaders()
        {
            return string.Join(CommonHelper.Delimiter, _bins.Select(edge => "bin_" + edge));
        }

        /// <summary>
        /// The counts of the bins, as report columns.
        /// </summary>
        public string Report()
        {
            return string.Join(CommonHelper.Delimiter, _counts);
        }
    }
}
